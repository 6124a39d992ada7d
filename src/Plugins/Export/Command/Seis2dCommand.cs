/*
 * Streams one 2D line in stages: a header, then the line's geometry, then its samples, and stops
 * if the header or geometry is not acknowledged. All samples are first gathered into one array
 * ordered by trace J. That array is then cut into blocks, and every block is scaled with a single
 * amplitude range taken before anything is sent.
 */
using System;

using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Plugins.Export.Util;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
	/// <summary>
	/// Sends a 2D line's traces as the import side's SEIS2D reads them: the header, the line's
	/// geometry with Z, blocks of traces (acknowledged from protocol 7), then the amplitude range.
	/// </summary>
	public class Seis2dCommand : ExportCommand
	{
		private SeismicLine2D line;
		private VolSettings settings;
		private string surveyName;

		public Seis2dCommand(SeismicLine2D line, VolSettings settings, string surveyName)
		{
			this.line = line;
			this.settings = settings;
			this.surveyName = surveyName;
		}

		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
		{
			SeismicLine2DCollection coll = line.SeismicLine2DCollection;
			TTSeismicLine ttLine = new TTSeismicLine(line);
			int traces = line.TraceCount, numK = ttLine.NumSampPerTrace;
			// Traces per block, aiming at about a million samples: with 500 samples per trace that
			// is 2000 traces. The result is never below one, and the inner Max keeps a zero sample
			// count from dividing by zero.
			int blockSize = Math.Max(1, 1000000 / Math.Max(1, numK));
			double min, max;
			settings.GetRange(coll.ActualRange, out min, out max);

			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();
			Diag.Msg(1, "SEND: SEIS2D request\n");
			writer.Write("SEIS2D");
			writer.Write(DroidMapper.Instance.GetGuid(coll.SeismicCollection, true));
			writer.Write(surveyName);
			// As LNAV: the line's guid with its collection's name.
			writer.Write(DroidMapper.Instance.GetGuid(line, true));
			writer.Write(coll.Name);
			settings.WriteFormat(writer, blockSize, coll.Name);
			writer.Flush();
			if (!Acknowledged(reader))
				return;

			ttLine.Write(writer, true);
			writer.Flush();
			if (!Acknowledged(reader))
				return;

			// Each trace lands at its J, so J must lie between 0 and TraceCount − 1, whatever
			// order Traces yields them in.
			float[] samples = new float[traces * numK];
			foreach (ITrace trace in line.Traces)
				for (int k = 0; k < numK; k++)
					samples[trace.J * numK + k] = trace[k];
			for (int start = 0; start < traces; start += blockSize)
			{
				// The last block is short: 4500 traces at 2000 per block go as 2000, 2000, then
				// 500.
				int n = Math.Min(blockSize, traces - start);
				float[] block = new float[n * numK];
				Array.Copy(samples, start * numK, block, 0, block.Length);
				Diag.Msg(1, "SEND: {0} traces from {1}\n", n, start);
				settings.WriteSamples(writer, block, min, max);
				writer.Flush();
				if (ExportVersion >= 7)
					Acknowledged(reader);
				if (progress.IsAborted)
					throw new UserAbortException();
			}

			VolSettings.WriteRange(writer, min, max);
			writer.Flush();
			Acknowledged(reader);
		}
	}
}
