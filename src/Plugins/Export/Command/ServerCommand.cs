using System;
using System.Windows.Forms;

using Slb.Ocean.Core;
using Slb.Ocean.Basics;
using Slb.Ocean.Data;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.Basics;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Petrel.DomainObject.PillarGrid;
using Slb.Ocean.Petrel.DomainObject.FrameworkModeling;
using Slb.Ocean.Petrel.DomainObjectExtensions;
using Slb.Ocean.Coordinates;
using Slb.Ocean.Units;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
    /// <summary>
    /// Base for one request/response exchange with the server; each subclass writes its request
    /// through the writer and, when a reader is given, checks the ack.
    /// </summary>
    public abstract class ServerCommand
    {
        public const short DATA_MASK_TIME = 1;
        public const short DATA_MASK_DEPTH = 2;

        public abstract void Invoke(DataReader reader, DataWriter writer, UCProgress progress);

        /// <summary>
        /// Only an ack starting with "ERR-W:" aborts the command; any other non-"OK" text is logged
        /// as a diagnostic and the command carries on as successful.
        /// </summary>
        protected void checkAndThrow(string ackMsg)
        {
            if (ackMsg != "OK")
                if (ackMsg.StartsWith("ERR-W:"))
                    throw new ServerException(ackMsg);
                else
                    Diag.Msg(0, ackMsg);
        }
    }

    public class ModeCommand : ServerCommand
    {
        private short exportMode;
        private short errorMode;

        public ModeCommand(short exportMode, short errorMode)
        {
            this.exportMode = exportMode;
            this.errorMode = errorMode;
        }

        /// <summary>
        /// Wire order is the "MODE" tag, export mode, then error mode; the server reads them in
        /// that order, so changing it breaks the exchange.
        /// </summary>
        public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
        {
            // Send the request and the data.
            Diag.Msg(1, "SEND: MODE request\n");
            writer.Write("MODE");
            Diag.Msg(1, "SEND: Export mode {0}\n", exportMode);
            ((BasicDataWriter) writer).Write(exportMode);
            Diag.Msg(1, "SEND: Error mode {0}\n", errorMode);
            ((BasicDataWriter) writer).Write(errorMode);
            // Flush before reading the ack, or the request may sit in the buffer while the reader
            // waits for a reply.
            writer.Flush();

            // Read the ack if there is a reader.
            if (reader != null)
            {
                Diag.Msg(1, "REC: ack\n");
                string ackMsg = reader.ReadString();
                Diag.Msg(1, "REC: got ack {0}\n", ackMsg);
                checkAndThrow(ackMsg);
            }
        }
    }

    /// <summary>
    /// Writes the grid geometry in a fixed field order: origin X/Y, row count, first id, id step,
    /// spacing and bearing, the same for columns, then the Z count, first Z and Z step.
    /// </summary>
    public class GridWriter
    {
        private SeismicCube cube;
        private LatticeInfo lattice;
        private ICoordinateReferenceSystem coordSys;

        public GridWriter(LatticeInfo lattice, ICoordinateReferenceSystem coordSys, SeismicCube cube)
        {
            this.lattice = lattice;
            this.cube = cube;
            this.coordSys = coordSys;
        }

        public void WriteGridInfo(DataWriter writer, Point2 offset, short dataFormat)
        {
            BasicDataWriter basicWriter = (BasicDataWriter) writer;

            // Get the annotation corners.
            Point2[] annotCorners = lattice.Arrays.GetAnnotationArray();

            // Work out the transformation from project coords to TT coords.
            TTXYConverter xyc = new TTXYConverter(offset, coordSys);

            // Find the index of the corner identified as the origin in TT terms.
            // Work out the TT coordinates of the corner.
            int originCorner = GetOriginCorner(annotCorners);
            // The origin is taken from the annotation (inline/xline) corners, then mapped to world
            // and TT coordinates, so it is the lowest-numbered corner rather than a geometric one.
            Point2 worldOriginCorner = lattice.Corners.World(originCorner);
            Point2 ttOriginCorner = xyc.Convert(worldOriginCorner);

            // Send the X and Y coordinates of the origin corner.
            Diag.Msg(1, "SEND: Origin X {0}\n", ttOriginCorner.X);
            basicWriter.Write((float) ttOriginCorner.X);
            Diag.Msg(1, "SEND: Origin Y {0}\n", ttOriginCorner.Y);
            basicWriter.Write((float) ttOriginCorner.Y);

            // Find the row corners in annotation space.
            int row0Corner, row1Corner;
            // Row corners are ordered by inline number and column corners by xline number, so the
            // counts below come out positive whichever way the survey is numbered.
            GetLineCorners(annotCorners, out row0Corner, out row1Corner, true);

            // Find the column corners in annotation space.
            int col0Corner, col1Corner;
            GetLineCorners(annotCorners, out col0Corner, out col1Corner, false);

            // Calculate the number of rows.
            int numRows = (int) ((annotCorners[row1Corner].X - annotCorners[row0Corner].X)
                / (int) lattice.Single.SpacingAnnotation.X) + 1;

            // Send the number of rows.
            Diag.Msg(1, "SEND: Num rows {0}\n", numRows);
            // Row count = (last inline - first inline) / inline step + 1; for example, inlines 100
            // to 200 in steps of 4 give 26 rows. The step is cast to int, so a zero step makes the
            // division throw.
            basicWriter.Write(numRows);

            // Send the line number of the first row.
            Diag.Msg(1, "SEND: First row id {0}\n", annotCorners[row0Corner].X);
            basicWriter.Write((int) annotCorners[row0Corner].X);

            // Send the number of inlines between adjacent rows.
            Diag.Msg(1, "SEND: Row id step {0}\n", lattice.Single.SpacingAnnotation.X);
            basicWriter.Write((int) lattice.Single.SpacingAnnotation.X);

            // Send the distance, in project units, between adjacent rows.
            float rowSpacing = (xyc.XConverter != null) ? (float) xyc.XConverter.Convert(lattice.Single.SpacingI)
                : (float) lattice.Single.SpacingI;
            Diag.Msg(1, "SEND: Row spacing {0}\n", rowSpacing);
            basicWriter.Write(rowSpacing);

            // Send the bearing of the row axis.
            double rowBearing = GetBearingFromCoords(
                lattice.Corners.World(col0Corner), lattice.Corners.World(col1Corner));
            Diag.Msg(1, "SEND: Row bearing {0}\n", rowBearing);
            // The row bearing is measured along the column corners and the column bearing along
            // the row corners, because each axis runs across the lines of the other kind.
            basicWriter.Write((float) rowBearing);

            // Calculate the number of columns.
            int numCols = (int)((annotCorners[col1Corner].Y - annotCorners[col0Corner].Y) /
                (int) lattice.Single.SpacingAnnotation.Y) + 1;

            // Send the number of columns.
            Diag.Msg(1, "SEND: Num cols {0}\n", numCols);
            basicWriter.Write(numCols);

            // Send the line number of the first column.
            Diag.Msg(1, "SEND: First col id {0}\n", annotCorners[col0Corner].Y);
            basicWriter.Write((int) annotCorners[col0Corner].Y);

            // Send the number of xlines between adjacent columns.
            Diag.Msg(1, "SEND: Col id step {0}\n", lattice.Single.SpacingAnnotation.Y);
            basicWriter.Write((int) lattice.Single.SpacingAnnotation.Y);

            // Send the distance, in project units, between adjacent columns.
            float colSpacing = (xyc.YConverter != null) ? (float) xyc.YConverter.Convert(lattice.Single.SpacingJ)
                : (float) lattice.Single.SpacingJ;
            Diag.Msg(1, "SEND: Col spacing {0}\n", colSpacing);
            basicWriter.Write(colSpacing);

            // Send the bearing of the column axis.
            double colBearing = GetBearingFromCoords(
                lattice.Corners.World(row0Corner), lattice.Corners.World(row1Corner));
            Diag.Msg(1, "SEND: Col bearing {0}\n", colBearing);
            basicWriter.Write((float) colBearing);

            // Send the z range if there is a cube with samples.
            if (cube != null && (dataFormat == ServerCommand.DATA_MASK_DEPTH
                || (dataFormat == 0 && cube.Domain != Domain.ELEVATION_DEPTH)
                || (dataFormat == ServerCommand.DATA_MASK_TIME && cube.Domain == Domain.ELEVATION_DEPTH)))
            {
                // The Z block is sent only when the data format matches this branch's conditions
                // or is 0. Otherwise three zero fields are written in its place, so the record
                // length stays the same.
                TTZConverter zConverter = new TTZConverter(cube.Domain);

                // Get the number of samples.
                int numZ = cube.NumSamplesIJK.K;
                Diag.Msg(1, "SEND: Num z {0}\n", numZ);
                basicWriter.Write(numZ);

                // Calculate the Z origin of the cube.
                Point3 zRef = cube.PositionAtIndex(new IndexDouble3(0, 0, 0));
                float startZ = (float) zConverter.Convert(zRef.Z);
                Diag.Msg(1, "SEND: First z {0}\n", startZ);
                basicWriter.Write(startZ);

                // Calculate the Z step of the cube.
                double zStep = 0.0;
                // A cube with a single sample has no second position to take a step from, so the
                // step is sent as 0.
                if (numZ > 1)
                {
                    Point3 nextRef = cube.PositionAtIndex(new IndexDouble3(0, 0, 1));
                    zStep = nextRef.Z - zRef.Z;
                }
                if (zConverter != null)
                    zStep = zConverter.Convert(zStep);
                Diag.Msg(1, "SEND: Z step {0}\n", zStep);
                basicWriter.Write((float) zStep);
            }
            else
            {
                // Write zero samples.
                Diag.Msg(1, "SEND: Num z 0\n");
                basicWriter.Write(0);
                Diag.Msg(1, "SEND: First z 0.0\n");
                basicWriter.Write(0.0f);
                Diag.Msg(1, "SEND: Z step 0.0\n");
                basicWriter.Write(0.0f);
            }
        }

        /// <summary>
        /// Corners 0 and 1 differ in inline, and corners 1 and 2 in xline, so each pair spans one
        /// axis. The pair is returned with the lower line number first.
        /// </summary>
        private void GetLineCorners(Point2[] annotCorners, out int firstCorner, out int lastCorner,
            bool row)
        {
            // Row 0 = corner 0, row 1 = corner 1.
            // Col 0 = corner 1, col 1 = corner 2.
            int line0Corner = (row) ? 0 : 1;
            int line1Corner = (row) ? 1 : 2;
            int line0Ord = (int) ((row) ? annotCorners[line0Corner].X : annotCorners[line0Corner].Y);
            int line1Ord = (int) ((row) ? annotCorners[line1Corner].X : annotCorners[line1Corner].Y);

            if (line0Ord <= line1Ord)
            {
                firstCorner = line0Corner;
                lastCorner = line1Corner;
            }
            else
            {
                firstCorner = line1Corner;
                lastCorner = line0Corner;
            }
        }

        /// <summary>
        /// Picks the corner with the lowest inline and, among corners sharing that inline, the
        /// lowest xline.
        /// </summary>
        private int GetOriginCorner(Point2[] annotCorners)
        {
            int originIndex = 0;
            for (int i = 0; i < 4; i++)
                if (annotCorners[i].X < annotCorners[originIndex].X
                    || (annotCorners[i].X == annotCorners[originIndex].X
                        && annotCorners[i].Y < annotCorners[originIndex].Y))
                    originIndex = i;

            return originIndex;
        }

        /// <summary>
        /// Returns a bearing in radians measured clockwise from +Y (north). For example, a move of
        /// (1, 1) gives PI/4, and a move of (-1, 0) gives 1.5*PI.
        /// </summary>
        private double GetBearingFromCoords(Point2 startPt, Point2 endPt)
        {
            double XDelta = endPt.X - startPt.X;
            double YDelta = endPt.Y - startPt.Y;

            double Bearing;
            if (XDelta > 0.0)
            {
                if (YDelta > 0.0)
                    Bearing = Math.Atan(XDelta / YDelta);
                else
                    Bearing = (0.5 * Math.PI) - Math.Atan(YDelta / XDelta);
            }
            else
            {
                if (YDelta > 0.0)
                {
                    if (XDelta == 0.0)
                        Bearing = 0.0;
                    else
                        Bearing = (1.5 * Math.PI) - Math.Atan(YDelta / XDelta);
                }
                else
                {
                    // Equal points (both deltas zero) also land here and give 1.5*PI.
                    if (YDelta == 0.0)
                        Bearing = 1.5 * Math.PI;
                    else
                        Bearing = Math.PI + Math.Atan(XDelta / YDelta);
                }
            }

            return Bearing;
        }
    }
}
