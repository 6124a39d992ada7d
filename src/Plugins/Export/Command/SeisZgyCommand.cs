/*
 * Announces a seismic cube stored as a volume file to the peer under the SEISZGY request. Invoke
 * first rejects cubes without good bulk storage or whose Z domain does not match the requested
 * format. It then writes the survey guid and name, a link name, the volume path in slash form, the
 * converted origin and spacings, and the amplitude range. Finally it flushes and reads one
 * acknowledgement. Only this description is sent; no trace data is written here.
 */
using System;
using TT.Util;
using TT.Protocol;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;

namespace TT.Plugins.Export.Command
{
	public class SeisZgyCommand : ExportCommand
	{
		private SeismicCube cube;
		private TT.Plugins.Export.Util.CubeSettings settings;
		private SeismicCollection srvy;
		private short dataFormat;
		private string surveyName;
		private string volumePath;

		public SeisZgyCommand(SeismicCube cube, TT.Plugins.Export.Util.CubeSettings settings, SeismicCollection srvy, 
			short dataFormat, string surveyName, string volumePath)
		{
			this.cube = cube;
			this.settings = settings;
			this.srvy = srvy;
			this.dataFormat = dataFormat;
			this.surveyName = surveyName;
			this.volumePath = volumePath;
		}

		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
		{
			string ackMsg = "OK";

			// This check comes before the sentinel, so a rejected cube writes nothing to the
			// stream.
			if(!cube.IsStorageGood)
				throw new ServerException("ERR-W: Bulk data for cube is not available");

			short datasetType = 0;
			// At most one bit can be set, since the cube has a single domain: a time cube needs
			// dataFormat other than 1, and a depth cube needs other than 0. For example, a depth
			// cube with dataFormat 0 gives 0 and throws.
			if(dataFormat != 1 && cube.Domain == Domain.ELEVATION_TIME)
				datasetType |= 0x01;
			if(dataFormat != 0 && cube.Domain == Domain.ELEVATION_DEPTH)
				datasetType |= 0x02;

			if(datasetType == 0)
				throw new ServerException("ERR-W: no valid data type to export for target Z domain");

			TTXYConverter xyconv = new TTXYConverter(0);
			TTZConverter zconv = new TTZConverter(cube.Domain, 0);


			// Send a sentinel to flush out any garbage
			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();

			// Request and protocol version
			Diag.Msg(1, "SEND: SEISZGY request\n");
			writer.Write("SEISZGY");


			// Send guid
			string guid = DroidMapper.Instance.GetGuid(srvy, true);
			Diag.Msg(1, "SEND: Survey Guid {0}\n", guid);
			writer.Write(guid);

			// Send surveyname
			Diag.Msg(1, "SEND: Survey Name {0}\n", surveyName);
			writer.Write(surveyName);

			// Send linkname
			string linkName = surveyName + "_" + cube.Name;
			Diag.Msg(1, "SEND: Link name {0}\n", linkName);
			writer.Write(linkName);


			// Send volume-path THIS MUST BE A UNIX VERSION
			string volPath = Win32PathToNutC(volumePath);
			Diag.Msg(1, "SEND: Volume path {0}\n", volPath);
			writer.Write(volPath);


			// The XYZ parameters
			Point2 o = xyconv.Convert(settings.Cube.Origin);
			Diag.Msg(1, "SEND: Origin x {0}\n", o.X);
			((BasicDataWriter)writer).Write(o.X);
			Diag.Msg(1, "SEND: Origin y {0}\n", o.Y);
			((BasicDataWriter)writer).Write(o.Y);

			// FirstZ, and later ZStep, pass through the Z converter built for the cube's domain
			// and are narrowed to float.
			float z = (float)zconv.Convert(settings.Cube.FirstZ);
			Diag.Msg(1, "SEND: Origin y {0}\n", z);
			((BasicDataWriter)writer).Write(z);

			// Row spacing uses the X converter and column spacing the Y converter; each is sent
			// unconverted when its converter is null.
			float s = xyconv.XConverter != null ? (float)xyconv.XConverter.Convert(settings.Cube.RowSpacing) : (float)settings.Cube.RowSpacing;
			Diag.Msg(1, "SEND: Row spacing {0}\n", s);
			((BasicDataWriter)writer).Write(s);

			s = xyconv.YConverter != null ? (float)xyconv.YConverter.Convert(settings.Cube.ColSpacing) : (float)settings.Cube.ColSpacing;
			Diag.Msg(1, "SEND: Col spacing {0}\n", s);
			((BasicDataWriter)writer).Write(s);

			s = (float)zconv.Convert(settings.Cube.ZStep);
			Diag.Msg(1, "SEND: Z spacing {0}\n", s);
			((BasicDataWriter)writer).Write(s);


			// The seis attribute range
			Diag.Msg(1, "SEND: Min amp {0}\n", (float)settings.VolSettings.RangeStart);
			((BasicDataWriter)writer).Write((float)settings.VolSettings.RangeStart);
			// RangeStart and RangeEnd are sent as floats, start first; the reply read next ends
			// the exchange.
			Diag.Msg(1, "SEND: Max amp {0}\n", (float)settings.VolSettings.RangeEnd);
			((BasicDataWriter)writer).Write((float)settings.VolSettings.RangeEnd);


			// Flush
			writer.Flush();

			// Read server reply
			if(reader != null)
			{
				Diag.Msg(1, "REC: ack\n");
				ackMsg = reader.ReadString();
				Diag.Msg(1, "REC: got ack {0}\n", ackMsg);

				checkAndThrow(ackMsg);
			}
		}


		// Converts something like D:\work\test to /d=/work/test
		private string Win32PathToNutC(string inPath)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			int pos = 0;

			// A bare "C:" is shorter than three characters, so it is copied as is without the
			// prefix.
			if(inPath.Length >= 3 && inPath[1] == ':')
			{
				sb.Append('/');
				sb.Append(inPath[0]);
				sb.Append('=');
				pos = 2;
			}

			for(int i = pos; i < inPath.Length; i++)
				sb.Append(inPath[i] == '\\' ? '/' : inPath[i]);

			return sb.ToString();
		}
	}
}
