// A plain stand-in for the host's API: namespaces that the plug-in's files import but take
// nothing from; a namespace exists only through a type in it.
namespace Slb.Ocean.Petrel.Seismic { internal class NamespaceMarker { } }
