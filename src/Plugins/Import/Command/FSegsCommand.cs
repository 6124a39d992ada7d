/*
 * Imports fault segments (polylines) into a fault interpretation that already exists, reading them
 * from the client stream. Handle reads a header, finds the interpretation by guid through
 * DroidMapper, checks that the Z domain matches and applies the import mode, then sends a first
 * ack. Segment data is read only after an "OK" ack. Each segment's points go through TTXYConverter
 * and TTZConverter and may be tied to a host seismic cube or 2D line. The segments build up a list
 * that replaces the interpretation's polylines in one transaction, and a second ack reports the
 * result.
 */
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using TT.Protocol;
using TT.Util;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.Seismic;
using Slb.Ocean.Petrel.UI.Controls;

namespace TT.Plugins.Import.Command
{
  /// <summary>
  /// Each instance handles one fault's segments for one client session, using the domain and
  /// protocol version given at construction.
  /// </summary>
  public class FSegsCommand : TT.Plugins.Import.Command.Command
  {
    /// <summary>
    /// Compared with DomUtils.DOM_TIME and DomUtils.DOM_DEPTH, both to refuse domain mismatches and
    /// to pick a host cube of the matching domain.
    /// </summary>
    private string clientDomain = null;
    /// <summary>
    /// Protocol 8 and later send a host name with each segment, so this value decides how many
    /// fields each segment has.
    /// </summary>
    private int clientProtoVer;

    public FSegsCommand(short importMode, string clientDomain, int clientProtoVer) : base(importMode) { 
      this.clientDomain = clientDomain;
      this.clientProtoVer = clientProtoVer;
    }

    /// <summary>
    /// If the header passes, the client gets two acks: one before the segment data and one after
    /// the transaction. If it fails, only the first ack is sent and the segment data is never read.
    /// </summary>
    public override void Handle(DataReader reader, DataWriter writer, UCProgress progress) {
      string ack = "OK";
      TTXYConverter xyConv = new TTXYConverter(1);

      Diag.Msg(1, "REC: Fpln guid\n");
      string fplnGuid = reader.ReadString();
      Diag.Msg(1, "REC: got {0}\n", fplnGuid);

      Diag.Msg(1, "REC: Fpln name\n");
      string fplnName = reader.ReadString();
      Diag.Msg(1, "REC: got {0}\n", fplnName);

      Diag.Msg(1, "REC: Data mask\n");
      short dataMask = reader.ReadShort();
      Diag.Msg(1, "REC: got {0}\n", dataMask);

      Diag.Msg(1, "REC: Assign abfg flag\n");
      short assignAbfg = reader.ReadShort();
      Diag.Msg(1, "REC: got {0}\n", assignAbfg);

      Diag.Msg(1, "REC: Clear existing fsegs flag\n");
      short clearExisting = reader.ReadShort();
      Diag.Msg(1, "REC: got {0}\n", clearExisting);

      // A guid with no mapped interpretation gives a warning ack, and every later step is skipped.
      FaultInterpretation intp = DroidMapper.Instance.GetFirstDomainObject(fplnGuid, typeof(FaultInterpretation)) as FaultInterpretation;
      if (intp == null)
        ack = "ERR-W: Associated fault interpretation object does not exist";

      List<FaultInterpretationPolyline> polyLineCol = null;

      if (ack == "OK") {

        // Only the two crossed cases are refused: a depth interpretation with a time client, or a
        // time interpretation with a depth client.
        if ((intp.Domain == Domain.ELEVATION_DEPTH && clientDomain == DomUtils.DOM_TIME) || 
          (intp.Domain == Domain.ELEVATION_TIME && clientDomain == DomUtils.DOM_DEPTH)) {
          ack = "ERR-W: " + intp.Name + " Z domain mismatch with T7, skipping segment import";
        }

        if (ack == "OK") {
          // In import mode 2, a fault that already has segments is skipped. This ack does not
          // start with ERR, but it is still not "OK", so no segments are read and polyLineCol
          // stays null.
          if (importMode == 2 && 
            new List<FaultInterpretationPolyline>(intp.GetPolylines()).Count > 0) {
            ack = "Skipping fault segment import for fault " + intp.Name + " with existing segments";
          }
          else {
            // With clearExisting == 1 the list starts empty, so SetPolylines replaces all
            // segments. Otherwise it starts as a copy of the current polylines and the new ones
            // are appended.
            polyLineCol = (clearExisting == 1) ? 
             new List<FaultInterpretationPolyline>() : 
             new List<FaultInterpretationPolyline>(intp.GetPolylines());
          }
        }
      }

      // A failure ack is also logged at level 0. With a null writer, nothing is sent back.
      if (ack != "OK")
        Diag.Msg(Diag.L_0, "{0}\n", ack);
      if (writer != null) {
        Diag.Msg(1, "SEND: ack {0}\n", ack);
        writer.Write(ack);
        writer.Flush();
      }

      if (ack == "OK") {
        // Z values are converted in the interpretation's own domain, not the client's.
        TTZConverter zConv = new TTZConverter(intp.Domain, 1);

        Diag.Msg(1, "REC: Num segments\n");
        int numSegs = reader.ReadInt();
        Diag.Msg(1, "REC: got {0}\n", numSegs);
        Diag.Msg(Diag.L_0, "Importing {0} segments for fault {1}...\n", numSegs, intp.Name);
        // Every segment's point count is read, even for segments that are then dropped.
        for (int segNum = 0; segNum < numSegs; segNum++) {
          Diag.Msg(1, "REC: Num points for segment {0}\n", segNum + 1);
          int numPts = reader.ReadInt();
          Diag.Msg(1, "REC: got {0}\n", numPts);

          string lastLineSurveyGuid = "";
          object lastLineSurvey = null;

          // Can just ignore for 1 point segments - they don't exist in Petrel
          if (numPts > 1) {
            Diag.Msg(1, "REC: Seg type\n");
            short segType = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", segType);

            Diag.Msg(1, "REC: Host guid\n");
            string hostGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", hostGuid);

            Diag.Msg(1, "REC: host type\n");
            short hostType = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", hostType);

            // The host name is read only to keep the stream aligned for protocol 8 and later.
            if (clientProtoVer >= 8) {
              Diag.Msg(1, "REC: Host name\n");
              string hostName = reader.ReadString();
              Diag.Msg(1, "REC: got {0}\n", hostName);
            }

            // With an empty host guid, lastSurvey stays null and the polyline is created without a
            // host.
            object lastSurvey = null;
            if (hostGuid != "") {
              // Use cached version if not changed
              if (hostGuid == lastLineSurveyGuid)
                lastSurvey = lastLineSurvey;
              else {
                // for cube surveys we seem to have to find by looking through all the cubes with
                // the correct domain. We can't find by the project surveys list as Tools 7 lists
                // ALL grid cubes, not just seismic!
                if (hostType == 7) {
                  // Host type 7 is a survey. A cube is chosen only if exactly one cube has the
                  // client's domain. Example: a survey with one depth cube and one time cube gives
                  // the depth cube to a depth client, while two depth cubes give no host.
                  SeismicCollection surveys = (SeismicCollection) 
                    DroidMapper.Instance.GetFirstDomainObject(hostGuid, typeof(SeismicCollection));
                  if (surveys != null && surveys.SeismicCubeCount > 0) {
                    lastSurvey = null;
                    foreach (SeismicCube cube in surveys.SeismicCubes) {
                      if ((cube.Domain == Domain.ELEVATION_DEPTH && clientDomain == DomUtils.DOM_DEPTH) ||
                        (cube.Domain == Domain.ELEVATION_TIME && clientDomain == DomUtils.DOM_TIME)) {
                        if (lastSurvey != null) {
                          // More than one cube with right domain - null it rather than using odd one
                          lastSurvey = null;
                          break;
                        }
                        lastSurvey = cube;
                      }
                    }
                  }
                }
                else if (hostType == 8) {
                  // Host type 8 looks up a 2D line. Any other host type leaves lastSurvey null.
                  lastSurvey = DroidMapper.Instance.GetFirstDomainObject(hostGuid,
                    typeof(SeismicLine2D));
                }
              }
              // Remembers the host so a following segment with the same guid reuses the lookup.
              lastLineSurveyGuid = hostGuid;
              lastLineSurvey = lastSurvey;
            }

            Diag.Msg(1, "REC: {0} XY doubles\n", numPts * 2);
            // The XY values arrive interleaved, x then y, giving 2 * numPts doubles.
            double[] xyArray = reader.ReadDoubleArray();
            Diag.Msg(1, "REC: got {0} double\n", xyArray.Length);
            Diag.Msg(1, "REC: {0} TD floats\n", numPts * 2);
            // There are two floats per point, depth at the even index and time at the odd one. The
            // orphan flag bytes that follow are read to consume them from the stream.
            float[] depthArray = reader.ReadFloatArray();
            Diag.Msg(1, "REC: got {0} floats\n", depthArray.Length);
            Diag.Msg(1, "REC: {0} flags bytes\n", numPts);
            byte[] orphanArray = reader.ReadByteArray();
            Diag.Msg(1, "REC: got {0} bytes\n", orphanArray.Length);

            List<Point3> ptList = new List<Point3>();
            for (int ptNum = 0; ptNum < numPts; ptNum++) {
              // Example: point 1 takes x from xyArray[2] and y from xyArray[3]. Its Z is
              // depthArray[2] for a depth interpretation and depthArray[3] otherwise.
              Point2 xy = xyConv.Convert(new Point2(xyArray[ptNum * 2], xyArray[ptNum * 2 + 1]));
              double z = zConv.Convert(intp.Domain == Domain.ELEVATION_DEPTH ?
                depthArray[ptNum * 2] : depthArray[ptNum * 2 + 1]);
              ptList.Add(new Point3(xy.X, xy.Y, z));
            }
            Polyline3 line = new Polyline3(ptList);
            FaultInterpretationPolyline polyLine = null;
            // The exact type is compared with SeismicLine2D. Any other non-null host is cast to
            // SeismicCube.
            if (lastSurvey == null) {
              polyLine = new FaultInterpretationPolyline(line);
            }
            else if (lastSurvey.GetType() == typeof(SeismicLine2D)) {
              polyLine = new FaultInterpretationPolyline(line, (SeismicLine2D) lastSurvey);
            }
            else {
              polyLine = new FaultInterpretationPolyline(line, (SeismicCube) lastSurvey);
            }

            polyLineCol.Add(polyLine);
          }
        }

        ITransaction tranPolyline = null;
        using (tranPolyline = DataManager.NewTransaction()) {
          try {
            // The interpretation is locked before SetPolylines changes it.
            tranPolyline.Lock(intp);

            // Let FaultInterpretation delete segments
            intp.SetPolylines(polyLineCol);
          }
          catch (Exception ex) {
            Diag.Msg(Diag.L_0, "{0}\n{1}\n", ex.Message, ex.StackTrace);
            ack = "ERR-W: " + ex.Message;
          }
          finally {
            // Commit runs in finally, so it runs even after an exception. The exception message
            // then becomes the second ack.
            tranPolyline.Commit();
          }
        }

        // The second ack tells the client whether the polylines were written.
        if (ack != "OK")
          Diag.Msg(Diag.L_0, "{0}\n", ack);
        if (writer != null) {
          Diag.Msg(1, "SEND: ack {0}\n", ack);
          writer.Write(ack);
          writer.Flush();
        }
      }
    }
  }
}
