// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject.PillarGrid): pillar grids and
// their fault folders.
using System.Collections.Generic;

namespace Slb.Ocean.Petrel.DomainObject.PillarGrid
{
    public class Grid : ProjectObject
    {
        internal Grid(string name, ProjectObject parent) : base(name, parent) { }
        public FaultCollection FaultCollection { get { foreach (FaultCollection f in Children<FaultCollection>()) return f; return null; } }
    }

    public class FaultCollection : ProjectObject
    {
        internal FaultCollection(string name, ProjectObject parent) : base(name, parent) { }
        public IEnumerable<FaultCollection> FaultCollections { get { return Children<FaultCollection>(); } }
        public FaultCollection CreateFaultCollection(string name) { return new FaultCollection(name, this); }
    }
}
