// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject.Well): borehole folders,
// boreholes and their settings, and marker collections with their surfaces.
using System;
using System.Collections.Generic;

namespace Slb.Ocean.Petrel.DomainObject.Well
{
    public class WellRoot
    {
        private readonly Project project;
        private WellRoot(Project project) { this.project = project; }
        public static WellRoot Get(Project project) { return new WellRoot(project); }

        public bool HasBoreholeCollection { get { return project.Boreholes != null; } }
        public BoreholeCollection BoreholeCollection { get { return project.Boreholes; } }
        public BoreholeCollection CreateBoreholeCollection() { return project.Boreholes = new BoreholeCollection("Wells", project); }
        public IEnumerable<MarkerCollection> MarkerCollections { get { foreach (ProjectObject o in project.ChildObjects) if (o is MarkerCollection) yield return (MarkerCollection)o; } }
        public MarkerCollection CreateMarkerCollection(string name) { return new MarkerCollection(name, project); }
    }

    public class BoreholeCollection : ProjectObject
    {
        internal BoreholeCollection(string name, ProjectObject parent) : base(name, parent) { }
        public IEnumerable<BoreholeCollection> BoreholeCollections { get { return Children<BoreholeCollection>(); } }
        public IEnumerable<Borehole> Boreholes { get { return Children<Borehole>(); } }
        public BoreholeCollection CreateBoreholeCollection(string name) { return new BoreholeCollection(name, this); }
        public Borehole CreateBorehole(string name) { return new Borehole(name, this); }
    }

    public class WellSymbolDescription
    {
        public WellSymbolDescription(int id, string name) { Id = id; Name = name; }
        public int Id { get; private set; }
        public string Name { get; private set; }
    }

    public interface IBoreholeSettings
    {
        WellSymbolDescription WellSymbol { get; set; }
    }

    public interface IBoreholeSettingsFactory
    {
        IBoreholeSettings GetBoreholeSettings(Borehole borehole);
    }

    public class Borehole : ProjectObject, IBoreholeSettings
    {
        internal Borehole(string name, ProjectObject parent) : base(name, parent) { }
        WellSymbolDescription IBoreholeSettings.WellSymbol { get; set; }
    }

    public class MarkerCollection : ProjectObject
    {
        internal MarkerCollection(string name, ProjectObject parent) : base(name, parent) { }
        public IEnumerable<Horizon> AllHorizons { get { return Children<Horizon>(); } }
        public IEnumerable<Fault> Faults { get { return Children<Fault>(); } }
        public IEnumerable<Interface> Interfaces { get { return Children<Interface>(); } }
    }

    public abstract class Surface : ProjectObject
    {
        internal Surface(string name, MarkerCollection parent) : base(name, parent) { }
    }

    public class Horizon : Surface
    {
        internal Horizon(string name, MarkerCollection parent) : base(name, parent) { }
    }

    public class Fault : Surface
    {
        internal Fault(string name, MarkerCollection parent) : base(name, parent) { }
    }

    public class Interface : Surface
    {
        internal Interface(string name, MarkerCollection parent) : base(name, parent) { }
    }
}
