/*
 * Describes one seismic line to the receiver as a LINE request. The survey guid and name are sent
 * first and acknowledged. The line guid, name and type code follow, with a second acknowledgement.
 * For a 2D line, the survey is taken from the line's collection and the collection's name is sent
 * as the line name. For a 3D line, the caller passes the survey.
 */
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slborg = Slb.Ocean.Petrel.Organizer;

using TT.Protocol;

using BL = TT.Util;
using Diag = TT.Util.Diag;

namespace TT.Plugins.Export.Command
{
	public class LineCommand : ExportCommand
	{
		/// <summary>
		/// Type codes sent as a short in the second part of the request.
		/// </summary>
		private const short LINE_TYPE_2D = 0;
		private const short LINE_TYPE_ARB = 3;

		private short lineType;
		private string lineGuid;
		private string lineName;
		private string surveyGuid;
		private string surveyName;

		public LineCommand(SeismicLine2D line, string surveyName)
		{
			lineType = LINE_TYPE_2D;
			SeismicLine2DCollection coll = line.SeismicLine2DCollection;
			SeismicCollection survey = coll.SeismicCollection;

			this.surveyName = surveyName;
			surveyGuid = BL.DroidMapper.Instance.GetGuid(survey, true);

			lineName = coll.Name;
			lineGuid = BL.DroidMapper.Instance.GetGuid(line, true);
		}

		public LineCommand(SeismicLine3D line, SeismicCollection survey, string surveyName)
		{
			lineType = LINE_TYPE_ARB;

			this.surveyName = surveyName;
			surveyGuid = BL.DroidMapper.Instance.GetGuid(survey, true);

			lineName = line.Name;
			lineGuid = BL.DroidMapper.Instance.GetGuid(line, true);
		}

		/// <summary>
		/// Each of the two blocks is flushed before its acknowledgement is read; with a null
		/// reader, both parts are sent without waiting for a reply.
		/// </summary>
		public override void Invoke(DataReader reader, DataWriter writer, BL.UCProgress progress)
		{
			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();

			Diag.Msg(1, "SEND: LINE request\n");
			writer.Write("LINE");

			Diag.Msg(1, "SEND: Survey guid {0}\n", surveyGuid);
			writer.Write(surveyGuid);

			Diag.Msg(1, "SEND: Survey name {0}\n", surveyName);
			writer.Write(surveyName);

			writer.Flush();
            if (reader != null)
			{
				Diag.Msg(1, "REC: ack\n");
				string ack = reader.ReadString();
				Diag.Msg(1, "REC: got {0}\n", ack);

				checkAndThrow(ack);
			}

			Diag.Msg(1, "SEND: Line guid {0}\n", lineGuid);
			writer.Write(lineGuid);

			Diag.Msg(1, "SEND: Line name {0}\n", lineName);
			writer.Write(lineName);

			Diag.Msg(1, "SEND: Line type 2D\n");
			writer.Write(lineType);

			writer.Flush();

            if (reader != null)
			{
				Diag.Msg(1, "REC: ack\n");
				string ack = reader.ReadString();
				Diag.Msg(1, "REC: got {0}\n", ack);

				checkAndThrow(ack);
			}
		}
	}
}
