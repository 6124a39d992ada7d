/*
 * Tests of the export window's wells page. WellChecked imports a well with a check shot, a log and
 * a pick from the peer, then opens the window with borehole w1 checked in the page's tree. One
 * test exports to a file and reimports it into a second project to compare well head, reference
 * level, trajectory and resampled log. The other sends each pick mapping to the peer and counts
 * the WPCK lines.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Well;
using TT.Plugins.Export.Tree;
using TT.Plugins.Import;
using TT.Protocol;
using TT.Util;
using Xunit;
using static TT.Tests.UiHelpers;

namespace TT.Tests
{
    public class ExportWellTests : ProjectTest
    {
        /// <summary>Opens the export window with Well A, from the peer, checked on the wells page.</summary>
        private static Form WellChecked()
        {
            PeerStream p = ExportSeismicTests.Login();
            ImportWellModelTests.CheckShotWell(p);
            ImportWellModelTests.LogAndPick(p);
            ExportSeismicTests.Import(p);
            Form window = ExportWizardTests.Open();
            Control page = Find<Control>(window, "WellWizPage");
            ExportSeismicTests.Node(Find<DomTreeView>(page, "treeView"), DroidMapper.Instance.GetFirstDomainObject("w1", typeof(Borehole))).Checked = true;
            return window;
        }

        [Fact]
        public void CheckedWellsGoToAFileWithTheirTrajectoryAndChosenLogsAtTheSampleInterval()
        {
            Form window = WellChecked();
            Find<CheckedListBox>(window, "logList").SetItemChecked(0, true);
            // A sample interval of 5 makes the reimported log read at MD 5, 10 and 15. The value
            // at 10 is 87.5, midway between 80 and 95.
            Find<TextBox>(window, "sampleText").Text = "5";
            string file = ExportWizardTests.ExportToFile(window, Path.Combine(Folder, "wells.t7"));
            Assert.Equal(5, Settings.Instance.WellWizPage_SampleInterval);

            PetrelProject.OpenProject(Path.Combine(Folder, "other"));
            using (FileStream read = File.OpenRead(file))
                Assert.Equal(0, new Importer(new DataReader(read), null).Import());
            Borehole well = WellRoot.Get(PetrelProject.PrimaryProject).BoreholeCollection.BoreholeCollections.Single().Boreholes.Single();
            Assert.Equal("Well A", well.Name);
            Assert.Equal(new Point2(100, 200), well.WellHead);
            Assert.Equal(25, well.WorkingReferenceLevel.Offset, 3);
            // MD is rounded to two places because the last station, 24.14, is not a whole number.
            Assert.Equal(new[] { 0.0, 10.0, 24.14 }, well.Trajectory.TrajectoryPolylineRecords.Select(r => System.Math.Round(r.MD, 2)));
            WellLog log = well.Logs.WellLogs.Single();
            Assert.Equal("GR", log.Name);
            Assert.Equal(new[] { 5.0, 10.0, 15.0 }, log.Samples.Select(x => x.MD));
            Assert.Equal(new[] { 80f, 87.5f, 95f }, log.Samples.Select(x => x.Value));
        }

        [Fact]
        public void PicksGoToThePeerAsTheirSurfaceIsMapped()
        {
            // These two interpretations give the mapping combo its "Horizon Top H" and "Fault F1"
            // entries after "Skip" and "Its own name".
            InterpretationCollection interps = SeismicRoot.Get(PetrelProject.PrimaryProject).SeismicProject.CreateInterpretationCollection("Interpretation");
            interps.CreateHorizonInterpretation("Top H", Domain.ELEVATION_DEPTH);
            interps.CreateFaultInterpretation("F1", Domain.ELEVATION_DEPTH);
            Form window = WellChecked();
            ComboBox mapping = Find<ComboBox>(window, "mappingCombo");
            Assert.Equal(new[] { "Skip", "Its own name", "Horizon Top H", "Fault F1" }, mapping.Items.Cast<string>());
            string said = "";
            // The three exports are joined into one text. "Skip" sends no WPCK, so the two WPCK
            // lines come from the horizon and fault mappings, in that order.
            foreach (int choice in new[] { 0, 2, 3 })
            {
                mapping.SelectedIndex = choice;
                said += ExportWizardTests.ExportToPeer(window);
            }
            string[] picks = said.Split('\n').Where(l => l.StartsWith("WPCK")).ToArray();
            Assert.Equal(2, picks.Length);
            Assert.Contains("surface type 13, mapping 1, Top Reservoir", picks[0]);
            Assert.Contains(" Top H: pk1 at MD 12.5", picks[0]);
            Assert.Contains(" F1: pk1 at MD 12.5", picks[1]);
            Assert.Contains("WELL w1 Well A", said);
            Assert.Contains("WTRJ w1 Well A: 3 points", said);
        }
    }
}
