// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject.ColorTables): each object's
// colour table access keeps its control points and gives the colour at a value.
using System;
using System.Collections.Generic;
using System.Drawing;
using Slb.Ocean.Basics;

namespace Slb.Ocean.Petrel.DomainObject.ColorTables
{
    public enum ColorTableScope { Private, CommonToOtherObjects }

    public enum ColorTableLimitStrategy { Inside, Outside }

    public enum ColorInterpolation { Linear, Step }

    public class ColorInterval
    {
        public ColorInterpolation Interpolation { get; set; }
    }

    public abstract class ColorControlPoint
    {
        protected ColorControlPoint(double value) { Value = value; IntervalAbove = new ColorInterval(); }
        public double Value { get; private set; }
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
            points.Sort((a, b) => a.Value.CompareTo(b.Value));
        }

        public void AddOrReplaceColorControlPoint(ColorControlPoint point)
        {
            points.RemoveAll(p => p.Value == point.Value);
            points.Add(point);
            points.Sort((a, b) => a.Value.CompareTo(b.Value));
        }

        /// <summary>The colour above the last control point at or below the value.</summary>
        public Color GetColor(double value)
        {
            if (points.Count == 0 || double.IsNaN(value))
                return Color.Empty;
            ColorControlPoint at = points[0];
            foreach (ColorControlPoint p in points)
                if (p.Value <= value)
                    at = p;
            return value < points[0].Value ? at.Below : at.Above;
        }

        public IEnumerable<Color> GetColors(IEnumerable<double> values)
        {
            foreach (double v in values)
                yield return GetColor(v);
        }
    }

    public class ColorTableRoot
    {
        private static readonly Dictionary<object, ColorTableAccess> accesses = new Dictionary<object, ColorTableAccess>();

        private ColorTableRoot() { }

        public static ColorTableRoot Get(Project project) { return new ColorTableRoot(); }

        public ColorTableAccess GetColorTableAccess(object domainObject)
        {
            ColorTableAccess a;
            if (!accesses.TryGetValue(domainObject, out a))
                accesses[domainObject] = a = new ColorTableAccess();
            return a;
        }
    }
}
