// A plain stand-in for the host's API: the structural models and frameworks with their faults and
// horizons, and fault patch sets, that the export side lists.
using System.Collections.Generic;
using Slb.Ocean.Geometry;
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

    public class FinalFault : ProjectObject
    {
        internal FinalFault(string name, StructuralModel parent) : base(name, parent) { }
        public StructuralModel StructuralModel { get { return (StructuralModel)ParentObject; } }
    }

    public class Horizon : ProjectObject
    {
        internal Horizon(string name, StructuralModel parent) : base(name, parent) { }
        public StructuralModel StructuralModel { get { return (StructuralModel)ParentObject; } }
    }

    public class InitialFault : ProjectObject
    {
        internal InitialFault(string name, FaultFramework parent) : base(name, parent) { }
        public FaultFramework FaultFramework { get { return (FaultFramework)ParentObject; } }
    }
}

namespace Slb.Ocean.Petrel.DomainObject.FrameworkModeling
{
    public class StructuralFramework : ProjectObject
    {
        internal StructuralFramework(string name, ProjectObject parent) : base(name, parent) { }
    }

    public class FaultModel : ProjectObject
    {
        internal FaultModel(string name, StructuralFramework parent) : base(name, parent) { }
        public StructuralFramework StructuralFramework { get { return (StructuralFramework)ParentObject; } }
    }

    public class HorizonModel : ProjectObject
    {
        internal HorizonModel(string name, StructuralFramework parent) : base(name, parent) { }
        public StructuralFramework StructuralFramework { get { return (StructuralFramework)ParentObject; } }
    }
}

namespace Slb.Ocean.Petrel.DomainObject.Seismic
{
    public class FaultPatchSet : ProjectObject
    {
        private readonly List<FaultPatch> patches = new List<FaultPatch>();
        internal FaultPatchSet(string name, ProjectObject parent) : base(name, parent) { Domain = Domain.ELEVATION_DEPTH; }
        public Domain Domain { get; private set; }
        public IEnumerable<FaultPatch> FaultPatches { get { return patches.ToArray(); } }
        public int FaultPatchCount { get { return patches.Count; } }
        public FaultPatch AddPatch(IndexedTriangleMesh mesh) { FaultPatch p = new FaultPatch(this, patches.Count, mesh); patches.Add(p); return p; }
    }
}
