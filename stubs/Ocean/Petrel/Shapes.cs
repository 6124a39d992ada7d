// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject.Shapes).
using System.Collections.Generic;
using Slb.Ocean.Geometry;

namespace Slb.Ocean.Petrel.DomainObject.Shapes
{
    public class PolylineSet : ProjectObject
    {
        internal PolylineSet(string name, ProjectObject parent) : base(name, parent) { Polylines = new List<Polyline3>(); }
        public IEnumerable<Polyline3> Polylines { get; set; }
    }
}
