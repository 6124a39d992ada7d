using System;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Units;

namespace TT.Util
{
    /// <summary>
    /// Converts map positions between the project and the peer: direction 0 for the peer,
    /// 1 from it (see TTUnits). XConverter and YConverter are null when no conversion is needed.
    /// </summary>
    public class TTXYConverter
    {
        public TTXYConverter(int direction)
        {
            XConverter = TTUnits.GetConverter(Domain.X.UnitMeasurement, direction);
            YConverter = TTUnits.GetConverter(Domain.Y.UnitMeasurement, direction);
        }

        /// <summary>
        /// From the peer's values in the given unit.
        /// </summary>
        public TTXYConverter(IUnit unit)
        {
            XConverter = TTUnits.GetConverter(unit, Domain.X.UnitMeasurement);
            YConverter = TTUnits.GetConverter(unit, Domain.Y.UnitMeasurement);
        }

        /// <summary>
        /// For the peer, relative to the offset (a position in the project's reference system).
        /// </summary>
        public TTXYConverter(Point2 offset, Slb.Ocean.Coordinates.ICoordinateReferenceSystem crs) : this(0)
        {
            this.offset = offset;
        }

        private Point2 offset;

        public IUnitConverter XConverter { get; private set; }

        public IUnitConverter YConverter { get; private set; }

        public Point2 Convert(Point2 p)
        {
            p = new Point2(p.X - offset.X, p.Y - offset.Y);
            return new Point2(XConverter == null ? p.X : XConverter.Convert(p.X), YConverter == null ? p.Y : YConverter.Convert(p.Y));
        }
    }
}
