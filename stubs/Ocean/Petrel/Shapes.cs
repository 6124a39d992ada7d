// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject.Shapes): point sets, polyline
// sets, surfaces and triangle meshes with their properties, fracture networks.
using System;
using System.Collections.Generic;
using System.Linq;
using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;

namespace Slb.Ocean.Petrel.DomainObject.Shapes
{
    public enum PolylineType { Other, FaultSticks, Contours }

    public class PolylineSet : ProjectObject
    {
        internal PolylineSet(string name, ProjectObject parent) : base(name, parent) { Polylines = new List<IPolyline3>(); Domain = Domain.ELEVATION_DEPTH; }
        public IEnumerable<IPolyline3> Polylines { get; set; }
        public IEnumerable<Point3> Points { get { return Polylines.SelectMany(p => p).ToArray(); } }
        public Collection ParentCollection { get { return ParentObject as Collection; } }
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

    /// <summary>A surface in a folder, with its properties.</summary>
    public abstract class Surface : ProjectObject
    {
        protected Surface(string name, Collection parent, Domain domain) : base(name, parent) { Domain = domain; }
        public Collection Collection { get { return ParentObject as Collection; } }
        public Domain Domain { get; private set; }
        public abstract IEnumerable<Point3> Points { get; }
        public IEnumerable<SurfaceProperty> Properties { get { return Children<SurfaceProperty>(); } }
        public SurfaceProperty CreateProperty(Template template) { return new SurfaceProperty(template, this); }
    }

    /// <summary>Heights on a regular grid of nodes; NaN where a node is undefined.</summary>
    public class RegularHeightFieldSurface : Surface
    {
        private readonly Point2 origin;
        private readonly double spacingI, spacingJ;
        private readonly double[,] heights;

        internal RegularHeightFieldSurface(string name, Collection parent, Domain domain, Point2 origin, double spacingI, double spacingJ, Index2 size)
            : base(name, parent, domain)
        {
            this.origin = origin; this.spacingI = spacingI; this.spacingJ = spacingJ;
            heights = new double[size.I, size.J];
        }

        public Index2 NumNodesIJ { get { return new Index2(heights.GetLength(0), heights.GetLength(1)); } }
        public double this[int i, int j] { get { return heights[i, j]; } set { heights[i, j] = value; } }

        /// <summary>The defined nodes, J within I.</summary>
        public override IEnumerable<Point3> Points
        {
            get
            {
                for (int i = 0; i < heights.GetLength(0); i++)
                    for (int j = 0; j < heights.GetLength(1); j++)
                        if (!double.IsNaN(heights[i, j]))
                            yield return new Point3(origin.X + i * spacingI, origin.Y + j * spacingJ, heights[i, j]);
            }
        }
    }

    /// <summary>Nodes anywhere on a grid of indices.</summary>
    public class StructuredSurface : Surface
    {
        private readonly Point3[,] nodes;
        internal StructuredSurface(string name, Collection parent, Domain domain, Point3[,] nodes) : base(name, parent, domain) { this.nodes = nodes; }
        public Point3 PositionAtIndex(Index2 index) { return nodes[index.I, index.J]; }
        public override IEnumerable<Point3> Points { get { return nodes.Cast<Point3>().Where(p => p != Point3.Null).ToArray(); } }
    }

    public class SurfacePropertySample
    {
        public SurfacePropertySample(int i, int j, double value) { I = i; J = j; Value = value; }
        public int I { get; private set; }
        public int J { get; private set; }
        public double Value { get; private set; }
    }

    public class SurfaceProperty : ProjectObject
    {
        internal SurfaceProperty(Template template, Surface parent) : base(template.Name, parent) { Template = template; Samples = new SurfacePropertySample[0]; }
        public Template Template { get; private set; }
        public bool IsGeometryProperty { get { return false; } }
        public IEnumerable<SurfacePropertySample> Samples { get; set; }
    }

    public class PointSet : ProjectObject
    {
        internal PointSet(string name, ProjectObject parent) : base(name, parent) { Points = new Point3Set(new Point3[0]); Domain = Domain.ELEVATION_DEPTH; }
        public Point3Set Points { get; set; }
        public Collection ParentCollection { get { return ParentObject as Collection; } }
        public Domain Domain { get; set; }
        public IEnumerable<PointProperty> Properties { get { return Children<PointProperty>(); } }
        public PointProperty CreateProperty(Template template) { return new PointProperty(template, this); }
    }

    /// <summary>A value at a point of a point set or of a fault's sticks.</summary>
    public class PointPropertyRecord
    {
        public PointPropertyRecord(Point3 geometry, double value) { Geometry = geometry; Value = value; }
        public Point3 Geometry { get; private set; }
        public double Value { get; private set; }
    }

    /// <summary>A value for each point of a point set, in point order.</summary>
    public class PointProperty : ProjectObject
    {
        internal PointProperty(Template template, PointSet parent) : base(template.Name, parent) { Template = template; Records = new PointPropertyRecord[0]; }
        public Template Template { get; private set; }
        public bool IsGeometryProperty { get { return false; } }
        public IEnumerable<PointPropertyRecord> Records { get; set; }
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
        public IndexedTriangleMesh IndexedTriangleMesh { get { return new IndexedTriangleMesh(Mesh.Triangles, Mesh.Vertices, Mesh.Normals); } }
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
        public IEnumerable<Point3> Points { get { return IndexedTriangleMeshes.SelectMany(m => m.Vertices).ToArray(); } }
        public Collection ParentCollection { get { return ParentObject as Collection; } }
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
