/*
 * Handles one well-trajectory message from a T7 client. It reads the well's id and name and sends
 * a first acknowledgement, then reads the path points and optional time/depth pairs, writes a new
 * path into the well inside a transaction and sends a second acknowledgement. Handle does not
 * write check-shot samples: it keeps the target CheckShot and its samples in fields, and
 * SetCheckShotsForWells later applies those of many commands in one transaction. MDAtTVD turns TVD
 * check-shot depths into MD along the path just built.
 */
using System;
using System.Collections.Generic;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.UI.Controls;
using Slb.Ocean.Units;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Geometry;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command
{
	public class WtrjCommand : Command
	{
		/// <summary>
		/// Name of the global check-shot version shared by every well imported here;
		/// FindTTCheckShotVersion looks it up and Handle creates it if absent.
		/// </summary>
		private const string TT_CKSHOT_VER = "TT_CheckShots";
		/// <summary>
		/// Depth-mode codes the client may send; when no mode is sent, depths are treated as MD.
		/// </summary>
		private const short CDA_TDCV_DEPTH_MODE_MD = 0;
		private const short CDA_TDCV_DEPTH_MODE_TVD = 1;
		/// <summary>
		/// Set by Handle only when time/depth pairs arrive and the path import runs; otherwise they
		/// stay null.
		/// </summary>
		private CheckShot checkshot;
		private CheckShotSample[] samples;
		/// <summary>
		/// Decides whether a depth-mode short is read from the stream; a value that differs from
		/// the client's version misaligns every read after it.
		/// </summary>
		private int clientProtoVer;

		public WtrjCommand(short importMode, int clientProtoVer)
			: base(importMode)
		{
			this.clientProtoVer = clientProtoVer;
		}

		public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
		{
			string status = "OK";
			TTXYConverter xyConverter = new TTXYConverter(1);

			//-- read iodata --
			Diag.Msg(1, "REC: Well guid\n");
			string wellid = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", wellid);
			Diag.Msg(1, "REC: Well name\n");
			string wellname = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", wellname);
			//-- rof --

			Borehole well = (Borehole) DroidMapper.Instance.GetFirstDomainObject(wellid, typeof(Borehole));
			if (well == null)
				status = "ERR-W: Associated well object does not exist";
			else if (OceanCompat.GetTrajectoryCount(well.Trajectory) > 0) {
				status = "Skipping "+well.Name+" trajectory import, update not supported...";
			}

			if (status != "OK")
				Diag.Msg(0, "{0}\n", status);

			// First acknowledgement: the client learns here whether to send the path data. A null
			// writer skips sending, here and for the second acknowledgement.
			if (writer != null) {
				Diag.Msg(1, "SEND: ack {0}\n", status);
				writer.Write(status);
				writer.Flush();
			}

			if (status == "OK") {
				// Converters for MD, TVD and two-way time; each may be null, in which case the
				// sample loop uses the values as received.
				IUnitConverter zConverter =
					TTUnits.GetConverter(Domain.MD.UnitMeasurement, 1);
				IUnitConverter tvdConverter =
					TTUnits.GetConverter(OceanCompat.DomainTVD.UnitMeasurement, 1);
				IUnitConverter twConverter =
					TTUnits.GetConverter(Domain.TWT.UnitMeasurement, 1);
				TTZConverter zConverterNEW = new TTZConverter(Domain.ELEVATION_DEPTH, 1);

				//-- read iodata --
				Diag.Msg(1, "REC: Num traj points\n");
				int numPoints = reader.ReadInt();
				Diag.Msg(1, "REC: got {0}\n", numPoints);
				// With zero points nothing more is read and the second acknowledgement reports OK.
				if (numPoints > 0) {
					Diag.Msg(1, "REC: First downhole pos\n");
					float firstMD = reader.ReadFloat();
					Diag.Msg(1, "REC: got {0}\n", firstMD);
					Diag.Msg(1, "REC: Downhole interval\n");
					float downholeInterval = reader.ReadFloat();
					Diag.Msg(1, "REC: got {0}\n", downholeInterval);
					Diag.Msg(1, "REC: {0} XY doubles\n", numPoints*2);
					// Point i has X and Y at [2i] and [2i+1]; traj holds its MD at [2i] and a
					// depth at [2i+1], which goes through the elevation converter.
					double [] points2D = reader.ReadDoubleArray();
					Diag.Msg(1, "REC: got {0} floats\n", points2D.Length);
					Diag.Msg(1, "REC: {0} data floats\n", numPoints*4);
					float [] traj = reader.ReadFloatArray();
					Diag.Msg(1, "REC: got {0} floats\n", traj.Length);

					Diag.Msg(1, "REC: Num TD pairs\n");
					int numTDPairs = reader.ReadInt();
					Diag.Msg(1, "REC: got {0}\n", numTDPairs);
					float[] ckshotSamples = null;
					short depthMode = CDA_TDCV_DEPTH_MODE_MD;
					if (numTDPairs > 0) {
						Diag.Msg(1, "REC: TD name");
						string csTableName = reader.ReadString();
						Diag.Msg(1, "REC: got {0}\n", csTableName);
						// Clients on protocol version 13 or later send a depth mode short here: the
						// samples' depths are MD or TVD.
						if (clientProtoVer >= 13) {
							Diag.Msg(1, "REC: Depth mode\n");
							depthMode = reader.ReadShort();
							Diag.Msg(1, "REC: got {0}\n", depthMode);
						}
						Diag.Msg(1, "REC: {0} TD values\n", numTDPairs*2);
						ckshotSamples = reader.ReadFloatArray();
						Diag.Msg(1, "REC: got {0} floats\n", ckshotSamples.Length);
					}
					//-- rof --

					if (points2D == null || traj == null
						|| points2D.Length < 2L * numPoints || traj.Length < 2L * numPoints
						|| (numTDPairs > 0 && (ckshotSamples == null || ckshotSamples.Length < 2L * numTDPairs)))
						status = "ERR-W: Received data does not match the announced counts";

					// The path is written only while the well's working reference level is unset
					// (NaN); otherwise the data is consumed and OK is acknowledged with no change.
					if (status == "OK" && double.IsNaN(well.WorkingReferenceLevel.Offset)) {
						ITransaction tran = null;
						using (tran = DataManager.NewTransaction()) {
							try {
								// Well head and reference level come from the first point: its XY,
								// and its converted depth as the Kelly bushing elevation.
								tran.Lock(well);

								well.WellHead = xyConverter.Convert(
									new Point2(points2D[0], points2D[1]));
								well.WorkingReferenceLevel = new ReferenceLevel(
									"KellyBushing", zConverterNEW.Convert(traj[1]), "KellyBushing");

								tran.Lock(well.Trajectory.TrajectoryCollection);
								// The path is built in two steps. An XYZ survey computed by
								// minimum curvature is made definitive, so the well's polyline
								// records carry inclination, azimuth and position. Those records
								// then feed an explicit survey with the client's MDs, which
								// replaces it as definitive, and the XYZ survey is deleted.
								XyzTrajectory newSurvey = well.Trajectory.TrajectoryCollection
									.CreateTrajectory<XyzTrajectory>("T7 Import");

								List<XyzTrajectoryRecord> tmpXyzRecords = new List<XyzTrajectoryRecord>();

								for (int i=0; i < numPoints; i++) {
									Point2 transPos;
									double transDepth;

									transPos = xyConverter.Convert(
										new Point2(points2D[2*i], points2D[2*i+1]));
									transDepth = zConverterNEW.Convert(traj[2*i+1]);

									tmpXyzRecords.Add(
										new XyzTrajectoryRecord(new Point3(transPos.X, transPos.Y, transDepth)));
								}
								newSurvey.Records = tmpXyzRecords;

								newSurvey.Settings = new XyzTrajectorySettings(
									CalculationAlgorithmType.MinimumCurvature);

								well.Trajectory.TrajectoryCollection.DefinitiveSurvey = newSurvey;

								ExplicitTrajectory newExpSurvey = well.Trajectory.TrajectoryCollection
									.CreateTrajectory<ExplicitTrajectory>("T7 Import");

								List<ExplicitTrajectoryRecord> tmpExpRecords = new
									List<ExplicitTrajectoryRecord>();

								// p walks the polyline records in order and pairs record p with
								// the client's MD at traj[2p].
								int p = 0;
								foreach (TrajectoryPolylineRecord point in well.Trajectory.TrajectoryPolylineRecords) {
									tmpExpRecords.Add(new ExplicitTrajectoryRecord(
										traj[p*2], point.Inclination, point.Azimuth, point.Point));
									p++;
								}

								newExpSurvey.Records = tmpExpRecords;

								well.Trajectory.TrajectoryCollection.DefinitiveSurvey = newExpSurvey;

								newSurvey.Delete();
								Diag.Msg(0, "Imported {0} trajectory records for well {1}\n", numPoints, well.Name);

								if (numTDPairs > 0) {
									LogVersionCollection lvc = WellRoot.Get(PetrelProject.PrimaryProject).LogVersionCollection;
									// The shared version is created once per project; each well
									// then gets its own check shot under it, which later imports
									// reuse.
									CheckShotVersion cksv = FindTTCheckShotVersion(lvc);
									if (cksv == null) {
										tran.Lock(lvc);
										cksv = lvc.CreateCheckShotVersion(TT_CKSHOT_VER);
										Diag.Msg(0, "Created new global checkshot {0}\n", TT_CKSHOT_VER);
									}

									checkshot = FindTTCheckShot(well, cksv);
									if (checkshot == null) {
										checkshot = well.Logs.CreateCheckShot(cksv);
										Diag.Msg(0, "Created new checkshot {0} for well {1}\n", TT_CKSHOT_VER, well.Name);
									}

									//-- here we wanna build the samples for the whole collection of wells --
									samples = new CheckShotSample[numTDPairs];
									for (int i=0; i<numTDPairs; i++) {
										double outVal, td;

										// A null converter means the values are already in project
										// units and are used unchanged; a TVD becomes the MD at that
										// depth on the path just written.
										if (depthMode == CDA_TDCV_DEPTH_MODE_TVD)
											outVal = MDAtTVD(well, tvdConverter != null ? tvdConverter.Convert(ckshotSamples[i*2]) : ckshotSamples[i*2]);
										else
											outVal = zConverter != null ? zConverter.Convert(ckshotSamples[i*2]) : ckshotSamples[i*2];
										td = twConverter != null ? twConverter.Convert(ckshotSamples[i*2+1]) : ckshotSamples[i*2+1];

										samples[i] = new CheckShotSample(outVal, td);
									}
									Diag.Msg(0, "Imported {0} time/depth records for well {1}\n",
										numTDPairs, well.Name);
								}
							} catch (Exception ex) {
								Diag.Msg(0, "{0}\n{1}\n", ex.Message, ex.StackTrace);
								status = "ERR-W: "+ex.Message;
							} finally {
								// Commit is in finally, so it runs whether or not the block above
								// threw; an error shows only in the status of the second
								// acknowledgement.
								tran.Commit();
							}
						}
					}
				}
				if (status != "OK")
					Diag.Msg(0, "{0}\n", status);

				//-- write iodata --
				if (writer != null) {
					Diag.Msg(1, "SEND: ack {0}\n", status);
					writer.Write(status);
					writer.Flush();
				}
				//-- rof --
			}
		}

		//-- should only be called after all commands are handled --
		public static void
		SetCheckShotsForWells(List<WtrjCommand> csWtrjs)
		{
			// Builds two parallel lists, check shot k with samples k, for one batch call on the
			// well root; each check shot then becomes its borehole's active one. A command with a
			// null CheckShot throws inside the try, the exception is logged, and the commit still
			// runs.
			List<CheckShot> csList = new List<CheckShot>();
			List<IEnumerable<CheckShotSample>> samplesList = new List<IEnumerable<CheckShotSample>>();

			Diag.Msg(0, "Setting checkshot data for {0} wells...\n", csWtrjs.Count);

			ITransaction tran = null;
			using (tran = DataManager.NewTransaction()) {
				try {
					WellRoot wr = WellRoot.Get(PetrelProject.PrimaryProject);
					tran.Lock(wr);
					foreach (WtrjCommand w in csWtrjs) {
						//lck all objects to be modified
						tran.Lock(w.CheckShot);
						tran.Lock(w.CheckShot.Borehole);
						//create Lists for operation
						csList.Add(w.CheckShot);
						samplesList.Add(w.Samples);
					}
					//set cksh samples for multiple wells
					wr.SetCheckShotSamples(csList, samplesList);
					foreach (CheckShot c in csList)
						c.Borehole.ActivateCheckShot(c);
				} catch (Exception ex) {
					Diag.Msg(0, "{0}\n{1}\n", ex.Message, ex.StackTrace);
				} finally {
					tran.Commit();
				}
			}
		}

		public CheckShot CheckShot {
			get {
				return checkshot;
			}
		}
		public CheckShotSample[] Samples {
			get {
				return samples;
			}
		}

		/// <summary>
		/// The MD at a TVD below the working reference level, linear between the path's points
		/// (and from the reference level at MD 0 to the first), straight down below the last.
		/// </summary>
		private static double MDAtTVD(Borehole well, double tvd)
		{
			// md and top hold the MD and TVD of the previous point, starting at the reference
			// level. Example: reference offset 100 and points at Z 100, 50 and 0 with MD 0, 60 and
			// 130 give TVDs 0, 50 and 100. TVD 75 falls in the last span: 60 + 70·25/50 = 95. TVD
			// 120 is past the end: 130 + 20 = 150. The equality test avoids dividing by zero when
			// two points share a TVD.
			double md = 0, top = 0;
			foreach (TrajectoryPolylineRecord point in well.Trajectory.TrajectoryPolylineRecords) {
				double pointTvd = well.WorkingReferenceLevel.Offset - point.Point.Z;
				if (pointTvd >= tvd)
					return pointTvd == top ? point.MD : md + (point.MD - md) * (tvd - top) / (pointTvd - top);
				md = point.MD;
				top = pointTvd;
			}
			return md + tvd - top;
		}

		private CheckShotVersion FindTTCheckShotVersion(LogVersionCollection lvc)
		{
			CheckShotVersion ttVersion = null;
			// The first version with the shared name is returned, or null when none has it.
			foreach (CheckShotVersion csv in lvc.CheckShotVersions) {
				if (csv.Name.Equals(TT_CKSHOT_VER)) {
					ttVersion = csv;
					break;
				}
			}
			return ttVersion;
		}

		private CheckShot FindTTCheckShot(Borehole bh, CheckShotVersion csv)
		{
			CheckShot csRet = null;
			// Returns the first of the well's check shots whose version equals csv, or null.
			foreach (CheckShot cs in bh.Logs.CheckShots) {
				if (cs.WellLogVersion == csv) {
					csRet = cs;
					break;
				}
			}
			return csRet;
		}
	}
}
