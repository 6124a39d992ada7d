using System;
using System.Collections.Generic;
using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;

namespace TT.Util
{
	/// <summary>
	/// A corner-point grid as the peer sends it: pillars in I-fastest order, (NI+1) x (NJ+1) of
	/// them, and cells in K, J, I order. I runs east and J north; a cell's eight corner depths
	/// come top then base, each south-west, south-east, north-west, north-east. An inactive cell
	/// has NaN corners.
	/// </summary>
	public class TTCellGrid
	{
		public class Pillar
		{
			public Pillar(Point3 top, Point3 bottom)
			{
				ControlPoints = new Point3[] { top, bottom };
			}

			public bool Inactive { get; set; }
			public Point3[] ControlPoints { get; private set; }
		}

		public class Cell
		{
			public double TopSouthWest, TopSouthEast, TopNorthWest, TopNorthEast;
			public double BaseSouthWest, BaseSouthEast, BaseNorthWest, BaseNorthEast;

			public Cell(double[] corners)
			{
				TopSouthWest = corners[0]; TopSouthEast = corners[1]; TopNorthWest = corners[2]; TopNorthEast = corners[3];
				BaseSouthWest = corners[4]; BaseSouthEast = corners[5]; BaseNorthWest = corners[6]; BaseNorthEast = corners[7];
			}
		}

		private readonly Index3 numCells;

		public TTCellGrid(Index3 numCellsIJK)
		{
			numCells = numCellsIJK;
			Pillars = new List<Pillar>();
			Cells = new List<Cell>();
		}

		public List<Pillar> Pillars { get; private set; }
		public List<Cell> Cells { get; private set; }

		public void AddPillar(Point3 top, Point3 bottom)
		{
			Pillars.Add(new Pillar(top, bottom));
		}

		public void AddCell(double[] cornerDepths)
		{
			Cells.Add(new Cell(cornerDepths));
		}

		public void AddCell()
		{
			double[] undefined = new double[8];
			for (int i = 0; i < undefined.Length; i++)
				undefined[i] = double.NaN;
			AddCell(undefined);
		}

		public Pillar GetPillarAt(Index2 index)
		{
			return Pillars[index.J * (numCells.I + 1) + index.I];
		}
	}
}
