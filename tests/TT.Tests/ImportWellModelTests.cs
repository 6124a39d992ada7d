/*
 * Feeds peer command streams through the import command handlers and checks what they create. Each
 * test writes sentinel-framed commands into a PeerStream, then runs the matching handlers through
 * an ImportSession in the same order, since the reader has no other way to find where a command
 * starts. The test then compares the acknowledgement strings and looks up the created objects by
 * their GUIDs in DroidMapper.Instance. Some handlers pass results to later ones: ADEF's unit
 * domains go to WATT, RCPG's grid goes to RFLT, and the collected trajectories go to
 * SetCheckShotsForWells.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.PillarGrid;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.DomainObject.Well;
using TT.Plugins.Import.Command;
using TT.Util;
using Xunit;

namespace TT.Tests
{
    public class ImportWellModelTests : ProjectTest
    {
        /// <summary>
        /// Every handler that takes a protocol version gets the current one, so it reads the field
        /// layout these helpers write.
        /// </summary>
        private const int V = LoginCommand.PROTOCOL_VERSION;

        /// <summary>
        /// Writes a bare WELL command for the GUID and name. WTRJ, WATT and WPCKS later name the
        /// same GUID to reach this well.
        /// </summary>
        private static void Well(PeerStream p, string guid, string name)
        {
            p.Cmd("WELL");
            p.Strings(guid, name); p.W.Write((short)1); p.W.Write((short)0); p.W.Write((short)0); p.W.Write(Color.Black); p.Strings("", "");
        }

        /// <summary>Well A ("w1") with a trajectory that is its own check-shot source.</summary>
        internal static void CheckShotWell(PeerStream p)
        {
            // Two MD check-shot pairs, (0, 0) and (20, 30). The test expects the second time of 30
            // to come back as 0.03.
            CheckShotWell(p, "w1", "Well A", 0, new float[] { 0, 0, 20, 30 });
        }

        /// <summary>A well whose path runs MD 0, 10, 24.14 at TVD 0, 10, 20 below its KB (25), with check shots in MD (0) or TVD (1).</summary>
        private static void CheckShotWell(PeerStream p, string guid, string name, short depthMode, float[] samples)
        {
            Well(p, guid, name);
            p.Cmd("WTRJ");
            p.Strings(guid, name);
            // Three trajectory points follow. The two floats before the coordinates are passed
            // through unchanged.
            p.W.Write(3); p.W.Write(0f); p.W.Write(10f);
            p.W.Write(new double[] { 100, 200, 100, 200, 110, 200 });
            // MD/Z pairs. With the KB at 25, Z values of -25, -15 and -5 give TVD 0, 10 and 20.
            // The last leg runs 10 east and 10 down, so its length is 14.14 and MD reaches 10 +
            // 14.14 = 24.14.
            p.W.Write(new float[] { 0, -25, 10, -15, 24.14f, -5 });
            // The sample count is half the flat array, because each sample is a depth/time pair.
            p.W.Write(samples.Length / 2); p.W.Write("CS"); p.W.Write(depthMode); p.W.Write(samples);
        }

        /// <summary>Well A's log GR (lg1: 80 at MD 5, 95 at 15) and its pick pk1 on Top Reservoir at MD 12.5.</summary>
        internal static void LogAndPick(PeerStream p)
        {
            // Defines the global log GR with unit API. WATT can only resolve a log whose global
            // name was defined this way.
            p.Cmd("ADEF");
            p.Strings("", "GR"); p.W.Write(Color.Green); p.W.Write((short)0); p.W.Write("API"); p.W.Write((short)0); p.W.Write((short)1); p.W.Write((short)0); p.W.Write((short)0);
            p.Cmd("WATT");
            p.Strings("w1", "Well A", "", "GR", "lg1", "GR"); p.W.Write((short)0);
            // Two (MD, value) pairs: 80 at MD 5 and 95 at MD 15.
            p.W.Write(Color.Green); p.W.Write(1); p.W.Write(1); p.W.Write(2); p.W.Write(new float[] { 5, 80, 15, 95 });
            p.Cmd("WPCKS");
            p.Strings("w1", "Well A", "s1", "Top Reservoir"); p.W.Write((short)13); p.W.Write((short)0); p.W.Write(Color.Red); p.W.Write(1);
            // One pick, pk1, on Top Reservoir at MD 12.5.
            p.W.Write(1); p.Strings("pk1", "Top Reservoir"); p.W.Write(12.5f);
        }

        [Fact]
        public void WellsGetTheirTrajectoryLogsCheckShotsAndPicks()
        {
            PeerStream p = new PeerStream();
            CheckShotWell(p);
            LogAndPick(p);
            // Well B's check shot is in TVD mode (1): one pair at TVD 15, time 20.
            CheckShotWell(p, "w2", "Well B", 1, new float[] { 15, 20 });

            List<WtrjCommand> checkShotWells = new List<WtrjCommand>();
            Dictionary<string, short> units = new Dictionary<string, short>();
            using (ImportSession s = new ImportSession(p, true))
            {
                s.Run("WELL", new WellCommand(0, V));
                WtrjCommand wtrj = s.Run("WTRJ", new WtrjCommand(0, V));
                // The first well is kept only when its handler produced both a check shot and
                // samples. The second well is added as it comes back.
                if (wtrj.CheckShot != null & wtrj.Samples != null)
                    checkShotWells.Add(wtrj);
                AdefCommand adef = s.Run("ADEF", new AdefCommand(0, V));
                // Maps each global log name to its unit domain. WattCommand looks the log's global
                // name up here.
                units.Add(adef.Name, adef.UDomain);
                s.Run("WATT", new WattCommand(0, V, units));
                s.Run("WPCKS", new WpcksCommand(0, V, new Dictionary<int, Slb.Ocean.Petrel.DomainObject.Well.Horizon>()));
                s.Run("WELL", new WellCommand(0, V));
                checkShotWells.Add(s.Run("WTRJ", new WtrjCommand(0, V)));
                // Seven commands produce eleven replies, so some handlers reply more than once.
                // Any reply other than OK fails the test.
                Assert.Equal(Enumerable.Repeat("OK", 11), s.Acks());
            }
            // Runs after every trajectory has been read. The ActiveCheckShot assertions below
            // depend on this call.
            WtrjCommand.SetCheckShotsForWells(checkShotWells);

            Borehole well = (Borehole)DroidMapper.Instance.GetFirstDomainObject("w1", typeof(Borehole));
            Assert.Equal(new Point2(100, 200), well.WellHead);
            Assert.Equal(25, well.WorkingReferenceLevel.Offset);
            TrajectoryPolylineRecord[] path = well.Trajectory.TrajectoryPolylineRecords.ToArray();
            Assert.Equal(new[] { 0.0, 10.0, 24.14 }, path.Select(r => System.Math.Round(r.MD, 2)));
            Assert.Equal(new Point3(110, 200, 5), path[2].Point);
            Assert.IsType<ExplicitTrajectory>(well.Trajectory.TrajectoryCollection.DefinitiveSurvey);
            Assert.Equal(0.03, well.ActiveCheckShot.Samples[1].Time, 6);
            // Well B's check shot at TVD 15 lies halfway down the path's second leg.
            Borehole tvdWell = (Borehole)DroidMapper.Instance.GetFirstDomainObject("w2", typeof(Borehole));
            // TVD 15 lies halfway between TVD 10 and TVD 20, so MD = 10 + 14.14 / 2 = 17.07.
            Assert.Equal(17.07, tvdWell.ActiveCheckShot.Samples[0].MD, 2);

            WellLog log = well.Logs.WellLogs.Single();
            Assert.Equal("GR", log.Name);
            Assert.Equal(new[] { 80f, 95f }, log.Samples.Select(x => x.Value));
            Marker pick = (Marker)DroidMapper.Instance.GetFirstDomainObject("pk1", typeof(Marker));
            Assert.Equal(12.5, pick.MD);
            Assert.Equal("Top Reservoir", pick.Surface.Name);
            Assert.Same(well, pick.Borehole);
        }
    
        /// <summary>Eight corners (north, east, depth): four at the top depth, then four at the base.</summary>
        private static double[] Corners(double top, double bottom)
        {
            // North and east are always 0 here; only the depth varies.
            return Enumerable.Range(0, 8).SelectMany(c => new[] { 0, 0, c < 4 ? top : bottom }).ToArray();
        }

        [Fact]
        public void PillarGridsGetTheirGeometryFaultsAndAttributes()
        {
            PeerStream p = new PeerStream();
            p.Cmd("RESM");
            p.Strings("g1", "Grid"); p.W.Write(Color.Gray); p.W.Write("model");
            p.Cmd("RCPG");
            // A grid of 2 × 1 × 1 cells.
            p.Strings("g1", "Grid"); p.W.Write(2); p.W.Write(1); p.W.Write(1); p.W.Write((short)0); p.W.Write((short)0);
            p.W.Write(new double[] { 0, 0, 1000, 20, 10, 1100 }); p.W.Write((short)0);
            p.W.Write(Enumerable.Range(0, 6).SelectMany(n => new double[] { n % 3 * 10, n / 3 * 10, 1000, n % 3 * 10, n / 3 * 10, 1100 }).ToArray());
            // Corners of the first cell at depths 1000/1100, then the second cell at 1010/1110.
            p.W.Write(new byte[] { 1, 1 }); p.W.Write(2); p.W.Write(Corners(1000, 1100).Concat(Corners(1010, 1110)).ToArray());
            // One horizon, named Top.
            p.W.Write(1); p.W.Write(0); p.W.Write("Top"); p.W.Write(Color.Blue);
            p.Cmd("RFLT");
            p.Strings("g1", "Grid", "f1", "Fault 1"); p.W.Write((short)0); p.W.Write(Color.Red);
            p.W.Write(1); p.W.Write(new[] { 0, 0, 1 });
            p.Cmd("RATM");
            p.Strings("g1", "Grid", "am1", "Attributes");
            p.Cmd("ATTRIB");
            p.Strings("g1", "Grid"); p.W.Write(1); p.W.Write("PORO");
            p.W.Write(2); p.W.Write(new[] { 0.1f, 0.2f });
            p.Cmd("RFZS");
            p.Strings("g1", "Grid", "am1", "Attributes", "sc1", "Scenario"); p.W.Write(Color.Gray);
            p.Cmd("RFLT");
            p.Strings("g1", "Grid", "f2", "Fault 2"); p.W.Write((short)0); p.W.Write(Color.Red);
            // A fault with no faces. The handler rejects it with the last reply.
            p.W.Write(0); p.W.Write(new int[0]);

            using (ImportSession s = new ImportSession(p, true))
            {
                s.Run("RESM", new ResmCommand(0));
                RcpgCommand rcpg = s.Run("RCPG", new RcpgCommand(0));
                s.Run("RFLT", new RfltCommand(0, rcpg.Grid, rcpg.TTGrid));
                // Runs after the first fault has been read. The test expects that fault, and only
                // that one, in the grid's fault collection.
                rcpg.UpdateGrid(s.Progress);
                s.Run("RATM", new RatmCommand(0));
                s.Run("ATTRIB", new AttribCommand(0, V));
                s.Run("RFZS", new RfzsCommand(0));
                s.Run("RFLT", new RfltCommand(0, rcpg.Grid, rcpg.TTGrid));
                // Eight commands give twelve OK replies, followed by the rejection of the faceless
                // fault.
                Assert.Equal(Enumerable.Repeat("OK", 12).Concat(new[] { "Invalid fault - no faces" }), s.Acks());
            }

            Grid grid = (Grid)DroidMapper.Instance.GetFirstDomainObject("g1", typeof(Grid));
            Assert.Equal(new Index3(2, 1, 1), grid.NumCellsIJK);
            Pillar middle = grid.GetPillarAt(new Index2(1, 0));
            // Depths come back negated: 1000 becomes -1000.
            Assert.Equal(new[] { new Point3(10, 0, -1000), new Point3(10, 0, -1100) }, middle.ControlPoints);
            Assert.Equal(new[] { -1000.0, -1100.0 }, middle.GetNodes(Direction.NW));
            // The middle pillar is shared by both cells. Its NW nodes come from the first cell's
            // corners and its NE nodes from the second cell's, each negated.
            Assert.Equal(new[] { -1010.0, -1110.0 }, middle.GetNodes(Direction.NE));
            Assert.Equal("Top", grid.Horizons.Single().Name);
            Assert.Equal(new[] { new Index2(1, 0), new Index2(1, 1) }, grid.FaultCollection.PillarFaults.Single().PillarIndices);
            Property poro = grid.PropertyCollection.PropertyCollections.Single().Properties.Single();
            Assert.Equal("PORO", poro.Name);
            // Cell (1, 0, 0) is the second cell, so it gets the second value, 0.2.
            Assert.Equal(0.2f, poro[new Index3(1, 0, 0)]);
        }

        [Fact]
        public void FractureNetworksGetTheirPatchesAndProperties()
        {
            PeerStream p = new PeerStream();
            p.Cmd("FNWK");
            p.Strings("n1", "Network"); p.W.Write(Color.Red); p.Strings("", "");
            p.Cmd("FNSF");
            p.Strings("n1", "Network"); p.W.Write((short)2);
            p.W.Write(2);
            for (int patch = 0; patch < 2; patch++)
            {
                p.W.Write(1);
                // Each patch has three vertices. The first float differs per patch (100, then
                // 101), and the test expects it back as the vertex Z of -101 on the second patch.
                p.W.Write(3); p.W.Write(new double[] { 0, 0, 10, 0, 0, 10 }); p.W.Write(new float[] { 100 + patch, 0, 100, 0, 110, 0 });
                p.W.Write(0);
                // One triangle over vertices 0, 1 and 2.
                p.W.Write(1); p.W.Write(new[] { 0, 1, 2 }); p.W.Write(new int[0]);
                p.W.Write(0); p.W.Write(0);
            }
            p.Cmd("FNDA");
            p.Strings("n1", "Network", "", "Aperture"); p.W.Write((short)99); p.W.Write((short)0); p.W.Write(2); p.W.Write(new float[] { 0, 1, -1 });
            // One aperture value per patch: 0.5, then 0.7.
            p.W.Write(new[] { 0.5f, 0.7f }); p.W.Write(0);

            using (ImportSession s = new ImportSession(p, true))
            {
                // The network is imported in the depth domain.
                s.Run("FNWK", new FnwkCommand(0, DomUtils.DOM_DEPTH, V));
                s.Run("FNSF", new FnsfCommand(0, V));
                s.Run("FNDA", new FndaCommand(0));
                // Three commands produce five OK replies.
                Assert.Equal(Enumerable.Repeat("OK", 5), s.Acks());
            }

            FractureNetwork network = (FractureNetwork)DroidMapper.Instance.GetFirstDomainObject("n1", typeof(FractureNetwork));
            Assert.Equal(2, network.FracturePatchCount);
            Assert.Equal(-101, network.FracturePatches.Last().Mesh.Vertices[0].Z);
            FracturePatchProperty aperture = network.Properties.Single();
            Assert.Equal("Aperture", aperture.Name);
            Assert.Equal(0.7f, aperture[1].Value);
        }
    
        [Fact]
        public void ImportModesAndErrorsAreReportedToThePeer()
        {
            PeerStream p = new PeerStream();
            Well(p, "w1", "Well A");
            Well(p, "w1", "Renamed");
            // The same well GUID is written three times, so the handlers can be run with different
            // import modes.
            Well(p, "w1", "Renamed");
            p.Cmd("WTRJ");
            // Each error command below carries only its leading fields. The test expects each
            // handler to reply with its error before it reads any further.
            p.Strings("w9", "Nowhere");
            p.Cmd("WATT");
            p.Strings("w1", "Well A", "", "NPHI", "lg2", "NPHI"); p.W.Write((short)0);
            p.Cmd("RFLT");
            p.Strings("g9", "No grid", "f1", "Fault"); p.W.Write((short)0); p.W.Write(Color.Red);
            p.Cmd("ATTRIB");
            p.Strings("g9", "No grid"); p.W.Write(1); p.W.Write("PORO");
            p.Cmd("FNSF");
            p.Strings("n9", "No network"); p.W.Write((short)2);

            using (ImportSession s = new ImportSession(p, true))
            {
                s.Run("WELL", new WellCommand(0, V));
                // In skip mode the existing well is left untouched, so its name stays "Well A".
                s.Run("WELL", new WellCommand(Command.IMPORT_MODE_SKIP, V));
                Borehole well = (Borehole)DroidMapper.Instance.GetFirstDomainObject("w1", typeof(Borehole));
                Assert.Equal("Well A", well.Name);
                // Update-all mode overwrites the existing well, so it takes the new name.
                s.Run("WELL", new WellCommand(Command.IMPORT_MODE_UPDATE_ALL, V));
                Assert.Equal("Renamed", well.Name);
                s.Run("WTRJ", new WtrjCommand(0, V));
                // An empty unit map, so NPHI's global log name cannot be resolved.
                s.Run("WATT", new WattCommand(0, V, new Dictionary<string, short>()));
                // With no grid passed in, the handler reports the grid by the name it read from
                // the stream.
                s.Run("RFLT", new RfltCommand(0, null, null));
                s.Run("ATTRIB", new AttribCommand(0, V));
                s.Run("FNSF", new FnsfCommand(0, V));
                Assert.Equal(new[]
                {
                    "OK", "OK", "OK",
                    "ERR-W: Associated well object does not exist",
                    "ERR-W: Associated global well log name not found",
                    "ERR-W: Grid No grid not found",
                    "ERR-W: Unable to find grid No grid",
                    "ERR-W: Associated fracture network does not exist"
                }, s.Acks());
            }
        }
    }
}
