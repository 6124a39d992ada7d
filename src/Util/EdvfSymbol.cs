/*
 * Groups named integer codes into constant-only classes: symbol shapes, a second symbol set, scale
 * modes, colour modes and colour-map scaling modes. FIXED is 0 in both EdvfScale and
 * EdvfColorMode, so a code's meaning depends on its group.
 */
namespace TT.Util
{
	public class EdvfSymbol
	{
		public const int ARROW = 0;
		public const int DISC = 1;
		public const int TUBE = 2;
		public const int SQUARE = 3;
		
		public const int STRAIN_AR = 4;
		public const int STRESS_AR = 5;
		
		public const int DBLTUBE = 6;
		public const int TEAPOT = 7;
	}

	public class EdvfSeSymbol
	{
		public const int ELLIPSOID = 0;
		public const int CUBOID = 1;
	}

	public class EdvfScale
	{
		public const int FIXED = 0;
		public const int MAG = 1;
		public const int LOGMAG = 2;
	}

	public class EdvfColorMode
	{
		public const int FIXED = 0;
		public const int EDSC = 1;
		public const int SOURCE = 2;
		public const int MAG = 3;
	}

	public class EdvfCmapMode
	{
		public const ushort LINEAR = 0;
		public const ushort LOGARITHMIC = 1;
	}
}
