// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject.DomainConversion): a
// velocity model between time and depth, as a constant velocity.
using Slb.Ocean.Geometry;

namespace Slb.Ocean.Petrel.DomainObject.DomainConversion
{
    public enum ConversionDirection { fromFromDomainToToDomainAsDesigned, fromToDomainAsDesignedToFromDomain }

    public class DomainConversionModel : ProjectObject
    {
        internal DomainConversionModel(string name, ProjectObject parent, double velocity) : base(name, parent)
        {
            Velocity = velocity;
        }

        /// <summary>The model is built from time towards depth.</summary>
        public Domain FromDomainAsBuilt { get { return Domain.ELEVATION_TIME; } }
        internal double Velocity { get; private set; }
    }

    public interface IDomainConverter
    {
        Domain FromDomain { get; }
        Domain ToDomain { get; }
        Point3[] Convert(Point3[] points);
    }

    public interface IDomainConverterFactory
    {
        bool CanCreateConverter(DomainConversionModel model, ConversionDirection direction);
        IDomainConverter CreateConverter(DomainConversionModel model, ConversionDirection direction);
    }

    /// <summary>Depth = time x velocity / 2 (two-way time), on the elevation axes.</summary>
    internal class ConstantVelocityConverterFactory : IDomainConverterFactory
    {
        public bool CanCreateConverter(DomainConversionModel model, ConversionDirection direction) { return model != null; }

        public IDomainConverter CreateConverter(DomainConversionModel model, ConversionDirection direction)
        {
            return new Converter(model.Velocity, direction == ConversionDirection.fromFromDomainToToDomainAsDesigned);
        }

        private class Converter : IDomainConverter
        {
            private readonly double velocity;
            private readonly bool toDepth;
            public Converter(double velocity, bool toDepth) { this.velocity = velocity; this.toDepth = toDepth; }
            public Domain FromDomain { get { return toDepth ? Domain.ELEVATION_TIME : Domain.ELEVATION_DEPTH; } }
            public Domain ToDomain { get { return toDepth ? Domain.ELEVATION_DEPTH : Domain.ELEVATION_TIME; } }

            public Point3[] Convert(Point3[] points)
            {
                double f = toDepth ? velocity / 2 : 2 / velocity;
                return System.Array.ConvertAll(points, p => new Point3(p.X, p.Y, p.Z * f));
            }
        }
    }
}
