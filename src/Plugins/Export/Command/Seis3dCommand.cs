/*
 * Streams a sub-cube of a seismic cube, after rejecting a cube whose Z domain the chosen format
 * excludes. The sub-cube's index range, taken from the cube settings, fixes the rows (I), columns
 * (J) and samples (K) that are sent. Samples are read trace by trace into row-major blocks of
 * whole rows, and each block waits for an acknowledgement. The progress level pushed for the
 * blocks is popped even on abort or error.
 */
using System;

using Slb.Ocean.Basics;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Plugins.Export.Util;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
	/// <summary>
	/// Sends a cube's traces as the import side's SEIS3D reads them: the header, the sub-cube's
	/// geometry, blocks of whole inlines each acknowledged, then the amplitude range.
	/// </summary>
	public class Seis3dCommand : ExportCommand
	{
		private SeismicCube cube;
		private CubeSettings settings;
		private short dataFormat;
		private string surveyName;

		public Seis3dCommand(SeismicCube cube, CubeSettings settings, short dataFormat, string surveyName)
		{
			this.cube = cube;
			this.settings = settings;
			this.dataFormat = dataFormat;
			this.surveyName = surveyName;
		}

		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
		{
			// As SEISZGY: a time cube is not sent for depth only, nor a depth cube for time only.
			if ((dataFormat == 1 && cube.Domain != Domain.ELEVATION_DEPTH) || (dataFormat == 0 && cube.Domain == Domain.ELEVATION_DEPTH))
				throw new ServerException("ERR-W: no valid data type to export for target Z domain");

			IndexRange3 r = settings.Cube.GetSubCubeIndexRange(cube);
			int rows = r.Max.I - r.Min.I + 1, cols = r.Max.J - r.Min.J + 1;
			// The K bounds may come reversed: Min.K 40 and Max.K 10 give firstK 10 and 31 samples.
			int firstK = Math.Min(r.Min.K, r.Max.K), numK = Math.Abs(r.Max.K - r.Min.K) + 1;
			// Rows per block, aiming at about a million samples: 200 columns of 500 samples is
			// 100000 per row, so 10 rows. The result is at least one row.
			int blockSize = Math.Max(1, 1000000 / (cols * numK));
			VolSettings vol = settings.VolSettings;
			double min, max;
			vol.GetRange(cube.ActualRange, out min, out max);

			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();
			Diag.Msg(1, "SEND: SEIS3D request\n");
			writer.Write("SEIS3D");
			writer.Write(DroidMapper.Instance.GetGuid(DomUtils.GetTopLevelSeismicCube(cube).SeismicCollection, true));
			writer.Write(surveyName);
			vol.WriteFormat(writer, blockSize, cube.Name);
			writer.Flush();
			if (!Acknowledged(reader))
				return;

			settings.Cube.Write(writer, null);
			writer.Flush();
			if (!Acknowledged(reader))
				return;

			progress.PushLevel("Sending " + cube.Name, rows / blockSize + 1);
			try
			{
				for (int start = 0; start < rows; start += blockSize)
				{
					int n = Math.Min(blockSize, rows - start);
					float[] block = new float[n * cols * numK];
					for (int i = 0; i < n; i++)
						for (int j = 0; j < cols; j++)
						{
							// Indices are offset by the sub-cube's minimum, and each trace fills
							// numK consecutive floats starting at (i·cols + j)·numK.
							ITrace trace = cube.GetTrace(r.Min.I + start + i, r.Min.J + j);
							for (int k = 0; k < numK; k++)
								block[(i * cols + j) * numK + k] = trace[firstK + k];
						}
					Diag.Msg(1, "SEND: {0} rows from {1}\n", n, start);
					vol.WriteSamples(writer, block, min, max);
					writer.Flush();
					// Every block is acknowledged here, whatever the protocol version.
					Acknowledged(reader);
					if (progress.IsAborted)
						throw new UserAbortException();
					progress.Increment(1);
				}
			}
			finally
			{
				progress.PopLevel();
			}

			VolSettings.WriteRange(writer, min, max);
			writer.Flush();
			Acknowledged(reader);
		}
	}
}
