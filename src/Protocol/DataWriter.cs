using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace TT.Protocol
{
    /// <summary>
    /// Writes the protocol. The wire format, which DataReader reads back value for value:
    /// numbers are big-endian (short 2 bytes, int 4, float 4 and double 8, IEEE); a string is its
    /// UTF-8 byte count as an int, then the bytes (-1 for null); an array is its element count as
    /// an int (-1 for null), then the elements; a colour is 4 bytes R, G, B, A, and a colour array
    /// goes as a byte array of 4 bytes a colour; the sentinel is the 4 bytes of SENTINEL, which
    /// opens each command so that a reader can find its start after stray bytes.
    /// </summary>
    public class DataWriter : BasicDataWriter
    {
        public static readonly byte[] SENTINEL = { 0xA5, 0x54, 0x37, 0x5A };

        public DataWriter(Stream stream) : base(stream)
        {
        }

        public void WriteSentinel()
        {
            Put((byte[])SENTINEL.Clone());
        }

        public void Write(string value)
        {
            if (value == null)
            {
                Write(-1);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            Write(bytes.Length);
            Put(bytes);
        }

        public void Write(byte[] values)
        {
            Write(values == null ? -1 : values.Length);
            if (values != null)
                Put(values);
        }

        public void Write(Color color)
        {
            Put(new byte[] { color.R, color.G, color.B, color.A });
        }

        public void Write(Color[] colors)
        {
            byte[] bytes = null;
            if (colors != null)
            {
                bytes = new byte[colors.Length * 4];
                for (int i = 0; i < colors.Length; i++)
                {
                    bytes[i * 4] = colors[i].R;
                    bytes[i * 4 + 1] = colors[i].G;
                    bytes[i * 4 + 2] = colors[i].B;
                    bytes[i * 4 + 3] = colors[i].A;
                }
            }
            Write(bytes);
        }
    }
}
