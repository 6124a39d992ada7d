/*
 * Tests of the export window's interpretation page. Each test builds a peer stream that logs in
 * with a chosen domain and announces the "Interpretation" category. It writes the interpretation
 * with the import tests' helpers and runs the stream through the importer. It then opens the
 * export window with the page's root node checked. The export goes either to the peer, whose text
 * is matched against expected command lines, or to a file, which the peer reads back or a second
 * project reimports. The choices made in the window are read back from Settings.Instance to show
 * they persist.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using TT.Plugins.Export.Tree;
using TT.Plugins.Export.Wizard;
using TT.Plugins.Import;
using TT.Protocol;
using TT.Util;
using Xunit;
using static TT.Tests.UiHelpers;

namespace TT.Tests
{
    public class ExportInterpretationTests : ProjectTest
    {
        /// <summary>Imports the peer's interpretation, then opens the export window with all of it checked.</summary>
        private static Form Checked(string domain, System.Action<PeerStream> interpretation)
        {
            PeerStream p = ExportSeismicTests.Login(domain);
            p.Cmd("CAT").Write("Interpretation");
            interpretation(p);
            ExportSeismicTests.Import(p);
            Form window = ExportWizardTests.Open();
            // The page's tree view is found by type, so Single throws if the page ever holds no
            // tree view or more than one; only the first root node is checked.
            FindOf<InterpWizPage>(window).Controls.OfType<DomTreeView>().Single().Nodes[0].Checked = true;
            return window;
        }

        private static Form FaultChecked()
        {
            // The fault is imported with DOM_DEPTH, which the third test depends on: exported to a
            // file with no conversion model, it gives FPLN but no FSEGS.
            return Checked(DomUtils.DOM_DEPTH, ImportInterpretationTests.Fault);
        }

        [Fact]
        public void FaultsGoWithTheirSticksAndPatchSetsWithTheirTriangles()
        {
            // The patch set is made directly in the project before the window opens, so the
            // checked tree also holds it. Its Z values -100, -100 and -150 come out in the
            // expected PATCH text as depths 100, 100 and 150.
            SeismicRoot.Get(PetrelProject.PrimaryProject).CreateFaultPatchSet("Patches A").AddPatch(new IndexedTriangleMesh(
                new[] { new IndexedTriangle(0, 1, 2) }, new[] { new Point3(0, 0, -100), new Point3(10, 0, -100), new Point3(0, 10, -150) }, null));
            Form window = FaultChecked();
            string said = ExportWizardTests.ExportToPeer(window);
            // Carriage returns are dropped so the expectations joined with "\n" match whatever
            // line ending the export writes.
            said = said.Replace("\r", "");
            Assert.Contains("FSEGS f1 Fault A, mask 2, ABFG 0, clear 0:\n  segment of 2 points, on  type 0 , XY 0 0 0 10, depth/time 100 NaN 200 NaN", said);
            Assert.Contains("PATCH ", said);
            Assert.Contains("#0 Patches A #0, mask 2: Color [A=0, R=0, G=0, B=0], lines 1 Solid\n  mesh of 3 vertices, XY 0 0 10 0 0 10, depth/time 100 NaN 100 NaN 150 NaN, 1 triangles 0 1 2", said);

            Find<RadioButton>(window, "fileRadio").PerformClick();
            Find<ComboBox>(window, "formatCombo").SelectedIndex = 1;
            string file = ExportWizardTests.ExportToFile(window, Path.Combine(Folder, "faults.t7"));
            // Opening a second project before the reimport means the lookup of "f1" can only find
            // the object the file creates.
            PetrelProject.OpenProject(Path.Combine(Folder, "other"));
            using (FileStream read = File.OpenRead(file))
                Assert.Equal(0, new Importer(new DataReader(read), null).Import());
            FaultInterpretation fault = (FaultInterpretation)DroidMapper.Instance.GetFirstDomainObject("f1", typeof(FaultInterpretation));
            Assert.Equal("Fault A", fault.Name);
            Assert.Equal(new[] { -100.0, -200.0 }, fault.GetPolylines().Single().Polyline.Select(x => x.Z));
        }

        [Fact]
        public void HorizonsGoInTimeAndDepthWithAChosenAttribute()
        {
            // The conversion model gives dcModelCombo a second entry, and picking index 1 sends
            // the time horizons with a second value line; the two value lines differ in their
            // columns, 1200/1210 against 1500/1510.
            PetrelProject.PrimaryProject.CreateModelCollection("Velocity").CreateDomainConversionModel("V2000", 2000);
            Form window = Checked(DomUtils.DOM_TIME, ImportInterpretationTests.Horizons);
            Find<ComboBox>(window, "dcModelCombo").SelectedIndex = 1;
            // Checking the "Amplitude" item picks the attribute that then shows up in the HADF
            // line and as "datum Amplitude".
            Find<ListView>(window, "listView").Items.Cast<ListViewItem>().Single(i => i.Text == "Amplitude").Checked = true;
            string said = ExportWizardTests.ExportToPeer(window);
            Assert.Contains("HADF  Amplitude", said);
            Assert.Contains("HRZN h1 Top", said);
            Assert.Contains("HZAZ3D hz1 Top+Survey A, h1 Top, datum , mask 3: survey s1 Survey A", said);
            Assert.Contains("values 100 200 1200 1200 102 203 1210 1210", said);
            Assert.Contains("datum Amplitude", said);
            Assert.Contains("values 100 200 1500 1500 102 203 1510 1510", said);
            Assert.Contains("HZAZ2D hz2 Top+Survey A, h1 Top, datum , mask 3: line l1 No Seismic, 3 traces from 0 0 to 20 0, values 0 1200 1200 2 1220 1220", said);
        }

        [Fact]
        public void TheDataFormatModelAbfgAndClearChoicesRuleTheSticks()
        {
            Form window = FaultChecked();
            // The interpretation control has one NumericUpDown, whose value 3 is reported as ABFG
            // 3; clearCheck gives clear 1. Both are then read back from Settings.
            FindOf<Plugins.Export.Controls.InterpExportControl>(window).Controls.OfType<NumericUpDown>().Single().Value = 3;
            Find<CheckBox>(window, "clearCheck").Checked = true;
            Assert.Contains("FSEGS f1 Fault A, mask 2, ABFG 3, clear 1", ExportWizardTests.ExportToPeer(window));
            Assert.Equal(3, Settings.Instance.InterpWizPage_AssignAbfg);
            Assert.True(Settings.Instance.InterpWizPage_ClearExisting);

            // The same window is switched to a file with the format left unchanged. With no
            // conversion model, the depth fault goes only as FPLN and no FSEGS.
            string file = Path.Combine(Folder, "time.t7");
            Find<RadioButton>(window, "fileRadio").PerformClick();
            ExportWizardTests.ExportToFile(window, file);
            string timeOnly = ExportWizardTests.ReadByPeer(file);
            Assert.Contains("FPLN f1 Fault A", timeOnly);
            Assert.DoesNotContain("FSEGS", timeOnly);

            // The window is closed and a conversion model is added before reopening. ABFG 3 and
            // clear 1 are not set again, so the FSEGS line relies on the saved settings. Picking
            // the model brings FSEGS back into the file, now with mask 1.
            window.Close();
            PetrelProject.PrimaryProject.CreateModelCollection("Velocity").CreateDomainConversionModel("V2000", 2000);
            window = ExportWizardTests.Open();
            FindOf<InterpWizPage>(window).Controls.OfType<DomTreeView>().Single().Nodes[0].Checked = true;
            Find<ComboBox>(window, "dcModelCombo").SelectedIndex = 1;
            ExportWizardTests.ExportToFile(window, file);
            Assert.Contains("FSEGS f1 Fault A, mask 1, ABFG 3, clear 1", ExportWizardTests.ReadByPeer(file));
        }
    }
}
