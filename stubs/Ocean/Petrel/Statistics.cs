// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject): an object's statistics,
// which here carry no attributes.
using System.Collections.Generic;

namespace Slb.Ocean.Petrel.DomainObject
{
    public class Statistics
    {
        public IEnumerable<KeyValuePair<string, string>> Attributes { get { return new KeyValuePair<string, string>[0]; } }
    }

    public static class StatisticsService
    {
        public static Statistics GetStatistics(object domainObject) { return new Statistics(); }
    }
}
