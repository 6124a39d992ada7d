// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject.Seismic): interpretation
// folders with horizon and fault interpretations, their samples on surveys and 2D lines, and their
// properties.
using System;
using System.Collections.Generic;
using System.Linq;
using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;

namespace Slb.Ocean.Petrel.DomainObject.Seismic
{
    public class InterpretationCollection : ProjectObject
    {
        internal InterpretationCollection(string name, ProjectObject parent) : base(name, parent) { }
        public IEnumerable<InterpretationCollection> InterpretationCollections { get { return Children<InterpretationCollection>(); } }
        public InterpretationCollection ParentCollection { get { return ParentObject as InterpretationCollection; } }
        public IEnumerable<HorizonInterpretation> HorizonInterpretations { get { return Children<HorizonInterpretation>(); } }
        public IEnumerable<FaultInterpretation> FaultInterpretations { get { return Children<FaultInterpretation>(); } }
        /// <summary>
        /// Creating children needs no transaction here. In Petrel, creating or changing domain
        /// objects throws unless they are locked in a transaction first.
        /// </summary>
        public InterpretationCollection CreateInterpretationCollection(string name) { return new InterpretationCollection(name, this); }
        public HorizonInterpretation CreateHorizonInterpretation(string name, Domain domain) { return new HorizonInterpretation(name, this, domain); }
        public FaultInterpretation CreateFaultInterpretation(string name, Domain domain) { return new FaultInterpretation(name, this, domain); }
        /// <summary>
        /// None of these Changed events is ever raised in this stub. In Petrel they are raised when
        /// folders or interpretations are added to or removed from the collection.
        /// </summary>
        public event EventHandler<Slb.Ocean.Data.Hosting.DomainObjectCollectionChangeEventArgs<InterpretationCollection>> InterpretationCollectionsChanged;
        public event EventHandler<Slb.Ocean.Data.Hosting.DomainObjectCollectionChangeEventArgs<FaultInterpretation>> FaultInterpretationsChanged;
        public event EventHandler<Slb.Ocean.Data.Hosting.DomainObjectCollectionChangeEventArgs<HorizonInterpretation>> HorizonInterpretationsChanged;
    }

    public class HorizonInterpretation : ProjectObject
    {
        internal HorizonInterpretation(string name, ProjectObject parent, Domain domain) : base(name, parent) { Domain = domain; }
        public Domain Domain { get; private set; }
        public InterpretationCollection InterpretationCollection { get { return ParentObject as InterpretationCollection; } }
        public IEnumerable<HorizonInterpretation3D> HorizonInterpretation3Ds { get { return Children<HorizonInterpretation3D>(); } }
        public IEnumerable<HorizonInterpretation2D> HorizonInterpretation2Ds { get { return Children<HorizonInterpretation2D>(); } }

        public HorizonInterpretation3D GetHorizonInterpretation3D(SeismicCollection survey)
        {
            return HorizonInterpretation3Ds.FirstOrDefault(h => h.SeismicCollection == survey) ?? HorizonInterpretation3D.NullObject;
        }

        public HorizonInterpretation2D GetHorizonInterpretation2D(SeismicCollection survey)
        {
            return HorizonInterpretation2Ds.FirstOrDefault(h => h.SeismicCollection == survey) ?? HorizonInterpretation2D.NullObject;
        }

        public HorizonInterpretation3D CreateHorizonInterpretation3D(SeismicCollection survey) { return new HorizonInterpretation3D(Name, this, survey); }
        public event EventHandler<Slb.Ocean.Data.Hosting.DomainObjectCollectionChangeEventArgs<HorizonInterpretation3D>> HorizonInterpretation3DsChanged;
        public event EventHandler<Slb.Ocean.Data.Hosting.DomainObjectCollectionChangeEventArgs<HorizonInterpretation2D>> HorizonInterpretation2DsChanged;
        public HorizonInterpretation2D CreateHorizonInterpretation2D(SeismicCollection survey) { return new HorizonInterpretation2D(Name, this, survey); }
    }

    public class HorizonInterpretation3DSample
    {
        public HorizonInterpretation3DSample(int i, int j, double value) { I = i; J = j; Value = value; }
        public int I { get; private set; }
        public int J { get; private set; }
        public double Value { get; private set; }
    }

    public class HorizonProperty3DSample : HorizonInterpretation3DSample
    {
        public HorizonProperty3DSample(int i, int j, double value) : base(i, j, value) { }
    }

    /// <summary>A horizon on a survey: values at lattice indices.</summary>
    public class HorizonInterpretation3D : ProjectObject
    {
        public static readonly HorizonInterpretation3D NullObject = new HorizonInterpretation3D("", null, null);
        private List<HorizonInterpretation3DSample> samples = new List<HorizonInterpretation3DSample>();

        internal HorizonInterpretation3D(string name, HorizonInterpretation parent, SeismicCollection survey) : base(name, parent) { SeismicCollection = survey; }
        public SeismicCollection SeismicCollection { get; private set; }
        public HorizonInterpretation HorizonInterpretation { get { return (HorizonInterpretation)ParentObject; } }
        /// <summary>
        /// The setter copies the given samples with no transaction or lock check. Petrel requires
        /// the object to be locked in a transaction before its samples are changed.
        /// </summary>
        public IEnumerable<HorizonInterpretation3DSample> Samples { get { return samples.ToArray(); } set { samples = new List<HorizonInterpretation3DSample>(value); } }
        public int SampleCount { get { return samples.Count; } }
        public void RemoveSamples() { samples.Clear(); }
        public IEnumerable<HorizonProperty3D> HorizonProperty3Ds { get { return Children<HorizonProperty3D>(); } }
        public HorizonProperty3D CreateProperty(Template template) { return new HorizonProperty3D(template, this); }

        /// <summary>The survey position of a lattice index.</summary>
        public Point2 PositionAtIndex(IndexDouble2 index) { return SeismicCollection.SpatialLattice.OriginalLattice.World(index.I, index.J); }
    }

    public class HorizonProperty3D : ProjectObject
    {
        private List<HorizonProperty3DSample> samples = new List<HorizonProperty3DSample>();
        internal HorizonProperty3D(Template template, HorizonInterpretation3D parent) : base(template.Name, parent) { Template = template; }
        public Template Template { get; private set; }
        public IEnumerable<HorizonProperty3DSample> Samples { get { return samples.ToArray(); } set { samples = new List<HorizonProperty3DSample>(value); } }
        public IEnumerable<HorizonProperty3DSample> AllSamples { get { return Samples; } }
        public int SampleCount { get { return samples.Count; } }
        public void RemoveSamples() { samples.Clear(); }
        /// <summary>
        /// In this stub this is always false, because the only properties made here come from
        /// CreateProperty with a template. In Petrel a horizon's property list also includes its
        /// geometry property, for which this is true.
        /// </summary>
        public bool IsGeometryProperty { get { return false; } }

        /// <summary>The value at a lattice index, NaN where there is none.</summary>
        public double this[int i, int j] { get { HorizonProperty3DSample s = samples.FirstOrDefault(x => x.I == i && x.J == j); return s == null ? double.NaN : s.Value; } }
    }

    public class HorizonInterpretation2DSample
    {
        public HorizonInterpretation2DSample(int trace, double value) { TraceIndex = trace; Value = value; }
        public int TraceIndex { get; private set; }
        public double Value { get; private set; }
    }

    public class HorizonProperty2DSample : HorizonInterpretation2DSample
    {
        public HorizonProperty2DSample(int trace, double value) : base(trace, value) { }
        public int Trace { get { return TraceIndex; } }
    }

    /// <summary>A horizon on a survey's 2D lines: values at trace indices of each line.</summary>
    public class HorizonInterpretation2D : ProjectObject
    {
        public static readonly HorizonInterpretation2D NullObject = new HorizonInterpretation2D("", null, null);
        private readonly Dictionary<LineGeometry, List<HorizonInterpretation2DSample>> samples = new Dictionary<LineGeometry, List<HorizonInterpretation2DSample>>();

        internal HorizonInterpretation2D(string name, HorizonInterpretation parent, SeismicCollection survey) : base(name, parent) { SeismicCollection = survey; }
        public SeismicCollection SeismicCollection { get; private set; }
        public HorizonInterpretation HorizonInterpretation { get { return (HorizonInterpretation)ParentObject; } }

        public IEnumerable<HorizonInterpretation2DSample> this[LineGeometry line]
        {
            get { List<HorizonInterpretation2DSample> s; return samples.TryGetValue(line, out s) ? s.ToArray() : new HorizonInterpretation2DSample[0]; }
            set { samples[line] = new List<HorizonInterpretation2DSample>(value); }
        }

        public int GetSampleCount(LineGeometry line) { return this[line].Count(); }
        public int SampleCount { get { return samples.Values.Sum(l => l.Count); } }
        public IEnumerable<LineGeometry> LineGeometries { get { return samples.Keys.ToArray(); } }

        /// <summary>The samples of a line at their trace positions.</summary>
        public IEnumerable<Point3> GetSamplesAsPointSet(LineGeometry line)
        {
            return this[line].Select(s => { Point2 p = line.Line.TracePositionAtIndex(s.TraceIndex); return new Point3(p.X, p.Y, s.Value); }).ToArray();
        }
        public void RemoveSamples(LineGeometry line) { samples.Remove(line); }
        public IEnumerable<HorizonProperty2D> HorizonProperty2Ds { get { return Children<HorizonProperty2D>(); } }
        public HorizonProperty2D CreateProperty(Template template) { return new HorizonProperty2D(template, this); }
    }

    public class HorizonProperty2D : ProjectObject
    {
        private readonly Dictionary<LineGeometry, List<HorizonProperty2DSample>> samples = new Dictionary<LineGeometry, List<HorizonProperty2DSample>>();
        internal HorizonProperty2D(Template template, HorizonInterpretation2D parent) : base(template.Name, parent) { Template = template; }
        public Template Template { get; private set; }
        public void SetSamples(LineGeometry line, IEnumerable<HorizonProperty2DSample> values) { samples[line] = new List<HorizonProperty2DSample>(values); }
        public IEnumerable<HorizonProperty2DSample> GetSamples(LineGeometry line) { List<HorizonProperty2DSample> s; return samples.TryGetValue(line, out s) ? s.ToArray() : new HorizonProperty2DSample[0]; }
        public IEnumerable<HorizonProperty2DSample> GetAllSamples(LineGeometry line) { return GetSamples(line); }
        public bool IsGeometryProperty { get { return false; } }

        /// <summary>The value at a trace of a line, NaN where there is none.</summary>
        public double this[LineGeometry line, int trace] { get { HorizonProperty2DSample s = GetSamples(line).FirstOrDefault(x => x.TraceIndex == trace); return s == null ? double.NaN : s.Value; } }
        public void RemoveSamples(LineGeometry line) { samples.Remove(line); }
    }

    /// <summary>The geometry of one 2D line, which 2D horizons are sampled on.</summary>
    public class LineGeometry
    {
        internal LineGeometry(SeismicLine2D line) { Line = line; }
        public SeismicLine2D Line { get; private set; }
    }

    /// <summary>A fault stick, with the seismic it was picked on, if any.</summary>
    public class FaultInterpretationPolyline
    {
        public FaultInterpretationPolyline(Polyline3 polyline) { Polyline = polyline; }
        public FaultInterpretationPolyline(Polyline3 polyline, SeismicLine2D line) : this(polyline) { SeismicContext = line; }
        public FaultInterpretationPolyline(Polyline3 polyline, SeismicCube cube) : this(polyline) { SeismicContext = cube; }
        public Polyline3 Polyline { get; private set; }
        public object SeismicContext { get; private set; }
        public int Count { get { return Polyline.Count(); } }

        /// <summary>A point of the stick, with the stick's seismic as its context.</summary>
        public FaultInterpretationPolylinePoint this[int index]
        {
            get { return new FaultInterpretationPolylinePoint(Polyline.ElementAt(index), SeismicContext); }
        }
    }

    public class FaultInterpretationPolylinePoint
    {
        internal FaultInterpretationPolylinePoint(Point3 point, object context) { Point = point; Context = context; }
        public Point3 Point { get; private set; }
        public object Context { get; private set; }
        public bool HasContext { get { return Context != null; } }
    }

    /// <summary>A property of a fault's stick points, one record per point in stick order.</summary>
    public class FaultProperty : ProjectObject, IEnumerable<Shapes.PointPropertyRecord>
    {
        private List<Shapes.PointPropertyRecord> records = new List<Shapes.PointPropertyRecord>();
        internal FaultProperty(Template template, ProjectObject parent) : base(template.Name, parent) { Template = template; }
        public Template Template { get; private set; }
        public bool IsGeometryProperty { get { return false; } }
        public void SetRecords(IEnumerable<Shapes.PointPropertyRecord> values) { records = new List<Shapes.PointPropertyRecord>(values); }
        public IEnumerator<Shapes.PointPropertyRecord> GetEnumerator() { return records.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class FaultPatchSetCollection : ProjectObject
    {
        internal FaultPatchSetCollection(string name, ProjectObject parent) : base(name, parent) { }
        public IEnumerable<FaultPatchSetCollection> FaultPatchSetCollections { get { return Children<FaultPatchSetCollection>(); } }
        public IEnumerable<FaultPatchSet> FaultPatchSets { get { return Children<FaultPatchSet>(); } }
        public event EventHandler<Slb.Ocean.Data.Hosting.DomainObjectCollectionChangeEventArgs<FaultPatchSetCollection>> FaultPatchSetCollectionsChanged;
        public event EventHandler<Slb.Ocean.Data.Hosting.DomainObjectCollectionChangeEventArgs<FaultPatchSet>> FaultPatchSetsChanged;
    }

    /// <summary>A triangulated patch of a fault patch set.</summary>
    public class FaultPatch
    {
        internal FaultPatch(FaultPatchSet set, int index, IndexedTriangleMesh mesh) { FaultPatchSet = set; Index = index; IndexedTriangleMesh = mesh; }
        public FaultPatchSet FaultPatchSet { get; private set; }
        public int Index { get; private set; }
        public IndexedTriangleMesh IndexedTriangleMesh { get; private set; }
    }

    public class FaultInterpretation : ProjectObject
    {
        private List<FaultInterpretationPolyline> polylines = new List<FaultInterpretationPolyline>();
        internal FaultInterpretation(string name, ProjectObject parent, Domain domain) : base(name, parent) { Domain = domain; }
        public Domain Domain { get; private set; }
        public InterpretationCollection InterpretationCollection { get { return ParentObject as InterpretationCollection; } }
        public IEnumerable<FaultInterpretationPolyline> GetPolylines() { return polylines.ToArray(); }
        public IEnumerable<FaultProperty> FaultProperties { get { return Children<FaultProperty>(); } }
        public FaultProperty CreateProperty(Template template) { return new FaultProperty(template, this); }
        public int PolylineCount { get { return polylines.Count; } }
        public IEnumerable<Polyline3> Polylines { get { return polylines.Select(p => p.Polyline).ToArray(); } }
        public void SetPolylines(IEnumerable<FaultInterpretationPolyline> lines) { polylines = new List<FaultInterpretationPolyline>(lines); }
    }
}
