// A plain stand-in for the host's API (Slb.Ocean.Basics).
using System;

namespace Slb.Ocean.Basics
{
    [Serializable]
    public struct Range1<T> where T : IComparable
    {
        public T Min, Max;
        public Range1(T min, T max) { Min = min; Max = max; }
        public override string ToString() { return "[" + Min + ", " + Max + "]"; }
    }
}
