// A plain stand-in for the host's API: the structural models and frameworks with their faults and
// horizons, and fault patch sets, that the export side lists.
using System;
using System.Collections.Generic;
using System.Linq;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject;

namespace Slb.Ocean.Petrel.DomainObject.StructuralGeology
{
    using Slb.Ocean.Petrel.Basics;
    using Slb.Ocean.Petrel.UI;

    /// <summary>The domain of a structural framework, which its models and faults share.</summary>
    internal class FixedDomainInfo : DomainInfo
    {
        private readonly Domain domain;
        public FixedDomainInfo(Domain domain) { this.domain = domain; }
        public override Domain CurrentDomain { get { return domain; } set { } }
        public override bool CanChangeCurrentDomain { get { return false; } }
        public override IEnumerable<Domain> SupportedDomains { get { return new[] { domain }; } }
    }

    public class StructuralGeologyRoot
    {
        private readonly Project project;
        private StructuralGeologyRoot(Project project) { this.project = project; }
        public static StructuralGeologyRoot Get(Project project) { return new StructuralGeologyRoot(project); }
        public IEnumerable<StructuralFramework> StructuralFrameworks { get { return project.ChildObjects.OfType<StructuralFramework>(); } }
        public StructuralFramework CreateStructuralFramework(string name, Domain domain) { return new StructuralFramework(name, project, domain); }
        /// <summary>
        /// This event, and the other Changed events in this file, is never raised in this stub. In
        /// Petrel such events fire when children are added or removed.
        /// </summary>
        public event EventHandler<ElementEnumerableChangeEventArgs> StructuralFrameworksChanged;
    }

    /// <summary>A structural-geology framework: its models, and its fault framework if it has one.</summary>
    public class StructuralFramework : ProjectObject, IDomainInfoSource
    {
        internal StructuralFramework(string name, ProjectObject parent, Domain domain) : base(name, parent) { DomainInfo = new FixedDomainInfo(domain); }
        public DomainInfo DomainInfo { get; private set; }
        public IEnumerable<StructuralModel> StructuralModels { get { return Children<StructuralModel>(); } }
        public FaultFramework FaultFramework { get { return Children<FaultFramework>().FirstOrDefault(); } }
        public StructuralModel CreateStructuralModel(string name) { return new StructuralModel(name, this); }
        public FaultFramework CreateFaultFramework(string name) { return new FaultFramework(name, this); }
        public event EventHandler<ElementEnumerableChangeEventArgs> StructuralModelsChanged;
    }

    public class StructuralModel : ProjectObject, IDomainInfoSource
    {
        internal StructuralModel(string name, StructuralFramework parent) : base(name, parent)
        {
            new FinalFaultCollection("Faults", this);
            new HorizonCollection("Horizons", this);
        }
        public DomainInfo DomainInfo { get { return ((StructuralFramework)ParentObject).DomainInfo; } }
        public FinalFaultCollection FinalFaultCollection { get { return Children<FinalFaultCollection>().First(); } }
        public HorizonCollection HorizonCollection { get { return Children<HorizonCollection>().First(); } }
    }

    public class FinalFaultCollection : ProjectObject
    {
        internal FinalFaultCollection(string name, StructuralModel parent) : base(name, parent) { }
        public IEnumerable<FinalFault> FinalFaults { get { return Children<FinalFault>(); } }
        public FinalFault CreateFinalFault(string name, IndexedTriangleMesh mesh) { return new FinalFault(name, this, mesh); }
        public event EventHandler<ElementEnumerableChangeEventArgs> FinalFaultsChanged;
    }

    public class HorizonCollection : ProjectObject
    {
        internal HorizonCollection(string name, StructuralModel parent) : base(name, parent) { }
        public IEnumerable<Horizon> Horizons { get { return Children<Horizon>(); } }
        public Horizon CreateHorizon(string name, IndexedTriangleMesh mesh) { return new Horizon(name, this, mesh); }
        public event EventHandler<ElementEnumerableChangeEventArgs> HorizonsChanged;
    }

    public class FaultFramework : ProjectObject
    {
        internal FaultFramework(string name, StructuralFramework parent) : base(name, parent) { }
        public StructuralFramework StructuralFramework { get { return (StructuralFramework)ParentObject; } }
        public IEnumerable<InitialFault> InitialFaults { get { return Children<InitialFault>(); } }
        public InitialFault CreateInitialFault(string name, IndexedTriangleMesh mesh) { return new InitialFault(name, this, mesh); }
        public event EventHandler<ElementEnumerableChangeEventArgs> InitialFaultsChanged;
    }

    public class FinalFault : ProjectObject
    {
        internal FinalFault(string name, FinalFaultCollection parent, IndexedTriangleMesh mesh) : base(name, parent) { IndexedTriangleMesh = mesh; }
        public StructuralModel StructuralModel { get { return (StructuralModel)ParentObject.ParentObject; } }
        public IndexedTriangleMesh IndexedTriangleMesh { get; private set; }
    }

    public class Horizon : ProjectObject
    {
        internal Horizon(string name, HorizonCollection parent, IndexedTriangleMesh mesh) : base(name, parent) { IndexedTriangleMesh = mesh; }
        public StructuralModel StructuralModel { get { return (StructuralModel)ParentObject.ParentObject; } }
        public IndexedTriangleMesh IndexedTriangleMesh { get; private set; }
    }

    public class InitialFault : ProjectObject
    {
        internal InitialFault(string name, FaultFramework parent, IndexedTriangleMesh mesh) : base(name, parent) { IndexedTriangleMesh = mesh; }
        public FaultFramework FaultFramework { get { return (FaultFramework)ParentObject; } }
        public IndexedTriangleMesh IndexedTriangleMesh { get; private set; }
    }
}

namespace Slb.Ocean.Petrel.DomainObject.FrameworkModeling
{
    using Slb.Ocean.Data.Hosting;

    /// <summary>The project's framework folders: the root one and those in it.</summary>
    public class FrameworkModelingRoot
    {
        private static readonly FrameworkModelingRoot instance = new FrameworkModelingRoot();
        public static FrameworkModelingRoot GetInstance() { return instance; }

        public StructuralFrameworkCollection StructuralFrameworkCollectionRoot
        {
            get
            {
                Project project = PetrelProject.PrimaryProject;
                return project.ChildObjects.OfType<StructuralFrameworkCollection>().FirstOrDefault() ?? new StructuralFrameworkCollection("Structural frameworks", project);
            }
        }

        public IEnumerable<StructuralFrameworkCollection> StructuralFrameworkCollections { get { return StructuralFrameworkCollectionRoot.StructuralFrameworkCollections; } }
    }

    public class StructuralFrameworkCollection : ProjectObject
    {
        internal StructuralFrameworkCollection(string name, ProjectObject parent) : base(name, parent) { }
        public IEnumerable<StructuralFrameworkCollection> StructuralFrameworkCollections { get { return Children<StructuralFrameworkCollection>(); } }
        public IEnumerable<StructuralFramework> StructuralFrameworks { get { return Children<StructuralFramework>(); } }
        public StructuralFramework CreateStructuralFramework(string name, Domain domain) { return new StructuralFramework(name, this, domain); }
        public event EventHandler<DomainObjectCollectionChangeEventArgs<StructuralFrameworkCollection>> StructuralFrameworkCollectionsChanged;
        public event EventHandler<DomainObjectCollectionChangeEventArgs<StructuralFramework>> StructuralFrameworksChanged;
    }

    /// <summary>A framework model's fault and horizon models.</summary>
    public class StructuralFramework : ProjectObject, Slb.Ocean.Petrel.UI.IDomainInfoSource
    {
        internal StructuralFramework(string name, ProjectObject parent, Domain domain) : base(name, parent) { DomainInfo = new StructuralGeology.FixedDomainInfo(domain); }
        public Slb.Ocean.Petrel.UI.DomainInfo DomainInfo { get; private set; }
        public IEnumerable<FaultModel> FaultModels { get { return Children<FaultModel>(); } }
        public IEnumerable<HorizonModel> HorizonModels { get { return Children<HorizonModel>(); } }
        public int FaultModelCount { get { return FaultModels.Count(); } }
        public int HorizonModelCount { get { return HorizonModels.Count(); } }
        public FaultModel CreateFaultModel(string name, IndexedTriangleMesh mesh) { return new FaultModel(name, this, mesh); }
        public HorizonModel CreateHorizonModel(string name, IndexedTriangleMesh mesh) { return new HorizonModel(name, this, mesh); }
        public event EventHandler<DomainObjectCollectionChangeEventArgs<FaultModel>> FaultModelsChanged;
        public event EventHandler<DomainObjectCollectionChangeEventArgs<HorizonModel>> HorizonModelsChanged;
    }

    /// <summary>A framework's model of a fault or a horizon: its triangle meshes.</summary>
    public abstract class ModelRepresentation : ProjectObject
    {
        protected ModelRepresentation(string name, StructuralFramework parent, IndexedTriangleMesh mesh) : base(name, parent) { IndexedTriangleMeshes = new[] { mesh }; }
        public StructuralFramework StructuralFramework { get { return (StructuralFramework)ParentObject; } }
        public IEnumerable<IndexedTriangleMesh> IndexedTriangleMeshes { get; private set; }
    }

    public class FaultModel : ModelRepresentation
    {
        internal FaultModel(string name, StructuralFramework parent, IndexedTriangleMesh mesh) : base(name, parent, mesh) { }
    }

    public class HorizonModel : ModelRepresentation
    {
        internal HorizonModel(string name, StructuralFramework parent, IndexedTriangleMesh mesh) : base(name, parent, mesh) { }
    }
}

namespace Slb.Ocean.Petrel.DomainObject.Seismic
{
    public class FaultPatchSet : ProjectObject
    {
        private readonly List<FaultPatch> patches = new List<FaultPatch>();
        /// <summary>
        /// The domain is always elevation depth in this stub, with no way to set it. In Petrel a
        /// fault patch set can be in the time domain as well.
        /// </summary>
        internal FaultPatchSet(string name, ProjectObject parent) : base(name, parent) { Domain = Domain.ELEVATION_DEPTH; }
        public Domain Domain { get; private set; }
        public IEnumerable<FaultPatch> FaultPatches { get { return patches.ToArray(); } }
        public int FaultPatchCount { get { return patches.Count; } }
        public FaultPatch AddPatch(IndexedTriangleMesh mesh) { FaultPatch p = new FaultPatch(this, patches.Count, mesh); patches.Add(p); return p; }
    }
}
