using System;
using System.Collections.Generic;
using System.Linq;

using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.DomainConversion;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
	/// <summary>
	/// The base of the commands that send polylines as segments. WriteSegs writes the layout the
	/// import side's FSEGS reads: the count, then per segment its point count and, for two or
	/// more points, its type, [with context] the seismic it lies on, XY pairs, (depth, time)
	/// pairs (NaN where the mask leaves one out) and a flag per point; then an acknowledgement.
	/// </summary>
	public abstract class SegsCommand : ExportCommand
	{
		/// <summary>A polyline, the seismic it lies on if any, and its time and depth from properties, if any.</summary>
		public class Segment
		{
			public Segment(Polyline3 polyline, List<Point3> timeVals, List<Point3> depthVals)
				: this(polyline, "", 0, "", timeVals, depthVals)
			{
			}

			public Segment(Polyline3 polyline, string ctxGuid, short ctxType, string ctxName, List<Point3> timeVals, List<Point3> depthVals)
			{
				Polyline = polyline;
				CtxGuid = ctxGuid;
				CtxType = ctxType;
				CtxName = ctxName;
				TimeVals = timeVals;
				DepthVals = depthVals;
			}

			public Polyline3 Polyline { get; private set; }
			public string CtxGuid { get; private set; }
			public short CtxType { get; private set; }
			public string CtxName { get; private set; }
			public List<Point3> TimeVals { get; private set; }
			public List<Point3> DepthVals { get; private set; }
		}

		protected DomainConversionModel dcModel;
		protected Domain domain;

		protected SegsCommand(DomainConversionModel dcModel, Domain domain)
		{
			this.dcModel = dcModel;
			this.domain = domain;
		}

		protected void WriteSegs(List<Segment> segs, bool withContext, short mask, DataReader reader, DataWriter writer, UCProgress progress)
		{
			TTDepthConverter zConv = new TTDepthConverter(domain, dcModel);
			Diag.Msg(1, "SEND: {0} segments\n", segs.Count);
			writer.Write(segs.Count);
			foreach (Segment seg in segs)
			{
				Point3[] pts = seg.Polyline.ToArray();
				writer.Write(pts.Length);
				if (pts.Length < 2)
					continue;
				writer.Write((short)0);
				if (withContext)
				{
					writer.Write(seg.CtxGuid ?? "");
					writer.Write(seg.CtxType);
					if (ExportVersion >= 8)
						writer.Write(seg.CtxName ?? "");
				}
				Point3[] depth = (mask & DATA_MASK_DEPTH) == 0 ? null
					: seg.DepthVals != null ? new TTZConverter(Domain.ELEVATION_DEPTH, 0).Convert(seg.DepthVals.ToArray()) : zConv.ConvertToDepth(pts);
				Point3[] time = (mask & DATA_MASK_TIME) == 0 ? null
					: seg.TimeVals != null ? new TTZConverter(Domain.ELEVATION_TIME, 0).Convert(seg.TimeVals.ToArray()) : zConv.ConvertToTime(pts);
				WriteXyTd(writer, pts, depth != null ? depth.Select(p => p.Z).ToArray() : null, time != null ? time.Select(p => p.Z).ToArray() : null);
				writer.Write(new byte[pts.Length]);
				if (progress != null && progress.IsAborted)
					throw new UserAbortException();
			}
			writer.Flush();
			Acknowledged(reader);
		}
	}
}
