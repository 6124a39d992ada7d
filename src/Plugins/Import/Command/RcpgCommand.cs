using System;
using System.Text;
using System.Drawing;

using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Basics;
using Slb.Ocean.Units;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.PillarGrid;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command
{
	/// <summary>
	/// Receive pillar grid
	/// </summary>
	public class RcpgCommand : Command
	{
		/// <summary>
		/// Target pillar grid, either found by guid or created by Handle; UpdateGrid and the dump
		/// helpers assume it is set.
		/// </summary>
		public Slb.Ocean.Petrel.DomainObject.PillarGrid.Grid Grid { get; private set; }
		/// <summary>
		/// Received cells in layer order, K outer then J then I, so cell (i,j,k) is at k*NI*NJ +
		/// j*NI + i.
		/// </summary>
		public TTCellGrid TTGrid { get; private set; }
		
		public RcpgCommand(short importMode) : base(importMode)
		{
		}

		/// <summary>
		/// Reads a fixed sequence from the stream and sends up to two acks: one after the grid
		/// header, and a second after the pillar and layer data only if the first was "OK". The
		/// sender must read both acks in that order.
		/// </summary>
		public override void Handle(DataReader reader, DataWriter writer, TT.Util.UCProgress progress)
		{
			string error = "OK";

			// General setup

			TTXYConverter xyConv = new TTXYConverter(1);	// 1 = metres
			TTZConverter zConv =
				new TTZConverter(Domain.ELEVATION_DEPTH, 1);// 1 = metres

			// Receive grid info
			Diag.Msg(1, "REC: Grid guid\n");
			string grid_guid = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", grid_guid);
			Diag.Msg(1, "REC: Grid name\n");
			string grid_name = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", grid_name);
			Diag.Msg(1, "REC: Num I\n");
			int num_I = reader.ReadInt();
			Diag.Msg(1, "REC: got {0}\n", num_I);
			Diag.Msg(1, "REC: Num J\n");
			int num_J = reader.ReadInt();
			Diag.Msg(1, "REC: got {0}\n", num_J);
			Diag.Msg(1, "REC: Num K\n");
			int num_K = reader.ReadInt();
			Diag.Msg(1, "REC: got {0}\n", num_K);
			Diag.Msg(1, "REC: I flipped flag\n");
			short iFlipped = reader.ReadShort();
			Diag.Msg(1, "REC: got {0}\n", iFlipped);
			Diag.Msg(1, "REC: J flipped flag\n");
			short jFlipped = reader.ReadShort();
			Diag.Msg(1, "REC: got {0}\n", jFlipped);
			Diag.Msg(1, "REC: Extents\n");
			Box3 extents = ReadExtents(reader, xyConv, zConv); // 6 doubles
			Diag.Msg(1, "REC: got extents {0}\n", extents);
			Diag.Msg(1, "REC: Fault extraction flag\n");
			short extractFault = reader.ReadShort();
			Diag.Msg(1, "REC: got {0}\n", extractFault);

			// Stays null unless a new grid is created here; the layer pass relies on the first ack
			// being "OK" only in that case.
			DictionaryProperty rcellDictProp = null;
			Grid = (Slb.Ocean.Petrel.DomainObject.PillarGrid.Grid)DroidMapper.Instance.GetFirstDomainObject(
				grid_guid,
				typeof(Slb.Ocean.Petrel.DomainObject.PillarGrid.Grid));
			if (Grid == null)
			{
				// If grid with this guid and grid type, doesn't
				// already exist (i.e. it's a new grid), then go
				// ahead and create a grid.
				
				// Use geometry collection for the cell geometry
				ModelCollection mc =
					DomUtils.GetCreateAllList(DomUtils.TT_CELL_MODELS) as ModelCollection;
				if (mc == null)
				{
					error = "ERR-W: Failed to find or create model collection";
				}

				// Only a new grid is built; an existing guid sends back a skip message and no
				// pillar or layer data is read afterwards.
				if (error == "OK" && mc != null)
				{
					using (ITransaction t = DataManager.NewTransaction())
					{
						try
						{
							t.Lock(mc);

							Diag.Msg(0,
								"Importing grid {0} ({1} x {2} x {3})...\n",
								grid_name, num_I, num_J, num_K);

							// Create new pillar grid
							Grid =
								PillarGridRoot.Get(Slb.Ocean.Petrel.PetrelProject.PrimaryProject).CreateGrid(
									mc,
									grid_name,
									extents,
									new Index3(num_I, num_J, num_K),
									new Angle(0));

							// Save the guid with grid
							DroidMapper.Instance.SetDroid(
								grid_guid, Grid);
							
							// Use 'General discrete' template to create a discrete
							// property
							Slb.Ocean.Petrel.DomainObject.DictionaryTemplate rcellDictTemplate =
								Slb.Ocean.Petrel.PetrelSystem.TemplateService.FindDictionaryTemplateByName(
								"General discrete");
                        	// Without the template no active-cell property can be made, so this is
                        	// reported as an error ack.
                        	if (rcellDictTemplate == Slb.Ocean.Petrel.DomainObject.Template.NullObject)
                            	throw new Exception("'General discrete' template not found");

							t.Lock(Grid.PropertyCollection);
							rcellDictProp =
								Grid.PropertyCollection.CreateDictionaryProperty(rcellDictTemplate);
							rcellDictProp.Name = "Active cells";
						}
						catch (Exception ex)
						{
							Diag.Msg(0, "{0}\n{1}\n", ex.Message, ex.StackTrace);
							error = "ERR-W: " + ex.Message;
						}
						finally
						{
							// Commits even after an exception, so a grid created before the
							// failure is kept in the project and the guid stays mapped to it.
							t.Commit();
						}
					}
	
					// A zero J flag means the sender's J origin differs from the grid default;
					// only a note is logged and the grid is not changed.
					if (jFlipped == 0)
						Diag.Msg(0, "Note: this grid requires the origin to be set to I=0,J=0 in the grid Settings dialog\n");
				}
			}
			else
			{
				error = "Skipping grid " + Grid.Name + " import, update not supported...";
			}

			// Send ack
			if (error != "OK")
				Diag.Msg(0, "{0}\n", error);
			if (writer != null)
			{
				Diag.Msg(1, "SEND: ack {0}\n", error);
				writer.Write(error);
				writer.Flush();
			}

			// The sender must not send pillar or cell data unless it received "OK", since the
			// reader stops here.
			if (error == "OK")
			{
				try
				{
					progress.PushLevel(null, 2);

					// Cell data is organised into layers
					TTGrid = new TTCellGrid(Grid.NumCellsIJK);

					// Rec pillars
					int numPs = (Grid.NumCellsIJK.I + 1) * (Grid.NumCellsIJK.J + 1);
					Diag.Msg(1, "REC: {0} pillar doubles\n", numPs * 6);
					double[] pillars = reader.ReadDoubleArray();
					Diag.Msg(1, "REC: got {0} doubles\n", pillars.Length);
					// Each pillar is six doubles, top XYZ then base XYZ, for (NI+1)*(NJ+1)
					// pillars. A 10 x 20 grid needs 11*21*6 = 1386 doubles. The long cast keeps
					// the product from overflowing.
					if (pillars == null || pillars.Length < (long)numPs * 6)
						throw new Exception("Received pillar data does not match grid dimensions");
					if (progress.IsAborted)
						throw new UserAbortException();

					// Create new pillar data
					for (int i=0; i<numPs*6; i+=6)
					{
						// Original survey coordinates
						Point2 origXY = xyConv.Convert(new Point2(pillars[i+0], pillars[i+1]));
						Point3 tp = new Point3(
							origXY.X,
							origXY.Y,
							zConv.Convert(pillars[i+2]));
						// Original survey coordinates
						origXY = xyConv.Convert(new Point2(pillars[i+3], pillars[i+4]));
						Point3 bp = new Point3(
							origXY.X,
							origXY.Y,
							zConv.Convert(pillars[i+5]));

						TTGrid.AddPillar(tp, bp);
					}

					progress.Increment(1);
					if (progress.IsAborted)
						throw new UserAbortException();

					// Rec layers
					using (ITransaction t = DataManager.NewTransaction())
					{
						using (FastDictionaryPropertyIndexer indexer =
							rcellDictProp.SpecializedAccess.OpenFastDictionaryPropertyIndexer())
						{
							try 
							{
								// One progress step per K layer. The finally block pops this level
								// and the outer catch pops the level pushed above.
								progress.PushLevel(null, num_K);
								t.Lock(Grid);

								for (int k=0; k<num_K; k++)
								{
									// Receive cell active flags
									Diag.Msg(1, "REC: active flags\n");
									byte[] flags = reader.ReadByteArray();
									Diag.Msg(1, "REC: got {0} active flags\n", flags.Length);
									Diag.Msg(1, "REC: num cp cells\n");
									int num_cp_cells = reader.ReadInt();
									Diag.Msg(1, "REC: got {0}\n", num_cp_cells);
									Diag.Msg(1, "REC: {0} doubles\n", num_cp_cells * 8 * 3);
									double[] cp_cell_data =
										reader.ReadDoubleArray();
									Diag.Msg(1, "REC: got {0} doubles\n", cp_cell_data.Length);
									// Flags hold one byte per cell of the layer, laid out as i +
									// j*NI. Only a value of 1 counts as active.
									if (flags == null || flags.Length < (long)num_I * num_J)
										throw new Exception("Received active flags do not match grid dimensions");

									// Process the cell data
									int cdataIdx = 0;
									// Cells of each layer must be added in the same order as flags
									// so TTGrid.Cells keeps the k*NI*NJ + j*NI + i layout.
									for (int i=0; i<num_I*num_J; i++)
									{
										if (flags[i] == 1)
										{
											// Each active cell uses 8 corners x 3 doubles = 24
											// values taken in sequence. The data must hold at
											// least 24 per active flag.
											if (cp_cell_data == null || cdataIdx > cp_cell_data.Length - 8 * 3)
												throw new Exception("Received cell data is shorter than expected");
											double[] cornerData = new double[8];
											for (int b=0; b<8; b++)
											{
												// The two horizontal values are read only to advance
												// the index; only depth is kept per corner.
												double inn = cp_cell_data[cdataIdx++];
												double ine = cp_cell_data[cdataIdx++];
												double inz = cp_cell_data[cdataIdx++];
												// Only depth is converted
												cornerData[b] = zConv.Convert(inz);
											}

											TTGrid.AddCell(cornerData);
										}
										else
										{
											// Inactive cells still take a slot, so indices stay
											// aligned with the grid.
											TTGrid.AddCell();
										}

										// The flat index i is split as I = i % NI and J = i / NI.
										// For example, with NI = 10, i = 23 gives (3,2).
										indexer[i % num_I, i / num_I, k] =
											flags[i] == 1 ? 1 : 0;
									}

									progress.Increment(1);
									if (progress.IsAborted)
										throw new UserAbortException();
								}

								// Mark pillars not used by any cell as inactive
								for (int ix=0; ix<TTGrid.Pillars.Count; ix++)
								{
									// I, J of pillar with index (ix) in the serialised TTGrid
									Index2 ptCellIdx = new Index2(
										ix % (Grid.NumCellsIJK.I + 1),
										ix / (Grid.NumCellsIJK.I + 1));

									// Pillar with index (ix) in TTGrid
									Pillar pcs_pill = Grid.GetPillarAt(new Index2(ptCellIdx.I, ptCellIdx.J));
									// A pillar is inactive only if every adjacent in-range cell
									// column has no corner depth for it.
									TTGrid.Pillars[ix].Inactive = IsUndefinedPillar(pcs_pill);
								}

								// Receive number of named layers
								Diag.Msg(1, "REC: num named layers\n");
								// Horizons follow the cell layers in the stream and are created
								// inside the same transaction.
								int numNamedLayers = reader.ReadInt();
								Diag.Msg(1, "REC: got {0}\n", numNamedLayers);

								for (int l=0; l<numNamedLayers; l++)
								{
									Diag.Msg(1, "REC: layerIdx\n");
									int layerIdx = reader.ReadInt();
									Diag.Msg(1, "REC: got {0}\n", layerIdx);
									Diag.Msg(1, "REC: layer name\n");
									string layerName = reader.ReadString();
									Diag.Msg(1, "REC: got {0}\n", layerName);
									Diag.Msg(1, "REC: layer colour\n");
									Color layerColour = reader.ReadColor();
									Diag.Msg(1, "REC: got {0}\n", layerColour);

									// Create a new horizon at the specified index
									Diag.Msg(0, 
										"Creating new horizon {0} at index {1}\n",
										layerName, layerIdx+1);
									// layerIdx is zero-based as sent; the log message shows it
									// plus one.
									Horizon h = Grid.CreateHorizonAt(layerIdx, layerName);
									DomUtils.SetDomainObjectColor(h, layerColour);
								}
							}
							finally
							{
								// Commits whatever was written before an abort or error, so a
								// partial grid can remain.
								t.Commit();
								progress.PopLevel();
							}
						}
					}

					progress.Increment(1);
				}
				catch (Exception ex)
				{
					error = "ERR-W: " + ex.Message;
				}
				finally
				{
					progress.PopLevel();
				}

				// Send error message to receiver if necessary
				if (error != "OK")
					Diag.Msg(0, "{0}\n", error);
				if (writer != null)
				{
					Diag.Msg(1, "SEND: ack {0}\n", error);
					writer.Write(error);
					writer.Flush();
				}
			}
		}

		/// <summary>
		/// Dump Z values for cornerCnr of all pillars of cell at [cellIdx.I, cellIdx.J, cellIdx.K]
		/// </summary>
		/// <param name="cellIdx"></param>
		/// <param name="cellCnr"></param>
		private void DumpCellZ(Index3 cellIdx, Corner cellCnr)
		{
			// Index into TT memory
			int ttIdx = 
				cellIdx.K * Grid.NumCellsIJK.I * Grid.NumCellsIJK.J +
				cellIdx.J * Grid.NumCellsIJK.I +
				cellIdx.I;

			// Check we're in bounds
			if (cellIdx.I < Grid.NumCellsIJK.I && cellIdx.I >= 0 &&
				cellIdx.J < Grid.NumCellsIJK.J && cellIdx.J >= 0)
			{
				TTCellGrid.Cell c = TTGrid.Cells[ttIdx];
				switch (cellCnr)
				{
					// Origin at bottom

					case Corner.NorthEast:
						Diag.Msg(0, "NE = {0}\n", (cellIdx.K < Grid.NumCellsIJK.K) ?
							c.TopNorthEast : c.BaseNorthEast);
						break;
					case Corner.SouthEast:
						Diag.Msg(0, "SE = {0}\n", (cellIdx.K < Grid.NumCellsIJK.K) ?
							c.TopSouthEast : c.BaseSouthEast);
						break;
					case Corner.SouthWest:
						Diag.Msg(0, "SW = {0}\n", (cellIdx.K < Grid.NumCellsIJK.K) ?
							c.TopSouthWest : c.BaseSouthWest);
						break;
					case Corner.NorthWest:
						Diag.Msg(0, "NW = {0}\n", (cellIdx.K < Grid.NumCellsIJK.K) ?
							c.TopNorthWest : c.BaseNorthWest);
						break;
				}
			}
		}

		/// <summary>
		/// Dump z values for given dir. of given pillar
		/// </summary>
		/// <param name="pill"></param>
		/// <param name="pillDir"></param>
		/// <param name="k"></param>
		private void DumpPillarZ(Pillar pill, Slb.Ocean.Petrel.DomainObject.Direction pillDir, int k)
		{
			// Figure out which cells to write SE, NE or NW into

			// Cell to insert z-data for specified pillar direction
			Index2 cellIdx = Grid.ToCellIndex(pill.PillarIndex, pillDir);
			// Corner to insert z-data for specified pillar direction
			Corner cellcnr = Grid.ToCorner(pillDir);

			// Index into TT memory
			int ttIdx = 
				k * Grid.NumCellsIJK.I * Grid.NumCellsIJK.J +
				cellIdx.J * Grid.NumCellsIJK.I +
				cellIdx.I;

			// Check we're in bounds
			if (cellIdx.I < Grid.NumCellsIJK.I && cellIdx.I >= 0 &&
			    cellIdx.J < Grid.NumCellsIJK.J && cellIdx.J >= 0)
			{
				TTCellGrid.Cell c = TTGrid.Cells[ttIdx];

				Diag.Msg(0, "Cell {0},{1},{2}: ", cellIdx.I+1, cellIdx.J+1, k+1);

				switch (cellcnr)
				{
					// Origin at bottom
					case Corner.NorthEast:
						Diag.Msg(0, "NE = {0}\n", (k < Grid.NumCellsIJK.K) ?
							c.TopNorthEast : c.BaseNorthEast);
						break;
					case Corner.SouthEast:
						Diag.Msg(0, "SE = {0}\n", (k < Grid.NumCellsIJK.K) ?
							c.TopSouthEast : c.BaseSouthEast);
						break;
					case Corner.SouthWest:
						Diag.Msg(0, "SW = {0}\n", (k < Grid.NumCellsIJK.K) ?
							c.TopSouthWest : c.BaseSouthWest);
						break;
					case Corner.NorthWest:
						Diag.Msg(0, "NW = {0}\n", (k < Grid.NumCellsIJK.K) ?
							c.TopNorthWest : c.BaseNorthWest);
						break;
				}
			}
		}

		/// <summary>
		/// Rewrites all pillar geometry from TTGrid. It must only be called after Handle has filled
		/// TTGrid for this Grid.
		/// </summary>
		public void UpdateGrid(UCProgress progress)
		{
			Diag.Msg(0, "Updating grid {0}...\n", Grid.Name);

			using (ITransaction t = DataManager.NewTransaction())
			{
				try 
				{
					t.Lock(Grid);

					// Write pillar geometry according to original parameters

					progress.SetText("[1/3] Setting pillar control points...");

					// Set control points

					Pillar pill = null;
					for (int ix=0; ix<TTGrid.Pillars.Count; ix++)
					{
						// I, J of pillar with index (ix) in the serialised TTGrid
						Index2 ptCellIdx = new Index2(
							ix % (Grid.NumCellsIJK.I + 1),
							ix / (Grid.NumCellsIJK.I + 1));

						// Pillar with index (ix) in TTGrid
						pill = Grid.GetPillarAt(new Index2(ptCellIdx.I, ptCellIdx.J));

						// Set control points for pillar with index (ix) in TTGrid
						Point3[] cps = TTGrid.Pillars[ix].ControlPoints;

						// Each pillar is set to two points, top and base, taken from the received
						// pillar.
						pill.PillarType = PillarType.TwoPoint;

						// Copy control points to Petrel data-structure
						pill.SetControlPoints(TTGrid.Pillars[ix].ControlPoints);
						
						if (ix % (Grid.NumCellsIJK.I + 1) == 0)
						{
							float pc = ((float)(ix+1) / (float)TTGrid.Pillars.Count) * 100.0f;
							progress.SetText("[1/3] Setting pillar control points, " +
								((int)pc) + "% complete...");
							if (progress.IsAborted)
								throw new UserAbortException();
						}
					}

					// The NK+1 nodes are set to NaN first, so corners with no received depth stay
					// undefined after pass 3.
					double[] zs = new double[Grid.NumCellsIJK.K+1];
					for (int kArr=0; kArr<zs.Length; kArr++)
						zs[kArr] = double.NaN;

					// Set nodes (Z values) for top and bottom pillars
					int pillReadCount = 0;
					foreach (Pillar pillIter in Grid.Pillars)
					{
						pillIter.SetNodes(zs);

						if (progress.IsAborted)
							throw new UserAbortException();
						if ((pillReadCount % 1000) == 0)
						{
							float pc = ((float)(pillReadCount+1) /
								(float)(Grid.NumPillarsIJ.I * Grid.NumPillarsIJ.J)) * 100.0f;
							progress.SetText("[2/3] Setting inactive cell data, " +
								((int)pc) + "% complete...");
							if (progress.IsAborted)
								throw new UserAbortException();
						}

						pillReadCount++;
					}

					// Write pillar geometry according to K value arrangement in TTGrid
					for (int ix=0; ix<Grid.NumPillarsIJ.I * Grid.NumPillarsIJ.J; ix++)
					{
						// I, J of pillar with index (ix) in the serialised TTGrid
						Index2 ptCellIdx = new Index2(
							ix % (Grid.NumCellsIJK.I + 1),
							ix / (Grid.NumCellsIJK.I + 1));

						// Pillar with index (ix) in TTGrid
						pill = Grid.GetPillarAt(new Index2(ptCellIdx.I, ptCellIdx.J));

						double[] inds = null;
						// Each of the four directions is written separately, so faulted pillars
						// can hold different depths per adjacent cell. Out-of-range directions
						// return false and are skipped.
						if (GetPillarCellZValues(pill,
							Slb.Ocean.Petrel.DomainObject.Direction.NW, ref inds))
						    pill.SetNodes(
						        Slb.Ocean.Petrel.DomainObject.Direction.NW,
						        inds);
						if (GetPillarCellZValues(pill,
							Slb.Ocean.Petrel.DomainObject.Direction.SW, ref inds))
						    pill.SetNodes(
						        Slb.Ocean.Petrel.DomainObject.Direction.SW,
						        inds);
						if (GetPillarCellZValues(pill,
							Slb.Ocean.Petrel.DomainObject.Direction.SE, ref inds))
						    pill.SetNodes(
						        Slb.Ocean.Petrel.DomainObject.Direction.SE,
						        inds);
						if (GetPillarCellZValues(pill,
							Slb.Ocean.Petrel.DomainObject.Direction.NE, ref inds))
						    pill.SetNodes(
						        Slb.Ocean.Petrel.DomainObject.Direction.NE,
						        inds);

						if (progress.IsAborted)
							throw new UserAbortException();
						if ((ix % (Grid.NumCellsIJK.I + 1)) == 0)
						{
							float pc = ((float)(ix+1) /
								(float)this.TTGrid.Pillars.Count) * 100.0f;
							progress.SetText("[3/3] Setting active cell data, " +
								((int)pc) + "% complete...");
							if (progress.IsAborted)
								throw new UserAbortException();
						}
					}
				}
				finally
				{
					t.Commit();
					progress.SetText("Importing...");
				}
			}
		}

		/// <summary>
		/// True only when all four directions report 1. A direction with no cell (-1) also counts
		/// as not 0, so edge pillars depend on their existing neighbours alone.
		/// </summary>
		private bool IsUndefinedPillar(Pillar pill)
		{
			bool isUndefined =
				IsUndefinedPillarDir(pill, Slb.Ocean.Petrel.DomainObject.Direction.NW) != 0 &&
				IsUndefinedPillarDir(pill, Slb.Ocean.Petrel.DomainObject.Direction.SW) != 0 &&
				IsUndefinedPillarDir(pill, Slb.Ocean.Petrel.DomainObject.Direction.SE) != 0 &&
				IsUndefinedPillarDir(pill, Slb.Ocean.Petrel.DomainObject.Direction.NE) != 0;
			return isUndefined;
	    }


		/// <summary>
		/// Test pillar and determine whether it's undefined in the given direction
		/// </summary>
		/// <param name="pill"></param>
		/// <param name="dir"></param>
		/// <returns>0: pillar is used by cells 1: undefined -1: does not apply to this dir</returns>
		private int IsUndefinedPillarDir(Pillar pill, Slb.Ocean.Petrel.DomainObject.Direction dir)
		{
			// Figure out which cells to write SE, NE or NW into

			// Cell to insert z-data for specified pillar direction
			Index2 cellIdx = Grid.ToCellIndex(pill.PillarIndex, dir);
			// Corner to insert z-data for specified pillar direction
			Corner cellcnr = Grid.ToCorner(dir);

			int retVal;
			// Make sure we're in range
			if (cellIdx.I < Grid.NumCellsIJK.I && cellIdx.I >= 0 &&
			    cellIdx.J < Grid.NumCellsIJK.J && cellIdx.J >= 0)
			{
				// Set to 1 before the scan; any non-NaN top or base depth in the column changes it
				// to 0.
				retVal = 1; // Assume it's inactive until we determine otherwise (don't like this side-effect)
				int ttIdx;
				// Check each cell in column
				for (int l=0; l<Grid.NumCellsIJK.K; l++)
				{
					// Index into TT memory
					ttIdx = 
						l * Grid.NumCellsIJK.I * Grid.NumCellsIJK.J +
						cellIdx.J * Grid.NumCellsIJK.I +
						cellIdx.I;
					TTCellGrid.Cell c = TTGrid.Cells[ttIdx];

					switch (cellcnr)
					{
						// Origin at bottom
						case Corner.NorthEast:
							if (!double.IsNaN(c.TopNorthEast) ||
								!double.IsNaN(c.BaseNorthEast))
								retVal = 0;
							break;
						case Corner.SouthEast:
							if (!double.IsNaN(c.TopSouthEast) ||
								!double.IsNaN(c.BaseSouthEast))
								retVal = 0;
							break;
						case Corner.SouthWest:
							if (!double.IsNaN(c.TopSouthWest) ||
								!double.IsNaN(c.BaseSouthWest))
								retVal = 0;
							break;
						case Corner.NorthWest:
							if (!double.IsNaN(c.TopNorthWest) ||
								!double.IsNaN(c.BaseNorthWest))
								retVal = 0;
							break;
					}

					if (retVal == 0) {
						break; // Break out of for-loop if pillar is used
					}
				}
			}
			else
				retVal = -1;
			return retVal;
		}

		/// <summary>
		/// Get Z values of all cells in pillar for given direction
		/// </summary>
		/// <param name="pill"></param>
		/// <param name="dir">Direction should be either NW, NE or SE when serialising
		/// cell Z values, then the pillar will be replicated to the other cells
		/// that share a pillar at the level of anticlockwise (of dir) neighbours.</param>
		/// <param name="zs"></param>
		/// <returns>Whether Z data exists for pillar in cell column</returns>
		private bool GetPillarCellZValues(Pillar pill,
			Slb.Ocean.Petrel.DomainObject.Direction dir, ref double[] zs)
		{
			// Figure out which cells to write SE, NE or NW into

			// Cell to insert z-data for specified pillar direction
			Index2 cellIdx = Grid.ToCellIndex(pill.PillarIndex, dir);
			// Corner to insert z-data for specified pillar direction
			Corner cellcnr = Grid.ToCorner(dir);

			bool foundCellZVal = false;
			// If we're not in the range, just return now--nothing to set
			if (cellIdx.I < Grid.NumCellsIJK.I && cellIdx.I >= 0 &&
				cellIdx.J < Grid.NumCellsIJK.J && cellIdx.J >= 0)
			{
				// Starts from the pillar's current nodes, so NaN corners leave the earlier value
				// in place.
				zs = pill.GetNodes(dir);

				int ttIdx;
				// Check down to but not including base pillar
				for (int k=0; k<Grid.NumCellsIJK.K; k++)
				{
					// Index into TT memory
					ttIdx = 
						k * Grid.NumCellsIJK.I * Grid.NumCellsIJK.J +
						cellIdx.J * Grid.NumCellsIJK.I +
						cellIdx.I;
					// Top of cell k goes to node k and base to node k+1. The base of layer k can
					// be overwritten by the top of layer k+1 when that top is defined.
					TTCellGrid.Cell c = TTGrid.Cells[ttIdx];

					switch (cellcnr)
					{
						// Origin at bottom
						case Corner.NorthEast:
							if (!double.IsNaN(c.TopNorthEast))
								zs[k+0] = c.TopNorthEast;
							if (!double.IsNaN(c.BaseNorthEast))
								zs[k+1] = c.BaseNorthEast;
							break;
						case Corner.SouthEast:
							if (!double.IsNaN(c.TopSouthEast))
								zs[k+0] = c.TopSouthEast;
							if (!double.IsNaN(c.BaseSouthEast))
								zs[k+1] = c.BaseSouthEast;
							break;
						case Corner.SouthWest:
							if (!double.IsNaN(c.TopSouthWest))
								zs[k+0] = c.TopSouthWest;
							if (!double.IsNaN(c.BaseSouthWest))
								zs[k+1] = c.BaseSouthWest;
							break;
						case Corner.NorthWest:
							if (!double.IsNaN(c.TopNorthWest))
								zs[k+0] = c.TopNorthWest;
							if (!double.IsNaN(c.BaseNorthWest))
								zs[k+1] = c.BaseNorthWest;
							break;
					}
				}

				foundCellZVal = true;
			}

			return foundCellZVal;
		}

		/// <summary>
		/// Reads six doubles: min XY, min Z, max XY, max Z. XY and Z are converted separately, in
		/// the same way as the pillar data.
		/// </summary>
		private Box3 ReadExtents(DataReader reader, TTXYConverter xyConv, TTZConverter zConv)
		{
			// Original survey coordinates
			double[] box3 = reader.ReadDoubleArray();
			if (box3 == null || box3.Length < 6)
				throw new Exception("Received grid extents are incomplete");
			Point2 p = xyConv.Convert(new Point2(box3[0], box3[1]));
			double minZ = zConv.Convert(box3[2]);
			Point2 q = xyConv.Convert(new Point2(box3[3], box3[4]));
			double maxZ = zConv.Convert(box3[5]);
			return new Box3(p.X, p.Y, minZ, q.X, q.Y, maxZ);
		}
	}
}
