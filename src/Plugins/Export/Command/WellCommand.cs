/*
 * Writes one borehole's identity, symbol, colour and list. The list guid and name are fixed when
 * constructed, while the symbol is looked up from the borehole settings at send time. Fields added
 * in later protocol versions are written only once ExportVersion reaches them.
 */
using System;
using System.Drawing;

using Slb.Ocean.Core;
using Slb.Ocean.Petrel.DomainObject.Well;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
	/// <summary>
	/// Sends a well as the import side's WELL reads it: guid, name, symbol, [9] instance, [11]
	/// pick mode, colour, the well list's guid and [8] name. One acknowledgement.
	/// </summary>
	public class WellCommand : ExportCommand
	{
		private Borehole bore;
		private string name;
		private string listGuid = "";
		private string listName = "";

		public WellCommand(Borehole bore, string name, string listName)
		{
			this.bore = bore;
			this.name = name;
			// A list is sent only when the borehole has a collection and a name is given;
			// otherwise both guid and name stay empty.
			if (bore.BoreholeCollection != null && listName != null)
			{
				listGuid = DroidMapper.Instance.GetGuid(bore.BoreholeCollection, true);
				this.listName = listName;
			}
		}

		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
		{
			WellSymbolDescription symbol = CoreSystem.GetService<IBoreholeSettingsFactory>(bore).GetBoreholeSettings(bore).WellSymbol;
			// The symbol is sent as its name's position in the import side's symbol table. A
			// missing symbol, or a name not in the table (IndexOf gives −1), becomes 0.
			short ttSymbol = (short)Math.Max(0, symbol == null ? 0 : Array.IndexOf(TT.Plugins.Import.Command.WellCommand.WellSymbolNames, symbol.Name));

			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();
			Diag.Msg(1, "SEND: WELL request\n");
			writer.Write("WELL");
			writer.Write(DroidMapper.Instance.GetGuid(bore, true));
			Diag.Msg(1, "SEND: Name {0}, symbol {1}\n", name, ttSymbol);
			writer.Write(name);
			writer.Write(ttSymbol);
			// Instance and pick mode are always sent as 0.
			if (ExportVersion >= 9)
				writer.Write((short)0);
			if (ExportVersion >= 11)
				writer.Write((short)0);
			writer.Write(DomUtils.GetDomainObjectColor(bore));
			Diag.Msg(1, "SEND: List {0} {1}\n", listGuid, listName);
			writer.Write(listGuid);
			if (ExportVersion >= 8)
				writer.Write(listName);
			writer.Flush();
			Acknowledged(reader);
		}
	}
}
