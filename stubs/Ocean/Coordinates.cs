// A plain stand-in for the host's API (Slb.Ocean.Coordinates): the project has one coordinate
// reference system, and no service converts between systems.
using Slb.Ocean.Geometry;

namespace Slb.Ocean.Coordinates
{
    public interface ICoordinateReferenceSystem
    {
        string Name { get; }
    }

    public interface ICoordinateOperation
    {
        void Convert(ref Point3 point);
    }

    public enum PrePostUnitConversions { None, Both }

    public enum ReturnStatus { Success, Failure }

    public interface ICoordinateService
    {
        ReturnStatus CreateOperation(ICoordinateReferenceSystem from, ICoordinateReferenceSystem to, PrePostUnitConversions conversions, out ICoordinateOperation operation);
    }

    public class CoordinateReferenceSystem : ICoordinateReferenceSystem
    {
        public static readonly CoordinateReferenceSystem Project = new CoordinateReferenceSystem("Project CRS");
        public CoordinateReferenceSystem(string name) { Name = name; }
        public string Name { get; private set; }
        public override string ToString() { return Name; }
    }
}
