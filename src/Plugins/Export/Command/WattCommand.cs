using System;
using System.Collections.Generic;
using System.Linq;

using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Units;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
	/// <summary>
	/// Sends a well log, resampled at the interval, as the import side's WATT reads it (from
	/// protocol 12): the well, its definition (by name, as ADEF sent it) and the log → ack →
	/// colour, run and version numbers, and (MD, value) pairs → ack.
	/// </summary>
	public class WattCommand : ExportCommand
	{
		private const short CDA_ADEF_FORM_LOGCURVE = 0;

		private WellLog log;
		private string boreName;
		private double interval;

		public WattCommand(WellLog log, string boreName, double interval)
		{
			this.log = log;
			this.boreName = boreName;
			this.interval = interval;
		}

		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
		{
			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();
			Diag.Msg(1, "SEND: WATT request\n");
			writer.Write("WATT");
			writer.Write(DroidMapper.Instance.GetGuid(log.Borehole, true));
			writer.Write(boreName);
			writer.Write("");
			writer.Write(log.WellLogVersion.Name);
			writer.Write(DroidMapper.Instance.GetGuid(log, true));
			writer.Write(log.Name);
			writer.Write(CDA_ADEF_FORM_LOGCURVE);
			writer.Flush();
			if (!Acknowledged(reader))
				return;

			IUnitConverter md = TTUnits.GetConverter(Domain.MD.UnitMeasurement, 0);
			IUnitConverter values = TTUnits.GetConverter(log.WellLogVersion.Template.UnitMeasurement, 0);
			List<float> pairs = new List<float>();
			foreach (WellLogSample sample in Resample())
			{
				pairs.Add((float)(md != null ? md.Convert(sample.MD) : sample.MD));
				pairs.Add(values != null && !float.IsNaN(sample.Value) ? (float)values.Convert(sample.Value) : sample.Value);
			}
			Diag.Msg(1, "SEND: {0} samples\n", pairs.Count / 2);
			writer.Write(DomUtils.GetDomainObjectColor(log.WellLogVersion));
			writer.Write(1);
			writer.Write(1);
			writer.Write(pairs.Count / 2);
			if (pairs.Count > 0)
				writer.Write(pairs.ToArray());
			writer.Flush();
			Acknowledged(reader);
		}

		/// <summary>
		/// The log at every interval from its first MD to its last, interpolated between its
		/// samples; undefined (NaN) where a neighbour is.
		/// </summary>
		private IEnumerable<WellLogSample> Resample()
		{
			WellLogSample[] samples = log.Samples.OrderBy(s => s.MD).ToArray();
			if (samples.Length == 0 || interval <= 0)
				yield break;
			int next = 0;
			for (double at = samples[0].MD; at <= samples[samples.Length - 1].MD + 1e-9; at += interval)
			{
				while (next < samples.Length - 1 && samples[next + 1].MD < at)
					next++;
				WellLogSample a = samples[next], b = samples[Math.Min(next + 1, samples.Length - 1)];
				double f = b.MD > a.MD ? Math.Min(1, Math.Max(0, (at - a.MD) / (b.MD - a.MD))) : 0;
				yield return new WellLogSample(at, (float)(a.Value + f * (b.Value - a.Value)));
			}
		}
	}
}
