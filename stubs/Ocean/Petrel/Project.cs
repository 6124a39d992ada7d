// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject): the project, root of the
// tree of in-memory objects.
using System;
using System.Collections.Generic;
using Slb.Ocean.Coordinates;

namespace Slb.Ocean.Petrel.DomainObject
{
    public class Project : ProjectObject
    {
        internal Project(string name) : base(name, null) { }

        internal Seismic.SeismicProject Seismic;

        public Shapes.PolylineSet CreatePolylineSet(string name) { return new Shapes.PolylineSet(name, this); }

        public ICoordinateReferenceSystem GetCoordinateReferenceSystem() { return CoordinateReferenceSystem.Project; }
    }
}
