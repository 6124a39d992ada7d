// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject.Well): borehole folders,
// boreholes with their trajectories, logs and check shots, log versions, and marker collections
// with their surfaces and markers. A trajectory's polyline comes from its definitive survey.
using System;
using System.Collections.Generic;
using System.Linq;
using Slb.Ocean.Geometry;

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
        public LogVersionCollection LogVersionCollection { get { return project.LogVersions ?? (project.LogVersions = new LogVersionCollection(project)); } }

        public void SetCheckShotSamples(IList<CheckShot> checkShots, IList<IEnumerable<CheckShotSample>> samples)
        {
            for (int i = 0; i < checkShots.Count; i++)
                checkShots[i].Samples = samples[i].ToArray();
        }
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

    public static class WellSymbolRegistry
    {
        public static IEnumerable<WellSymbolDescription> WellSymbols
        {
            get
            {
                // A fixed list of six symbols, numbered 0 to 5 in this order; Petrel's registry
                // lists the host's own well symbols, a far larger set.
                string[] names = { "OIL", "GAS", "DRY", "INJ_WATER", "INJ_GAS", "DRILLING_WELL" };
                return names.Select((n, i) => new WellSymbolDescription(i, n));
            }
        }
    }

    public interface IBoreholeSettings
    {
        WellSymbolDescription WellSymbol { get; set; }
    }

    public interface IBoreholeSettingsFactory
    {
        IBoreholeSettings GetBoreholeSettings(Borehole borehole);
    }

    public class ReferenceLevel
    {
        public ReferenceLevel(string name, double offset, string description) { Name = name; Offset = offset; Description = description; }
        public string Name { get; private set; }
        public double Offset { get; private set; }
        public string Description { get; private set; }
    }

    public class Borehole : ProjectObject, IBoreholeSettings
    {
        internal Borehole(string name, ProjectObject parent) : base(name, parent)
        {
            WorkingReferenceLevel = new ReferenceLevel("", double.NaN, "");
            Trajectory = new Trajectory(this);
            Logs = new BoreholeLogs(this);
        }

        WellSymbolDescription IBoreholeSettings.WellSymbol { get; set; }
        public Point2 WellHead { get; set; }
        public ReferenceLevel WorkingReferenceLevel { get; set; }
        public Trajectory Trajectory { get; private set; }
        public BoreholeLogs Logs { get; private set; }
        public CheckShot ActiveCheckShot { get; private set; }
        public BoreholeCollection BoreholeCollection { get { return ParentObject as BoreholeCollection; } }
        public void ActivateCheckShot(CheckShot checkShot) { ActiveCheckShot = checkShot; }
        public IEnumerable<Marker> GetMarkers(MarkerCollection collection) { return collection.Markers.Where(m => m.Borehole == this); }
    }

    public enum CalculationAlgorithmType { MinimumCurvature }

    public class XyzTrajectorySettings
    {
        public XyzTrajectorySettings(CalculationAlgorithmType algorithm) { Algorithm = algorithm; }
        public CalculationAlgorithmType Algorithm { get; private set; }
    }

    public class XyzTrajectoryRecord
    {
        public XyzTrajectoryRecord(Point3 point) { Point = point; }
        public Point3 Point { get; private set; }
    }

    public class ExplicitTrajectoryRecord
    {
        public ExplicitTrajectoryRecord(double md, double inclination, double azimuth, Point3 point) { MD = md; Inclination = inclination; Azimuth = azimuth; Point = point; }
        public double MD { get; private set; }
        public double Inclination { get; private set; }
        public double Azimuth { get; private set; }
        public Point3 Point { get; private set; }
    }

    public class TrajectoryPolylineRecord
    {
        internal TrajectoryPolylineRecord(double md, double inclination, double azimuth, Point3 point) { MD = md; Inclination = inclination; Azimuth = azimuth; Point = point; }
        public double MD { get; private set; }
        public double Inclination { get; private set; }
        public double Azimuth { get; private set; }
        public Point3 Point { get; private set; }
    }

    public abstract class TrajectorySurvey : ProjectObject
    {
        internal TrajectorySurvey(string name, TrajectoryCollection parent) : base(name, parent) { }
        internal abstract List<TrajectoryPolylineRecord> Polyline();
    }

    public class XyzTrajectory : TrajectorySurvey
    {
        public XyzTrajectory(string name, TrajectoryCollection parent) : base(name, parent) { Records = new XyzTrajectoryRecord[0]; }
        public IEnumerable<XyzTrajectoryRecord> Records { get; set; }
        public XyzTrajectorySettings Settings { get; set; }

        /// <summary>Measured depth along the straight segments; inclination and azimuth of each segment, in radians.</summary>
        internal override List<TrajectoryPolylineRecord> Polyline()
        {
            List<TrajectoryPolylineRecord> result = new List<TrajectoryPolylineRecord>();
            Point3[] pts = Records.Select(r => r.Point).ToArray();
            // Settings and its algorithm are never read here: MD is the running sum of straight
            // chord lengths, and each record takes the direction of the segment after it. So
            // points (0,0,0), (0,0,-100) and (30,0,-140) get MD 0, 100 and 150. Petrel instead
            // computes the polyline with the chosen algorithm, such as minimum curvature, which
            // bends the path between points.
            double md = 0;
            for (int i = 0; i < pts.Length; i++)
            {
                Vector3 d = i + 1 < pts.Length ? pts[i + 1] - pts[i] : (i > 0 ? pts[i] - pts[i - 1] : new Vector3(0, 0, -1));
                double horizontal = Math.Sqrt(d.X * d.X + d.Y * d.Y);
                result.Add(new TrajectoryPolylineRecord(md, Math.Atan2(horizontal, -d.Z), Math.Atan2(d.X, d.Y), pts[i]));
                if (i + 1 < pts.Length)
                    md += d.Magnitude;
            }
            return result;
        }
    }

    public class ExplicitTrajectory : TrajectorySurvey
    {
        public ExplicitTrajectory(string name, TrajectoryCollection parent) : base(name, parent) { Records = new ExplicitTrajectoryRecord[0]; }
        public IEnumerable<ExplicitTrajectoryRecord> Records { get; set; }
        internal override List<TrajectoryPolylineRecord> Polyline() { return Records.Select(r => new TrajectoryPolylineRecord(r.MD, r.Inclination, r.Azimuth, r.Point)).ToList(); }
    }

    public class TrajectoryCollection : ProjectObject
    {
        internal TrajectoryCollection(ProjectObject parent) : base("Trajectories", parent) { }

        public T CreateTrajectory<T>(string name) where T : TrajectorySurvey
        {
            return (T)Activator.CreateInstance(typeof(T), name, this);
        }

        public TrajectorySurvey DefinitiveSurvey { get; set; }
        public IEnumerable<TrajectorySurvey> Surveys { get { return Children<TrajectorySurvey>(); } }
    }

    public class Trajectory
    {
        internal Trajectory(Borehole borehole) { TrajectoryCollection = new TrajectoryCollection(borehole); }
        public TrajectoryCollection TrajectoryCollection { get; private set; }

        public IEnumerable<TrajectoryPolylineRecord> TrajectoryPolylineRecords
        {
            get
            {
                TrajectorySurvey s = TrajectoryCollection.DefinitiveSurvey;
                return s == null || s.IsDeleted ? new TrajectoryPolylineRecord[0] : s.Polyline().ToArray();
            }
        }

    }

    public class WellLogVersion : ProjectObject
    {
        internal WellLogVersion(string name, Template template, ProjectObject parent) : base(name, parent) { Template = template; }
        public Template Template { get; private set; }
    }

    public class CheckShotVersion : WellLogVersion
    {
        internal CheckShotVersion(string name, ProjectObject parent) : base(name, Domain.TWT.Template, parent) { }
    }

    public class LogVersionCollection : ProjectObject
    {
        internal LogVersionCollection(ProjectObject parent) : base("Global well logs", parent) { }
        public IEnumerable<WellLogVersion> WellLogVersions { get { return Children<WellLogVersion>().Where(v => !(v is CheckShotVersion)); } }
        public IEnumerable<CheckShotVersion> CheckShotVersions { get { return Children<CheckShotVersion>(); } }
        public WellLogVersion CreateWellLogVersion(string name, Template template) { return new WellLogVersion(name, template, this); }
        public CheckShotVersion CreateCheckShotVersion(string name) { return new CheckShotVersion(name, this); }
    }

    public class WellLogSample
    {
        public WellLogSample(double md, float value) { MD = md; Value = value; }
        public double MD { get; private set; }
        public float Value { get; private set; }
    }

    public class WellLog : ProjectObject
    {
        internal WellLog(WellLogVersion version, Borehole borehole) : base(version.Name, borehole) { WellLogVersion = version; Samples = new WellLogSample[0]; }
        public WellLogVersion WellLogVersion { get; private set; }
        public Borehole Borehole { get { return (Borehole)ParentObject; } }
        public IEnumerable<WellLogSample> Samples { get; set; }
        public int SampleCount { get { return Samples.Count(); } }
    }

    public class CheckShotSample
    {
        public CheckShotSample(double md, double time) { MD = md; Time = time; }
        public double MD { get; private set; }
        public double Time { get; private set; }
    }

    public class CheckShot : ProjectObject
    {
        internal CheckShot(CheckShotVersion version, Borehole borehole) : base(version.Name, borehole) { WellLogVersion = version; Samples = new CheckShotSample[0]; }
        public CheckShotVersion WellLogVersion { get; private set; }
        public Borehole Borehole { get { return (Borehole)ParentObject; } }
        public CheckShotSample[] Samples { get; internal set; }
    }

    public class BoreholeLogs
    {
        private readonly Borehole borehole;
        internal BoreholeLogs(Borehole borehole) { this.borehole = borehole; }

        public IEnumerable<WellLog> WellLogs { get { return borehole.ChildObjects.OfType<WellLog>(); } }
        public IEnumerable<CheckShot> CheckShots { get { return borehole.ChildObjects.OfType<CheckShot>(); } }
        public WellLog CreateWellLog(WellLogVersion version) { return new WellLog(version, borehole); }
        public CheckShot CreateCheckShot(CheckShotVersion version) { return new CheckShot(version, borehole); }

        /// <summary>The project's log versions of that template that the borehole has no log of yet.</summary>
        public IEnumerable<WellLogVersion> FindUnusedWellLogVersions(Template template)
        {
            return WellRoot.Get(PetrelProject.PrimaryProject).LogVersionCollection.WellLogVersions
                .Where(v => v.Template == template && !WellLogs.Any(l => l.WellLogVersion == v));
        }
    }

    public class MarkerCollection : ProjectObject
    {
        internal MarkerCollection(string name, ProjectObject parent) : base(name, parent) { }
        public IEnumerable<Horizon> AllHorizons { get { return Children<Horizon>(); } }
        public int AllHorizonCount { get { return AllHorizons.Count(); } }
        public IEnumerable<Fault> Faults { get { return Children<Fault>(); } }
        public IEnumerable<Interface> Interfaces { get { return Children<Interface>(); } }
        public IEnumerable<Marker> Markers { get { return Children<Marker>(); } }
        public Horizon CreateFirstHorizon() { return new Horizon("Horizon", this); }
        public Fault CreateFault() { return new Fault("Fault", this); }
        public Marker CreateMarker(Borehole borehole, Surface surface, double md) { return new Marker(this, borehole, surface, md); }

        /// <summary>A new horizon below (or above) the given one, with the zone between; horizons are kept top down.</summary>
        public void CreateZoneAndHorizonBelow(Horizon horizon, out Zone zone, out Horizon below) { Insert(horizon, 1, out zone, out below); }
        public void CreateZoneAndHorizonAbove(Horizon horizon, out Zone zone, out Horizon above) { Insert(horizon, 0, out zone, out above); }

        private void Insert(Horizon at, int offset, out Zone zone, out Horizon created)
        {
            Horizon made = new Horizon("Horizon", this);
            List<Horizon> order = AllHorizons.Where(h => h != made).OrderBy(h => h.Position).ToList();
            order.Insert(order.IndexOf(at) + offset, made);
            created = made;
            for (int i = 0; i < order.Count; i++)
                order[i].Position = i;
            zone = new Zone("Zone", this);
        }
    }

    public abstract class Surface : ProjectObject
    {
        internal Surface(string name, MarkerCollection parent) : base(name, parent) { }
    }

    public class Horizon : Surface
    {
        internal Horizon(string name, MarkerCollection parent) : base(name, parent) { Position = parent.AllHorizonCount - 1; }
        /// <summary>The horizon's place, top down, in its marker collection.</summary>
        public int Position { get; internal set; }
    }

    public class Fault : Surface
    {
        internal Fault(string name, MarkerCollection parent) : base(name, parent) { }
    }

    public class Interface : Surface
    {
        internal Interface(string name, MarkerCollection parent) : base(name, parent) { }
    }

    public class Zone : ProjectObject
    {
        internal Zone(string name, MarkerCollection parent) : base(name, parent) { }
    }

    public class Marker : ProjectObject
    {
        internal Marker(MarkerCollection parent, Borehole borehole, Surface surface, double md) : base(surface.Name, parent)
        {
            Borehole = borehole;
            Surface = surface;
            MD = md;
        }

        public Borehole Borehole { get; private set; }
        public Surface Surface { get; set; }
        public double MD { get; set; }
    }
}
