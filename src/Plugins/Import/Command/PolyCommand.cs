/*
 * Imports one polygon outline into a polyline set keyed by the horizon guid, which is created
 * inside the polygon list if it is not mapped yet. A first status is sent after the find-or-create
 * step. Only on "OK" are the hangingwall and footwall segments read and joined into one polyline,
 * which is stored on the set, and a second status is sent. Static fields record which sets have
 * already received data from the current reader. The first outline for a set in that session
 * replaces its polylines, and later ones append. The poly and fault guids and names are read and
 * logged only.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Geometry;
using TT.Protocol;
using TT.Util;
using Slb.Ocean.Petrel.DomainObject.Shapes;

namespace TT.Plugins.Import.Command
{
    /// <summary>
    /// PolyCommand
    /// </summary>
    public class PolyCommand : Command
    {
        /// <summary>
        /// Hash code of the reader that the tracked sets belong to; a different reader hash starts
        /// a new session.
        /// </summary>
        private static int initHash;
        /// <summary>
        /// Static, so it is shared by every PolyCommand instance; holds the sets already written in
        /// the current session.
        /// </summary>
        private static List<PolylineSet> initPolygons;

        public PolyCommand(short importMode)
            : base(importMode)
        {
        }
        #region Command Members

        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
        {
            string ret = "OK";

            // Resets the session list when it is first needed or when a different reader arrives.
            if (initPolygons == null || initHash != reader.GetHashCode())
            {
                initPolygons = new List<PolylineSet>();
                initHash = reader.GetHashCode();
            }


            Diag.Msg(1, "REC: Poly guid\n");
            string polyGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", polyGuid);

            Diag.Msg(1, "REC: Poly name\n");
            string polyName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", polyName);

            Diag.Msg(1, "REC: Fault guid\n");
            string faultGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", faultGuid);

            Diag.Msg(1, "REC: Fault name\n");
            string faultName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", faultName);

            Diag.Msg(1, "REC: Horizon guid\n");
            string horizonGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", horizonGuid);

            Diag.Msg(1, "REC: Horizon name\n");
            string horizonName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", horizonName);

            Diag.Msg(1, "REC: Data mask\n");
            short mask = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", mask);

            // A null here becomes an error status, and the set lookup below still runs but is not
            // used.
            Collection ptrl_polygons = DomUtils.GetCreateAllList(DomUtils.POLYGON_LIST) as Collection;
            if (ptrl_polygons == null)
                ret = "ERR-W: Failed to find or create polygon list";

            // The set is found by the horizon guid, not the poly guid.
            PolylineSet ptrl_polygon = (PolylineSet)DroidMapper.Instance.GetFirstDomainObject(horizonGuid, typeof(PolylineSet));



            // The null test repeats the status check so that ptrl_polygons is never dereferenced
            // when it is null.
            if (ret == "OK" && ptrl_polygons != null)
            {

                using (ITransaction tx = DataManager.NewTransaction())
                {
                    try
                    {
                        // If the polygon was not found, add it
                        if (ptrl_polygon == null)
                        {
                            Diag.Msg(0, "Creating new polygon {0}\n", horizonName);
                            // The parent list is locked before a child set is created in it.
                            tx.Lock(ptrl_polygons);
                            ptrl_polygon = ptrl_polygons.CreatePolylineSet(horizonName);


                            // Bit 0x0002 of the mask selects depth: a mask of 3 gives depth, and a
                            // mask of 1 gives time.
                            if ((mask & 0x0002) != 0)
                                ptrl_polygon.Domain = Domain.ELEVATION_DEPTH;
                            else
                                ptrl_polygon.Domain = Domain.ELEVATION_TIME;

                            // default(PolylineType) is the enum's zero value.
                            ptrl_polygon.Type = default(PolylineType);
                            // Registering the new set lets later requests with the same horizon
                            // guid find it and append to it.
                            DroidMapper.Instance.AddDroid(horizonGuid, ptrl_polygon);


                        }
                        else
                        {
                            // In import mode 2 an existing set is left untouched; the skip message
                            // is not "OK", so no segments are read and no second reply is sent.
                            if (importMode != 2)
                            {
                                Diag.Msg(0, "Updating existing polygon {0}\n", horizonName);
                                tx.Lock(ptrl_polygon);
                                ptrl_polygon.Name = horizonName;

                            }
                            else
                            {
                                ret = "Skipping existing polygon " + ptrl_polygon.Name;
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        Diag.Msg(0, "{0}\n{1}\n", e.Message, e.StackTrace);
                        ret = "ERR-W: " + e.Message;
                    }
                    finally
                    {
                        // End the transaction
                        tx.Commit();
                    }
                }

            }


            if (ret != "OK") Diag.Msg(0, "{0}\n", ret);


            if (writer != null)
            {
                Diag.Msg(1, "SEND: ack {0}\n", ret);
                writer.Write(ret);
                writer.Flush();
            }

            // On this path ptrl_polygon is non-null, because it was either found or created above.
            if (ret == "OK")
            {
                TTZConverter zConverter = new TTZConverter(ptrl_polygon.Domain, 1);
                TTXYConverter xyConverter = new TTXYConverter(1);

                List<IPolyline3> polylines = null;
                // First outline for this set in the session: an empty list, so existing polylines
                // are replaced. Later outlines copy the current ones and append. For example, two
                // requests for the same horizon from one reader leave two polylines, and a new
                // reader starts over.
                if (!initPolygons.Contains(ptrl_polygon))
                {
                    polylines = new List<IPolyline3>();
                    initPolygons.Add(ptrl_polygon);
                }
                else
                {
                    polylines = new List<IPolyline3>(ptrl_polygon.Polylines);
                }

                // The hangingwall segment is read before the footwall segment; this order must
                // match the stream.
                List<Point3> hwPoints = ImportSegment(reader, progress, xyConverter, zConverter, ptrl_polygon.Domain, true);
                List<Point3> fwPoints = ImportSegment(reader, progress, xyConverter, zConverter, ptrl_polygon.Domain, false);

                // The outline is the footwall points followed by the hangingwall points reversed.
                // With footwall A,B and hangingwall C,D it becomes A,B,D,C, closed only if the
                // hangingwall had points. With no footwall, the hangingwall alone is added as an
                // open line.
                if (fwPoints.Count > 0)
                {
                    // Append the hangingwall points in reverse order to close the outline
                    for (int i = hwPoints.Count - 1; i >= 0; i--)
                        fwPoints.Add(hwPoints[i]);
                    polylines.Add(new Polyline3(fwPoints, hwPoints.Count > 0));
                }
                else
                {
                    polylines.Add(new Polyline3(hwPoints, false));
                }

                using (ITransaction tx = DataManager.NewTransaction())
                {
                    try
                    {
                        tx.Lock(ptrl_polygon);
                        // Assigning the whole list replaces the set's polylines with the list
                        // built above.
                        ptrl_polygon.Polylines = polylines;
                    }
                    catch (Exception e)
                    {
                        Diag.Msg(0, "{0}\n{1}\n", e.Message, e.StackTrace);
                        ret = "ERR-W: " + e.Message;
                    }
                    finally
                    {
                        // The commit sits in finally, so it runs even after a failed assignment.
                        tx.Commit();
                    }
                }

                if (ret != "OK") Diag.Msg(0, "{0}\n", ret);

                // Second reply, which tells the client whether the geometry was stored.
                if (writer != null)
                {
                    Diag.Msg(1, "SEND: ack {0}\n", ret);
                    writer.Write(ret);
                    writer.Flush();
                }
            }

        }

        /// <summary>
        /// Reads one segment: a point count, then an XY double array and a float array with two
        /// values per point. The arrays are read only when the count is positive, so for an empty
        /// segment the sender must send nothing after the count. The point count used is clamped to
        /// what the arrays actually hold.
        /// </summary>
        private List<Point3> ImportSegment(
            DataReader reader, UCProgress progress,
            TTXYConverter xyConv, TTZConverter zConv, Domain domain,
            bool isHw)
        {
            List<Point3> Ret = new List<Point3>();

            Diag.Msg(1, "REC: Num points for {0} segment\n", (isHw ? "hangingwall" : "footwall"));
            int numPoints = reader.ReadInt();
            Diag.Msg(1, "REC: got {0}\n", numPoints);

            if (numPoints > 0)
            {
                Diag.Msg(1, "REC: {0} XY doubles\n", numPoints * 2);
                double[] xyCoords = reader.ReadDoubleArray();
                Diag.Msg(1, "REC: got {0} double\n", xyCoords.Length);

                Diag.Msg(1, "REC: {0} TD floats\n", numPoints * 2);
                float[] tdCoords = reader.ReadFloatArray();
                Diag.Msg(1, "REC: got {0} floats\n", tdCoords.Length);

                // For example, 5 announced points with 8 XY doubles and 10 floats gives count =
                // min(5, 4, 5) = 4.
                int count = Math.Min(numPoints, Math.Min(xyCoords.Length / 2, tdCoords.Length / 2));
                if (count < numPoints)
                    Diag.Msg(0, "Point count {0} exceeds received coordinates, using {1}\n", numPoints, count);

                for (int i = 0; i < count; i++)

                {

                    Point2 xyPoint = xyConv.Convert(new Point2(xyCoords[i * 2], xyCoords[i * 2 + 1]));
                    // Each float pair holds two Z values: index 0 is used for depth and index 1
                    // for time.
                    double zPoint = zConv.Convert(domain == Domain.ELEVATION_DEPTH ? tdCoords[i * 2] : tdCoords[i * 2 + 1]);

                    Ret.Add(new Point3(xyPoint.X, xyPoint.Y, zPoint));



                }
            }


            return Ret;
        }


        #endregion
    }

}
