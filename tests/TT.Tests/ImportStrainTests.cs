/*
 * Builds a peer's command stream by hand and feeds it through an ImportSession to check how strain
 * and model-run records become domain objects. StrainRun writes a style, a scenario, a model run
 * and three vector fields. The first test also adds an element run and a well path, and runs each
 * command in stream order. It then passes the runs of the fields with reference index 2 to 4 to
 * HandleStrainEdvf, which yields one combined field with reference index -1. The second test
 * reruns one field under different create modes and checks the acknowledgements for records whose
 * parents are missing.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using TT.CDO;
using TT.Plugins.Import.Command;
using TT.Util;
using Xunit;

namespace TT.Tests
{
    public class ImportStrainTests : ProjectTest
    {
        /// <summary>
        /// Struct dump read by EdvfStyleSettings. The third MrAttr entry, index 2, carries symbol 2
        /// and scale_value 1.5, and the tests read these back as the style of the field whose
        /// reference index is 2, so MrAttr entries line up with reference indices.
        /// </summary>
        private const string Style =
            "Ascii-Struct-Dump-Version:2\n" +
            "struct ROOT {\n" +
            "struct MrAttr[5] {\n" +
            "int symbol 0\n}\nint symbol 0\n}\n" +
            "int symbol 2\nfloat scale_value 1.5\nstruct bar_colour {\n}\n}\n" +
            "int symbol 2\nstruct bar_colour {\n}\n}\n" +
            "int symbol 2\nstruct bar_colour {\n}\n}\n" +
            "struct SeAttr {\nint symbol 1\n}\n" +
            "}\n";

        /// <summary>
        /// Writes a scenario record "sc1" whose remaining values are all zeros or empty arrays, in
        /// the order EdscCommand reads them; changing any type or count here shifts every later
        /// read in the stream.
        /// </summary>
        private static void Scenario(PeerStream p)
        {
            p.Cmd("EDSC");
            p.Strings("sc1", "Scenario"); p.W.Write(Color.Red); p.Strings("", "");
            p.W.Write(new float[0]); p.W.Write(0); p.W.Write(0); p.W.Write(0); p.W.Write((short)0); p.W.Write(new float[0]);
            p.W.Write((short)0); p.W.Write((short)0); p.W.Write((short)0); p.W.Write(0f); p.W.Write((short)0); p.W.Write((short)0); p.W.Write(0f); p.W.Write(0f); p.W.Write(0f);
            p.W.Write(0); p.W.Write(new double[0]); p.W.Write(new float[0]); p.W.Write(new float[0]); p.W.Write(new int[0]); p.W.Write(new float[0]); p.W.Write(new float[0]);
            p.W.Write(0f); p.W.Write((short)0); p.W.Write(0f); p.W.Write((short)0); p.W.Write(new float[0]); p.W.Write((short)0); p.W.Write(new short[0]); p.W.Write(new int[0]);
            p.W.Write(0);
        }

        /// <summary>
        /// Writes one vector field in run "mr1", named from refIdx less one, so refIdx 2 gives
        /// "E1". It holds one point: x and y as the doubles 10 and 20, then five floats, of which
        /// the first, 30, lands as z = -30 and the last is the magnitude.
        /// </summary>
        private static void Field(PeerStream p, int refIdx, float magnitude)
        {
            p.Cmd("EDVF");
            p.Strings("mr1", "Run"); p.W.Write((short)50); p.W.Write("E" + (refIdx - 1)); p.W.Write(refIdx); p.W.Write((short)0);
            p.W.Write(1); p.W.Write(new double[] { 10, 20 }); p.W.Write(new float[] { 30, 0, 0, 1, magnitude });
        }

        /// <summary>The style, scenario "sc1", model run "mr1" and its three strain fields E1 to E3.</summary>
        internal static void StrainRun(PeerStream p)
        {
            // Style record: the int 2 and the short 0 precede the byte length, and that length
            // must match the bytes written after it.
            p.Cmd("EDST");
            byte[] style = Encoding.ASCII.GetBytes(Style);
            p.W.Write(2); p.W.Write((short)0); p.W.Write(style.Length); p.W.Write(style);
            Scenario(p);
            p.Cmd("EDMR");
            // Model run "mr1", which the first test finds named "Top" and parented to the scenario
            // folder got with 50 and 13.
            p.Strings("sc1", "Scenario", "h1", "Top", "mr1", "Run"); p.W.Write(Color.Blue); p.W.Write((short)13);
            // The magnitudes 1, 5 and 3 for E1 to E3 differ, so the combined field's three point
            // sets and its range maximum of 5 can be told apart.
            Field(p, 2, 1f);
            Field(p, 3, 5f);
            Field(p, 4, 3f);
        }

        /// <summary>
        /// Each record is run through the session in the order it was written, since each command
        /// reads its own record from the shared stream.
        /// </summary>
        [Fact]
        public void ScenariosRunsWellPathsAndVectorFieldsLand()
        {
            PeerStream p = new PeerStream();
            StrainRun(p);
            p.Cmd("EDPR");
            p.Strings("sc1", "Scenario", "fp1", "Fault A", "pr1", "Run"); p.W.Write(Color.Blue); p.W.Write((short)0);
            p.Cmd("EDDW");
            // Well path with two points: the doubles are x,y pairs and each point takes three
            // floats, so the second point becomes (5, 0, -20) from the pair (5, 0) and the float
            // 20 negated.
            p.Strings("mr1", "Run", "Path"); p.W.Write((short)55); p.W.Write((short)2);
            p.W.Write(2); p.W.Write(new double[] { 0, 0, 5, 0 }); p.W.Write(new float[] { 10, 0, 0, 20, 0, 0 });

            EdvfStyleSettings settings;
            List<EdRunDomainObject> strainRuns = new List<EdRunDomainObject>();
            using (ImportSession s = new ImportSession(p, true))
            {
                // The style settings parsed from EDST are handed to every EdvfCommand, which is
                // how the fields get their symbol and scale.
                settings = s.Run("EDST", new EdstCommand(0)).StyleSettings;
                s.Run("EDSC", new EdscCommand(0));
                s.Run("EDMR", new EdmrCommand(0));
                for (int i = 0; i < 3; i++)
                {
                    EdvfCommand edvf = s.Run("EDVF", new EdvfCommand(0, settings));
                    // Only fields with reference index 2 to 4 feed the strain pass. Their run is
                    // added once, although all three fields share run "mr1".
                    if (edvf.Edvf.refIdx >= 2 && edvf.Edvf.refIdx <= 4 && !strainRuns.Contains(edvf.Edvf.GetEdRun()))
                        strainRuns.Add(edvf.Edvf.GetEdRun());
                }
                s.Run("EDPR", new EdprCommand(0));
                s.Run("EDDW", new EddwCommand(0));
                Assert.Equal(Enumerable.Repeat("OK", 12), s.Acks());
            }
            // The strain pass runs after the session is disposed, on the collected runs. It adds a
            // field with reference index -1 whose three point sets take E1, E2 and E3 in that
            // order.
            new EdvfCommand(0, settings).HandleStrainEdvf(strainRuns);

            EdScenarioDomainObject scenario = (EdScenarioDomainObject)DroidMapper.Instance.GetFirstDomainObject("sc1", typeof(EdScenarioDomainObject), CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager));
            EdRunDomainObject modelRun = (EdRunDomainObject)DroidMapper.Instance.GetFirstDomainObject("mr1", typeof(EdRunDomainObject), CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager));
            EdRunDomainObject elementRun = (EdRunDomainObject)DroidMapper.Instance.GetFirstDomainObject("pr1", typeof(EdRunDomainObject), CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager));
            Assert.Equal("Top", modelRun.Name);
            Assert.Same(scenario.GetFolder(50, 13), modelRun.Parent);
            Assert.Equal("Fault A", elementRun.Name);
            Assert.Same(scenario.GetFolder(CDAType.EDPR, -1), elementRun.Parent);

            List<IIdentifiable> inRun = new List<IIdentifiable>();
            modelRun.GetEdObjects(inRun, null);
            EdWellPathDomainObject path = inRun.OfType<EdWellPathDomainObject>().Single();
            Assert.Equal(new Point3(5, 0, -20), path.Path[1]);
            EdVectorFieldDomainObject e1 = inRun.OfType<EdVectorFieldDomainObject>().Single(f => f.refIdx == 2);
            Assert.Equal(new Point3(10, 20, -30), e1.VPoints[0].Point);
            Assert.Equal(2, e1.GetStyle(null).Symbol);
            Assert.Equal(1.5f, e1.GetStyle(null).ScaleValue);
            // A blank line in the style is passed over.
            Assert.Equal(1.5f, new EdvfStyleSettings(Style.Replace("struct SeAttr", "\nstruct SeAttr"), 2).MrAttr[2].ScaleValue);
            EdVectorFieldDomainObject strain = inRun.OfType<EdVectorFieldDomainObject>().Single(f => f.refIdx == -1);
            // VPoints, VPoints2 and VPoints3 hold magnitudes 1, 5 and 3, and MagRange.Max is the
            // largest of them, 5.
            Assert.Equal(new[] { 1f, 5f, 3f }, new[] { strain.VPoints, strain.VPoints2, strain.VPoints3 }.Select(v => v[0].Magnitude));
            Assert.Equal(5f, strain.MagRange.Max);
        }
    
        /// <summary>
        /// All three fields carry reference index 2 and so update one domain object; each rerun can
        /// be checked against the magnitude it brings, 1, then 7, then 9.
        /// </summary>
        [Fact]
        public void UpdateModesKeepOrResetTheUsersStyleAndMissingParentsAreReported()
        {
            PeerStream p = new PeerStream();
            Scenario(p);
            p.Cmd("EDMR");
            p.Strings("sc1", "Scenario", "h1", "Top", "mr1", "Run"); p.W.Write(Color.Blue); p.W.Write((short)13);
            Field(p, 2, 1f);
            Field(p, 2, 7f);
            Field(p, 2, 9f);
            // Field whose run "nope" does not exist, written without point data; the session
            // acknowledges it with an error about a missing parent.
            p.Cmd("EDVF");
            p.Strings("nope", "Run"); p.W.Write((short)50); p.W.Write("E1"); p.W.Write(2); p.W.Write((short)0);
            // Model run under scenario "nope", which does not exist.
            p.Cmd("EDMR");
            p.Strings("nope", "Scenario", "h1", "Top", "mr2", "Run"); p.W.Write(Color.Blue); p.W.Write((short)13);

            EdvfStyleSettings settings = new EdvfStyleSettings(Style, 2);
            Slb.Ocean.Petrel.UI.Window3D window = new Slb.Ocean.Petrel.UI.Window3D("3D");
            using (ImportSession s = new ImportSession(p, true))
            {
                s.Run("EDSC", new EdscCommand(0));
                s.Run("EDMR", new EdmrCommand(0));
                EdVectorFieldDomainObject field = s.Run("EDVF", new EdvfCommand(0, settings)).Edvf;
                // The symbol 3 set in this window is what the update modes below either keep or
                // reset.
                field.SetStyle(new EdvfAttrStyle { Symbol = 3 }, window);

                // CreateModeAlwaysKeepSettings takes the new magnitude 7 but keeps symbol 3.
                // CreateModeAlways then takes magnitude 9 and resets the symbol to 2, from MrAttr
                // entry 2 of the style.
                s.Run("EDVF", new EdvfCommand(TT.Protocol.TTPacket.CreateModeAlwaysKeepSettings, settings));
                Assert.Equal(7f, field.VPoints[0].Magnitude);
                Assert.Equal(3, field.GetStyle(window).Symbol);
                s.Run("EDVF", new EdvfCommand(TT.Protocol.TTPacket.CreateModeAlways, settings));
                Assert.Equal(9f, field.VPoints[0].Magnitude);
                Assert.Equal(2, field.GetStyle(window).Symbol);

                s.Run("EDVF", new EdvfCommand(0, settings));
                s.Run("EDMR", new EdmrCommand(0));
                // The acknowledgements after the first eight belong to the last two commands, in
                // stream order.
                Assert.Equal(new[] { "ERR-W: Failed to find parent EDMR/EDPR", "ERR-W: Failed to find parent scenario" }, s.Acks().Skip(8));
            }
        }
    }
}
