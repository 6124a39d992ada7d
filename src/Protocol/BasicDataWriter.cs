/*
 * Serialises shorts, ints, floats, doubles and arrays of them onto the given stream as big-endian
 * bytes. Every value passes through Put, so the abort check lives in one place. Arrays are packed
 * into one buffer and written with a single Put.
 */
using System;
using System.IO;
using TT.Util;

namespace TT.Protocol
{
    /// <summary>
    /// Writes the protocol's numbers and number arrays to a stream, in the format that DataWriter
    /// describes. Every write first checks the shared progress, so a user abort stops a transfer.
    /// </summary>
    public class BasicDataWriter
    {
        protected Stream stream;
        private UCProgress progress;

        public BasicDataWriter(Stream stream)
        {
            this.stream = stream;
        }

        public UCProgress Progress
        {
            set { progress = value; }
        }

        /// <summary>
        /// The abort check runs before any byte of the value goes out, so an aborted value is never
        /// half written.
        /// </summary>
        protected void Put(byte[] bytes)
        {
            if (progress != null && progress.IsAborted)
                throw new UserAbortException();
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reverses the caller's array in place on little-endian hosts. Each caller passes the
        /// fresh array from BitConverter.GetBytes, so no shared data is changed.
        /// </summary>
        protected static byte[] BigEndian(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        public void Write(short value)
        {
            Put(BigEndian(BitConverter.GetBytes(value)));
        }

        public void Write(int value)
        {
            Put(BigEndian(BitConverter.GetBytes(value)));
        }

        public void Write(float value)
        {
            Put(BigEndian(BitConverter.GetBytes(value)));
        }

        public void Write(double value)
        {
            Put(BigEndian(BitConverter.GetBytes(value)));
        }

        public void Write(short[] values)
        {
            WriteArray(values, 2, (v, i) => BitConverter.GetBytes(v[i]));
        }

        public void Write(int[] values)
        {
            WriteArray(values, 4, (v, i) => BitConverter.GetBytes(v[i]));
        }

        public void Write(float[] values)
        {
            WriteArray(values, 4, (v, i) => BitConverter.GetBytes(v[i]));
        }

        public void Write(double[] values)
        {
            WriteArray(values, 8, (v, i) => BitConverter.GetBytes(v[i]));
        }

        /// <summary>
        /// The element count, or -1 for a null array, then the elements.
        /// </summary>
        private void WriteArray<T>(T[] values, int size, Func<T[], int, byte[]> bytesOf)
        {
            // A null array is only the count -1, with no elements after it. An int[] {1, 2} goes
            // as 00 00 00 02, then 00 00 00 01 00 00 00 02.
            Write(values == null ? -1 : values.Length);
            if (values == null)
                return;
            byte[] all = new byte[values.Length * size];
            for (int i = 0; i < values.Length; i++)
                Array.Copy(BigEndian(bytesOf(values, i)), 0, all, i * size, size);
            // One Put for the whole array means one abort check per array, not one per element.
            Put(all);
        }

        public void Flush()
        {
            stream.Flush();
        }
    }
}
