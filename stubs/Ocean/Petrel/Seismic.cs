// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject.Seismic): surveys, cubes with
// their lattice and traces, 2D lines and 3D (random) lines. It keeps what it is handed and computes
// only a lattice's corners and a cube's positions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Slb.Ocean.Basics;
using Slb.Ocean.Coordinates;
using Slb.Ocean.Core;
using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject.Shapes;

namespace Slb.Ocean.Petrel.DomainObject.Seismic
{
    public class SeismicRoot
    {
        private readonly Project project;
        private SeismicRoot(Project project) { this.project = project; }
        public static SeismicRoot Get(Project project) { return new SeismicRoot(project); }

        public bool HasSeismicProject { get { return project.Seismic != null; } }

        public SeismicProject SeismicProject
        {
            get { return project.Seismic ?? CreateSeismicProject(); }
        }

        public SeismicProject CreateSeismicProject() { return project.Seismic = new SeismicProject(project); }

        /// <summary>
        /// Always empty in this stub, even after SeismicProject.CreateInterpretationCollection,
        /// whereas Petrel lists the project's interpretation collections here.
        /// </summary>
        public IEnumerable<InterpretationCollection> InterpretationCollections { get { return new InterpretationCollection[0]; } }
        public IEnumerable<FaultPatchSet> FaultPatchSets { get { return project.ChildObjects.OfType<FaultPatchSet>(); } }
        public IEnumerable<FaultPatchSetCollection> FaultPatchSetCollections { get { return project.ChildObjects.OfType<FaultPatchSetCollection>(); } }
        public FaultPatchSet CreateFaultPatchSet(string name) { return new FaultPatchSet(name, project); }
        /// <summary>
        /// Never raised in this stub, unlike Petrel, which raises it when interpretation
        /// collections are added or removed.
        /// </summary>
        public event EventHandler<DomainObjectCollectionChangeEventArgs<InterpretationCollection>> InterpretationCollectionsChanged;
    }

    public class SeismicProject : ProjectObject
    {
        internal SeismicProject(Project project) : base("Seismic", project) { }
        public IEnumerable<SurveyCollection> SurveyCollections { get { return Children<SurveyCollection>(); } }
        public IEnumerable<SeismicCollection> SeismicCollections { get { return Children<SeismicCollection>(); } }
        public IEnumerable<InterpretationCollection> InterpretationCollections { get { return Children<InterpretationCollection>(); } }
        /// <summary>
        /// None of these events is raised in this stub, even when CreateSurveyCollection or
        /// CreateInterpretationCollection adds a child, whereas Petrel raises them on such changes.
        /// </summary>
        public event EventHandler<DomainObjectCollectionChangeEventArgs<SurveyCollection>> SurveyCollectionsChanged;
        public event EventHandler<DomainObjectCollectionChangeEventArgs<SeismicCollection>> SeismicCollectionsChanged;
        public SurveyCollection CreateSurveyCollection(string name) { return new SurveyCollection(name, this); }
        public InterpretationCollection CreateInterpretationCollection(string name) { return new InterpretationCollection(name, this); }
        public event EventHandler<DomainObjectCollectionChangeEventArgs<InterpretationCollection>> InterpretationCollectionsChanged;
    }

    public class SurveyCollection : ProjectObject
    {
        internal SurveyCollection(string name, ProjectObject parent) : base(name, parent) { }
        public IEnumerable<SeismicCollection> SeismicCollections { get { return Children<SeismicCollection>(); } }
        public IEnumerable<SurveyCollection> SurveyCollections { get { return Children<SurveyCollection>(); } }
        public event EventHandler<DomainObjectCollectionChangeEventArgs<SurveyCollection>> SurveyCollectionsChanged;
        public event EventHandler<DomainObjectCollectionChangeEventArgs<SeismicCollection>> SeismicCollectionsChanged;
        public SurveyCollection CreateSurveyCollection(string name) { return new SurveyCollection(name, this); }
        public SeismicCollection CreateSeismicCollection(string name) { return new SeismicCollection(name, this); }
    }

    /// <summary>The survey: its geometry is that of its first cube.</summary>
    public class SeismicCollection : ProjectObject
    {
        internal SeismicCollection(string name, ProjectObject parent) : base(name, parent) { }

        public IEnumerable<SeismicCube> SeismicCubes { get { return Children<SeismicCube>(); } }
        public IEnumerable<SeismicCollection> SeismicCollections { get { return Children<SeismicCollection>(); } }
        /// <summary>The survey or collection the collection is in, null at the top of the project.</summary>
        public object ParentCollection { get { return ParentObject is SeismicProject ? null : ParentObject; } }
        public int SeismicCubeCount { get { return new List<SeismicCube>(SeismicCubes).Count; } }
        public IEnumerable<SeismicLine2DCollection> SeismicLine2DCollections { get { return Children<SeismicLine2DCollection>(); } }
        public int SeismicLine2DCollectionCount { get { return new List<SeismicLine2DCollection>(SeismicLine2DCollections).Count; } }
        /// <summary>What the collection holds: cubes or 2D lines; null while it holds neither.</summary>
        public Type MemberType { get { return SeismicCubeCount > 0 ? typeof(SeismicCube) : (SeismicLine2DCollectionCount > 0 ? typeof(SeismicLine2DCollection) : null); } }
        public event EventHandler<DomainObjectCollectionChangeEventArgs<SeismicCollection>> SeismicCollectionsChanged;
        public event EventHandler<DomainObjectCollectionChangeEventArgs<SeismicCube>> SeismicCubesChanged;
        public event EventHandler<DomainObjectCollectionChangeEventArgs<SeismicLine2DCollection>> SeismicLine2DCollectionsChanged;

        public SpatialLattice SpatialLattice
        {
            get
            {
                foreach (SeismicCube c in SeismicCubes)
                    return c.SpatialLattice;
                return null;
            }
        }

        public bool CanCreateSeismicCube(Index3 size, Point3 origin, Vector3 iStep, Vector3 jStep, Vector3 kStep, Index2 annotationOrigin, Index2 annotationStep)
        {
            return size.I > 0 && size.J > 0 && size.K > 0 && iStep.Magnitude > 0 && jStep.Magnitude > 0 && annotationStep.I != 0 && annotationStep.J != 0;
        }

        public SeismicCube CreateSeismicCube(Index3 size, Point3 origin, Vector3 iStep, Vector3 jStep, Vector3 kStep, Index2 annotationOrigin, Index2 annotationStep,
            Type storage, Domain domain, Template template, Range1<double> clipRange)
        {
            return new SeismicCube(this, size, origin, iStep, jStep, kStep, annotationOrigin, annotationStep, storage, domain, template);
        }

        public SeismicLine2DCollection CreateSeismicLine2DCollection(string name, Polyline2 trace, float[] shotPoints, float[] attributes, Index2 size,
            double firstZ, double zStep, Type storage, Domain domain, Template template, Range1<double> clipRange)
        {
            SeismicLine2DCollection coll = new SeismicLine2DCollection(name, this, domain, template);
            new SeismicLine2D(name, coll, new List<Point2>(trace).ToArray(), shotPoints, size.J, firstZ, zStep, storage);
            return coll;
        }
    }

    /// <summary>A lattice: I and J steps from an origin, with annotations (inline, crossline).</summary>
    public class LatticeInfo
    {
        private readonly Point3 origin;
        private readonly Vector3 iStep, jStep;
        private readonly Index3 size;
        private readonly Index2 annotationOrigin, annotationStep;

        internal LatticeInfo(Point3 origin, Vector3 iStep, Vector3 jStep, Index3 size, Index2 annotationOrigin, Index2 annotationStep)
        {
            this.origin = origin; this.iStep = iStep; this.jStep = jStep; this.size = size;
            this.annotationOrigin = annotationOrigin; this.annotationStep = annotationStep;
        }

        internal Point2 World(double i, double j)
        {
            return new Point2(origin.X + i * iStep.X + j * jStep.X, origin.Y + i * iStep.Y + j * jStep.Y);
        }

        /// <summary>Corners 0 to 3 go (0,0), (last I,0), (last I,last J), (0,last J).</summary>
        internal Index2 CornerIndex(int corner)
        {
            return new Index2(corner == 1 || corner == 2 ? size.I - 1 : 0, corner >= 2 ? size.J - 1 : 0);
        }

        internal IndexDouble3 IndexAtAnnotation(IndexDouble3 annotation)
        {
            return new IndexDouble3((annotation.I - annotationOrigin.I) / annotationStep.I, (annotation.J - annotationOrigin.J) / annotationStep.J, annotation.K);
        }

        public ArraysPart Arrays { get { return new ArraysPart(this); } }
        public CornersPart Corners { get { return new CornersPart(this); } }
        public SinglePart Single { get { return new SinglePart(this); } }
        public OperationsPart Operations { get { return new OperationsPart(this); } }

        public class ArraysPart
        {
            private readonly LatticeInfo l;
            internal ArraysPart(LatticeInfo l) { this.l = l; }

            public Point2[] GetAnnotationArray()
            {
                Point2[] corners = new Point2[4];
                for (int c = 0; c < 4; c++)
                {
                    Index2 ix = l.CornerIndex(c);
                    corners[c] = new Point2(l.annotationOrigin.I + ix.I * l.annotationStep.I, l.annotationOrigin.J + ix.J * l.annotationStep.J);
                }
                return corners;
            }
        }

        public class CornersPart
        {
            private readonly LatticeInfo l;
            internal CornersPart(LatticeInfo l) { this.l = l; }
            public Point2 World(int corner) { Index2 ix = l.CornerIndex(corner); return l.World(ix.I, ix.J); }
        }

        public class SinglePart
        {
            private readonly LatticeInfo l;
            internal SinglePart(LatticeInfo l) { this.l = l; }
            public Point2 SpacingAnnotation { get { return new Point2(l.annotationStep.I, l.annotationStep.J); } }
            public double SpacingI { get { return l.iStep.Magnitude; } }
            public double SpacingJ { get { return l.jStep.Magnitude; } }
        }

        public class OperationsPart
        {
            private readonly LatticeInfo l;
            internal OperationsPart(LatticeInfo l) { this.l = l; }

            public void AnnotToWorld(double[] x, double[] y)
            {
                for (int n = 0; n < x.Length; n++)
                {
                    IndexDouble3 ix = l.IndexAtAnnotation(new IndexDouble3(x[n], y[n], 0));
                    Point2 p = l.World(ix.I, ix.J);
                    x[n] = p.X;
                    y[n] = p.Y;
                }
            }
        }
    }

    public class SpatialLattice
    {
        internal SpatialLattice(LatticeInfo lattice) { OriginalLattice = lattice; }
        public LatticeInfo OriginalLattice { get; private set; }
        public ICoordinateReferenceSystem OriginalCRS { get { return PetrelProject.PrimaryProject.GetCoordinateReferenceSystem(); } }
    }

    public interface ITrace
    {
        int I { get; }
        int J { get; }
        int Length { get; }
        float this[int k] { get; set; }
    }

    internal class Trace : ITrace
    {
        private readonly float[] samples;
        public Trace(int i, int j, float[] samples) { I = i; J = j; this.samples = samples; }
        public int I { get; private set; }
        public int J { get; private set; }
        public int Length { get { return samples.Length; } }
        public float this[int k] { get { return samples[k]; } set { samples[k] = value; } }
    }

    public class SeismicCube : ProjectObject
    {
        private readonly LatticeInfo lattice;
        private readonly Point3 origin;
        private readonly Vector3 iStep, jStep, kStep;
        private readonly Dictionary<long, float[]> samples = new Dictionary<long, float[]>();

        internal SeismicCube(SeismicCollection coll, Index3 size, Point3 origin, Vector3 iStep, Vector3 jStep, Vector3 kStep,
            Index2 annotationOrigin, Index2 annotationStep, Type storage, Domain domain, Template template)
            : base("", coll)
        {
            NumSamplesIJK = size;
            this.origin = origin; this.iStep = iStep; this.jStep = jStep; this.kStep = kStep;
            lattice = new LatticeInfo(origin, iStep, jStep, size, annotationOrigin, annotationStep);
            StorageType = storage;
            Domain = domain;
            Template = template;
        }

        public Index3 NumSamplesIJK { get; private set; }
        /// <summary>
        /// Fixed true in this stub, whereas Petrel reports false when the cube's stored data cannot
        /// be used.
        /// </summary>
        public bool IsStorageGood { get { return true; } }
        public SeismicCube ParentSeismicCube { get { return ParentObject as SeismicCube; } }
        public IEnumerable<SeismicCube> SeismicCubes { get { return Children<SeismicCube>(); } }
        public int SeismicCubeCount { get { return new List<SeismicCube>(SeismicCubes).Count; } }
        public IEnumerable<SeismicLine3D> SeismicLine3Ds { get { return Children<SeismicLine3D>(); } }
        public event EventHandler<DomainObjectCollectionChangeEventArgs<SeismicCube>> SeismicCubesChanged;
        public Type StorageType { get; private set; }
        public Domain Domain { get; private set; }
        public Template Template { get; private set; }
        public Range1<double> ActualRange { get; set; }
        public SeismicCollection SeismicCollection { get { return (SeismicCollection)ParentObject; } }
        public SpatialLattice SpatialLattice { get { return new SpatialLattice(lattice); } }

        /// <summary>The K step points down its domain; its size is given as positive.</summary>
        public Vector3 SampleSpacingIJK { get { return new Vector3(iStep.Magnitude, jStep.Magnitude, -kStep.Z); } }

        public Point3 PositionAtIndex(IndexDouble3 ix)
        {
            Point2 p = lattice.World(ix.I, ix.J);
            return new Point3(p.X, p.Y, origin.Z + ix.K * kStep.Z);
        }

        public IndexDouble3 IndexAtAnnotation(IndexDouble3 annotation) { return lattice.IndexAtAnnotation(annotation); }

        public IEnumerable<ITrace> Traces
        {
            get
            {
                for (int i = 0; i < NumSamplesIJK.I; i++)
                    for (int j = 0; j < NumSamplesIJK.J; j++)
                        yield return GetTrace(i, j);
            }
        }

        /// <summary>A trace's samples are made when it is first reached.</summary>
        public ITrace GetTrace(int i, int j)
        {
            long key = (long)i * NumSamplesIJK.J + j;
            if (!samples.ContainsKey(key))
                samples[key] = new float[NumSamplesIJK.K];
            return new Trace(i, j, samples[key]);
        }
    }

    public class SeismicLine2DCollection : ProjectObject, IEnumerable<SeismicLine2D>
    {
        internal SeismicLine2DCollection(string name, ProjectObject parent, Domain domain, Template template) : base(name, parent)
        {
            Domain = domain;
            Template = template;
        }

        public Domain Domain { get; private set; }
        public Template Template { get; private set; }
        public Range1<double> ActualRange { get; set; }
        public SeismicCollection SeismicCollection { get { return (SeismicCollection)ParentObject; } }
        public SeismicLine2DCollection ParentSeismicLine2DCollection { get { return ParentObject as SeismicLine2DCollection; } }
        public IEnumerable<SeismicLine2DCollection> SeismicLine2DCollections { get { return Children<SeismicLine2DCollection>(); } }
        public int SeismicLine2DCount { get { return new List<SeismicLine2D>(this).Count; } }
        /// <summary>
        /// Fixed true in this stub, as for cubes, whereas Petrel reports false when the lines'
        /// stored data cannot be used.
        /// </summary>
        public bool IsStorageGood { get { return true; } }
        public IEnumerator<SeismicLine2D> GetEnumerator() { return Children<SeismicLine2D>().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SeismicLine2D : ProjectObject
    {
        private readonly Point2[] positions;
        private readonly float[] shotPoints;
        private readonly double firstZ, zStep;
        private readonly float[][] samples;

        internal SeismicLine2D(string name, SeismicLine2DCollection coll, Point2[] positions, float[] shotPoints, int numSamples, double firstZ, double zStep, Type storage)
            : base(name, coll)
        {
            this.positions = positions;
            this.shotPoints = shotPoints;
            this.firstZ = firstZ;
            this.zStep = zStep;
            StorageType = storage;
            samples = new float[positions.Length][];
            for (int t = 0; t < positions.Length; t++)
                samples[t] = new float[numSamples];
        }

        public Type StorageType { get; private set; }
        public LineGeometry LineGeometry { get { return geometry ?? (geometry = new LineGeometry(this)); } }
        private LineGeometry geometry;
        public SeismicLine2DCollection SeismicLine2DCollection { get { return (SeismicLine2DCollection)ParentObject; } }
        public int TraceCount { get { return positions.Length; } }

        /// <summary>I counts the traces and J the samples of a trace.</summary>
        public Index2 NumSamplesJK { get { return new Index2(positions.Length, positions.Length == 0 ? 0 : samples[0].Length); } }

        public Point2 TracePositionAtIndex(double trace) { return positions[(int)trace]; }
        public double GetShotPoint(int trace) { return shotPoints == null ? trace : shotPoints[trace]; }

        /// <summary>Z goes down the line's domain from the first sample, by the sample step.</summary>
        public Point3 PositionAtIndex(IndexDouble2 ix)
        {
            Point2 p = positions[(int)ix.I];
            return new Point3(p.X, p.Y, firstZ - ix.J * zStep);
        }

        /// <summary>A trace's I is 0 and its J is its index along the line.</summary>
        public IEnumerable<ITrace> Traces
        {
            get
            {
                for (int t = 0; t < samples.Length; t++)
                    yield return new Trace(0, t, samples[t]);
            }
        }
    }

    public class SeismicLine3D : ProjectObject
    {
        internal SeismicLine3D(string name, SeismicCube cube, List<Index2> traces) : base(name, cube)
        {
            SeismicCube = cube;
            TraceView = new TraceViewPart(cube, traces);
        }

        public SeismicCube SeismicCube { get; private set; }
        public TraceViewPart TraceView { get; private set; }

        public class TraceViewPart
        {
            private readonly SeismicCube cube;
            private readonly List<Index2> traces;
            internal TraceViewPart(SeismicCube cube, List<Index2> traces) { this.cube = cube; this.traces = traces; }
            public int TraceCount { get { return traces.Count; } }
            public bool IsValid { get { return traces.Count > 0; } }
            public IEnumerable<ITrace> Traces { get { foreach (Index2 t in traces) yield return cube.GetTrace(t.I, t.J); } }
        }
    }

    public interface ISeismicIntersectionFactory
    {
        SeismicLine3D CreateIntersection(string name, SeismicCube cube, PolylineSet path);
    }

    /// <summary>Makes a random line of the cube's traces nearest to each node of the path.</summary>
    internal class SeismicIntersectionFactory : ISeismicIntersectionFactory
    {
        public SeismicLine3D CreateIntersection(string name, SeismicCube cube, PolylineSet path)
        {
            List<Index2> traces = new List<Index2>();
            foreach (Polyline3 line in path.Polylines)
                foreach (Point3 p in line)
                {
                    Index2 best = new Index2(0, 0);
                    double bestDist = double.MaxValue;
                    foreach (ITrace t in cube.Traces)
                    {
                        Point3 q = cube.PositionAtIndex(new IndexDouble3(t.I, t.J, 0));
                        double d = (q.X - p.X) * (q.X - p.X) + (q.Y - p.Y) * (q.Y - p.Y);
                        if (d < bestDist) { bestDist = d; best = new Index2(t.I, t.J); }
                    }
                    traces.Add(best);
                }
            return new SeismicLine3D(name, cube, traces);
        }
    }
}
