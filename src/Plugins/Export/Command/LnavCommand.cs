/*
 * Sends a line's navigation as an LNAV request. The survey and line guids and names are
 * acknowledged first. The line geometry, wrapped in TTSeismicLine at construction, is then written
 * and acknowledged. The 2D constructor takes the survey and the line name from the line's
 * collection, while the 3D constructor takes the survey as an argument.
 */
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slborg = Slb.Ocean.Petrel.Organizer;
using Slb.Ocean.Geometry;

using TT.Protocol;

using BL = TT.Util;
using Diag = TT.Util.Diag;

namespace TT.Plugins.Export.Command
{
	public class LnavCommand : ExportCommand
	{
		/// <summary>
		/// Built in the constructor and later written to the stream by Invoke.
		/// </summary>
		private TT.Util.TTSeismicLine ttLine = null;
		private string lineGuid;
		private string lineName;
		private string surveyGuid;
		private string surveyName;

		public LnavCommand(SeismicLine2D line)
		{
			SeismicLine2DCollection coll = line.SeismicLine2DCollection;
			SeismicCollection survey = coll.SeismicCollection;

			surveyGuid = BL.DroidMapper.Instance.GetGuid(survey, true);
			surveyName = survey.Name;

			lineName = coll.Name;
			lineGuid = BL.DroidMapper.Instance.GetGuid(line, true);

			ttLine = new BL.TTSeismicLine(line);
		}

		public LnavCommand(SeismicLine3D line, SeismicCollection survey)
		{
			surveyGuid = BL.DroidMapper.Instance.GetGuid(survey, true);
			surveyName = survey.Name;

			lineName = line.Name;
			lineGuid = BL.DroidMapper.Instance.GetGuid(line, true);

			ttLine = new BL.TTSeismicLine(line);
		}

		public override void Invoke(DataReader reader, DataWriter writer, BL.UCProgress progress)
		{
			string ack = "OK";

			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();

			Diag.Msg(1, "SEND: LNAV request\n");
			writer.Write("LNAV");

			Diag.Msg(1, "SEND: Survey guid {0}\n", surveyGuid);
			writer.Write(surveyGuid);

			Diag.Msg(1, "SEND: Survey name {0}\n", surveyName);
			writer.Write(surveyName);

			Diag.Msg(1, "SEND: Line guid {0}\n", lineGuid);
			writer.Write(lineGuid);

			Diag.Msg(1, "SEND: Line name {0}\n", lineName);
			writer.Write(lineName);

			writer.Flush();
            if (reader != null)
			{
				Diag.Msg(1, "REC: ack\n");
				ack = reader.ReadString();
				Diag.Msg(1, "REC: got {0}\n", ack);

				checkAndThrow(ack);
			}

			// The geometry follows only when the first acknowledgement is "OK", or when there is
			// no reader and ack keeps its initial value.
			if (ack == "OK")
			{
				ttLine.Write(writer, false);

				writer.Flush();

                if (reader != null)
				{
					Diag.Msg(1, "REC: ack\n");
					ack = reader.ReadString();
					Diag.Msg(1, "REC: got {0}\n", ack);

					checkAndThrow(ack);
				}
			}
		}
	}
}
