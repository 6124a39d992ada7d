/*
 * Sends a CRS request carrying an update flag, a GUI flag and a Petrel CRS name. It then reads
 * back a CRS name followed by an acknowledgement, and CrsName exposes the returned name.
 */
using TT.Util;
using TT.Protocol;

namespace TT.Plugins.Export.Command
{
	public class CrsCommand : ExportCommand
	{
		// Update flag
		public const short CRS_CMD_CHECK = 0;
		public const short CRS_CMD_UPDATE = 1;

		// GUI flag
		public const short CRS_GUI_HIDE = 0;
		public const short CRS_GUI_SHOW = 1;

		private short updateFlag;
		private short guiFlag;
		private string inCrs;
		private string outCrs;

		public CrsCommand(short updateFlag, short guiFlag, string inCrs )
		{
			this.updateFlag = updateFlag;
			this.guiFlag = guiFlag;
			this.inCrs = inCrs;
		}

		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
		{
			Diag.Msg ( 1, "SEND: Sentinel\n");
			writer.WriteSentinel();

			Diag.Msg ( 1, "SEND: CRS request\n");
			writer.Write ( "CRS");

			Diag.Msg ( 1, "SEND: Update flag {0}\n", updateFlag);
			writer.Write ( updateFlag);

			Diag.Msg ( 1, "SEND: GUI flag {0}\n", guiFlag);
			writer.Write ( guiFlag);

			Diag.Msg ( 1, "SEND: Petrel CRS name {0}\n", inCrs);
			writer.Write ( inCrs);

			writer.Flush();

			if (reader != null)
			{
				Diag.Msg(1, "REC: existing/new crs\n");
				// The returned name arrives before the acknowledgement, so these two reads must
				// stay in this order.
				outCrs = reader.ReadString();
				Diag.Msg(1,"REC: got {0}\n",outCrs);

				Diag.Msg ( 1, "REC: ack\n");
				string ACK = reader.ReadString();
				Diag.Msg ( 1, "REC: got ack {0}\n", ACK);

				// Check return message.
				checkAndThrow (ACK);
			}
			else
			{
				// Without a reader, the input name is echoed back through CrsName. Before Invoke
				// runs, CrsName is null.
				outCrs = inCrs;
			}
		}

		public string CrsName
		{
			get { return outCrs; }
		}
	}
}
