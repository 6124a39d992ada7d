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

        public IUnitConverter XConverter { get; private set; }

        public IUnitConverter YConverter { get; private set; }

        public Point2 Convert(Point2 p)
        {
            return new Point2(XConverter == null ? p.X : XConverter.Convert(p.X), YConverter == null ? p.Y : YConverter.Convert(p.Y));
        }
    }
}
