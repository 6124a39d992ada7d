/*
 * Sends one polyline set's identity to the peer. After a sentinel it writes the ABFG tag, the
 * set's guid from DroidMapper, the caller's name and the set's display color. When a reader is
 * present, it then reads a single reply string.
 */
using System;
using System.Drawing;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using TT.Util;

namespace TT.Plugins.Export.Command
{
	public class AbfgCommand : ExportCommand
	{
		private PolylineSet poly;
		private string name;

		public AbfgCommand(PolylineSet poly, string name)
		{
			this.poly = poly;
			this.name = name;
		}

		public override void Invoke(TT.Protocol.DataReader reader, TT.Protocol.DataWriter writer, UCProgress progress)
		{
			// Send a sentinel to flush out any garbage
			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();

			// Request and protocol version
			Diag.Msg(1, "SEND: ABFG request\n");
			writer.Write("ABFG");

			// Send guid
			string guid = DroidMapper.Instance.GetGuid(poly, true);
			Diag.Msg(1, "SEND: Guid {0}\n", guid);
			writer.Write(guid);

			// Send name
			Diag.Msg(1, "SEND: Name {0}\n", name);
			writer.Write(name);
			
			// Send color
			Color txtColor = DomUtils.GetDomainObjectColor(poly);
			Diag.Msg(1, "SEND: Color {0}\n", txtColor.ToArgb());
			writer.Write(txtColor);

			// Read server reply
			if(reader != null)
			{
				Diag.Msg(1, "REC: ack\n");
				string ackMsg = reader.ReadString();
				Diag.Msg(1, "REC: got {0}\n", ackMsg);

				// checkAndThrow throws ServerException only for replies starting with "ERR-W:";
				// any other non-OK reply is logged and the method returns normally.
				checkAndThrow(ackMsg);
			}
		}
	}
}
