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

    public class Index2
    {
        public int I, J;
        public Index2(int i, int j) { I = i; J = j; }
        public static bool operator ==(Index2 a, Index2 b) { return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b)); }
        public static bool operator !=(Index2 a, Index2 b) { return !(a == b); }
        public override bool Equals(object o) { Index2 b = o as Index2; return b != null && b.I == I && b.J == J; }
        public override int GetHashCode() { return I * 397 ^ J; }
        public override string ToString() { return "(" + I + ", " + J + ")"; }
    }

    public class Index3
    {
        public int I, J, K;
        public Index3(int i, int j, int k) { I = i; J = j; K = k; }
        public override bool Equals(object o) { Index3 b = o as Index3; return b != null && b.I == I && b.J == J && b.K == K; }
        public override int GetHashCode() { return (I * 397 ^ J) * 397 ^ K; }
        public override string ToString() { return "(" + I + ", " + J + ", " + K + ")"; }
    }

    public struct IndexDouble2
    {
        public double I, J;
        public IndexDouble2(double i, double j) { I = i; J = j; }
    }

    public struct IndexDouble3
    {
        public double I, J, K;
        public IndexDouble3(double i, double j, double k) { I = i; J = j; K = k; }
    }

    public struct IndexRange3
    {
        public Index3 Min, Max;
        public IndexRange3(Index3 min, Index3 max) { Min = min; Max = max; }
    }
}
