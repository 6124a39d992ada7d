using System;
using TT.Util;
using TT.Protocol;

namespace TT.Plugins.Export.Command
{
	public abstract class ExportCommand
	{
		public const short DATA_MASK_TIME = 0x01;
		public const short DATA_MASK_DEPTH = 0x02;

		public static int ExportVersion;

		public abstract void Invoke(DataReader reader, DataWriter writer, UCProgress progress);

		/// <summary>
		/// "OK" passes, an "ERR-W:" reply throws ServerException, and any other reply is logged at
		/// level 0 with a trailing newline added if missing.
		/// </summary>
		protected void checkAndThrow(string ackMsg)
		{
			if(ackMsg != "OK")
			{
				if(ackMsg.StartsWith("ERR-W:"))
					throw new ServerException(ackMsg);
				else
					Diag.Msg(0, ackMsg + (ackMsg.EndsWith("\n") ? "" : "\n"));
			}
		}

		/// <summary>
		/// Writes the points' XY pairs for the peer, then their (depth, time) pairs, NaN where
		/// either is missing.
		/// </summary>
		protected static void WriteXyTd(DataWriter writer, Slb.Ocean.Geometry.Point3[] pts, double[] depth, double[] time)
		{
			TTXYConverter xyConv = new TTXYConverter(0);
			double[] xy = new double[pts.Length * 2];
			float[] td = new float[pts.Length * 2];
			for (int i = 0; i < pts.Length; i++)
			{
				Slb.Ocean.Geometry.Point2 p = xyConv.Convert(new Slb.Ocean.Geometry.Point2(pts[i].X, pts[i].Y));
				xy[2 * i] = p.X;
				xy[2 * i + 1] = p.Y;
				td[2 * i] = depth != null ? (float)depth[i] : float.NaN;
				td[2 * i + 1] = time != null ? (float)time[i] : float.NaN;
			}
			writer.Write(xy);
			writer.Write(td);
		}

		/// <summary>
		/// Reads and checks an acknowledgement: true for "OK" or when there is no reader to read
		/// one from.
		/// </summary>
		protected bool Acknowledged(DataReader reader)
		{
			if (reader == null)
				return true;
			string ack = reader.ReadString();
			Diag.Msg(1, "REC: got ack {0}\n", ack);
			checkAndThrow(ack);
			return ack == "OK";
		}

	}

}
