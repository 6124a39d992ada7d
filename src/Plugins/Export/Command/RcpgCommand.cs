using System.Collections.Generic;
using System.Linq;

using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.PillarGrid;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
	/// <summary>
	/// Sends a pillar grid's geometry in the layout the import side's RCPG reads: its size,
	/// whether the user's I and J run against the grid's own (AttribsCommand sends the values in
	/// the user's order), its extents and whether T7 is to extract its faults; after an "OK", its
	/// pillars (top and base) and, per layer, the cells' active flags and the eight corners of the
	/// active cells (top SW, SE, NW, NE, then base), then its horizons as named layers.
	/// </summary>
	public class RcpgCommand : ExportCommand
	{
		private Grid grid;
		private string name;
		private bool extractFaults;

		public RcpgCommand(Grid grid, string name, bool extractFaults)
		{
			this.grid = grid;
			this.name = name;
			this.extractFaults = extractFaults;
		}

		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
		{
			Index3 size = grid.NumCellsIJK;
			TTXYConverter xyConv = new TTXYConverter(0);
			TTZConverter zConv = new TTZConverter(Domain.ELEVATION_DEPTH, 0);
			Index2 origin = OceanCompat.ConvertIndexToUI(grid, new Index2(0, 0));
			short iFlipped = (short)(origin.I > OceanCompat.ConvertIndexToUI(grid, new Index2(size.I - 1, 0)).I ? 1 : 0);
			short jFlipped = (short)(origin.J > OceanCompat.ConvertIndexToUI(grid, new Index2(0, size.J - 1)).J ? 1 : 0);

			// Pillars run I fastest, each its top then its base
			List<double> pillars = new List<double>();
			for (int j = 0; j <= size.J; j++)
				for (int i = 0; i <= size.I; i++)
				{
					Point3[] cps = grid.GetPillarAt(new Index2(i, j)).ControlPoints;
					pillars.AddRange(Convert(cps.Length > 0 ? cps[0] : (Point3?)null, xyConv, zConv));
					pillars.AddRange(Convert(cps.Length > 0 ? cps[cps.Length - 1] : (Point3?)null, xyConv, zConv));
				}
			double[] extents = new double[6];
			for (int c = 0; c < 3; c++)
			{
				IEnumerable<double> values = pillars.Where((v, x) => x % 3 == c && !double.IsNaN(v));
				extents[c] = values.DefaultIfEmpty(double.NaN).Min();
				extents[c + 3] = values.DefaultIfEmpty(double.NaN).Max();
			}

			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();
			Diag.Msg(1, "SEND: RCPG request\n");
			writer.Write("RCPG");
			string guid = DroidMapper.Instance.GetGuid(grid, true);
			Diag.Msg(1, "SEND: Guid {0}\n", guid);
			writer.Write(guid);
			Diag.Msg(1, "SEND: Name {0}\n", name);
			writer.Write(name);
			Diag.Msg(1, "SEND: Size {0} x {1} x {2}, flipped {3} {4}\n", size.I, size.J, size.K, iFlipped, jFlipped);
			writer.Write(size.I);
			writer.Write(size.J);
			writer.Write(size.K);
			writer.Write(iFlipped);
			writer.Write(jFlipped);
			writer.Write(extents);
			Diag.Msg(1, "SEND: Fault extraction {0}\n", extractFaults);
			writer.Write((short)(extractFaults ? 1 : 0));
			writer.Flush();
			if (!Acknowledged(reader))
				return;

			Diag.Msg(1, "SEND: {0} pillar doubles\n", pillars.Count);
			writer.Write(pillars.ToArray());
			try
			{
				progress.PushLevel(null, size.K);
				for (int k = 0; k < size.K; k++)
				{
					byte[] flags = new byte[size.I * size.J];
					List<double> corners = new List<double>();
					for (int j = 0; j < size.J; j++)
						for (int i = 0; i < size.I; i++)
						{
							List<double> cell = new List<double>();
							foreach (int node in new[] { k, k + 1 })
							{
								cell.AddRange(Corner(i, j, Direction.NE, node, xyConv, zConv));
								cell.AddRange(Corner(i + 1, j, Direction.NW, node, xyConv, zConv));
								cell.AddRange(Corner(i, j + 1, Direction.SE, node, xyConv, zConv));
								cell.AddRange(Corner(i + 1, j + 1, Direction.SW, node, xyConv, zConv));
							}
							if (cell.Any(double.IsNaN))
								continue;
							flags[i + j * size.I] = 1;
							corners.AddRange(cell);
						}
					writer.Write(flags);
					writer.Write(corners.Count / 24);
					writer.Write(corners.ToArray());
					progress.Increment(1);
					if (progress.IsAborted)
						throw new UserAbortException();
				}
			}
			finally
			{
				progress.PopLevel();
			}

			List<Horizon> horizons = grid.Horizons.ToList();
			Diag.Msg(1, "SEND: {0} named layers\n", horizons.Count);
			writer.Write(horizons.Count);
			foreach (Horizon horizon in horizons)
			{
				writer.Write(horizon.K);
				writer.Write(horizon.Name);
				writer.Write(DomUtils.GetDomainObjectColor(horizon));
			}
			writer.Flush();
			Acknowledged(reader);
		}

		/// <summary>A point in T7's units, or NaNs for none.</summary>
		private static double[] Convert(Point3? p, TTXYConverter xyConv, TTZConverter zConv)
		{
			if (p == null)
				return new[] { double.NaN, double.NaN, double.NaN };
			Point2 xy = xyConv.Convert(new Point2(p.Value.X, p.Value.Y));
			return new[] { xy.X, xy.Y, zConv.Convert(p.Value.Z) };
		}

		/// <summary>
		/// The corner of a cell that a pillar is, at one of the pillar's nodes: the node's depth
		/// and the pillar's XY at that depth, between its top and base.
		/// </summary>
		private double[] Corner(int i, int j, Direction dir, int node, TTXYConverter xyConv, TTZConverter zConv)
		{
			Pillar pillar = grid.GetPillarAt(new Index2(i, j));
			double z = pillar.GetNodes(dir)[node];
			Point3[] cps = pillar.ControlPoints;
			if (cps.Length == 0 || double.IsNaN(z))
				return Convert(null, xyConv, zConv);
			Point3 top = cps[0], bottom = cps[cps.Length - 1];
			double t = bottom.Z != top.Z ? (z - top.Z) / (bottom.Z - top.Z) : 0;
			return Convert(new Point3(top.X + t * (bottom.X - top.X), top.Y + t * (bottom.Y - top.Y), z), xyConv, zConv);
		}
	}
}
