/*
 * Tests of the export window's shape page. The constructor builds a depth "Shapes" folder holding
 * a regular grid surface, a one-triangle mesh, a point set with a time-template property and a
 * polyline set. It then opens the window with the page's root node checked, so each test starts
 * from that same selection. The tests set the page's type combos, export to the peer or to a file,
 * and compare the commands and the values saved in Settings.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using TT.Plugins.Export.Tree;
using TT.Plugins.Export.Wizard;
using TT.Util;
using Xunit;
using static TT.Tests.UiHelpers;

namespace TT.Tests
{
    public class ExportShapeTests : ProjectTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own window and project
        /// contents from the constructor.
        /// </summary>
        private readonly Form window;
        private readonly Control page;

        /// <summary>
        /// A folder of shapes in depth: a 2 x 2 grid, a mesh of one triangle, two points with a
        /// time attribute and a polyline; the export window opens with them checked.
        /// </summary>
        public ExportShapeTests()
        {
            Collection shapes = PetrelProject.PrimaryProject.CreateCollection("Shapes");
            RegularHeightFieldSurface grid = shapes.CreateRegularHeightFieldSurface("Grid", Domain.ELEVATION_DEPTH, new Point2(0, 0), 10, 10, new Index2(2, 2));
            // All four nodes lie at -100, which gives the expected "100 NaN" four times. The 2 x 2
            // lattice with spacing 10 from the origin gives XY 0 0 0 10 10 0 10 10 and 0
            // triangles.
            grid[0, 0] = grid[0, 1] = grid[1, 0] = grid[1, 1] = -100;
            shapes.CreateTriangleMesh("Mesh", Domain.ELEVATION_DEPTH).IndexedTriangleMeshes = new IIndexedTriangleMesh[]
            {
                new IndexedTriangleMesh(new[] { new IndexedTriangle(0, 1, 2) }, new[] { new Point3(0, 0, -50), new Point3(10, 0, -50), new Point3(0, 10, -60) }, null)
            };
            PointSet points = shapes.CreatePointSet("Points");
            points.Points = new Point3Set(new[] { new Point3(1, 2, -30), new Point3(3, 4, -40) });
            // With timeCombo at index 1, the points' second depth/time column is filled, so point
            // (1, 2, -30) with value -0.03 comes out as "30 30".
            points.CreateProperty(Domain.ELEVATION_TIME.Template).Records = new[] { new PointPropertyRecord(new Point3(1, 2, -30), -0.03), new PointPropertyRecord(new Point3(3, 4, -40), -0.04) };
            shapes.CreatePolylineSet("Lines").Polylines = new IPolyline3[] { new Polyline3(new[] { new Point3(0, 0, -10), new Point3(0, 5, -20) }) };

            window = ExportWizardTests.Open();
            page = FindOf<ShapeWizPage>(window);
            page.Controls.OfType<DomTreeView>().Single().Nodes[0].Checked = true;
        }

        [Fact]
        public void SurfacesAndMeshesGoAsTrianglesPointsWithTheirAttributesAndPolylinesAsSegments()
        {
            Find<ComboBox>(page, "timeCombo").SelectedIndex = 1;
            string said = ExportWizardTests.ExportToPeer(window).Replace("\r", "");
            Assert.Contains("CAT Shape", said);
            Assert.Contains(" Shapes, type 45", said);
            Assert.Contains(" Grid, mask 2: Color [A=0, R=0, G=0, B=0], lines 1 Solid\n  mesh of 4 vertices, XY 0 0 0 10 10 0 10 10, depth/time 100 NaN 100 NaN 100 NaN 100 NaN, 0 triangles", said);
            Assert.Contains(" Mesh, mask 2: Color [A=0, R=0, G=0, B=0], lines 1 Solid\n  mesh of 3 vertices, XY 0 0 10 0 0 10, depth/time 50 NaN 50 NaN 60 NaN, 1 triangles 0 1 2", said);
            Assert.Contains(" Points, mask 3: Color [A=0, R=0, G=0, B=0], points 1 Normal\n  2 points, XY 1 2 3 4, depth/time 30 30 40 40", said);
            Assert.Contains(" Lines, mask 2: Color [A=0, R=0, G=0, B=0], lines 1 Solid\n  segment of 2 points, XY 0 0 0 5, depth/time 10 NaN 20 NaN", said);

            Find<RadioButton>(window, "fileRadio").PerformClick();
            Find<ComboBox>(window, "formatCombo").SelectedIndex = 1;
            string file = ExportWizardTests.ExportToFile(window, Path.Combine(Folder, "shapes.t7"));
            // The filter keeps C-commands other than CAT and CRS: two CTRI for the grid and mesh,
            // then CPTS for the points and CSEGS for the polyline.
            Assert.Equal(new[] { "CTRI", "CTRI", "CPTS", "CSEGS" }, ExportWizardTests.ReadByPeer(file).Split('\n').Select(l => l.Split(' ')[0]).Where(c => c.StartsWith("C") && c != "CAT" && c != "CRS"));
        }

        [Fact]
        public void EachTypeChoiceSendsItsCommandsAndTheChoicesAreSaved()
        {
            // Each combo index changes the command used. Surfaces at 1 go as HRZN. Points at 2 and
            // lines at 1 go as FPLN, and the lines also go as FSEGS, with clear 1 from clearCheck.
            // The indexes are saved as shorts 1, 2 and 1.
            Find<ComboBox>(page, "surfCombo").SelectedIndex = 1;
            Find<ComboBox>(page, "pointsCombo").SelectedIndex = 2;
            Find<ComboBox>(page, "linesCombo").SelectedIndex = 1;
            Find<CheckBox>(page, "clearCheck").Checked = true;
            string said = ExportWizardTests.ExportToPeer(window);
            Assert.Matches("HRZN [^ ]+ Grid", said);
            Assert.Matches("HRZN [^ ]+ Mesh", said);
            Assert.Matches("FPLN [^ ]+ Points", said);
            Assert.Matches("FPLN [^ ]+ Lines", said);
            Assert.Matches("FSEGS [^ ]+ Lines, mask 2, ABFG 0, clear 1", said);
            Assert.Equal(new short[] { 1, 2, 1 }, new[] { Settings.Instance.ShapeWizPage_SurfType, Settings.Instance.ShapeWizPage_PointsType, Settings.Instance.ShapeWizPage_LinesType });
            Assert.True(Settings.Instance.ShapeWizPage_ClearExisting);

            // linesCombo index 2 sends the lines as ABFG and CSEGS instead. A window opened
            // afterwards shows 2, so the last export's choice is the one saved.
            Find<ComboBox>(page, "linesCombo").SelectedIndex = 2;
            said = ExportWizardTests.ExportToPeer(window);
            Assert.Matches("ABFG [^ ]+ Lines", said);
            Assert.Matches("CSEGS [^ ]+ Lines", said);

            window.Close();
            Control again = FindOf<ShapeWizPage>(ExportWizardTests.Open());
            Assert.Equal(2, Find<ComboBox>(again, "linesCombo").SelectedIndex);
            Assert.True(Find<CheckBox>(again, "clearCheck").Checked);
        }
    }
}
