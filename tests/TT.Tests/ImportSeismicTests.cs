/*
 * These tests replay seismic and session commands as a peer would send them, through PeerStream
 * and ImportSession, and then check the surveys, cubes and lines created in the project. Survey
 * writes SRVY and GNAV for a 3 by 4 lattice with 5 Z samples; the cube and line helpers add their
 * own headers and the trace blocks after them. GnavCommand's cube is passed to Seis3dCommand, and
 * LnavCommand's 2D line to Seis2dCommand, so those command pairs have to run in that order. Sample
 * makes every value encode its own indexes, which lets an assertion tell which trace and which
 * sample landed where.
 */
using System.Drawing;
using System.Linq;
using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Well;
using TT.Plugins.Import.Command;
using TT.Protocol;
using TT.Util;
using Xunit;

namespace TT.Tests
{
    public class ImportSeismicTests : ProjectTest
    {
        private const int V = LoginCommand.PROTOCOL_VERSION;

        internal static void Survey(PeerStream p)
        {
            p.Cmd("SRVY");
            p.Strings("s1", "Survey A");
            p.W.Write((short)0); p.W.Write(Color.Orange); p.Strings("", "");
            p.Cmd("GNAV");
            p.Strings("s1", "Survey A");
            p.Lattice(1000, 2000, 3, 100, 4, 200, 25, 5, 1, 1000, 4);
        }

        /// <summary>
        /// The format is written twice, and blockSize is the number of lattice rows in each block
        /// of traces.
        /// </summary>
        internal static void Cube(PeerStream p, short format, int blockSize)
        {
            p.Cmd("SEIS3D");
            p.Strings("s1", "Survey A");
            p.W.Write(format); p.W.Write(format); p.W.Write(1.0); p.W.Write(0.0); p.W.Write(blockSize); p.W.Write("Amplitude");
            p.Lattice(1000, 2000, 3, 100, 4, 200, 25, 5, 1, 1000, 4);
        }

        /// <summary>
        /// Sample(2, 3, 4) is 234, the largest value in a 3 by 4 by 5 cube.
        /// </summary>
        internal static float Sample(int i, int j, int k) { return i * 100 + j * 10 + k; }

        /// <summary>SEIS3D of "Amplitude" in 3 x 4 x 5 floats, two rows a block.</summary>
        internal static void CubeWithTraces(PeerStream p)
        {
            // With two rows a block, the rows {0,1} are sent as 2 × 4 × 5 = 40 floats, and row {2}
            // as 20 floats.
            Cube(p, 4, 2);
            foreach (int[] rows in new[] { new[] { 0, 1 }, new[] { 2 } })
                p.W.Write(rows.SelectMany(i => Enumerable.Range(0, 4).SelectMany(j => Enumerable.Range(0, 5).Select(k => Sample(i, j, k)))).ToArray());
            p.W.Write(float.NaN); p.W.Write(float.NaN); p.W.Write(0f); p.W.Write((short)0);
        }

        [Fact]
        public void SurveyGeometryAndCubeTracesLandInTheProject()
        {
            PeerStream p = new PeerStream();
            Survey(p);
            CubeWithTraces(p);

            using (ImportSession s = new ImportSession(p, true))
            {
                s.Run("SRVY", new SrvyCommand(0, V));
                // The cube GNAV builds is the one SEIS3D fills.
                SeismicCube gnav = s.Run("GNAV", new GnavCommand(0, DomUtils.DOM_TIME)).GnavCube;
                s.Run("SEIS3D", new Seis3dCommand(0, V, gnav));
                // SRVY, GNAV twice, SEIS3D before and after the geometry, one per block, and at the end.
                Assert.Equal(Enumerable.Repeat("OK", 8), s.Acks());
            }

            SeismicCollection survey = (SeismicCollection)DroidMapper.Instance.GetFirstDomainObject("s1", typeof(SeismicCollection));
            SeismicCube cube = survey.SeismicCubes.Single();
            Assert.Equal("Amplitude", cube.Name);
            Assert.Equal(new Index3(3, 4, 5), cube.NumSamplesIJK);
            // The trace at I 2 and J 3 holds Sample(2, 3, 4) = 234 at sample 4.
            Assert.Equal(Sample(2, 3, 4), cube.Traces.Single(t => t.I == 2 && t.J == 3)[4]);
            Assert.Equal(Sample(2, 3, 4), cube.ActualRange.Max);
            // Index (2, 3, 1) gives X 1000 + 2 × 25 = 1050, Y 2000 + 3 × 25 = 2075, and Z 1000 + 1
            // × 4 = 1004 ms, stored as -1.004.
            Point3 corner = cube.PositionAtIndex(new IndexDouble3(2, 3, 1));
            Assert.Equal(1050, corner.X, 3);
            Assert.Equal(2075, corner.Y, 3);
            Assert.Equal(-1.004, corner.Z, 6);
        }
    
        internal static void Line(PeerStream p, string guid, string name, short type, double[] xy, string survey = "s1", string surveyName = "Survey A")
        {
            p.Cmd("LINE");
            p.Strings(survey, surveyName, guid, name);
            p.W.Write(type);
            p.Cmd("LNAV");
            p.Strings(survey, surveyName, guid, name);
            // The trace count is half the number of XY values, and one zero float is written per
            // trace.
            p.W.Write(xy.Length / 2); p.W.Write(0); p.W.Write(1); p.W.Write(xy); p.W.Write(new float[xy.Length / 2]);
        }

        /// <summary>2D line "Line 1" (l1) with 3 traces of 4 samples.</summary>
        internal static void TwoDLine(PeerStream p, string survey = "s1", string surveyName = "Survey A")
        {
            double[] xy = { 1000, 2000, 1010, 2010, 1020, 2020 };
            Line(p, "l1", "Line 1", LnavCommand.LINE_TYPE_2D, xy, survey, surveyName);
            p.Cmd("SEIS2D");
            p.Strings(survey, surveyName, "l1", "Line 1");
            p.W.Write((short)4); p.W.Write((short)4); p.W.Write(1.0); p.W.Write(0.0); p.W.Write(2); p.W.Write("Vol");
            p.W.Write(3); p.W.Write(0); p.W.Write(1); p.W.Write(xy); p.W.Write(new float[] { 1, 2, 3 });
            // Four samples starting at 500 with a step of 2, so sample 1 lies at 502 and is stored
            // as -0.502.
            p.W.Write((short)1); p.W.Write(4); p.W.Write(500f); p.W.Write(2f);
            // Two rows of traces in the first block and one in the second; trace 2 holds 20 to 23,
            // so the data range is 0 to 23.
            p.W.Write(new float[] { 0, 1, 2, 3, 10, 11, 12, 13 });
            p.W.Write(new float[] { 20, 21, 22, 23 });
            p.W.Write(float.NaN); p.W.Write(float.NaN); p.W.Write(0f); p.W.Write((short)0);
        }

        /// <summary>The random line "Random" (l2) across Survey A.</summary>
        internal static void RandomLine(PeerStream p)
        {
            // From corner (1000, 2000) to (1050, 2075), which are lattice indexes (0, 0) and (2,
            // 3).
            Line(p, "l2", "Random", LnavCommand.LINE_TYPE_ARB, new double[] { 1000, 2000, 1050, 2075 });
        }

        [Fact]
        public void TwoDLinesAndRandomLinesLandInTheSurvey()
        {
            PeerStream p = new PeerStream();
            Survey(p);
            TwoDLine(p);
            RandomLine(p);

            using (ImportSession s = new ImportSession(p, false))
            {
                s.Run("SRVY", new SrvyCommand(0, V));
                s.Run("GNAV", new GnavCommand(0, DomUtils.DOM_TIME));
                short lineType = s.Run("LINE", new LineCommand(0)).LineType;
                // The line LNAV creates is handed to SEIS2D, which fills that line.
                SeismicLine2D placeholder = s.Run("LNAV", new LnavCommand(0, DomUtils.DOM_TIME, lineType)).LnavLine2d;
                s.Run("SEIS2D", new Seis2dCommand(0, V, placeholder));
                lineType = s.Run("LINE", new LineCommand(0)).LineType;
                s.Run("LNAV", new LnavCommand(0, DomUtils.DOM_TIME, lineType));
            }

            SeismicLine2D line = (SeismicLine2D)DroidMapper.Instance.GetFirstDomainObject("l1", typeof(SeismicLine2D));
            Assert.Equal("Line 1", line.Name);
            // The 2D collection takes the name of the line.
            Assert.Equal("Line 1", line.SeismicLine2DCollection.Name);
            Assert.Equal(new Index2(3, 4), line.NumSamplesJK);
            Assert.Equal(22f, line.Traces.Single(t => t.J == 2)[2]);
            Assert.Equal(new Range1<double>(0, 23), line.SeismicLine2DCollection.ActualRange);
            Assert.Equal(-0.502, line.PositionAtIndex(new IndexDouble2(0, 1)).Z, 6);
            SeismicCollection survey = line.SeismicLine2DCollection.SeismicCollection;
            // The 2D line adds exactly one 2D collection to the survey.
            Assert.Single(survey.SeismicLine2DCollections);

            SeismicLine3D random = (SeismicLine3D)DroidMapper.Instance.GetFirstDomainObject("l2", typeof(SeismicLine3D));
            Assert.Equal(new[] { 0, 2 }, random.TraceView.Traces.Select(t => t.I));
            Assert.Equal(new[] { 0, 3 }, random.TraceView.Traces.Select(t => t.J));
        }
    
        [Fact]
        public void SessionCommandsReplyAsThePeerExpects()
        {
            PeerStream p = new PeerStream();
            p.Cmd("OFFSET");
            p.W.Write((short)1); p.W.Write((short)0); p.W.Write(10.0); p.W.Write(20.0);
            p.Cmd("CRS");
            p.W.Write((short)1); p.W.Write((short)1); p.W.Write("ED50 / UTM 31N");
            p.Cmd("CAT");
            p.W.Write("Interpretation");
            p.Cmd("LIST");
            p.Strings("L1", "Horizons"); p.W.Write((short)0); p.W.Write(Color.Red);
            p.Cmd("CAT");
            p.W.Write("Well");
            p.Cmd("LIST");
            p.Strings("L2", "Wells"); p.W.Write((short)0); p.W.Write(Color.Blue);
            p.Cmd("PROG");
            p.W.Write((short)0); p.W.Write("Stage"); p.W.Write(4);
            p.Cmd("PROG");
            p.W.Write((short)2); p.W.Write(""); p.W.Write(2);

            using (ImportSession s = new ImportSession(p, true))
            {
                s.Run("OFFSET", new OffsetCommand(0));
                s.Run("CRS", new CrsCommand(0));
                string category = s.Run("CAT", new CatCommand(0)).Category;
                s.Run("LIST", new ListCommand(0, category));
                category = s.Run("CAT", new CatCommand(0)).Category;
                s.Run("LIST", new ListCommand(0, category));
                s.Run("PROG", new ProgCommand(0));
                s.Run("PROG", new ProgCommand(0));

                // The replies are read in the order the commands ran: an int and "OK" first, then
                // the project's CRS name, and then seven "OK" replies.
                DataReader r = s.Replies();
                Assert.Equal(0, r.ReadInt());
                Assert.Equal("OK", r.ReadString());
                Assert.Equal(PetrelProject.PrimaryProject.GetCoordinateReferenceSystem().Name, r.ReadString());
                Assert.Equal(Enumerable.Repeat("OK", 7), Enumerable.Range(0, 7).Select(_ => r.ReadString()));
                // The second PROG, which has an empty text, moves the bar without replacing the
                // stage text.
                Assert.Equal("Stage", UiHelpers.Find<System.Windows.Forms.Label>(s.Progress, "text").Text);
                Assert.Equal(500, UiHelpers.Find<System.Windows.Forms.ProgressBar>(s.Progress, "bar").Value);
            }

            Assert.Equal("Horizons", ((InterpretationCollection)DroidMapper.Instance.GetFirstDomainObject("L1", typeof(InterpretationCollection))).Name);
            Assert.Equal("Wells", ((BoreholeCollection)DroidMapper.Instance.GetFirstDomainObject("L2", typeof(BoreholeCollection))).Name);
            Assert.Equal(Color.Blue.ToArgb(), DomUtils.GetDomainObjectColor(DroidMapper.Instance.GetFirstDomainObject("L2", typeof(BoreholeCollection))).ToArgb());
        }
    
        [Fact]
        public void ImportModesDecideWhatHappensToExistingObjects()
        {
            PeerStream p = new PeerStream();
            Survey(p);
            Cube(p, 1, 3);
            // 60 values, matching the 3 × 4 × 5 samples in a single block of 3 rows.
            p.W.Write(new byte[60]);
            p.W.Write(0f); p.W.Write(0f); p.W.Write(0f); p.W.Write((short)0);
            for (short mode = 1; mode <= 2; mode++)
            {
                p.Cmd("SRVY");
                p.Strings("s1", "Renamed"); p.W.Write((short)0); p.W.Write(Color.Blue); p.Strings("", "");
            }
            p.Cmd("SRVY");
            p.Strings("s1", "Renamed"); p.W.Write((short)0); p.W.Write(Color.Blue); p.Strings("", "");
            // Only the header of the second cube is written, and the skip mode reads no traces
            // after it.
            Cube(p, 1, 3);

            using (ImportSession s = new ImportSession(p, true))
            {
                s.Run("SRVY", new SrvyCommand(0, V));
                s.Run("SEIS3D", new Seis3dCommand(0, V, s.Run("GNAV", new GnavCommand(0, DomUtils.DOM_TIME)).GnavCube));
                // UPDATE_DATA and SKIP both leave the survey's name as it was, and only UPDATE_ALL
                // renames it.
                s.Run("SRVY", new SrvyCommand(Command.IMPORT_MODE_UPDATE_DATA, V));
                s.Run("SRVY", new SrvyCommand(Command.IMPORT_MODE_SKIP, V));
                SeismicCollection survey = (SeismicCollection)DroidMapper.Instance.GetFirstDomainObject("s1", typeof(SeismicCollection));
                Assert.Equal("Survey A", survey.Name);
                s.Run("SRVY", new SrvyCommand(Command.IMPORT_MODE_UPDATE_ALL, V));
                Assert.Equal("Renamed", survey.Name);
                // No geometry cube is passed; with SKIP the existing cube is left as it is and no
                // second cube is created.
                s.Run("SEIS3D", new Seis3dCommand(Command.IMPORT_MODE_SKIP, V, null));
                Assert.Equal("Skipping writing seismic data for existing cube Amplitude", s.Acks().Last());
                Assert.Single(survey.SeismicCubes);
            }
        }

        [Fact]
        public void AnAbortStopsTheTraceLoop()
        {
            PeerStream p = new PeerStream();
            Survey(p);
            // One row per block, and no traces follow, so the abort has to arrive before any trace
            // data is read.
            Cube(p, 4, 1);
            using (ImportSession s = new ImportSession(p, false))
            {
                s.Run("SRVY", new SrvyCommand(0, V));
                SeismicCube gnav = s.Run("GNAV", new GnavCommand(0, DomUtils.DOM_TIME)).GnavCube;
                // The click waits in the window's queue until the trace loop lets the window work.
                System.Windows.Forms.Button cancel = UiHelpers.Find<System.Windows.Forms.Button>(s.Progress, "cancel");
                s.Progress.BeginInvoke(new System.Action(cancel.PerformClick));
                Assert.Throws<UserAbortException>(() => s.Run("SEIS3D", new Seis3dCommand(0, V, gnav)));
                // The cube created before the abort stays in the survey.
                Assert.Equal("Amplitude", gnav.SeismicCollection.SeismicCubes.Single().Name);
            }
        }
    
        [Fact]
        public void AFileWhoseCrsDiffersAsksTheUserAndNoAborts()
        {
            PeerStream p = new PeerStream();
            p.Cmd("CRS");
            p.W.Write((short)1); p.W.Write((short)1); p.W.Write("ED50 / UTM 31N");
            // Answer replies No to the dialog with this title and returns whether that dialog was
            // shown; a No makes CRS throw UserAbortException.
            System.Func<bool> asked = UiHelpers.Answer("Coordinate system mismatch", System.Windows.Forms.DialogResult.No);
            using (ImportSession s = new ImportSession(p, false))
                Assert.Throws<UserAbortException>(() => s.Run("CRS", new CrsCommand(0)));
            Assert.True(asked());
        }
    }
}
