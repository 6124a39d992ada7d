// A plain stand-in for the host's API (Slb.Ocean.Units): one catalog of units, each a factor
// (and offset) to the SI unit of its measurement, which is what the project stores.
using System;
using System.Collections.Generic;

namespace Slb.Ocean.Units
{
    public interface IUnitMeasurement
    {
        string Name { get; }
    }

    public interface IUnit
    {
        string Symbol { get; }
        string Name { get; }
        IUnitMeasurement UnitMeasurement { get; }
    }

    public interface IUnitConverter
    {
        double Convert(double value);
        float Convert(float value);
        float[] Convert(float[] values);
        double[] Convert(double[] values);
    }

    public interface IUnitCatalog
    {
        IUnit GetUnit(string symbol);
        IUnit GetInvariantUnit(IUnitMeasurement measurement);
    }

    public interface IUnitService
    {
        IUnitCatalog GetCatalog(string name);
    }

    internal class Measurement : IUnitMeasurement
    {
        public Measurement(string name) { Name = name; }
        public string Name { get; private set; }
        public override string ToString() { return Name; }
    }

    internal class Unit : IUnit
    {
        public Unit(string symbol, IUnitMeasurement m, double factor) { Symbol = symbol; UnitMeasurement = m; Factor = factor; }
        public string Symbol { get; private set; }
        public string Name { get { return Symbol; } }
        public IUnitMeasurement UnitMeasurement { get; private set; }
        public double Factor { get; private set; }
        public override string ToString() { return Symbol; }
    }

    /// <summary>value in "to" = value in "from" * Factor.</summary>
    internal class Converter : IUnitConverter
    {
        private readonly double factor;
        public Converter(double factor) { this.factor = factor; }
        public double Convert(double value) { return value * factor; }
        public float Convert(float value) { return (float)(value * factor); }
        public float[] Convert(float[] values) { return Array.ConvertAll(values, v => Convert(v)); }
        public double[] Convert(double[] values) { return Array.ConvertAll(values, v => Convert(v)); }
    }

    /// <summary>The one catalog, under every name; its measurements are those of the templates.</summary>
    public class UnitCatalog : IUnitCatalog, IUnitService
    {
        public static readonly IUnitMeasurement Length = new Measurement("Length");
        public static readonly IUnitMeasurement Time = new Measurement("Time");
        public static readonly IUnitMeasurement Angle = new Measurement("Angle");
        public static readonly IUnitMeasurement Area = new Measurement("Area");
        public static readonly IUnitMeasurement Dimensionless = new Measurement("Dimensionless");

        public static readonly UnitCatalog Instance = new UnitCatalog();

        private readonly Dictionary<string, Unit> units = new Dictionary<string, Unit>();
        private readonly Dictionary<IUnitMeasurement, Unit> invariant = new Dictionary<IUnitMeasurement, Unit>();

        private UnitCatalog()
        {
            // Only these nine units exist, with one invariant SI unit for each measurement;
            // Petrel's catalog holds many more units and measurements.
            Add("m", Length, 1, true);
            Add("ft", Length, 0.3048, false);
            Add("s", Time, 1, true);
            Add("ms", Time, 0.001, false);
            Add("rad", Angle, 1, true);
            Add("deg", Angle, Math.PI / 180, false);
            Add("m2", Area, 1, true);
            Add("D", Area, 9.869233e-13, false);
            Add("1", Dimensionless, 1, true);
        }

        private void Add(string symbol, IUnitMeasurement m, double factor, bool isInvariant)
        {
            Unit u = new Unit(symbol, m, factor);
            units[symbol] = u;
            if (isInvariant)
                invariant[m] = u;
        }

        public IUnitCatalog GetCatalog(string name) { return this; }

        public IUnit GetUnit(string symbol) { Unit u; return units.TryGetValue(symbol, out u) ? u : null; }

        public IUnit GetInvariantUnit(IUnitMeasurement measurement)
        {
            Unit u;
            return measurement != null && invariant.TryGetValue(measurement, out u) ? u : units["1"];
        }

        public static IUnitConverter Between(IUnit from, IUnit to)
        {
            // The conversion is the ratio of the two factors alone, so ft to m gives 0.3048 and m
            // to ft gives 1 / 0.3048. No offset is added, unlike the host, which also converts
            // offset units such as temperatures.
            return new Converter(((Unit)from).Factor / ((Unit)to).Factor);
        }
    }
}
