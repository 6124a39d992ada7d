/*
 * Imports a well path that belongs to a model-run, in two request/reply rounds. The first round
 * reads the identifying fields, finds the parent run by its guid and any existing path by a key
 * built from the run guid and type, and sends an ack. Only if that ack is "OK" does the second
 * round read the trajectory, convert it, compute its bounding range, then create, update or skip
 * the path according to the import mode and send a second ack. Lookup and creation failures go
 * back to the client as "ERR-W: " strings.
 */
using System;
using System.Windows.Forms;
using Slb.Ocean.Core;
using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Petrel.DomainObject.GenericEnvironment;
using Slb.Ocean.Petrel.DomainObject.PillarGridding;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.Well;
using Slb.Ocean.Data;
using System.Collections.Generic;

using TT.Util;
using TT.Protocol;
using TT.CDO;

namespace TT.Plugins.Import.Command {
    public class EddwCommand : Command {
        public EddwCommand(short importMode) : base(importMode) {
        }

        //REQ:
        //  Emdr guid         str
        //  Emdr name         str
        //  Name              str
        //  CDA type          short
        //  Unit domain       short.
        //REP:
        //  OK            str.
        //REQ:
        //  Num XYZ         int
        //  {X, Y}[Nxyz]    double
        //  TMSYZ[Nxyz]     float
        //REP:
        //  OK              str
        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress) {
            string ack = "OK";

            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Emdr guid\n");
            string emdrGuid = reader.ReadString();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", emdrGuid);

            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Emdr name\n");
            string emdrName = reader.ReadString();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", emdrName);

            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Name\n");
            string name = reader.ReadString();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", name);
            
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: CDA type\n");
            short well_type = reader.ReadShort();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", well_type);

            // The unit domain, like the run name above, is read only to keep the stream in order
            // and is just logged.
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Unit domain\n");
            short domain = reader.ReadShort();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", domain);

            // Key for the existing-path lookup and for the mapping stored on creation; for example
            // guid "abc" with type 55 gives "abc:55", so a run's paths are told apart by type.
            string distid = emdrGuid + ":" + well_type;

            EdRunDomainObject emdr = (EdRunDomainObject)DroidMapper.Instance.GetFirstDomainObject(emdrGuid, typeof(EdRunDomainObject), CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager));
            // A missing run only changes the ack; the well path lookup still runs, but the
            // trajectory round below is skipped.
            if(emdr == null)
                ack = "ERR-W: Failed to find parent Model-Run";
            EdWellPathDomainObject wp = (EdWellPathDomainObject)DroidMapper.Instance.GetFirstDomainObject(distid, typeof(EdWellPathDomainObject), CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager));

            if(ack != "OK")
                Diag.Msg(0, "{0}\n", ack);

            if(writer != null) {
                Diag.Msg(Diag.MSG_CE_DEBUG, "SEND: ack {0}\n", ack);
                writer.Write(ack);
                writer.Flush();
            }

            // When the first ack is an error, this handler returns without reading the trajectory
            // or sending a second ack.
            if(ack == "OK") {
                TTXYConverter XYC = new TTXYConverter(1);
                TTZConverter ZC = new TTZConverter(Domain.ELEVATION_DEPTH, 1);

                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Num traj points\n");
                int numXYZ = reader.ReadInt();
                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", numXYZ);
                // With zero or negative points nothing more is read, and the second ack is still
                // "OK".
                if(numXYZ > 0) {
                    Diag.Msg(Diag.MSG_CE_DEBUG, "REC: {0} XY doubles\n", numXYZ * 2);
                    // XY arrives as two doubles per point and the Z data as three floats per
                    // point, of which only the first is converted; for point n=1 the loop uses
                    // trajXY[2], trajXY[3] and trajZT[3].
                    double[] trajXY = reader.ReadDoubleArray();
                    Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0} floats\n", trajXY.Length);
                    Diag.Msg(Diag.MSG_CE_DEBUG, "REC: {0} data floats\n", numXYZ * 3);
                    float[] trajZT = reader.ReadFloatArray();
                    Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0} floats\n", trajZT.Length);

                    XYZRange range = new XYZRange();

                    // The bounds start at the float extremes and shrink to fit the converted
                    // points; for example (10,20,-5) and (12,18,-7) give X 10..12, Y 18..20 and Z
                    // -7..-5.
                    double minX = float.MaxValue;
                    double maxX = float.MinValue;
                    double minY = float.MaxValue;
                    double maxY = float.MinValue;
                    double minZ = float.MaxValue;
                    double maxZ = float.MinValue;

                    List<Point3> trajectory = new List<Point3>();
                    for(int n = 0 ; n < numXYZ ; n++) {
                        Point2 XY = XYC.Convert(new Point2(trajXY[n * 2], trajXY[n * 2 + 1]));
                        double Z = ZC.Convert(trajZT[n * 3]);
                        Point3 XYZ = new Point3(XY.X, XY.Y, Z);
                        trajectory.Add(XYZ);
                        minX = Math.Min(XYZ.X, minX);
                        maxX = Math.Max(XYZ.X, maxX);
                        minY = Math.Min(XYZ.Y, minY);
                        maxY = Math.Max(XYZ.Y, maxY);
                        minZ = Math.Min(XYZ.Z, minZ);
                        maxZ = Math.Max(XYZ.Z, maxZ);
                    }
                    range.X = new SRange1<double>(minX, maxX);
                    range.Y = new SRange1<double>(minY, maxY);
                    range.Z = new SRange1<double>(minZ, maxZ);

                    try {
                        // With no existing path, one is created and its key is recorded so the
                        // next import finds it; an existing path is overwritten only in UPDATE_ALL
                        // mode.
                        if(wp == null) {
                            // The log calls type 55 "deformation" and any other type
                            // "pre-deformation".
                            Diag.Msg(0, "Creating new FaultED {0} well path for model-run {1}\n", well_type == 55 ? "deformation" : "pre-deformation", emdr.Name);
                            wp = EdWellPathDomainObject.CreateWellPath(emdr, name, well_type, trajectory.ToArray(), range);
                            DroidMapper.Instance.SetDroid(distid, wp);
                        }
                        else if(importMode == IMPORT_MODE_UPDATE_ALL) {
                            Diag.Msg(0, "Updating FaultED {0} well path for model-run {1}\n", well_type == 55 ? "deformation" : "pre-deformation", emdr.Name);
                            wp.Name = name;
                            wp.Path = trajectory.ToArray();
                            wp.Range = range;
                        }
                        else {
                            Diag.Msg(0, "Skipping existing FaultED {0} well path for model-run {1}\n", well_type == 55 ? "deformation" : "pre-deformation", emdr.Name);
                        }
                    }
                    catch(Exception e) {
                        // Failures during creation or update become the error text of the second
                        // ack instead of propagating.
                        Diag.Msg(0, "{0}\n{1}\n", e.Message, e.StackTrace);
                        ack = "ERR-W: " + e.Message;
                    }
                }

                if(writer != null) {
                    Diag.Msg(Diag.MSG_CE_DEBUG, "SEND: ack {0}\n", ack);
                    writer.Write(ack);
                    writer.Flush();
                }
            }
        }
    }
}
