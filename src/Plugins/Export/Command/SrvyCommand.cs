/*
 * Resolves the survey's guid, colour and enclosing survey list when constructed, and only writes
 * them when invoked. Peers below protocol 13 get no list fields. The acknowledgement is read here
 * directly and handed to checkAndThrow, rather than going through Acknowledged.
 */
using System.Drawing;

using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
	/// <summary>
	/// Sends a survey: guid, name, type, colour and, from protocol 13, the survey list it is in
	/// (empty for none), as the import side's SRVY reads them. One acknowledgement.
	/// </summary>
	public class SrvyCommand : ExportCommand
	{
		private string guid;
		private string name;
		private Color color;
		/// <summary>
		/// These stay empty when the survey has no survey list, so the peer then gets two empty
		/// strings.
		/// </summary>
		private string listGuid = "";
		private string listName = "";

		public SrvyCommand(SeismicCollection coll, string name)
		{
			this.name = name;
			guid = DroidMapper.Instance.GetGuid(coll, true);
			color = DomUtils.GetDomainObjectColor(coll);
			SurveyCollection list = DomUtils.GetSurveyCollection(coll);
			if (list != null)
			{
				listGuid = DroidMapper.Instance.GetGuid(list, true);
				listName = list.Name;
			}
		}

		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
		{
			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();
			Diag.Msg(1, "SEND: SRVY request\n");
			writer.Write("SRVY");
			Diag.Msg(1, "SEND: Guid {0}\n", guid);
			writer.Write(guid);
			Diag.Msg(1, "SEND: Name {0}\n", name);
			writer.Write(name);
			Diag.Msg(1, "SEND: Type {0}\n", CDAType.SRVY);
			writer.Write(CDAType.SRVY);
			Diag.Msg(1, "SEND: Color {0}\n", color.ToArgb());
			writer.Write(color);
			if (ExportVersion >= 13)
			{
				Diag.Msg(1, "SEND: List guid {0}\n", listGuid);
				writer.Write(listGuid);
				Diag.Msg(1, "SEND: List name {0}\n", listName);
				writer.Write(listName);
			}
			writer.Flush();

			// With no reader, the request is written without waiting for any reply.
			if (reader != null)
			{
				Diag.Msg(1, "REC: ack\n");
				string ack = reader.ReadString();
				Diag.Msg(1, "REC: got ack {0}\n", ack);
				checkAndThrow(ack);
			}
		}
	}
}
