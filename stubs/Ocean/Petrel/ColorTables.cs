// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject.ColorTables): each object's
// colour table access keeps its control points and gives the colour at a value.
using System;
using System.Collections.Generic;
using System.Drawing;
using Slb.Ocean.Basics;

namespace Slb.Ocean.Petrel.DomainObject.ColorTables
{
    public enum ColorTableScope { Private, CommonToOtherObjects }

    public enum ColorTableLimitStrategy { Inside, Outside, Auto }

    public enum ColorInterpolation { Linear, Step }

    public class ColorInterval
    {
        public ColorInterpolation Interpolation { get; set; }
    }

    public abstract class ColorControlPoint
    {
        protected ColorControlPoint(double value) { Position = value; IntervalAbove = new ColorInterval(); }
        public double Position { get; private set; }
        public ColorInterval IntervalAbove { get; private set; }
        internal abstract Color Below { get; }
        internal abstract Color Above { get; }
    }

    public class ContinuousColorControlPoint : ColorControlPoint
    {
        private readonly Color color;
        public ContinuousColorControlPoint(double value, Color color) : base(value) { this.color = color; }
        internal override Color Below { get { return color; } }
        internal override Color Above { get { return color; } }
    }

    public class DiscontinuousColorControlPoint : ColorControlPoint
    {
        private readonly Color below, above;
        public DiscontinuousColorControlPoint(double value, Color below, Color above) : base(value) { this.below = below; this.above = above; }
        internal override Color Below { get { return below; } }
        internal override Color Above { get { return above; } }
    }

    /// <summary>One object's colour table: control points in value order.</summary>
    public class ColorTableAccess
    {
        private readonly List<ColorControlPoint> points = new List<ColorControlPoint>
        {
            new ContinuousColorControlPoint(0, Color.Blue), new ContinuousColorControlPoint(1, Color.Red)
        };

        public ColorTableScope ColorTableScope { get; set; }
        public ColorTableLimitStrategy LimitStrategy { get; set; }
        public Range1<double> ValueRange { get; set; }
        public bool IsLogarithmic { get; set; }
        public int ColorControlPointCount { get { return points.Count; } }
        public IEnumerable<ColorControlPoint> ColorControlPoints { get { return points.ToArray(); } }

        public void DeleteColorControlPoint(int index) { points.RemoveAt(index); }

        public void SetColorControlPoint(int index, ColorControlPoint point)
        {
            points[index] = point;
            points.Sort((a, b) => a.Position.CompareTo(b.Position));
        }

        public void AddOrReplaceColorControlPoint(ColorControlPoint point)
        {
            points.RemoveAll(p => p.Position == point.Position);
            points.Add(point);
            points.Sort((a, b) => a.Position.CompareTo(b.Position));
        }

        /// <summary>The colour above the last control point at or below the value.</summary>
        public Color GetColor(double value)
        {
            if (points.Count == 0 || double.IsNaN(value))
                return Color.Empty;
            ColorControlPoint at = points[0];
            foreach (ColorControlPoint p in points)
                if (p.Position <= value)
                    at = p;
            // Colours change in steps at control points even where an interval's Interpolation is
            // Linear, and ValueRange, IsLogarithmic and LimitStrategy are not read; in Petrel a
            // linear interval blends between the colours of its two control points.
            return value < points[0].Position ? at.Below : at.Above;
        }

        public IEnumerable<Color> GetColors(IEnumerable<float> values)
        {
            foreach (double v in values)
                yield return GetColor(v);
        }
    }

    public enum PatternStyle { None = 0 }

    public class DictionaryColorTableEntry
    {
        public DictionaryColorTableEntry(int code, string name, Color color, PatternStyle pattern)
        {
            Code = code; Name = name; Color = color; Pattern = pattern;
        }
        public int Code { get; private set; }
        public string Name { get; private set; }
        public Color Color { get; private set; }
        public PatternStyle Pattern { get; private set; }
    }

    /// <summary>One object's dictionary colour table: an entry for each code. It is the shared table until the object gets its own.</summary>
    public class DictionaryColorTableAccess
    {
        private List<DictionaryColorTableEntry> entries = new List<DictionaryColorTableEntry>();
        public ColorTableScope ColorTableScope { get; set; } = ColorTableScope.CommonToOtherObjects;
        public DictionaryColorTableEntry UndefinedEntry { get { return new DictionaryColorTableEntry(-1, "Undefined", Color.Empty, PatternStyle.None); } }
        public IEnumerable<DictionaryColorTableEntry> Entries { get { return entries.ToArray(); } }
        public void ReplaceEntries(IEnumerable<DictionaryColorTableEntry> newEntries) { entries = new List<DictionaryColorTableEntry>(newEntries); }
        public DictionaryColorTableEntry FindEntry(int code) { return entries.Find(e => e.Code == code); }
    }

    public class ColorTable : ProjectObject
    {
        internal ColorTable(string name, ProjectObject parent) : base(name, parent, "ColorTable/" + name) { }
    }

    public class DictionaryColorTable : ProjectObject
    {
        internal DictionaryColorTable(string name, ProjectObject parent) : base(name, parent, "ColorTable/" + name) { }
    }

    public class ColorTableCollection : ProjectObject
    {
        internal ColorTableCollection(string name, ProjectObject parent) : base(name, parent) { }
        public IEnumerable<ColorTable> ColorTables { get { return Children<ColorTable>(); } }
        public IEnumerable<ColorTableCollection> ColorTableCollections { get { return Children<ColorTableCollection>(); } }
    }

    /// <summary>The project's standard tables.</summary>
    public class WellKnownColorTables
    {
        internal WellKnownColorTables(ColorTableCollection root)
        {
            Other = new OtherTables { GeneralContinuous = new ColorTable("General", root) };
            DiscreteColorTables = new DiscreteTables { GeneralDiscrete = new DictionaryColorTable("General discrete", root) };
        }

        public class OtherTables { public ColorTable GeneralContinuous { get; internal set; } }
        public class DiscreteTables { public DictionaryColorTable GeneralDiscrete { get; internal set; } }

        public OtherTables Other { get; private set; }
        public DiscreteTables DiscreteColorTables { get; private set; }
    }

    public class ColorTableRoot
    {
        private static readonly Dictionary<object, ColorTableAccess> accesses = new Dictionary<object, ColorTableAccess>();
        private static readonly Dictionary<object, DictionaryColorTableAccess> dictionaryAccesses = new Dictionary<object, DictionaryColorTableAccess>();
        private readonly Project project;

        private ColorTableRoot(Project project) { this.project = project; }

        public static ColorTableRoot Get(Project project) { return new ColorTableRoot(project); }

        public ColorTableCollection ColorTableCollection { get { return project.ColorTables; } }

        public IEnumerable<ColorTableCollection> ColorTableCollections { get { return ColorTableCollection.ColorTableCollections; } }

        public WellKnownColorTables WellKnownColorTables { get { return project.WellKnownColorTables; } }

        public ColorTableAccess GetColorTableAccess(object domainObject)
        {
            ColorTableAccess a;
            if (!accesses.TryGetValue(domainObject, out a))
                accesses[domainObject] = a = new ColorTableAccess();
            return a;
        }

        public DictionaryColorTableAccess GetDictionaryColorTableAccess(object domainObject)
        {
            DictionaryColorTableAccess a;
            if (!dictionaryAccesses.TryGetValue(domainObject, out a))
                dictionaryAccesses[domainObject] = a = new DictionaryColorTableAccess();
            return a;
        }
    }
}
