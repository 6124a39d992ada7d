/*
 * Checks the plugin's settings pages and object commands against a fresh Strain scenario, with a
 * 3D window made active so that styles and visibility can be read back per window. The style test
 * finds controls on a generated page by name, edits them, presses the spread buttons and raises
 * Apply, then reads which objects picked up the new style. The command test looks up each handler
 * by its ID and runs it on a Context holding the selected objects. It then checks the camera, the
 * project tree or window visibility.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Contexts;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.UI;
using TT.CDO;
using TT.CDO.Command;
using TT.CDO.Settings;
using TT.Plugins;
using TT.Util;
using Xunit;
using static TT.Tests.UiHelpers;

namespace TT.Tests
{
    public class CdoCommandTests : ProjectTest
    {
        /// <summary>
        /// Built anew in the constructor, so each test method starts from its own scenario, since
        /// xUnit creates one class instance per test.
        /// </summary>
        private readonly CdoTests.Strain s;
        private readonly Window3D window = new Window3D("3D");

        public CdoCommandTests()
        {
            s = new CdoTests.Strain();
            // The window is made active before any test runs, so commands and style pages that act
            // on the active window reach this one.
            PetrelProject.ToggleWindows.Active = window;
        }

        /// <summary>
        /// Copies a vector field into a new run named r2 under the same parent as the Strain run,
        /// using the same folder arguments. Only refIdx can differ, which is what the style spread
        /// keys on in the test below.
        /// </summary>
        private EdVectorFieldDomainObject FieldLike(EdVectorFieldDomainObject field, int refIdx)
        {
            EdFolderDomainObject folder = EdFolderDomainObject.CreateEDFolder(EdRunDomainObject.CreateModelRun(s.Run.Parent, "r2", "Run 2", Color.Black), 53, -1);
            return EdVectorFieldDomainObject.CreateVectorField(folder, field.Name, field.Template, field.VPoints, null, null, field.MagRange, field.Range, refIdx, field.GetStyle(null));
        }

        [Fact]
        public void StylePagesApplyToTheObjectToItsTypeAndReset()
        {
            // The Strain field is created with refIdx 2, so this copy shares its type and the copy
            // with 3 does not.
            EdVectorFieldDomainObject sameType = FieldLike(s.Field, s.Field.refIdx);
            EdVectorFieldDomainObject otherType = FieldLike(s.Field, 3);
            CustomSettingsFactory settings = new CustomSettingsFactory();
            // The settings factory is expected to reject a trimesh, while it offers pages for
            // vector fields and well paths.
            Assert.False(settings.IsMatch(s.Mesh));
            DialogPageCollection pages = new DialogPageCollection();
            settings.CreatePages(s.Field, pages);
            Assert.Equal("Style", pages.Single().Title);
            Control page = pages[0].CreateControl();
            Find<Slb.Ocean.Petrel.UI.Controls.ComboBox>(page, "symbolCombo").SelectedIndex = 2;
            Find<Slb.Ocean.Petrel.UI.Controls.UnitTextBox>(page, "lengthXText").Value = 3;
            // The type button is clicked before Apply, so the edited style is expected to reach
            // every field with refIdx 2 and no others.
            Find<Button>(page, "typeButt").PerformClick();
            pages[0].RaiseApply();

            // Symbol comes from the combo index 2 and ScaleValue from the length box value 3.
            Assert.Equal(2, s.Field.GetStyle(window).Symbol);
            Assert.Equal(3f, s.Field.GetStyle(window).ScaleValue);
            Assert.Equal(2, sameType.GetStyle(window).Symbol);
            Assert.Equal(0, otherType.GetStyle(window).Symbol);
            // The style stored under a null window keeps the Symbol 0 that Strain set, so Apply
            // only touched the style for this window.
            Assert.Equal(0, s.Field.GetStyle(null).Symbol);
            Find<Button>(page, "resetButt").PerformClick();
            // Reset puts the combo back to index 0, the scenario's starting symbol.
            Assert.Equal(0, Find<Slb.Ocean.Petrel.UI.Controls.ComboBox>(page, "symbolCombo").SelectedIndex);

            pages.Clear();
            // A field with refIdx -1 is expected to get a StrainStyleSettingsControl page instead
            // of the vector style page.
            settings.CreatePages(FieldLike(s.Field, -1), pages);
            Assert.IsType<StrainStyleSettingsControl>(pages.Single().CreateControl());

            EdWellPathDomainObject second = EdWellPathDomainObject.CreateWellPath(s.Run, "Path 2", 55, s.WellPath.Path, s.WellPath.Range);
            pages.Clear();
            settings.CreatePages(s.WellPath, pages);
            page = pages.Single().CreateControl();
            Find<CheckBox>(page, "pointsShowCheck").Checked = true;
            // The folder button spreads ShowPoints to the second path in the same run, as the last
            // assertion checks.
            Find<Button>(page, "folderButt").PerformClick();
            pages[0].RaiseApply();
            Assert.True(s.WellPath.GetStyle(window).ShowPoints);
            Assert.True(second.GetStyle(window).ShowPoints);
        }

        [Fact]
        public void ObjectCommandsActOnTheSelection()
        {
            window.ShowObject(s.Field);
            Slb.Ocean.Petrel.Commands.ICommandHandler show = Handler(ShowInViewerCommand.ID);
            Context runSelected = new Context(new object[] { s.Run }, window);
            Assert.True(show.CanExecute(runSelected));
            show.Execute(runSelected);
            // Selecting only the run still shows and frames its contents. The expected Y of 2 is
            // the Y of the field's single point, and its range is collapsed to that point.
            Assert.Equal(2f, window.Camera3D.ViewBox.Min.Y);

            Handler(TrimeshConvertCommand.ID).Execute(new Context(new object[] { s.Mesh }, window));
            // Single asserts that the convert command added exactly one TriangleMesh to the
            // trimesh's collection, keeping the trimesh's name and its three vertices.
            TriangleMesh converted = ((Collection)s.Mesh.Parent).TreeChildren.OfType<TriangleMesh>().Single();
            Assert.Equal("Mesh", converted.Name);
            Assert.Equal(3, converted.IndexedTriangleMeshes[0].Vertices.Length);

            // Set all shows the display method of that name on every trimesh of the folder.
            TrimeshDomainObject other = TrimeshDomainObject.CreateTrimesh(s.Mesh.Parent, "t2", "Mesh 2", Color.Red, Domain.ELEVATION_DEPTH);
            ContinuousDMDomainObject otherDm = new ContinuousDMDomainObject(CustomDataSourceFactory.Instance.Get(Slb.Ocean.Core.DataManager.DataSourceManager), other, "Amplitude", Color.White, 0, "Amplitude");
            other.AddDisplayMethod(otherDm);
            Context dmSelected = new Context(new object[] { s.Continuous }, window);
            Handler(DisplayMethodSetAllCommand.ID).Execute(dmSelected);
            Assert.True(window.IsVisible(s.Continuous) && window.IsVisible(otherDm));
            // The Facies display method has a different name from the selected Amplitude one, so
            // set all leaves it hidden.
            Assert.False(window.IsVisible(s.Dictionary));
            Handler(DisplayMethodClearAllCommand.ID).Execute(dmSelected);
            Assert.False(window.IsVisible(s.Continuous) || window.IsVisible(otherDm));

            ModelCollection models = PetrelProject.PrimaryProject.CreateModelCollection("Fractures");
            Template aperture = PetrelSystem.TemplateService.CreateTemplate("Aperture", Domain.MD.UnitMeasurement);
            FracturePatchProperty first = models.CreateFractureNetwork("N1", Domain.ELEVATION_DEPTH).CreateProperty(aperture);
            // Two networks share the same aperture template, so set all on the first property is
            // expected to show the second as well.
            FracturePatchProperty second = models.CreateFractureNetwork("N2", Domain.ELEVATION_DEPTH).CreateProperty(aperture);
            Context propSelected = new Context(new object[] { first }, window);
            Assert.True(Handler(PropertySetAllCommand.ID).CanExecute(propSelected));
            Handler(PropertySetAllCommand.ID).Execute(propSelected);
            Assert.True(window.IsVisible(first) && window.IsVisible(second));
            Handler(PropertyClearAllCommand.ID).Execute(propSelected);
            Assert.False(window.IsVisible(second));
        }
    }
}
