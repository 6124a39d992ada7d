using System;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.Data.Persistence;

namespace TT.CDO
{
    /// <summary>
    /// One point of a vector field: its position, its direction and its magnitude; archived with
    /// the field.
    /// </summary>
    [Archivable(Version = 1, FromRelease = "2015.1")]
    public class VectorFieldPoint : ICloneable
    {
        public VectorFieldPoint(Point3 point, Vector3 vector, float magnitude)
        {
            Point = point;
            Vector = vector;
            Magnitude = magnitude;
        }

        [Archived]
        public Point3 Point { get; set; }

        [Archived]
        public Vector3 Vector { get; set; }

        [Archived]
        public float Magnitude { get; set; }

        public object Clone()
        {
            return new VectorFieldPoint(Point, new Vector3(Vector.X, Vector.Y, Vector.Z), Magnitude);
        }
    }

    /// <summary>
    /// The colour modes of a vector field's style (EdvfAttrStyle.ColorMode), in the order of the
    /// style page's colour choices (TT.Util.EdvfColorMode).
    /// </summary>
    public static class VectorFieldColorModes
    {
        public const int ByObject = TT.Util.EdvfColorMode.FIXED;
        public const int ByScenario = TT.Util.EdvfColorMode.EDSC;
        public const int ByRun = TT.Util.EdvfColorMode.SOURCE;
        public const int ByCOAngle = TT.Util.EdvfColorMode.MAG;
    }
}
