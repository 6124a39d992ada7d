// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject): the project, root of the
// tree of in-memory objects.
using System;
using System.Collections.Generic;
using Slb.Ocean.Coordinates;

namespace Slb.Ocean.Petrel.DomainObject
{
    public class Project : ProjectObject
    {
        internal Project(string name) : base(name, null)
        {
            ColorTables = new ColorTables.ColorTableCollection("Colors", this);
            WellKnownColorTables = new ColorTables.WellKnownColorTables(ColorTables);
        }

        internal Seismic.SeismicProject Seismic;
        internal ColorTables.ColorTableCollection ColorTables;
        internal Well.BoreholeCollection Boreholes;
        internal Well.LogVersionCollection LogVersions;
        internal ColorTables.WellKnownColorTables WellKnownColorTables;

        public Shapes.PolylineSet CreatePolylineSet(string name) { return new Shapes.PolylineSet(name, this); }

        public IEnumerable<Collection> Collections { get { return Children<Collection>(); } }
        public IEnumerable<ModelCollection> ModelCollections { get { return Children<ModelCollection>(); } }
        public event EventHandler<Slb.Ocean.Data.Hosting.DomainObjectCollectionChangeEventArgs<ModelCollection>> ModelCollectionsChanged;

        public Collection CreateCollection(string name) { return new Collection(name, this); }

        public IFractureNetworkAccess GetFractureNetworkAccess() { return new FractureNetworkAccess(this); }

        public ModelCollection CreateModelCollection(string name)
        {
            ModelCollection c = new ModelCollection(name, this);
            if (ModelCollectionsChanged != null)
                ModelCollectionsChanged(this, new Slb.Ocean.Data.Hosting.DomainObjectCollectionChangeEventArgs<ModelCollection>());
            return c;
        }

        public ICoordinateReferenceSystem GetCoordinateReferenceSystem() { return CoordinateReferenceSystem.Project; }
    }
}
