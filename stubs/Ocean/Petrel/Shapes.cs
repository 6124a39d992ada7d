// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject.Shapes).
using System;
using System.Collections.Generic;
using System.Linq;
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
    public interface IFracturePatch
    {
        Point3 Center { get; }
        IIndexedTriangleMesh Mesh { get; }
    }

    /// <summary>A patch: a triangle mesh, or a disc made as a mesh of its corners.</summary>
    public class FracturePatch : IFracturePatch
    {
        internal FracturePatch(IIndexedTriangleMesh mesh) { Mesh = mesh; }
        public IIndexedTriangleMesh Mesh { get; private set; }
        public Point3 Center
        {
            get
            {
                Point3[] v = Mesh.Vertices;
                return v.Length == 0 ? Point3.Null : new Point3(v.Average(p => p.X), v.Average(p => p.Y), v.Average(p => p.Z));
            }
        }
    }

    public class FractureNetwork : ProjectObject
    {
        private readonly List<FracturePatch> patches = new List<FracturePatch>();

        internal FractureNetwork(string name, ModelCollection parent, Domain domain) : base(name, parent) { Domain = domain; }
        public Domain Domain { get; private set; }
        public ModelCollection ParentModelCollection { get { return (ModelCollection)ParentObject; } }
        public IEnumerable<FracturePatchProperty> Properties { get { return Children<FracturePatchProperty>(); } }
        public IEnumerable<DictionaryFracturePatchProperty> DictionaryProperties { get { return Children<DictionaryFracturePatchProperty>(); } }
        public int FracturePatchCount { get { return patches.Count; } }
        public IEnumerable<FracturePatch> FracturePatches { get { return patches.ToArray(); } }
        public void RemovePatchAt(int index) { patches.RemoveAt(index); }
        public FracturePatchProperty CreateProperty(Template template) { return new FracturePatchProperty(template, this); }

        public IFracturePatch CreateFracturePatch(IIndexedTriangleMesh mesh)
        {
            FracturePatch p = new FracturePatch(mesh);
            patches.Add(p);
            return p;
        }

        /// <summary>A square patch of that width about the centre, tilted by the dip towards the dip azimuth.</summary>
        public IFracturePatch CreateFracturePatch(Point3 center, Angle dipAzimuth, Angle dip, double aspect, double width, int sides)
        {
            double h = width / 2, v = h / (aspect == 0 || double.IsNaN(aspect) ? 1 : aspect);
            double ca = Math.Cos(dipAzimuth.Radians), sa = Math.Sin(dipAzimuth.Radians), cd = Math.Cos(dip.Radians), sd = Math.Sin(dip.Radians);
            Vector3 strike = new Vector3(ca, -sa, 0), down = new Vector3(sa * cd, ca * cd, -sd);
            Point3[] corners = new[] { -1, 1 }.SelectMany(a => new[] { -1, 1 }.Select(b => center + strike * (a * h) + down * (b * v))).ToArray();
            Direction3 normal = new Direction3(sa * sd, ca * sd, cd);
            return CreateFracturePatch(new IndexedTriangleMesh(new[] { new IndexedTriangle(0, 1, 2), new IndexedTriangle(1, 3, 2) }, corners, Enumerable.Repeat(normal, 4).ToArray()));
        }
    }

    public class FracturePatchPropertyValue
    {
        public float Value { get; set; }
    }

    public class FracturePatchProperty : ProjectObject
    {
        private readonly List<FracturePatchPropertyValue> values;

        internal FracturePatchProperty(Template template, FractureNetwork parent) : base(template.Name, parent)
        {
            Template = template;
            values = Enumerable.Range(0, parent.FracturePatchCount).Select(_ => new FracturePatchPropertyValue { Value = float.NaN }).ToList();
        }

        public Template Template { get; private set; }
        public FractureNetwork FractureNetwork { get { return (FractureNetwork)ParentObject; } }
        public int Count { get { return values.Count; } }
        public FracturePatchPropertyValue this[int patch] { get { return values[patch]; } }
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
