using System;

namespace TT.Util
{
    /// <summary>
    /// A serialisable min..max range that the archived objects can keep. The default value is
    /// the null range (NullRange), which IsNull reports.
    /// </summary>
    [Serializable]
    public struct SRange1<T>
    {
        private T min;
        private T max;
        private bool set;

        public SRange1(T min, T max)
        {
            this.min = min;
            this.max = max;
            set = true;
        }

        public static SRange1<T> NullRange
        {
            get { return new SRange1<T>(); }
        }

        public T Min
        {
            get { return min; }
        }

        public T Max
        {
            get { return max; }
        }

        public bool IsNull
        {
            get { return !set; }
        }

        public override string ToString()
        {
            return IsNull ? "[null]" : "[" + min + ", " + max + "]";
        }
    }
}
