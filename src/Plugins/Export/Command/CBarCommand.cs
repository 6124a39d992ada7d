/*
 * Exports a seismic colour table to a T7 server in two exchanges. The first sends a CBAR request
 * naming the host survey collection, plus the volume name for export versions below 20. If the
 * reply is OK, or there is no reader, the second sends the colour bar name, scale mode, value
 * range, a 256-entry colour table and a 256-entry control-point marker array. It then reads a
 * second acknowledgement.
 */
using System;
using System.Drawing;

using Slb.Ocean.Petrel.DomainObject.ColorTables;
using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Util;
using TT.Protocol;

namespace TT.Plugins.Export.Command
{
	public class CBarCommand : ExportCommand
	{
		private const int CDA_COLBAR_SCALE_LINEAR = 0;
		private const int CDA_COLBAR_SCALE_LOG = 1;
		private const int CDA_COLBAR_SCALE_AUTO = 2;
		private ColorTableAccess cta;
		private string hostName;
		private string hostGuid;
		private short hostType;
		private string cbarName;
		private string volName;

		public CBarCommand(ColorTableAccess cta, SeismicCollection coll, string srvyName, SeismicCube cube, string volName)
		{
			this.hostName = srvyName;
			this.hostGuid = DroidMapper.Instance.GetGuid(coll, true);
			this.hostType = 7;
			this.cta = cta;
			this.cbarName = cube.Name;
			this.volName = volName;
		}

		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
		{
			// Starting at OK lets the second exchange run when there is no reader to reply.
			string ACK = "OK";
			short domain;

			Diag.Msg ( 1, "SEND: Sentinel\n");
			writer.WriteSentinel();

			Diag.Msg ( 1, "SEND: CBAR request\n");
			writer.Write ( "CBAR");

			Diag.Msg ( 1, "SEND: Host Guid {0}\n", hostGuid);
			writer.Write ( hostGuid);

			Diag.Msg ( 1, "SEND: Host Name {0}\n", hostName);
			writer.Write ( hostName);

			Diag.Msg ( 1, "SEND: Host Type {0}\n", hostType);
			writer.Write ( hostType);

			// Older protocol versions also expect the volume name
			if (ExportCommand.ExportVersion < 20)
			{
				Diag.Msg ( 1, "SEND: Volume name {0}\n", volName);
				writer.Write(volName);
			}

			writer.Flush();

			if (reader != null)
			{
				Diag.Msg ( 1, "REC: acknowledgement\n");
				ACK = reader.ReadString();
				Diag.Msg ( 1, "REC: got {0}\n", ACK);

				// Check return message.
				checkAndThrow (ACK);
			}

			// If ok this isn't for spectrum modifiers
			if (ACK == "OK")
			{
				Diag.Msg ( 1, "SEND: cbar name {0}\n", cbarName);
				writer.Write ( cbarName);

				int scaleMode;
				// An Auto limit strategy takes precedence over the logarithmic flag and gives 2;
				// otherwise the mode is 1 for logarithmic and 0 for linear. The scale mode is sent
				// as an int, not a short.
				if (cta.LimitStrategy == ColorTableLimitStrategy.Auto)
					scaleMode = CDA_COLBAR_SCALE_AUTO;
				else
					scaleMode = cta.IsLogarithmic ? CDA_COLBAR_SCALE_LOG : CDA_COLBAR_SCALE_LINEAR;
				Diag.Msg ( 1, "SEND: scale mode {0}\n", scaleMode);
				writer.Write ( scaleMode);

				domain = -1;
				Diag.Msg ( 1, "SEND: unit domain -1\n");
				writer.Write ( domain);

				Diag.Msg ( 1, "SEND: c1 {0}\n", cta.ValueRange.Min);
				writer.Write( (float)cta.ValueRange.Min);
				
				Diag.Msg ( 1, "SEND: c2 {0}\n", cta.ValueRange.Max);
				writer.Write( (float)cta.ValueRange.Max);

				Diag.Msg ( 1, "SEND: num labels 5\n");
				writer.Write ( 5);

				// Get the 256 colours
				Color[] lut = new Color[256];
				lut[0] = cta.GetColor(cta.ValueRange.Min);
				Diag.Msg ( 1, "Color 0: {0} = {1}\n", cta.ValueRange.Min, lut[0]);
				// Entries 1 to 254 are sampled at Min + i*(range/256), while entries 0 and 255 are
				// pinned to Min and Max. For Min 0 and Max 256, entry 254 samples 254 and entry
				// 255 samples 256.
				double increment = Math.Abs(cta.ValueRange.Max - cta.ValueRange.Min) / 256.0;
				for (int i=1;i<255;i++)
				{
					double position = cta.ValueRange.Min + (increment * (double)i);
					lut[i] = cta.GetColor(position);
					Diag.Msg ( 1, "SEND: Color {0}: {1} = {2}\n", i, position, lut[i]);
				}
				lut[255] = cta.GetColor(cta.ValueRange.Max);
				Diag.Msg ( 1, "SEND: Color 255: {0} = {1}\n", cta.ValueRange.Max, lut[255]);
				Diag.Msg ( 1, "SEND: 256 colors\n");
				writer.Write ( lut);

				// Create the marker array
				byte[] marker = new byte[256];
				// Each control point maps to index round((position - Min) * 256 / range), with
				// halves rounded away from zero, and indices outside 0..255 are dropped. With Min
				// 0 and Max 100, a point at 50 marks entry 128, while a point at 100 gives 256 and
				// marks nothing.
				increment = 256.0 / Math.Abs(cta.ValueRange.Max - cta.ValueRange.Min);
				foreach(ColorControlPoint pt in cta.ColorControlPoints)
				{
					double position = (pt.Position - cta.ValueRange.Min) * (increment);
					int index = (int)Math.Round(position,MidpointRounding.AwayFromZero);
					if ((index >= 0) && (index < 256))
					{
						Diag.Msg(1,"ControlPoint {0} -> Marker {1}\n",pt.Position,index);
						marker[index] = 1;
					}
				}
				Diag.Msg(1, "SEND: 256 marker values\n");
				writer.Write(marker);

				writer.Flush();

				if (reader != null)
				{
					Diag.Msg ( 1, "REC: ack\n");
					ACK = reader.ReadString();
					Diag.Msg ( 1, "REC: got {0}\n", ACK);

					// Check return message.
					checkAndThrow(ACK);
				}
			}
		}
	}
}
