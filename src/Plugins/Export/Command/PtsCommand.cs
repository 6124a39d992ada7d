using System.Collections.Generic;

using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.DomainConversion;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
	/// <summary>
	/// The base of the commands that send points. WritePoints writes their count, XY pairs and
	/// (depth, time) pairs (NaN where the mask leaves one out; from the properties when there
	/// are some), then reads an acknowledgement.
	/// </summary>
	public abstract class PtsCommand : PropCommand
	{
		protected DomainConversionModel dcModel;
		protected Domain domain;
		protected List<double> depthProp;
		protected List<double> timeProp;

		protected PtsCommand(DomainConversionModel dcModel, Domain domain)
		{
			this.dcModel = dcModel;
			this.domain = domain;
		}

		protected void WritePoints(List<Point3> points, short mask, DataReader reader, DataWriter writer, UCProgress progress)
		{
			TTDepthConverter tdConv = new TTDepthConverter(domain, dcModel);
			Point3[] pts = points.ToArray();
			double[] depth = GetVertexTimeDepthArray(pts, depthProp, tdConv, new TTZConverter(Domain.ELEVATION_DEPTH, 0), (short)(mask & DATA_MASK_DEPTH));
			double[] time = GetVertexTimeDepthArray(pts, timeProp, tdConv, new TTZConverter(Domain.ELEVATION_TIME, 0), (short)(mask & DATA_MASK_TIME));
			Diag.Msg(1, "SEND: {0} points\n", pts.Length);
			writer.Write(pts.Length);
			WriteXyTd(writer, pts, depth, time);
			writer.Flush();
			Acknowledged(reader);
		}
	}
}
