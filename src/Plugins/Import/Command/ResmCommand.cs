/*
 * Reads a grid header in a fixed order (guid, name, colour, description), keeps only the
 * description and replies "OK" when a writer is given; the guid, name and colour are only logged.
 */
using System.Drawing;

using Slb.Ocean.Core;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command
{
	/// <summary>
	/// Receive Grid
	/// </summary>
	public class ResmCommand : Command
	{
		/// <summary>
		/// Stays null until Handle has run; Description returns it.
		/// </summary>
		private string desc;

		public ResmCommand(short importMode) : base(importMode)
		{
		}

		public override void Handle(DataReader reader, DataWriter writer, TT.Util.UCProgress progress)
		{
			Diag.Msg(1, "REC: Grid guid\n");
			// These reads must stay in the sender's order, or every later field is misread.
			string grid_guid = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", grid_guid);
			Diag.Msg(1, "REC: Grid name\n");
			string grid_name = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", grid_name);
			Diag.Msg(1, "REC: Grid colour\n");
			Color grid_colour = reader.ReadColor();
			Diag.Msg(1, "REC: got {0}\n", grid_colour.ToString());
			Diag.Msg(1, "REC: Grid description\n");
			desc = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", desc);

			// Send ack
			if (writer != null)
			{
				// The "OK" reply is sent only after all four fields are read.
				Diag.Msg(1, "SEND: OK\n");
				writer.Write("OK");
				writer.Flush();
			}
		}

		public string Description { get { return desc; } }
	}
}
