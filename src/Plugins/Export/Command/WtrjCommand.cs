/*
 * Invoke builds the whole reply from the trajectory's polyline records in one pass, so the point
 * count, first MD and both arrays line up record by record; two acknowledgements split the header
 * from the data.
 */
using System.Collections.Generic;

using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Units;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
	/// <summary>
	/// Sends a well's trajectory as the import side's WTRJ reads it: the well → ack → the number
	/// of points, the first MD and the MD interval, XY pairs and (MD, Z) pairs, no check shots
	/// → ack.
	/// </summary>
	public class WtrjCommand : ExportCommand
	{
		private Borehole bore;
		private string name;
		private double interval;

		public WtrjCommand(Borehole bore, string name, double interval)
		{
			this.bore = bore;
			this.name = name;
			this.interval = interval;
		}

		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
		{
			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();
			Diag.Msg(1, "SEND: WTRJ request\n");
			writer.Write("WTRJ");
			writer.Write(DroidMapper.Instance.GetGuid(bore, true));
			writer.Write(name);
			writer.Flush();
			// Without an acknowledgement of the header, nothing more is written and no second
			// acknowledgement is read.
			if (!Acknowledged(reader))
				return;

			TTXYConverter xy = new TTXYConverter(0);
			TTZConverter z = new TTZConverter(Domain.ELEVATION_DEPTH, 0);
			IUnitConverter md = TTUnits.GetConverter(Domain.MD.UnitMeasurement, 0);
			List<double> points = new List<double>();
			List<float> traj = new List<float>();
			// Each record adds two doubles to points and two floats to traj, so for three records
			// count is 6 / 2 = 3.
			foreach (TrajectoryPolylineRecord record in bore.Trajectory.TrajectoryPolylineRecords)
			{
				Point2 p = xy.Convert(new Point2(record.Point.X, record.Point.Y));
				points.Add(p.X);
				points.Add(p.Y);
				// When md is null the MD goes out in its own unit.
				traj.Add((float)(md != null ? md.Convert(record.MD) : record.MD));
				traj.Add((float)z.Convert(record.Point.Z));
			}
			int count = points.Count / 2;
			Diag.Msg(1, "SEND: {0} trajectory points\n", count);
			writer.Write(count);
			// With no records only the zero count is written before the flush and acknowledgement.
			if (count > 0)
			{
				writer.Write(traj[0]);
				// The interval uses the same MD converter as the samples, so both share one unit.
				writer.Write((float)(md != null ? md.Convert(interval) : interval));
				writer.Write(points.ToArray());
				writer.Write(traj.ToArray());
				// A zero check-shot count.
				writer.Write(0);
			}
			writer.Flush();
			Acknowledged(reader);
		}
	}
}
