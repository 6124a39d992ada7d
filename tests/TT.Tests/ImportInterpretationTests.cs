/*
 * These tests build the byte stream a peer would send, using PeerStream, and replay it one command
 * at a time through ImportSession; afterwards they look up the created project objects through
 * DroidMapper by the peer's guid. Each helper writes a command's fields in the order its handler
 * reads them, and each test runs the same commands in the same order, since Run checks every name
 * against the stream. Handlers share state that the tests pass along by hand: HrznCommand's colour
 * and list guid go to the horizon data commands, each HADF is added to hadfs for the HZAZ commands
 * that follow, and CAT's category goes to STRI. The Z values checked come out negated, and time
 * values are also divided by 1000, so 1200 becomes -1.2.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using TT.CDO;
using TT.Plugins.Import.Command;
using TT.Util;
using Xunit;

namespace TT.Tests
{
    public class ImportInterpretationTests : ProjectTest
    {
        /// <summary>
        /// Every command is built for the current protocol version.
        /// </summary>
        private const int V = LoginCommand.PROTOCOL_VERSION;
        /// <summary>
        /// Attribute definitions keyed by name; a later HZAZ3D finds its attribute in here by the
        /// name it carries.
        /// </summary>
        private readonly Dictionary<string, HadfCommand> hadfs = new Dictionary<string, HadfCommand>();

        private static void Survey(PeerStream p)
        {
            // SRVY is followed by the survey geometry: a 3 by 4 lattice at (1000, 2000) with 25
            // spacing, rows running east and columns north, and 5 Z samples starting at 1000 in
            // steps of 4.
            p.Cmd("SRVY");
            p.Strings("s1", "Survey A");
            p.W.Write((short)0); p.W.Write(Color.Orange); p.Strings("", "");
            p.Cmd("GNAV");
            p.Strings("s1", "Survey A");
            p.Lattice(1000, 2000, 3, 100, 4, 200, 25, 5, 1, 1000, 4);
        }

        private static void Hrzn(PeerStream p, string guid, string name)
        {
            p.Cmd("HRZN");
            p.Strings(guid, name);
            p.W.Write((short)1); p.W.Write(Color.Green);
            p.W.Write((short)-1); p.W.Write((short)-1); p.W.Write((short)-1); p.W.Write((short)-1); p.W.Write(-1); p.W.Write((short)-1);
            p.Strings("", "");
        }

        /// <summary>Two samples, each row, column, depth and time.</summary>
        private static void Hzaz3d(PeerStream p, string guid, string hadf)
        {
            p.Cmd("HZAZ3D");
            // The sixth string names the attribute definition, and it is empty for plain horizon
            // values.
            p.Strings(guid, "Top on A", "h1", "Top", "", hadf);
            p.W.Write((short)3);
            p.Strings("s1", "Survey A");
            // Four corner XY pairs that span the lattice from (1000, 2000) to (1050, 2075),
            // followed by the 25 spacing in both directions.
            p.W.Write(new double[] { 1000, 2000, 1000, 2075, 1050, 2000, 1050, 2075 }); p.W.Write(25f); p.W.Write(25f);
            p.W.Write(8);
            // Two samples of four floats each; the second one is at row 102 and column 203, which
            // is lattice index (2, 3) because the survey starts at row 100 and column 200.
            p.W.Write(new float[] { 100, 200, 1500, 1200, 102, 203, 1510, 1210 });
        }

        /// <summary>
        /// Top (h1) on Survey A (s1) at two samples with an Amplitude attribute, and on its 2D line
        /// (l1) at two traces.
        /// </summary>
        internal static void Horizons(PeerStream p)
        {
            Survey(p);
            Hrzn(p, "h1", "Top");
            // The first HZAZ3D has no attribute, and the second one names "Amplitude" after HADF
            // has defined it.
            Hzaz3d(p, "hz1", "");
            p.Cmd("HADF");
            p.Strings("", "Amplitude"); p.W.Write(Color.Blue); p.W.Write((short)0); p.W.Write((short)0); p.W.Write((short)0);
            Hzaz3d(p, "hz1", "Amplitude");
            p.Cmd("LINE");
            p.Strings("s1", "Survey A", "l1", "Line 1"); p.W.Write((short)0);
            p.Cmd("LNAV");
            p.Strings("s1", "Survey A", "l1", "Line 1");
            // Three traces along the X axis at 0, 10 and 20.
            p.W.Write(3); p.W.Write(0); p.W.Write(1); p.W.Write(new double[] { 0, 0, 10, 0, 20, 0 }); p.W.Write(new float[3]);
            p.Cmd("HZAZ2D");
            p.Strings("hz2", "Top on 1", "h1", "Top", "", "");
            p.W.Write((short)3); p.Strings("l1", "Line 1"); p.W.Write(3); p.W.Write(0.0); p.W.Write(0.0); p.W.Write(20.0); p.W.Write(0.0);
            // Two samples of three floats; their third values, 1200 and 1220, become -1.2 and
            // -1.22 in time.
            p.W.Write(6); p.W.Write(new float[] { 0, 1500, 1200, 2, 1520, 1220 });
        }

        [Fact]
        public void HorizonsLandWithTheirValuesAndAttributes()
        {
            PeerStream p = new PeerStream();
            Horizons(p);

            // No writer is given, so the handlers send no replies and nothing is acknowledged
            // here.
            using (ImportSession s = new ImportSession(p, false))
            {
                s.Run("SRVY", new SrvyCommand(0, V));
                s.Run("GNAV", new GnavCommand(0, DomUtils.DOM_TIME));
                HrznCommand hrzn = s.Run("HRZN", new HrznCommand(0, "Interpretation", DomUtils.DOM_TIME, V));
                s.Run("HZAZ3D", new Hzaz3dCommand(0, hrzn.Color, hrzn.ListGuid, hadfs, DomUtils.DOM_TIME, V));
                HadfCommand hadf = s.Run("HADF", new HadfCommand(0));
                // The definition has to be in hadfs before the second HZAZ3D runs, or that command
                // cannot find "Amplitude".
                hadfs.Add(hadf.Name, hadf);
                s.Run("HZAZ3D", new Hzaz3dCommand(0, hrzn.Color, hrzn.ListGuid, hadfs, DomUtils.DOM_TIME, V));
                // LINE supplies the line type that LNAV needs, and the 2D line LNAV creates is
                // later used to index the 2D interpretation.
                short lineType = s.Run("LINE", new LineCommand(0)).LineType;
                SeismicLine2D line = s.Run("LNAV", new LnavCommand(0, DomUtils.DOM_TIME, lineType)).LnavLine2d;
                s.Run("HZAZ2D", new Hzaz2dCommand(0, hrzn.Color, hrzn.ListGuid, hadfs, DomUtils.DOM_TIME, V));

                HorizonInterpretation top = (HorizonInterpretation)DroidMapper.Instance.GetFirstDomainObject("h1", typeof(HorizonInterpretation));
                Assert.Equal(Domain.ELEVATION_TIME, top.Domain);
                HorizonInterpretation3D on3d = top.HorizonInterpretation3Ds.Single();
                // The values are rounded to 6 places before comparing, since the conversion from
                // 1200 gives a float result that is not exact.
                Assert.Equal(new[] { -1.2, -1.21 }, on3d.Samples.Select(x => System.Math.Round(x.Value, 6)));
                // Row 102 and column 203 minus the survey's first row 100 and first column 200
                // give I = 2 and J = 3.
                Assert.Equal(new[] { 2, 3 }, new[] { on3d.Samples.Last().I, on3d.Samples.Last().J });
                HorizonProperty3D amplitude = on3d.HorizonProperty3Ds.Single();
                Assert.Equal("Amplitude", amplitude.Name);
                // The attribute samples hold the third float of each sample, 1500 and 1510.
                Assert.Equal(new[] { 1500.0, 1510.0 }, amplitude.Samples.Select(x => x.Value));
                HorizonInterpretation2D on2d = top.HorizonInterpretation2Ds.Single();
                Assert.Equal(new[] { -1.2, -1.22 }, on2d[line.LineGeometry].Select(x => System.Math.Round(x.Value, 6)));
            }
        }

        /// <summary>Fault A (f1) with a stick of two points and a one-point stick.</summary>
        internal static void Fault(PeerStream p)
        {
            p.Cmd("FPLN");
            p.Strings("f1", "Fault A"); p.W.Write(Color.Red); p.W.Write((short)0); p.Strings("", "");
            p.Cmd("FSEGS");
            // The stick count comes next, then the first stick with 2 points, its XY pairs, four
            // floats and two bytes, and then the second stick's point count of 1.
            p.Strings("f1", "Fault A"); p.W.Write((short)3); p.W.Write((short)0); p.W.Write((short)0);
            p.W.Write(2);
            p.W.Write(2); p.W.Write((short)0); p.Strings(""); p.W.Write((short)0); p.Strings("");
            p.W.Write(new double[] { 0, 0, 0, 10 }); p.W.Write(new float[] { 100, 90, 200, 180 }); p.W.Write(new byte[2]);
            p.W.Write(1);
        }

        [Fact]
        public void FaultsLandWithTheirSticks()
        {
            PeerStream p = new PeerStream();
            Fault(p);

            using (ImportSession s = new ImportSession(p, true))
            {
                s.Run("FPLN", new FplnCommand(0, "Interpretation", DomUtils.DOM_DEPTH, V));
                s.Run("FSEGS", new FSegsCommand(0, DomUtils.DOM_DEPTH, V));
                // Both FPLN and FSEGS reply, adding up to three acknowledgements.
                Assert.Equal(new[] { "OK", "OK", "OK" }, s.Acks());
            }
            FaultInterpretation fault = (FaultInterpretation)DroidMapper.Instance.GetFirstDomainObject("f1", typeof(FaultInterpretation));
            Assert.Equal(Domain.ELEVATION_DEPTH, fault.Domain);
            // Of the floats 100, 90, 200, 180, the values 100 and 200 become the Z values -100 and
            // -200 in depth; only one polyline is found for the two sticks that were sent.
            Assert.Equal(new[] { -100.0, -200.0 }, fault.GetPolylines().Single().Polyline.Select(x => x.Z));
        }
    
        /// <summary>
        /// surfType becomes part of the key the mesh is stored under: with a prefix type it is
        /// "t1:" followed by the number, and with -1 the plain guid is looked up.
        /// </summary>
        private static void Stri(PeerStream p, string guid, short surfType)
        {
            p.Cmd("STRI");
            p.Strings(guid, "Mesh"); p.W.Write((short)13); p.W.Write(surfType); p.W.Write(Color.Yellow); p.Strings("", "", ""); p.W.Write((short)3);
            p.W.Write(1);
            // Three vertices at (0,0), (10,0) and (0,10), each with a float pair whose first
            // value, 100, becomes Z -100.
            p.W.Write(3); p.W.Write(new double[] { 0, 0, 10, 0, 0, 10 }); p.W.Write(new float[] { 100, 1, 100, 1, 100, 1 });
            p.W.Write(0);
            // A single triangle made of vertices 0, 1 and 2.
            p.W.Write(1); p.W.Write(new[] { 0, 1, 2 }); p.W.Write(new int[0]);
            p.W.Write(3); p.W.Write(new float[] { 0, 0, 1, 0, 0, 1 });
            p.W.Write(0);
        }

        [Fact]
        public void ShapesAndTrimeshesWithDisplayMethodsLand()
        {
            PeerStream p = new PeerStream();
            p.Cmd("SPTS");
            p.Strings("p1", "Points"); p.W.Write((short)0); p.W.Write(Color.Red); p.Strings("", ""); p.W.Write((short)2);
            // Each point has a float pair; 10 and 20 become the Z values -10 and -20.
            p.W.Write(2); p.W.Write(new double[] { 1, 2, 3, 4 }); p.W.Write(new float[] { 10, 0, 20, 0 });
            p.Cmd("SSEGS");
            // With TYPE_POLYSET the polyline comes back closed.
            p.Strings("ps1", "Lines"); p.W.Write(SSegsCommand.TYPE_POLYSET); p.W.Write(Color.Red); p.Strings("", ""); p.W.Write((short)2);
            p.W.Write(1); p.W.Write(2); p.W.Write(new double[] { 0, 0, 1, 1 }); p.W.Write(new float[] { 5, 0, 6, 0 });
            p.Cmd("POLY");
            // The outline names f1 and h1, and it is stored under the horizon's guid "h1".
            p.Strings("pg1", "Outline", "f1", "Fault", "h1", "Top"); p.W.Write((short)2);
            p.W.Write(2); p.W.Write(new double[] { 0, 0, 1, 0 }); p.W.Write(new float[] { 1, 0, 1, 0 });
            p.W.Write(2); p.W.Write(new double[] { 0, 1, 1, 1 }); p.W.Write(new float[] { 2, 0, 2, 0 });
            p.Cmd("CAT");
            p.W.Write("Shape");
            Stri(p, "t1", (short)GuidPrefixType.Depth);
            p.Cmd("SCDM");
            p.W.Write("Amplitude"); p.W.Write(new byte[] { 255, 0, 0, 255 }); p.Strings("t1", "Mesh"); p.W.Write((short)13); p.W.Write((short)GuidPrefixType.Depth); p.Strings("", "Amplitude");
            // -999 is the null value, so the second attribute value comes back as NaN; the RGBA
            // bytes 1,2,3,255 are stored as the ARGB value 0xFF010203.
            p.W.Write(2); p.W.Write(1); p.W.Write((short)0); p.W.Write(-999f); p.W.Write(new float[] { 3, -999 }); p.W.Write(new byte[] { 1, 2, 3, 255, 4, 5, 6, 255, 7 }); p.W.Write((short)0);
            p.W.Write((short)0); p.W.Write(new byte[1024]); p.W.Write(0f); p.W.Write(10f);
            p.Cmd("SIDM");
            p.W.Write("Facies"); p.W.Write(new byte[] { 0, 255, 0, 255 }); p.Strings("t1", "Mesh"); p.W.Write((short)13); p.W.Write((short)GuidPrefixType.Depth); p.Strings("", "Facies");
            p.W.Write(2); p.W.Write(1); p.W.Write(new[] { 0, 1 }); p.W.Write(new byte[8]); p.W.Write((short)0);
            // Two named colour entries; the first, with bytes 255,255,0,255, is stored as yellow.
            p.W.Write(2); p.W.Write(new byte[] { 255, 255, 0, 255 }); p.W.Write("Sand"); p.W.Write(new byte[] { 0, 0, 255, 255 }); p.W.Write("Shale");
            p.Cmd("STRI");
            p.Strings("t2", "Empty"); p.W.Write((short)13); p.W.Write((short)GuidPrefixType.Depth); p.W.Write(Color.Yellow); p.Strings("", "", ""); p.W.Write((short)3);
            // Every count is zero, so the mesh has no points and no triangles.
            p.W.Write(1); p.W.Write(0); p.W.Write(0); p.W.Write(0); p.W.Write(0); p.W.Write(0);

            using (ImportSession s = new ImportSession(p, true))
            {
                s.Run("SPTS", new SPtsCommand(0, V, Color.Empty, ""));
                s.Run("SSEGS", new SSegsCommand(0));
                s.Run("POLY", new PolyCommand(0));
                string category = s.Run("CAT", new CatCommand(0)).Category;
                s.Run("STRI", new STriCommand(0, V, category, Color.Empty, ""));
                s.Run("SCDM", new ScdmCommand(0, V));
                s.Run("SIDM", new SidmCommand(0, V));
                // A mesh with no vertices is refused, and no coordinates follow its count.
                s.Run("STRI", new STriCommand(0, V, category, Color.Empty, ""));
                // Fourteen "OK" replies come before the refusal of the empty mesh.
                Assert.Equal(Enumerable.Repeat("OK", 14).Concat(new[] { "ERR-W: Trimesh has zero points/triangles" }), s.Acks());
            }

            PointSet points = (PointSet)DroidMapper.Instance.GetFirstDomainObject("p1", typeof(PointSet));
            Assert.Equal(new[] { new Point3(1, 2, -10), new Point3(3, 4, -20) }, points.Points);
            PolylineSet lines = (PolylineSet)DroidMapper.Instance.GetFirstDomainObject("ps1", typeof(PolylineSet));
            Assert.True(lines.Polylines.Single().IsClosed);
            PolylineSet outline = (PolylineSet)DroidMapper.Instance.GetFirstDomainObject("h1", typeof(PolylineSet));
            // The two segments of Z 1 and 2 come back as one polyline of four points, with the
            // second segment's values first.
            Assert.Equal(new[] { -2.0, -2.0, -1.0, -1.0 }, outline.Polylines.Single().Select(x => x.Z));

            // The mesh is keyed by its guid, a colon and the depth prefix type.
            TrimeshDomainObject mesh = (TrimeshDomainObject)DroidMapper.Instance.GetFirstDomainObject("t1:" + (short)GuidPrefixType.Depth, typeof(TrimeshDomainObject));
            Assert.Equal(new Point3(10, 0, -100), mesh.Points[1]);
            Assert.Equal(0, mesh.Normals[0].X, 9);
            ContinuousDMDomainObject amplitude = (ContinuousDMDomainObject)mesh.GetDisplayMethodForName("Amplitude");
            Assert.Equal(3f, amplitude.AttribValues[0]);
            Assert.True(float.IsNaN(amplitude.AttribValues[1]));
            Assert.Equal(new[] { unchecked((int)0xFF010203), unchecked((int)0xFF040506) }, amplitude.Colors);
            DictionaryDMDomainObject facies = (DictionaryDMDomainObject)mesh.GetDisplayMethodForName("Facies");
            Assert.Equal(new[] { "Sand", "Shale" }, facies.CmapNames);
            Assert.Equal(Color.Yellow.ToArgb(), facies.CmapValues[0]);
        }
    
        [Fact]
        public void NamesDomainsAndImportModesFollowTheRules()
        {
            InterpretationCollection outer = DomUtils.CreateInterpretationCollection(Slb.Ocean.Core.DataManager.NewTransaction(), "A");
            FaultInterpretation fault = outer.CreateInterpretationCollection("B").CreateFaultInterpretation("F", Domain.ELEVATION_DEPTH);
            // A name that starts with the object's enclosing collection path "A_B_" loses that
            // prefix, and any other name is kept; the outer collection keeps the full name.
            Assert.Equal("Fault1", Command.GetObjectName(fault, "A_B_Fault1"));
            Assert.Equal("X_Fault1", Command.GetObjectName(fault, "X_Fault1"));
            Assert.Equal("A_B_Fault1", Command.GetObjectName(outer, "A_B_Fault1"));

            PeerStream p = new PeerStream();
            p.Cmd("CAT");
            p.W.Write("Interpretation");
            Hrzn(p, "hd", "Deep");
            p.Cmd("SPTS");
            // The short 1 makes these points a time domain set, so Z 500 becomes -0.5 even though
            // the horizon above was imported in depth.
            p.Strings("pt", "Timed"); p.W.Write((short)0); p.W.Write(Color.Red); p.Strings("", ""); p.W.Write((short)1);
            p.W.Write(1); p.W.Write(new double[] { 1, 2 }); p.W.Write(new float[] { 10, 500 });
            p.Cmd("CAT");
            p.W.Write("Shape");
            Stri(p, "t1", -1);
            Stri(p, "t1", -1);
            Stri(p, "t1", -1);

            using (ImportSession s = new ImportSession(p, true))
            {
                string category = s.Run("CAT", new CatCommand(0)).Category;
                s.Run("HRZN", new HrznCommand(0, category, DomUtils.DOM_DEPTH, V));
                s.Run("SPTS", new SPtsCommand(0, V, Color.Empty, ""));
                category = s.Run("CAT", new CatCommand(0)).Category;
                TrimeshDomainObject mesh = null;
                // The same mesh arrives three times: replaced twice, then skipped.
                foreach (short mode in new[] { Command.IMPORT_MODE_UPDATE_ALL, Command.IMPORT_MODE_UPDATE_ALL, Command.IMPORT_MODE_SKIP })
                {
                    s.Run("STRI", new STriCommand(mode, V, category, Color.Empty, ""));
                    // The mesh is looked up once in the plugin's data source, and the same object
                    // is reused on every later pass.
                    mesh = mesh ?? (TrimeshDomainObject)DroidMapper.Instance.GetFirstDomainObject("t1", typeof(TrimeshDomainObject), TT.CDO.CustomDataSourceFactory.Instance.Get(Slb.Ocean.Core.DataManager.DataSourceManager));
                    Assert.Equal(mode == Command.IMPORT_MODE_SKIP ? 0 : 3, mesh.Points.Length);
                    // The points are cleared after each pass, so the next pass shows whether it
                    // wrote 3 points again or, when skipping, left 0.
                    mesh.Points = new Point3[0];
                }
                Assert.Equal("Skipping existing trimesh Mesh", s.Acks().Last());
            }

            Assert.Equal(Domain.ELEVATION_DEPTH, ((HorizonInterpretation)DroidMapper.Instance.GetFirstDomainObject("hd", typeof(HorizonInterpretation))).Domain);
            PointSet timed = (PointSet)DroidMapper.Instance.GetFirstDomainObject("pt", typeof(PointSet));
            Assert.Equal(Domain.ELEVATION_TIME, timed.Domain);
            Assert.Equal(-0.5, timed.Points.Single().Z, 9);
        }
    }
}
