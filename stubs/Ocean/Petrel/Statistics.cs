// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject): statistics of objects, which
// the host takes from the registered statistics factories, and the items they list.
using System;
using System.Collections.Generic;

namespace Slb.Ocean.Petrel.DomainObject
{
    public abstract class AxisInfoItem
    {
        protected AxisInfoItem(string name, double min, double max) { Name = name; Min = min; Max = max; }
        public string Name { get; private set; }
        public double Min { get; private set; }
        public double Max { get; private set; }
    }

    public class DomainInfoItem : AxisInfoItem
    {
        public DomainInfoItem(Domain domain, string name, double min, double max) : base(name, min, max) { Domain = domain; }
        public Domain Domain { get; private set; }
    }

    public class PropertyInfoItem : AxisInfoItem
    {
        public PropertyInfoItem(Template template, string name, double min, double max) : base(name, min, max) { Template = template; }
        public Template Template { get; private set; }
    }

    public class Statistics
    {
        public Statistics(IEnumerable<AxisInfoItem> axes, IEnumerable<KeyValuePair<string, string>> attributes)
        {
            Axes = new List<AxisInfoItem>(axes);
            Attributes = new List<KeyValuePair<string, string>>(attributes);
        }

        public IEnumerable<AxisInfoItem> Axes { get; private set; }
        public IEnumerable<KeyValuePair<string, string>> Attributes { get; private set; }
    }

    public class StatisticsChangeEventArgs : EventArgs
    {
    }

    public interface IStatisticsFactory
    {
        event EventHandler<StatisticsChangeEventArgs> StatisticsChanged;
        Statistics GetStatistics(object value);
        bool SupportsStatisticsChangedNotification(Type type);
    }

    /// <summary>The statistics of an object, from the factory registered for its type, else none.</summary>
    public static class StatisticsService
    {
        public static Statistics GetStatistics(object domainObject)
        {
            IStatisticsFactory f = Slb.Ocean.Core.CoreSystem.GetService<IStatisticsFactory>(domainObject);
            Statistics s = f == null ? null : f.GetStatistics(domainObject);
            return s ?? new Statistics(new AxisInfoItem[0], new KeyValuePair<string, string>[0]);
        }
    }
}
