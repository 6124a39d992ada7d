using System;

using Slb.Ocean.Petrel.DomainObject.Seismic;

namespace TT.Plugins.Export.Util
{
    /// <summary>
    /// How a volume's traces are sent: the amplitude range, the sample format (as the import's
    /// BGL formats: 1 = 8-bit, 2 = 16-bit, 4 = float; amplitudes are scaled from the range into
    /// the integer formats), and the ZGY file when the volume is linked rather than sent.
    /// </summary>
    public class VolSettings
    {
        public const short FORMAT_8BIT = 1;
        public const short FORMAT_16BIT = 2;
        public const short FORMAT_FLOAT = 4;

        /// <summary>The range is taken from the data when it is sent.</summary>
        public VolSettings()
        {
            RangeStart = double.NaN;
            RangeEnd = double.NaN;
            SampleFormat = FORMAT_FLOAT;
            ZgyFile = "";
        }

        /// <summary>The cube's own range, when it has one, and sample format.</summary>
        public VolSettings(SeismicCube cube) : this()
        {
            if (cube.ActualRange.Max > cube.ActualRange.Min)
            {
                RangeStart = cube.ActualRange.Min;
                RangeEnd = cube.ActualRange.Max;
            }
            if (cube.StorageType == typeof(sbyte))
                SampleFormat = FORMAT_8BIT;
            else if (cube.StorageType == typeof(short))
                SampleFormat = FORMAT_16BIT;
        }

        public double RangeStart { get; set; }

        public double RangeEnd { get; set; }

        public short SampleFormat { get; set; }

        public string ZgyFile { get; set; }

        /// <summary>
        /// The amplitude range the samples are scaled from: the chosen one, or for the integer
        /// formats the data's own when none is chosen.
        /// </summary>
        public void GetRange(Slb.Ocean.Basics.Range1<double> actual, out double min, out double max)
        {
            min = RangeStart;
            max = RangeEnd;
            if (SampleFormat != FORMAT_FLOAT && (double.IsNaN(min) || double.IsNaN(max)))
            {
                min = actual.Min;
                max = actual.Max;
            }
        }

        /// <summary>
        /// The traces' format as SEIS3D and SEIS2D send it: the sample format as stored and as
        /// sent, no gain or offset, the traces in a block and the volume's name.
        /// </summary>
        public void WriteFormat(TT.Protocol.DataWriter writer, int blockSize, string volume)
        {
            TT.Util.Diag.Msg(1, "SEND: sample format {0}, block size {1}, volume {2}\n", SampleFormat, blockSize, volume);
            writer.Write(SampleFormat);
            writer.Write(SampleFormat);
            writer.Write(1.0);
            writer.Write(0.0);
            writer.Write(blockSize);
            writer.Write(volume);
        }

        /// <summary>What follows the traces: the amplitude range, no null amplitude (NaN), and no colour bar.</summary>
        public static void WriteRange(TT.Protocol.DataWriter writer, double min, double max)
        {
            TT.Util.Diag.Msg(1, "SEND: amplitude range {0} -> {1}\n", min, max);
            writer.Write((float)min);
            writer.Write((float)max);
            writer.Write(float.NaN);
            if (TT.Plugins.Export.Command.ExportCommand.ExportVersion >= 12)
                writer.Write((short)0);
            else
                writer.Write(0);
        }

        /// <summary>
        /// Writes the samples in the sample format: the integer formats map the range onto their
        /// whole span (8-bit values as bytes), floats go as they are.
        /// </summary>
        public void WriteSamples(TT.Protocol.DataWriter writer, float[] samples, double min, double max)
        {
            int span = SampleFormat == FORMAT_8BIT ? sbyte.MaxValue : short.MaxValue;
            Func<float, int> scale = v => (int)Math.Round(Math.Max(-span, Math.Min(span, -span + 2.0 * span * (v - min) / (max - min))));
            if (SampleFormat == FORMAT_8BIT)
                writer.Write(Array.ConvertAll(samples, v => unchecked((byte)(sbyte)scale(v))));
            else if (SampleFormat == FORMAT_16BIT)
                writer.Write(Array.ConvertAll(samples, v => (short)scale(v)));
            else
                writer.Write(samples);
        }
    }
}
