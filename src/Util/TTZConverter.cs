using System;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Units;

namespace TT.Util
{
    /// <summary>
    /// Converts Z values of a domain between the project and the peer: direction 0 for the peer,
    /// 1 from it (see TTUnits). The project's elevation domains point up, the peer's Z points
    /// down, so their sign changes (zFact -1).
    /// </summary>
    public class TTZConverter
    {
        protected Domain domain;
        protected double zFact;
        private IUnitConverter unitConv;

        public TTZConverter(Domain domain) : this(domain, 0)
        {
        }

        public TTZConverter(Domain domain, int direction) : this(domain, TTUnits.GetConverter(domain.UnitMeasurement, direction))
        {
        }

        /// <summary>
        /// From the peer's values in the given unit.
        /// </summary>
        public TTZConverter(Domain domain, IUnit unit) : this(domain, TTUnits.GetConverter(unit, domain.UnitMeasurement))
        {
        }

        private TTZConverter(Domain domain, IUnitConverter unitConv)
        {
            this.domain = domain;
            zFact = (domain == Domain.ELEVATION_DEPTH || domain == Domain.ELEVATION_TIME) ? -1 : 1;
            this.unitConv = unitConv;
        }

        public double Convert(double z)
        {
            return (unitConv == null ? z : unitConv.Convert(z)) * zFact;
        }

        public double[] Convert(double[] z)
        {
            return Array.ConvertAll(z, Convert);
        }

        public float[] Convert(float[] z)
        {
            return Array.ConvertAll(z, v => (float)Convert((double)v));
        }

        /// <summary>
        /// Converts Z; X and Y stay as they are.
        /// </summary>
        public Point3[] Convert(Point3[] points)
        {
            Point3[] converted = new Point3[points.Length];
            for (int i = 0; i < points.Length; i++)
                converted[i] = new Point3(points[i].X, points[i].Y, Convert(points[i].Z));
            return converted;
        }
    }
}
