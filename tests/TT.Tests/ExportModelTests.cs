/*
 * Tests of the export window's model page. The constructor fills the project with a pillar grid,
 * its porosity and pillar fault, a fracture network, a framework-modeling framework and a
 * structural-geology framework. Each test opens the window and checks tree nodes by their domain
 * objects. It then asserts on the text the peer receives, on the command order of a file export,
 * on the page's attribute tabs and mapping combos, and on the choices restored when the window
 * opens again. Ids are matched with [^ ]+. Where a later line must repeat the same id, it is
 * captured and referred to with \1.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.FrameworkModeling;
using Slb.Ocean.Petrel.DomainObject.PillarGrid;
using Slb.Ocean.Petrel.DomainObject.StructuralGeology;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Units;
using TT.Plugins.Export.Tree;
using TT.Plugins.Export.Wizard;
using TT.Util;
using Xunit;
using static TT.Tests.UiHelpers;
using StructuralFramework = Slb.Ocean.Petrel.DomainObject.StructuralGeology.StructuralFramework;

namespace TT.Tests
{
    public class ExportModelTests : ProjectTest
    {
        /// <summary>
        /// Kept so tests can check these objects' nodes by tag and add further properties to the
        /// same grid.
        /// </summary>
        private readonly Grid grid;
        private readonly Property porosity;

        /// <summary>
        /// The first two vertices lie at z and the third at z - 10. Triangle(-600), for example, is
        /// exported as depths 600, 600 and 610.
        /// </summary>
        private static IndexedTriangleMesh Triangle(double z)
        {
            return new IndexedTriangleMesh(new[] { new IndexedTriangle(0, 1, 2) }, new[] { new Point3(0, 0, z), new Point3(10, 0, z), new Point3(0, 10, z - 10) }, null);
        }

        /// <summary>
        /// A model folder with a 2 x 1 x 1 grid from 1000 to 1100 m, a porosity and a fault along
        /// its middle pillars, and a fracture network of one patch; a framework with a fault and a
        /// horizon model; a structural framework with a final fault, a horizon and an initial fault.
        /// </summary>
        public ExportModelTests()
        {
            ModelCollection models = PetrelProject.PrimaryProject.CreateModelCollection("Models");
            // A 2 x 1 x 1 grid has 3 x 2 pillars.
            grid = PillarGridRoot.Get(PetrelProject.PrimaryProject).CreateGrid(models, "Grid", null, new Index3(2, 1, 1), new Angle(0));
            foreach (Pillar pillar in grid.Pillars)
            {
                // Each pillar stands at (I * 10, J * 10), giving x from 0 to 20 and y from 0 to 10
                // between -1000 and -1100. This yields the expected "extents 0 0 1000 20 10 1100"
                // and the pillar list starting 0 0 1000 0 0 1100.
                pillar.SetControlPoints(new[] { new Point3(pillar.PillarIndex.I * 10, pillar.PillarIndex.J * 10, -1000), new Point3(pillar.PillarIndex.I * 10, pillar.PillarIndex.J * 10, -1100) });
                pillar.SetNodes(new[] { -1000.0, -1100.0 });
            }
            // The fault runs along pillars (1,0) and (1,1), the middle column between the two
            // cells.
            grid.FaultCollection.AddPillarFault("Fault", new[] { new Index2(1, 0), new Index2(1, 1) });
            porosity = grid.PropertyCollection.CreateProperty(new Template("Porosity", UnitCatalog.Dimensionless));
            // The two cell values come out, in cell order, as "2 values 0.1 0.2".
            porosity[new Index3(0, 0, 0)] = 0.1f;
            porosity[new Index3(1, 0, 0)] = 0.2f;
            models.CreateFractureNetwork("Fractures", Domain.ELEVATION_DEPTH).CreateFracturePatch(Triangle(-500));

            Slb.Ocean.Petrel.DomainObject.FrameworkModeling.StructuralFramework framework = FrameworkModelingRoot.GetInstance().StructuralFrameworkCollectionRoot.CreateStructuralFramework("Framework", Domain.ELEVATION_DEPTH);
            framework.CreateFaultModel("Fault model", Triangle(-600));
            framework.CreateHorizonModel("Horizon model", Triangle(-700));
            StructuralFramework sg = StructuralGeologyRoot.Get(PetrelProject.PrimaryProject).CreateStructuralFramework("SG", Domain.ELEVATION_DEPTH);
            StructuralModel model = sg.CreateStructuralModel("Model");
            model.FinalFaultCollection.CreateFinalFault("Final fault", Triangle(-800));
            model.HorizonCollection.CreateHorizon("SG horizon", Triangle(-900));
            sg.CreateFaultFramework("Fault framework").CreateInitialFault("Initial fault", Triangle(-950));
        }

        private static Form Open(out Control page)
        {
            Form window = ExportWizardTests.Open();
            page = FindOf<ModelWizPage>(window);
            return window;
        }

        private static void Check(Control page, object tag, bool check = true)
        {
            ExportSeismicTests.Node(page.Controls.OfType<DomTreeView>().Single(), tag).Checked = check;
        }

        [Fact]
        public void GridsFracturesFrameworkAndStructuralModelsGoWithTheirGeometry()
        {
            Control page;
            Form window = Open(out page);
            page.Controls.OfType<DomTreeView>().Single().Nodes[0].Checked = true;
            // Porosity is checked by its own node after the root node is checked; the page's
            // container is then expected to read "Models [7]".
            Check(page, porosity);
            Assert.Equal("Models [7]", page.Parent.Text);
            string said = ExportWizardTests.ExportToPeer(window);
            Assert.Matches("RCPG [^ ]+ Grid: 2 x 1 x 1, flipped 0 0, extents 0 0 1000 20 10 1100, extract faults 0\r?\n  pillars 0 0 1000 0 0 1100 10 0 1000 10 0 1100 20 0 1000 ", said);
            Assert.Contains("  layer 0: active 11, 2 cells, corners 0 0 1000 10 0 1000 0 10 1000 10 10 1000 0 0 1100 10 0 1100 0 10 1100 10 10 1100 10 0 1000 ", said);
            Assert.Matches("ATTRIBS [^ ]+ Grid: Porosity, 2 values 0.1 0.2", said);
            // With the default fault choice, the grid's pillar fault is not sent as RFLT, and the
            // RCPG line reads "extract faults 0".
            Assert.DoesNotContain("RFLT", said);
            Assert.Matches("LIST [^ ]+ Models, type 71.*\r?\nFNWK [^ ]+ Fractures, .*, list [^ ]+ Models\r?\nFNSF [^ ]+ Fractures, mask 2\r?\n  mesh of 3 vertices, XY 0 0 10 0 0 10, depth/time 500 NaN 500 NaN 510 NaN, 1 triangles 0 1 2", said);
            // The captured id ties the FPLN, SPTS and STRI lines of one fault model together, so
            // the test fails if they carry different ids.
            Assert.Matches("FPLN ([^ ]+) Fault model, .* Framework\r?\nSPTS \\1 Fault model, type 18, .*, mask 2\r?\n  3 points, XY 0 0 10 0 0 10, depth/time 600 NaN 600 NaN 610 NaN\r?\nSTRI \\1 Fault model, type 18", said);
            Assert.Matches("LIST [^ ]+ Framework, type 13.*\r?\nHRZN ([^ ]+) Horizon model, .*\r?\nSPTS \\1 Horizon model, type 13", said);
            Assert.Matches("FPLN ([^ ]+) Final fault, .* Model\r?\nSPTS \\1 [\\s\\S]*?STRI \\1 Final fault, type 18", said);
            Assert.Matches("HRZN ([^ ]+) SG horizon, .* Model\r?\nSPTS \\1 .*\r?\n  3 points, XY 0 0 10 0 0 10, depth/time 900 NaN", said);
            Assert.Matches("LIST [^ ]+ Fault framework, type 18.*\r?\nFPLN ([^ ]+) Initial fault, .*\r?\nSPTS \\1 .*\r?\n.*\r?\nSTRI \\1 Initial fault, type 18, surface type 0, .*, list [^ ]+ Fault framework, scenario , mask 2\r?\n  mesh of 3 vertices, XY 0 0 10 0 0 10, depth/time 950", said);

            Find<RadioButton>(window, "fileRadio").PerformClick();
            Find<ComboBox>(window, "formatCombo").SelectedIndex = 1;
            string file = ExportWizardTests.ExportToFile(window, Path.Combine(Folder, "models.t7"));
            // Only commands starting with R, A, FN or S are kept. The order is grid, attributes,
            // fracture network and its surface, then five SPTS/STRI pairs, as many as the
            // framework and structural-model surfaces made in the constructor.
            Assert.Equal(new[] { "RCPG", "ATTRIBS", "FNWK", "FNSF", "SPTS", "STRI", "SPTS", "STRI", "SPTS", "STRI", "SPTS", "STRI", "SPTS", "STRI" },
                ExportWizardTests.ReadByPeer(file).Split('\n').Select(l => l.Split(' ')[0]).Where(c => c.StartsWith("R") || c.StartsWith("A") || c.StartsWith("FN") || c.StartsWith("S")));
        }

        [Fact]
        public void AliasesNativeIndexingFaultsAndMappingsAreSentAsChosenAndSaved()
        {
            Control page;
            Form window = Open(out page);
            Check(page, grid);
            Check(page, porosity);
            // aliasCheck sends alias names, and PERMX at index 1 maps porosity a second time, so
            // the one property goes as "PORO PERMX". faultCombo index 1 makes the pillar fault go
            // as RFLT.
            Find<CheckBox>(page, "aliasCheck").Checked = true;
            Find<CheckBox>(page, "nativeCheck").Checked = true;
            Find<ComboBox>(page, "faultCombo").SelectedIndex = 1;
            Find<ComboBox>(page, "PERMX").SelectedIndex = 1;
            string said = ExportWizardTests.ExportToPeer(window);
            Assert.Matches("RFLT [^ ]+ Grid: [^ ]+ Fault, type 18, .*\r?\n  1 faces 1 1 1", said);
            Assert.Matches("ATTRIBS [^ ]+ Grid: PORO PERMX, 2 values 0.1 0.2", said);

            Find<CheckBox>(page, "nativeCheck").Checked = false;
            said = ExportWizardTests.ExportToPeer(window);
            Assert.Contains("  1 faces 0 0 1", said);

            // Clearing the PORO mapping leaves only PERMX. faultCombo index 2 folds the fault into
            // the grid as "extract faults 1" with no RFLT line.
            Find<ComboBox>(page, "PORO").SelectedIndex = 0;
            Find<ComboBox>(page, "faultCombo").SelectedIndex = 2;
            said = ExportWizardTests.ExportToPeer(window);
            Assert.Contains("extract faults 1", said);
            Assert.DoesNotContain("RFLT", said);
            Assert.Matches("ATTRIBS [^ ]+ Grid: PERMX, 2 values", said);

            window.Close();
            Control again;
            // A fresh window shows the last alias, native and fault choices, so they were saved
            // when the earlier export ran.
            Open(out again);
            Assert.True(Find<CheckBox>(again, "aliasCheck").Checked);
            Assert.False(Find<CheckBox>(again, "nativeCheck").Checked);
            Assert.Equal(2, Find<ComboBox>(again, "faultCombo").SelectedIndex);
        }

        [Fact]
        public void EachGridWithCheckedPropertiesHasAnAttributeTabWhoseMappingsFollowTheChecks()
        {
            Property permeability = grid.PropertyCollection.CreateProperty(new Template("Permeability", UnitCatalog.Dimensionless));
            Control page;
            Form window = Open(out page);
            TabControl tabs = Find<TabControl>(page, "optionsTab");
            Check(page, porosity);
            Check(page, permeability);
            Assert.Equal(new[] { "Grids", "Grid" }, tabs.TabPages.Cast<TabPage>().Select(t => t.Text));
            // The default mappings when both properties are checked: PORO takes Porosity, the
            // three PERM slots take Permeability and NTG is skipped.
            Assert.Equal(new[] { "Porosity", "Permeability", "Permeability", "Permeability", "(skip)" }, new[] { "PORO", "PERMX", "PERMY", "PERMZ", "NTG" }.Select(a => Find<ComboBox>(page, a).Text));

            // PERMZ is moved to entry 1 while both properties are checked. Once porosity is
            // unchecked, PORO and PERMZ both read "(skip)", so that choice does not survive the
            // uncheck and only Permeability is exported.
            Find<ComboBox>(page, "PERMZ").SelectedIndex = 1;
            Check(page, porosity, false);
            Assert.Equal(new[] { "(skip)", "Permeability", "Permeability", "(skip)" }, new[] { "PORO", "PERMX", "PERMY", "PERMZ" }.Select(a => Find<ComboBox>(page, a).Text));
            string said = ExportWizardTests.ExportToPeer(window);
            Assert.Matches("ATTRIBS [^ ]+ Grid: Permeability, 2 values", said);

            Check(page, permeability, false);
            // With no checked properties left, the grid's tab goes and only "Grids" remains.
            Assert.Equal(new[] { "Grids" }, tabs.TabPages.Cast<TabPage>().Select(t => t.Text));
        }
    }
}
