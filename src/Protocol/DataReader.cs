/*
 * Turns the big-endian byte stream back into numbers, strings, colours and arrays. Every read goes
 * through Take, which waits until it has the exact byte count or throws at end of stream.
 * TakeNumber and ReadArray then flip the bytes into host order. LoginCommand calls SkipSentinel
 * before reading a command's name, to find where the command starts.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using TT.Util;

namespace TT.Protocol
{
    /// <summary>
    /// Reads what DataWriter writes, in the format its summary gives. Every read first checks the
    /// shared progress, so a user abort stops a transfer.
    /// </summary>
    public class DataReader
    {
        private Stream stream;
        private UCProgress progress;

        public DataReader(Stream stream)
        {
            this.stream = stream;
        }

        public UCProgress Progress
        {
            set { progress = value; }
        }

        /// <summary>
        /// The abort check runs once per call, before reading. A value already being read is either
        /// finished or fails at end of stream.
        /// </summary>
        private byte[] Take(int count)
        {
            if (progress != null && progress.IsAborted)
                throw new UserAbortException();
            byte[] bytes = new byte[count];
            int got = 0;
            while (got < count)
            {
                // Stream.Read may return fewer bytes than asked for, so this loops until the value
                // is complete. A result of 0 means the stream ended, and the partial value is
                // dropped.
                int n = stream.Read(bytes, got, count - got);
                if (n <= 0)
                    throw new EndOfStreamException("The stream ended in the middle of a value");
                got += n;
            }
            return bytes;
        }

        private byte[] TakeNumber(int size)
        {
            byte[] bytes = Take(size);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        /// <summary>
        /// Skips bytes up to and including the next sentinel.
        /// </summary>
        public void SkipSentinel()
        {
            byte[] sentinel = DataWriter.SENTINEL;
            // On a mismatch the match restarts at 1 if the byte equals the sentinel's first byte,
            // otherwise at 0. With A5 54 37 5A, the input A5 A5 54 37 5A matches from the second
            // A5. This short restart is enough because A5 does not occur again in the sentinel.
            int matched = 0;
            while (matched < sentinel.Length)
            {
                byte b = Take(1)[0];
                if (b == sentinel[matched])
                    matched++;
                else
                    matched = (b == sentinel[0]) ? 1 : 0;
            }
        }

        public short ReadShort()
        {
            return BitConverter.ToInt16(TakeNumber(2), 0);
        }

        public int ReadInt()
        {
            return BitConverter.ToInt32(TakeNumber(4), 0);
        }

        public float ReadFloat()
        {
            return BitConverter.ToSingle(TakeNumber(4), 0);
        }

        public double ReadDouble()
        {
            return BitConverter.ToDouble(TakeNumber(8), 0);
        }

        public string ReadString()
        {
            int count = ReadInt();
            // Any negative count gives null, and a count of 0 gives an empty string, matching what
            // DataWriter writes.
            return count < 0 ? null : Encoding.UTF8.GetString(Take(count));
        }

        public Color ReadColor()
        {
            byte[] rgba = Take(4);
            // Bytes arrive as R, G, B, A, but FromArgb takes alpha first.
            return Color.FromArgb(rgba[3], rgba[0], rgba[1], rgba[2]);
        }

        public byte[] ReadByteArray()
        {
            int count = ReadInt();
            return count < 0 ? null : Take(count);
        }

        public short[] ReadShortArray()
        {
            return ReadArray(2, b => BitConverter.ToInt16(b, 0));
        }

        public int[] ReadIntArray()
        {
            return ReadArray(4, b => BitConverter.ToInt32(b, 0));
        }

        public float[] ReadFloatArray()
        {
            return ReadArray(4, b => BitConverter.ToSingle(b, 0));
        }

        public double[] ReadDoubleArray()
        {
            return ReadArray(8, b => BitConverter.ToDouble(b, 0));
        }

        private T[] ReadArray<T>(int size, Func<byte[], T> valueOf)
        {
            int count = ReadInt();
            if (count < 0)
                return null;
            byte[] all = Take(count * size);
            T[] values = new T[count];
            byte[] one = new byte[size];
            for (int i = 0; i < count; i++)
            {
                // The single element buffer is refilled before each reversal, so reversing it in
                // place never disturbs the next element.
                Array.Copy(all, i * size, one, 0, size);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(one);
                values[i] = valueOf(one);
            }
            return values;
        }
    }
}
