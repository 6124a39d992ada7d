// A plain stand-in for the host's API: the structural models, frameworks and fault patch sets that
// the export side lists.
using Slb.Ocean.Petrel.DomainObject;

namespace Slb.Ocean.Petrel.DomainObject.StructuralGeology
{
    public class StructuralModel : ProjectObject
    {
        internal StructuralModel(string name, ProjectObject parent) : base(name, parent) { }
    }

    public class FaultFramework : ProjectObject
    {
        internal FaultFramework(string name, ProjectObject parent) : base(name, parent) { }
    }
}

namespace Slb.Ocean.Petrel.DomainObject.FrameworkModeling
{
    public class StructuralFramework : ProjectObject
    {
        internal StructuralFramework(string name, ProjectObject parent) : base(name, parent) { }
    }
}

namespace Slb.Ocean.Petrel.DomainObject.Seismic
{
    public class FaultPatchSet : ProjectObject
    {
        internal FaultPatchSet(string name, ProjectObject parent) : base(name, parent) { }
    }
}
