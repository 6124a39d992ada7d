// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject.Shapes).
using System.Collections.Generic;
using Slb.Ocean.Geometry;

namespace Slb.Ocean.Petrel.DomainObject.Shapes
{
    public enum PolylineType { Other, FaultSticks, Contours }

    public class PolylineSet : ProjectObject
    {
        internal PolylineSet(string name, ProjectObject parent) : base(name, parent) { Polylines = new List<IPolyline3>(); Domain = Domain.ELEVATION_DEPTH; }
        public IEnumerable<IPolyline3> Polylines { get; set; }
        public Domain Domain { get; set; }
        public PolylineType Type { get; set; }
    }

    /// <summary>The points of a point set.</summary>
    public class Point3Set : IEnumerable<Point3>
    {
        private readonly List<Point3> points;
        public Point3Set(IEnumerable<Point3> points) { this.points = new List<Point3>(points); }
        public int Count { get { return points.Count; } }
        public IEnumerator<Point3> GetEnumerator() { return points.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class PointSet : ProjectObject
    {
        internal PointSet(string name, ProjectObject parent) : base(name, parent) { Points = new Point3Set(new Point3[0]); Domain = Domain.ELEVATION_DEPTH; }
        public Point3Set Points { get; set; }
        public Domain Domain { get; set; }
    }
}

namespace Slb.Ocean.Petrel.DomainObject.Shapes
{
    public class FractureNetwork : ProjectObject
    {
        internal FractureNetwork(string name, ModelCollection parent, Domain domain) : base(name, parent) { Domain = domain; }
        public Domain Domain { get; private set; }
        public ModelCollection ParentModelCollection { get { return (ModelCollection)ParentObject; } }
        public IEnumerable<FracturePatchProperty> Properties { get { return Children<FracturePatchProperty>(); } }
        public IEnumerable<DictionaryFracturePatchProperty> DictionaryProperties { get { return Children<DictionaryFracturePatchProperty>(); } }
        public FracturePatchProperty CreateProperty(string name) { return new FracturePatchProperty(name, this); }
        public DictionaryFracturePatchProperty CreateDictionaryProperty(string name) { return new DictionaryFracturePatchProperty(name, this); }
    }

    public class FracturePatchProperty : ProjectObject
    {
        internal FracturePatchProperty(string name, FractureNetwork parent) : base(name, parent) { }
        public FractureNetwork FractureNetwork { get { return (FractureNetwork)ParentObject; } }
    }

    public class DictionaryFracturePatchProperty : ProjectObject
    {
        internal DictionaryFracturePatchProperty(string name, FractureNetwork parent) : base(name, parent) { }
        public FractureNetwork FractureNetwork { get { return (FractureNetwork)ParentObject; } }
    }

    public class TriangleMesh : ProjectObject
    {
        internal TriangleMesh(string name, ProjectObject parent, Domain domain) : base(name, parent) { Domain = domain; IndexedTriangleMeshes = new IIndexedTriangleMesh[0]; }
        public Domain Domain { get; private set; }
        public IIndexedTriangleMesh[] IndexedTriangleMeshes { get; set; }
    }

    public class DomainObjectExtensionRoot
    {
        private static readonly DomainObjectExtensionRoot instance = new DomainObjectExtensionRoot();
        public static DomainObjectExtensionRoot GetInstance() { return instance; }

        public TriangleMesh CreateTriangleMesh(string name, Domain domain, Collection parent, string kind, string description)
        {
            return new TriangleMesh(name, parent, domain);
        }
    }
}
