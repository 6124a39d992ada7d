using System.Collections.Generic;

using Slb.Ocean.Petrel.UI.Style;

namespace TT.Util
{
	/// <summary>
	/// T7's names for the host's point symbols and line types. A symbol or line type T7 has no
	/// name for throws KeyNotFoundException.
	/// </summary>
	public static class TTCulture
	{
		private static readonly Dictionary<SymbolType, string> pointStyles = new Dictionary<SymbolType, string>
		{
			{ SymbolType.Normal, "Normal" }, { SymbolType.Cross, "Cross" }, { SymbolType.Circle, "Circle" },
			{ SymbolType.Square, "Square" }, { SymbolType.Triangle, "Triangle" }, { SymbolType.Diamond, "Diamond" }
		};

		private static readonly Dictionary<LineType, string> lineStyles = new Dictionary<LineType, string>
		{
			{ LineType.Solid, "Solid" }, { LineType.Dashed, "Dashed" }, { LineType.Dotted, "Dotted" }, { LineType.DashDot, "DashDot" }
		};

		public static string GetPointStyle(SymbolType symbol)
		{
			return pointStyles[symbol];
		}

		public static string GetLineStyle(LineType line)
		{
			return lineStyles[line];
		}
	}
}
