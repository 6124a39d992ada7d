/*
 * Sends a category selection to the peer: a sentinel, the CAT tag and the category string, then a
 * flush and, when a reader exists, one acknowledgement checked by checkAndThrow.
 */
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Geometry;
using TT.Util;
using TT.Protocol;

namespace TT.Plugins.Export.Command
{
	public class CatCommand : ExportCommand
	{
		// Categories
		public const string CAT_NONE = "";
		/// <summary>
		/// Named categories for callers; the constructor accepts any string and Invoke writes it
		/// unchanged, so these values are not enforced.
		/// </summary>
		public const string CAT_SEISMIC = "Seismic";
		public const string CAT_INTERP = "Interpretation";
		public const string CAT_SHAPE = "Shape";
		public const string CAT_WELL = "Well";
		public const string CAT_MODEL = "Model";


		private string category;


		public CatCommand(string category)
		{
			this.category = category;
		}


		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
		{
			// Send a sentinel to flush out any garbage
			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();

			Diag.Msg(1, "SEND: CAT request\n");
			writer.Write("CAT");

			// Send category
			Diag.Msg(1, "SEND: Category {0}\n", category);
			writer.Write(category);


			// Flush
			writer.Flush();

			// Read server reply
			if(reader != null)
			{
				Diag.Msg(1, "REC: ack\n");
				string ackMsg = reader.ReadString();
				Diag.Msg(1, "REC: got ack {0}\n", ackMsg);

				checkAndThrow(ackMsg);
			}
		}
	}
}
