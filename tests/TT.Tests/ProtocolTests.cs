/*
 * Checks that DataReader reads back, in the same order, what DataWriter put into a shared memory
 * stream, since reads take values by position. It also checks that SkipSentinel passes over stray
 * bytes, and that a cancelled UCProgress stops both reading and writing.
 */
using System;
using System.Drawing;
using System.IO;
using TT.Protocol;
using TT.Util;
using Xunit;

namespace TT.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void EveryWrittenValueReadsBack()
        {
            MemoryStream stream = new MemoryStream();
            DataWriter writer = new DataWriter(stream);
            // The sentinel goes first so the reader's SkipSentinel has a marker to find.
            writer.WriteSentinel();
            writer.Write("CAT");
            writer.Write((short)-7);
            writer.Write(123456789);
            writer.Write(1.5f);
            writer.Write(-2.25e10);
            writer.Write(Color.FromArgb(128, 10, 20, 30));
            writer.Write(new[] { Color.Red, Color.FromArgb(1, 2, 3, 4) });
            writer.Write(new byte[] { 1, 255 });
            writer.Write(new short[] { -1, 2 });
            writer.Write(new[] { 3, -4 });
            writer.Write(new[] { 0.5f, float.NaN });
            writer.Write(new[] { 1e300, -0.0 });
            // Nulls are written too, and the read side expects null back rather than empty values.
            writer.Write((string)null);
            writer.Write((float[])null);
            writer.Flush();

            stream.Position = 0;
            DataReader reader = new DataReader(stream);
            reader.SkipSentinel();
            Assert.Equal("CAT", reader.ReadString());
            Assert.Equal(-7, reader.ReadShort());
            Assert.Equal(123456789, reader.ReadInt());
            Assert.Equal(1.5f, reader.ReadFloat());
            Assert.Equal(-2.25e10, reader.ReadDouble());
            Assert.Equal(Color.FromArgb(128, 10, 20, 30), reader.ReadColor());
            // The colour array reads back as four bytes per colour in R, G, B, A order: Red gives
            // 255, 0, 0, 255 and FromArgb(1, 2, 3, 4) gives 2, 3, 4, 1.
            Assert.Equal(new byte[] { 255, 0, 0, 255, 2, 3, 4, 1 }, reader.ReadByteArray());
            Assert.Equal(new byte[] { 1, 255 }, reader.ReadByteArray());
            Assert.Equal(new short[] { -1, 2 }, reader.ReadShortArray());
            Assert.Equal(new[] { 3, -4 }, reader.ReadIntArray());
            Assert.Equal(new[] { 0.5f, float.NaN }, reader.ReadFloatArray());
            Assert.Equal(new[] { 1e300, -0.0 }, reader.ReadDoubleArray());
            Assert.Null(reader.ReadString());
            Assert.Null(reader.ReadFloatArray());
            // Ending exactly at the stream's end shows that no value, nulls included, read too few
            // or too many bytes.
            Assert.Equal(stream.Length, stream.Position);
        }

        [Fact]
        public void SkipSentinelFindsTheCommandAfterStrayBytes()
        {
            MemoryStream stream = new MemoryStream();
            DataWriter writer = new DataWriter(stream);
            writer.Write(new byte[] { 0xA5, 0x54, 0xA5 });
            // A lone first sentinel byte just before the real sentinel gives SkipSentinel a false
            // start to pass over.
            stream.WriteByte(DataWriter.SENTINEL[0]);
            writer.WriteSentinel();
            writer.Write("EXIT");

            stream.Position = 0;
            DataReader reader = new DataReader(stream);
            reader.SkipSentinel();
            Assert.Equal("EXIT", reader.ReadString());
            // With no later sentinel, SkipSentinel throws EndOfStreamException.
            Assert.Throws<EndOfStreamException>(() => reader.SkipSentinel());
        }

        [Fact]
        public void AnAbortedProgressStopsReadsAndWrites()
        {
            MemoryStream stream = new MemoryStream();
            using (UCProgress progress = new UCProgress("Test"))
            {
                DataWriter writer = new DataWriter(stream);
                writer.Progress = progress;
                // Written before cancelling, so the stream holds a whole int and the reader's
                // abort cannot come from running out of data.
                writer.Write(1);
                UiHelpers.Find<System.Windows.Forms.Button>(progress, "cancel").PerformClick();
                Assert.Throws<UserAbortException>(() => writer.Write(2));

                stream.Position = 0;
                DataReader reader = new DataReader(stream);
                reader.Progress = progress;
                Assert.Throws<UserAbortException>(() => reader.ReadInt());
            }
        }
    }
}
