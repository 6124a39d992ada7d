// A plain stand-in for the host's 3D scene graph (OIV.Inventor.Fields): a node's fields keep what
// they are given.
using System;
using System.Collections.Generic;

namespace OIV.Inventor.Fields
{
    public class SoSField<T>
    {
        public T Value { get; set; }
        /// <summary>
        /// Only stores the value here; in Open Inventor, setting a field also notifies the node
        /// that owns it, so views showing that node redraw.
        /// </summary>
        public void SetValue(T value) { Value = value; }
    }

    public class SoMField<T>
    {
        private readonly List<T> values = new List<T>();

        public int Count
        {
            get { return values.Count; }
            set
            {
                while (values.Count > value) values.RemoveAt(values.Count - 1);
                while (values.Count < value) values.Add(default(T));
            }
        }

        public T this[int index]
        {
            get { return values[index]; }
            set { Set1Value(index, value); }
        }

        public void Set1Value(int index, T value)
        {
            if (Count <= index)
                Count = index + 1;
            values[index] = value;
        }

        public void SetValues(int start, T[] newValues)
        {
            for (int i = 0; i < newValues.Length; i++)
                Set1Value(start + i, newValues[i]);
        }

        public void SetValue(T value)
        {
            Count = 1;
            values[0] = value;
        }
    }

    public class SoMFVec2f : SoMField<SbVec2f>
    {
        public void Set1Value(int index, float x, float y) { Set1Value(index, new SbVec2f(x, y)); }
    }

    public class SoSFImage
    {
        public SbVec2i32 Size { get; private set; }
        public int Components { get; private set; }
        public byte[] Pixels { get; private set; }

        public void SetValue(SbVec2i32 size, int components, byte[] pixels)
        {
            Size = size; Components = components; Pixels = pixels;
        }
    }
}
