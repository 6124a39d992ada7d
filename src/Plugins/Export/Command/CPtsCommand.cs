/*
 * Exports a point set under the CPTS request in two phases. Invoke first works out which Z
 * datasets can be produced. It then writes the request, guid, name and a time/depth mask, and
 * waits for one acknowledgement. After that it sends the color and point style, then passes the
 * points and the mask to the inherited WritePoints. The inherited depthProp and timeProp fields
 * are set here before WritePoints runs.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using TT.Util;
using TT.Protocol;
using Slb.Ocean.Petrel;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.DomainObject.DomainConversion;
using Slb.Ocean.Petrel.UI.Style;

namespace TT.Plugins.Export.Command
{
	public class CPtsCommand : PtsCommand
	{
		private PointSet points;
		private short dataFormat;
		private string timeAttrib;
		private string depthAttrib;


		public CPtsCommand(PointSet points, string name, DomainConversionModel dcModel, short dataFormat, string timeAttrib, string depthAttrib)
			: base(dcModel, points.Domain)
		{
			this.points = points;
			this.dataFormat = dataFormat;
			this.timeAttrib = timeAttrib;
			this.depthAttrib = depthAttrib;
		}
	

		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
		{
			string ackMsg = "OK";

			TTXYConverter xyconv = new TTXYConverter(0);
			TTDepthConverter zconv = new TTDepthConverter(points.Domain, dcModel);

			// This should ALWAYS work even when no dcModel is available
			depthProp = depthAttrib != null ? this.GetPointSetDomainPropertyPoints(points, Domain.ELEVATION_DEPTH, depthAttrib) : null;

			// This might not always work, for example when no dcModel is available
			timeProp = timeAttrib != null ? this.GetPointSetDomainPropertyPoints(points, Domain.ELEVATION_TIME, timeAttrib) : null;

			short datasetMask = 0;
			// The time bit 0x01 is possible unless dataFormat is 1, and the depth bit 0x02 unless
			// dataFormat is 0; each also needs either a domain conversion or a matching attribute.
			// For example, dataFormat 0 with a time attribute gives mask 0x01, while dataFormat 2
			// with both gives 0x03.
			if(dataFormat != 1 && (zconv.CanConvertToTime(points.Domain) || timeProp != null))
				datasetMask |= 0x01;
			if(dataFormat != 0 && (zconv.CanConvertToDepth(points.Domain) || depthProp != null))
				datasetMask |= 0x02;

			// This check runs before anything is written, so an export with nothing to send leaves
			// the stream untouched.
			if(datasetMask == 0)
				throw new ServerException("ERR-W: no valid data to export for target Z domain");


			// Send a sentinel to flush out any garbage
			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();

			Diag.Msg(1, "SEND: CPTS request\n");
			writer.Write("CPTS");


			// Send guid
			string guid = DroidMapper.Instance.GetGuid(points, true);
			Diag.Msg(1, "SEND: Guid {0}\n", guid);
			writer.Write(guid);

			Diag.Msg(1, "SEND: Name {0}\n", points.Name);
			writer.Write(points.Name);
			// The casts here and below require writer to be a BasicDataWriter, or an
			// InvalidCastException is thrown partway through the message.
			Diag.Msg(1, "SEND: Data mask {0}\n", datasetMask);
			((BasicDataWriter)writer).Write(datasetMask);


			// Flush
			writer.Flush();

			// Read first server reply
			if(reader != null)
			{
				Diag.Msg(1, "REC: ack\n");
				ackMsg = reader.ReadString();
				Diag.Msg(1, "REC: got {0}\n", ackMsg);

				checkAndThrow(ackMsg);
			}


			// Color and style are written even after a non-error, non-OK first reply, because
			// checkAndThrow only throws for "ERR-W:" replies.
			Color c = DomUtils.GetDomainObjectColor(points);

			Diag.Msg(1, "SEND: Color {0}\n", c.ToArgb());
			writer.Write(c);

			IPointSetStyle ps = null;

			// The style is looked up only for the active toggle window; with none, ps stays null
			// and the defaults below are sent.
			if(PetrelProject.ToggleWindows.Active != null)
			{
				// May return a Decorator which we can use anyway
				IStyleFactory sf = CoreSystem.GetService<IStyleFactory>(points);
				ps = (IPointSetStyle)sf.GetStyle(points, PetrelProject.ToggleWindows.Active);
			}

			if(ps != null)
			{
				Diag.Msg(1, "SEND: Point size {0}\n", ps.PointsDepiction.Size);
				((BasicDataWriter)writer).Write(ps.PointsDepiction.Size);

				string symPtr;
				try
				{
					symPtr = TTCulture.GetPointStyle(ps.PointsDepiction.SymbolType);
				}
				catch(Exception)
				{
					// A point set without style seems to return 128
					symPtr = TTCulture.GetPointStyle(SymbolType.Normal);
				}

				Diag.Msg(1, "SEND: Point style {0}\n", symPtr);
				writer.Write(symPtr);
			}
			else
			{
				// No valid style available, use defaults that are guaranteed to be OK
				Diag.Msg(1, "SEND: Point size 1\n");
				((BasicDataWriter)writer).Write((int)1);
				Diag.Msg(1, "SEND: Point style Normal\n");
				writer.Write("Normal");
			}


			
			// ackMsg starts as "OK", so with no reader the points are still written; a logged
			// non-OK reply skips them.
			if(ackMsg == "OK")
				WritePoints(new List<Point3>(points.Points), datasetMask, reader, writer, progress);
		}
	}
}
