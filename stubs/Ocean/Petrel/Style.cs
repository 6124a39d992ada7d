// A plain stand-in for the host's API (Slb.Ocean.Petrel.UI.Style): how an object is drawn in a
// window. Every object is drawn in the host's default style.
using Slb.Ocean.Petrel.UI;

namespace Slb.Ocean.Petrel.UI.Style
{
    public enum SymbolType { Normal, Cross, Circle, Square, Triangle, Diamond }

    public enum LineType { Solid, Dashed, Dotted, DashDot }

    public enum FilterType { None, Every }

    public class PointsDepiction
    {
        public int Size { get; set; }
        public SymbolType SymbolType { get; set; }
    }

    public class LinesDepiction
    {
        public int LineWidth { get; set; }
        public LineType LineType { get; set; }
    }

    public class PointsFilter
    {
        public FilterType FilterType { get; set; }
    }

    public interface ISurfaceStyle
    {
        bool IsLinesVisible { get; }
        LinesDepiction LinesDepiction { get; }
    }

    public interface IPointSetStyle
    {
        PointsDepiction PointsDepiction { get; }
    }

    public interface IPolylineSetStyle
    {
        bool IsLinesVisible { get; }
        LinesDepiction LinesDepiction { get; }
        bool IsPointsVisible { get; }
        PointsFilter PointsFilter { get; }
        PointsDepiction PointsDepiction { get; }
    }

    public interface IStyleFactory
    {
        object GetStyle(object domainObject, ToggleWindow window);
    }

    /// <summary>The default style: solid lines of width 1, unfiltered points of size 1.</summary>
    internal class DefaultStyle : ISurfaceStyle, IPointSetStyle, IPolylineSetStyle
    {
        public bool IsLinesVisible { get { return true; } }
        public LinesDepiction LinesDepiction { get; } = new LinesDepiction { LineWidth = 1, LineType = LineType.Solid };
        public bool IsPointsVisible { get { return true; } }
        public PointsFilter PointsFilter { get; } = new PointsFilter { FilterType = FilterType.None };
        public PointsDepiction PointsDepiction { get; } = new PointsDepiction { Size = 1, SymbolType = SymbolType.Normal };
    }
}
