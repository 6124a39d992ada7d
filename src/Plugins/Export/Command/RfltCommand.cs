using System.Collections.Generic;

using Slb.Ocean.Basics;
using Slb.Ocean.Petrel.DomainObject.PillarGrid;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
	/// <summary>
	/// Sends a grid fault in the layout the import side's RFLT reads: the grid, the fault and its
	/// colour; after an "OK", the cell faces along its pillar path as (I, J, direction): a step
	/// along J is the X face east of cell (I-1, J), a step along I the Y face north of cell
	/// (I, J-1). Diagonal steps cross no face and are left out. Native indexing numbers the
	/// cells from 1.
	/// </summary>
	public class RfltCommand : ExportCommand
	{
		private const int DIRX = 1;
		private const int DIRY = 2;

		private Grid grid;
		private string gridName;
		private PillarFault fault;
		private bool indexFrom1;

		public RfltCommand(Grid grid, string gridName, PillarFault fault, bool indexFrom1)
		{
			this.grid = grid;
			this.gridName = gridName;
			this.fault = fault;
			this.indexFrom1 = indexFrom1;
		}

		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
		{
			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();
			Diag.Msg(1, "SEND: RFLT request\n");
			writer.Write("RFLT");
			writer.Write(DroidMapper.Instance.GetGuid(grid, true));
			writer.Write(gridName);
			string guid = DroidMapper.Instance.GetGuid(fault, true);
			Diag.Msg(1, "SEND: Fault {0} {1}\n", guid, fault.Name);
			writer.Write(guid);
			writer.Write(fault.Name);
			writer.Write(CDAType.FPLN);
			writer.Write(DomUtils.GetDomainObjectColor(fault));
			writer.Flush();
			if (!Acknowledged(reader))
				return;

			int first = indexFrom1 ? 1 : 0;
			List<int> faces = new List<int>();
			Index2[] path = fault.PillarIndices;
			for (int p = 1; p < path.Length; p++)
			{
				Index2 a = path[p - 1], b = path[p];
				if (a.I == b.I)
					faces.AddRange(new[] { a.I - 1 + first, System.Math.Min(a.J, b.J) + first, DIRX });
				else if (a.J == b.J)
					faces.AddRange(new[] { System.Math.Min(a.I, b.I) + first, a.J - 1 + first, DIRY });
			}
			Diag.Msg(1, "SEND: {0} faces\n", faces.Count / 3);
			writer.Write(faces.Count / 3);
			writer.Write(faces.ToArray());
			writer.Flush();
			Acknowledged(reader);
		}
	}
}
