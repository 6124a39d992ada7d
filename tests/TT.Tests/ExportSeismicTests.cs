/*
 * Tests of the export window's seismic page, together with helpers that the other export tests
 * call. Login starts a PeerStream with a login command in a chosen domain. Import ends the stream,
 * rewinds it and runs it through the Importer, asserting a zero result. Node finds a tree node by
 * its Tag in a depth-first walk. Each test imports seismic from a peer stream, opens the window
 * and checks surveys or lines by the domain objects that DroidMapper returns for their ids. It
 * then checks what the peer gets, what a reimport into a second project yields, which option tabs
 * appear and which choices persist.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Slb.Ocean.Basics;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using TT.Plugins.Export.Tree;
using TT.Plugins.Import;
using TT.Plugins.Import.Command;
using TT.Protocol;
using TT.Util;
using Xunit;
using static TT.Tests.UiHelpers;

namespace TT.Tests
{
    public class ExportSeismicTests : ProjectTest
    {
        /// <summary>Runs a peer's stream through the importer, as the import window does.</summary>
        internal static void Import(PeerStream p)
        {
            // EXIT closes the command stream. The position goes back to 0 because writing left the
            // stream at its end, and the importer must read from the login onwards.
            p.Cmd("EXIT");
            p.Data.Position = 0;
            Assert.Equal(0, new Importer(new DataReader(p.Data), null).Import());
        }

        internal static PeerStream Login(string domain = DomUtils.DOM_TIME)
        {
            PeerStream p = new PeerStream();
            // The domain defaults to DOM_TIME; interpretation and well tests pass their own.
            LoginCommand.Write(p.W, LoginCommand.PROTOCOL_VERSION, 0, 0, domain);
            return p;
        }

        /// <summary>
        /// Survey A (s1) with its cube and random line, and the 2D survey Lines B (s2) with its
        /// line, imported from the peer.
        /// </summary>
        private static void SeismicData()
        {
            PeerStream p = Login();
            ImportSeismicTests.Survey(p);
            ImportSeismicTests.CubeWithTraces(p);
            ImportSeismicTests.RandomLine(p);
            // The second survey is written by hand after the helpers' data, with the same field
            // layout as the "Huge" survey below, and then gets its 2D line.
            p.Cmd("SRVY");
            p.Strings("s2", "Lines B");
            p.W.Write((short)0); p.W.Write(System.Drawing.Color.Orange); p.Strings("", "");
            ImportSeismicTests.TwoDLine(p, "s2", "Lines B");
            Import(p);
        }

        internal static TreeNode Node(TreeView tree, object tag)
        {
            // The test matches the Tag by reference. First throws if no node carries that object,
            // so a missing node fails the test here.
            return Flatten(tree.Nodes).First(n => n.Tag == tag);
        }

        /// <summary>
        /// The walk is pre-order and recursive, so a node is yielded before its children at any
        /// depth.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<TreeNode> Flatten(TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                yield return n;
                foreach (TreeNode c in Flatten(n.Nodes))
                    yield return c;
            }
        }

        private static Control Page(Form window) { return Find<Control>(window, "SeisWizPage"); }

        private static TabPage Tab(Form window, string caption)
        {
            // StartsWith lets a caption with a trailing count, such as "3D seismic [0]", match "3D
            // seismic". FirstOrDefault gives null when no such tab is shown.
            return Find<TabControl>(Page(window), "optionsTab").TabPages.Cast<TabPage>().FirstOrDefault(t => t.Text.StartsWith(caption));
        }

        private static SeismicCollection Survey(string guid) { return (SeismicCollection)DroidMapper.Instance.GetFirstDomainObject(guid, typeof(SeismicCollection)); }

        [Fact]
        public void CheckedSurveysAndCubesExportTheirGeometryAndTracesToAFile()
        {
            SeismicData();
            Form window = ExportWizardTests.Open();
            Node(Find<DomTreeView>(Page(window), "treeView"), Survey("s1")).Checked = true;
            Node(Find<DomTreeView>(Page(window), "treeView"), Survey("s2")).Checked = true;
            // seisCheck is set on both tabs so trace data is written; the test that leaves it off
            // asserts that no SEIS line appears.
            Find<CheckBox>(Tab(window, "3D seismic"), "seisCheck").Checked = true;
            Find<CheckBox>(Tab(window, "2D seismic"), "seisCheck").Checked = true;
            string file = ExportWizardTests.ExportToFile(window, Path.Combine(Folder, "seismic.t7"));

            // The file is read into a separate project, so the surveys found there come only from
            // the file, in the order "Survey A" then "Lines B".
            PetrelProject.OpenProject(Path.Combine(Folder, "other"));
            using (FileStream read = File.OpenRead(file))
                Assert.Equal(0, new Importer(new DataReader(read), null).Import());
            SeismicCollection[] surveys = SeismicRoot.Get(PetrelProject.PrimaryProject).SeismicProject.SurveyCollections.Single().SeismicCollections.ToArray();
            Assert.Equal(new[] { "Survey A", "Lines B" }, surveys.Select(s => s.Name));
            SeismicCollection survey = surveys[0];
            SeismicCube cube = survey.SeismicCubes.Single();
            Assert.Equal("Amplitude", cube.Name);
            Assert.Equal(new Index3(3, 4, 5), cube.NumSamplesIJK);
            // NumSamplesIJK is (3, 4, 5), so sample index 4 of trace (2, 3) is the last sample of
            // the last trace.
            Assert.Equal(ImportSeismicTests.Sample(2, 3, 4), cube.GetTrace(2, 3)[4]);
            SeismicLine2D line = surveys[1].SeismicLine2DCollections.Single().Single();
            Assert.Equal(22f, line.Traces.Single(t => t.J == 2)[2]);
        }

        /// <summary>The survey's name as a new project gets it from the exported file.</summary>
        private string ImportedSurveyName(string file)
        {
            PetrelProject.OpenProject(Path.Combine(Folder, "other"));
            using (FileStream read = File.OpenRead(file))
                Assert.Equal(0, new Importer(new DataReader(read), null).Import());
            return SeismicRoot.Get(PetrelProject.PrimaryProject).SeismicProject.SurveyCollections.Single().SeismicCollections.First().Name;
        }

        [Fact]
        public void CheckedThreeDAndTwoDLinesExportToThePeer()
        {
            SeismicData();
            Form window = ExportWizardTests.Open();
            DomTreeView tree = Find<DomTreeView>(Page(window), "treeView");
            Node(tree, Survey("s1")).Checked = true;
            // Random line l2 is checked on its own node besides its survey, and it is expected as
            // a LINE and LNAV pair of 2 traces.
            Node(tree, DroidMapper.Instance.GetFirstDomainObject("l2", typeof(SeismicLine3D))).Checked = true;
            Node(tree, Survey("s2")).Checked = true;
            string lines = ExportWizardTests.ExportToPeer(window);
            Assert.Contains("CAT Seismic", lines);
            Assert.Contains("SRVY s1 Survey A, type 7", lines);
            Assert.Contains("GNAV s1 Survey A: 3 x 4 x 0", lines);
            Assert.Contains("LINE s1 Survey A: l2 Random, type 3", lines);
            Assert.Contains("LNAV s1 Survey A: l2 Random, 2 traces", lines);
            Assert.Contains("LINE s2 Lines B: l1 Line 1, type 0", lines);
            Assert.Contains("LNAV s2 Lines B: l1 Line 1, 3 traces", lines);
            Assert.DoesNotContain("SEIS", lines);
        }

        [Fact]
        public void TabsFollowTheTreeAndAnOversizedSurveyStopsTheExportBeforeAnythingIsWritten()
        {
            PeerStream p = Login();
            p.Cmd("SRVY");
            p.Strings("s3", "Huge");
            p.W.Write((short)0); p.W.Write(System.Drawing.Color.Orange); p.Strings("", "");
            p.Cmd("GNAV");
            p.Strings("s3", "Huge");
            // The lattice gives a survey large enough for the export to reject it.
            p.Lattice(1000, 2000, 40000, 1, 30000, 1, 25, 1, 1, 1000, 4);
            Import(p);
            Form window = ExportWizardTests.Open();
            TabControl tabs = Find<TabControl>(Page(window), "optionsTab");
            // No tabs exist before anything is checked. Checking the survey adds a survey tab and
            // a seismic tab whose caption carries "[0]".
            Assert.Empty(tabs.TabPages);
            TreeNode huge = Node(Find<DomTreeView>(Page(window), "treeView"), Survey("s3"));
            huge.Checked = true;
            Assert.Equal(new[] { "3D survey", "3D seismic [0]" }, tabs.TabPages.Cast<TabPage>().Select(t => t.Text));

            string file = Path.Combine(Folder, "huge.t7");
            // The size check runs before the file is created: the message says "too large" and no
            // file exists. Lowering inlinesLast to 100 narrows the range enough for the export to
            // succeed.
            Assert.Contains("too large", ExportWizardTests.Messages(() => ExportWizardTests.ExportToFile(window, file)));
            Assert.False(File.Exists(file));
            Find<NumericUpDown>(Tab(window, "3D survey"), "inlinesLast").Value = 100;
            ExportWizardTests.ExportToFile(window, file);
            Assert.True(File.Exists(file));

            huge.Checked = false;
            Assert.Empty(tabs.TabPages);
        }

        [Fact]
        public void SameNamedSurveysGoByTheirTreePathsAndTheChoicesAreSaved()
        {
            SeismicData();
            // A second "Survey A" in another survey collection makes the names clash.
            SeismicRoot.Get(PetrelProject.PrimaryProject).SeismicProject.CreateSurveyCollection("Other").CreateSeismicCollection("Survey A");
            Form window = ExportWizardTests.Open();
            Node(Find<DomTreeView>(Page(window), "treeView"), Survey("s1")).Checked = true;
            Find<CheckBox>(Tab(window, "3D seismic"), "linkCheck").Checked = true;
            string file = ExportWizardTests.ExportToFile(window, Path.Combine(Folder, "names.t7"));
            Assert.True(Settings.Instance.SeisWizPage_Export3DSeisLink);

            window.Close();
            window = ExportWizardTests.Open();
            Node(Find<DomTreeView>(Page(window), "treeView"), Survey("s1")).Checked = true;
            Assert.True(Find<CheckBox>(Tab(window, "3D seismic"), "linkCheck").Checked);
            // The reimport comes last because ImportedSurveyName opens another project. The name
            // it returns is the survey's tree path, which the exported file carries.
            Assert.Equal("Seismic/Unlisted T7 Surveys/Survey A", ImportedSurveyName(file));
        }
    }
}
