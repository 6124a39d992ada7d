/*
 * Checks how the plug-in module wires into the host: the commands, processes and per-object
 * services it registers and that Disintegrate removes; the menu group that opens the import and
 * export windows; and the saving of droid-to-guid mappings and settings with the project. The
 * module is the static one that ProjectTest loads, so the test that disintegrates it integrates it
 * again before returning.
 */
using System.Linq;
using System.Windows.Forms;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Commands;
using Slb.Ocean.Petrel.Contexts;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.UI;
using TT.CDO;
using TT.Plugins;
using TT.Util;
using Xunit;

namespace TT.Tests
{
    public class ModuleTests : ProjectTest
    {
        /// <summary>
        /// Identifiable whose droid is always "Project/42", so every new instance maps to the same
        /// guid.
        /// </summary>
        private class Identified : IIdentifiable
        {
            public Droid Droid { get { return new Droid("Project/42"); } }
        }

        [Fact]
        public void TheModuleRegistersItsProcessesFactoriesAndCommandsAndDisintegrateRemovesThem()
        {
            string[] ids = { TTCommand.ID, TT.Plugins.Import.ImportCommand.ID, TT.Plugins.Export.ExportCommand.ID, TT.CDO.Command.ShowInViewerCommand.ID,
                TT.CDO.Command.TrimeshConvertCommand.ID, TT.CDO.Command.DisplayMethodSetAllCommand.ID, TT.CDO.Command.DisplayMethodClearAllCommand.ID,
                PropertySetAllCommand.ID, PropertyClearAllCommand.ID };
            // Both sides are ordered, since only the set of IDs matters, not the order of
            // registration.
            Assert.Equal(ids.OrderBy(i => i), PetrelSystem.CommandManager.CommandIds.OrderBy(i => i));
            Assert.Equal(new[] { "Export to T7", "Import from T7" }, PetrelSystem.ProcessDiagram.Processes.Select(p => ((IAppearance)p).Text));
            // A trimesh in a new collection, used only to ask the host which factories serve it.
            TrimeshDomainObject mesh = TrimeshDomainObject.CreateTrimesh(PetrelProject.PrimaryProject.CreateCollection("Shapes"), "m1", "Mesh", System.Drawing.Color.Red, Domain.ELEVATION_DEPTH);
            Assert.IsType<TT.CDO.Renderer.Custom3DRendererFactory>(CoreSystem.GetService<IWindow3DRenderer>(mesh));
            Assert.IsType<TT.CDO.Renderer.Custom3DRendererFactory>(CoreSystem.GetService<IWindow3DPicking>(mesh));
            Assert.IsType<CustomStatisticsFactory>(CoreSystem.GetService<IStatisticsFactory>(mesh));
            // No dialog page factory is registered for trimeshes.
            Assert.Null(CoreSystem.GetService<IDialogPageFactory>(mesh));

            Module.Disintegrate();
            try
            {
                Assert.Empty(PetrelSystem.CommandManager.CommandIds);
                Assert.Empty(PetrelSystem.ProcessDiagram.Processes);
                Assert.Null(CoreSystem.GetService<IWindow3DRenderer>(mesh));
            }
            finally
            {
                // Runs in finally, so the shared module is restored even when an assertion fails
                // and later tests still find its commands.
                Module.Initialize();
                Module.Integrate();
            }
        }

        [Fact]
        public void FromTheMenuImportAndExportOpenTheirWindowsEachClosingTheOther()
        {
            Context context = new Context(new object[0], null);
            // The group's sub-commands list export first, then import.
            GroupCommandHandler group = (GroupCommandHandler)Handler(TTCommand.ID);
            Assert.True(group.CanExecute(context));
            string[] items = group.GetCommands(context).Select(c => c.Id).ToArray();
            Assert.Equal(new[] { TT.Plugins.Export.ExportCommand.ID, TT.Plugins.Import.ImportCommand.ID }, items);

            Handler(items[0]).Execute(context);
            Form export = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Export to T7");
            Handler(items[1]).Execute(context);
            // Opening import disposes the export window, and opening export disposes the import
            // window.
            Assert.True(export.IsDisposed);
            Form import = Application.OpenForms.Cast<Form>().Single(f => f.Text.StartsWith("Import from T7"));
            Handler(items[0]).Execute(context);
            Assert.True(import.IsDisposed);

            // With the project closed, the group is unavailable and the export window is gone.
            PetrelProject.CloseProject();
            Assert.False(group.CanExecute(context));
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Text == "Export to T7");
        }

        [Fact]
        public void MappingsAndSettingsAreSavedWhenTheProjectClosesAndLoadedWhenItOpens()
        {
            // Passing true creates a guid for the droid; the later calls pass false and only look
            // one up, getting null when none is mapped.
            string guid = DroidMapper.Instance.GetGuid(new Identified(), true);
            Settings.Instance.GeneralWizPage_File = "out.t7";

            Reopen();
            Assert.Equal(guid, DroidMapper.Instance.GetGuid(new Identified(), false));
            Assert.Equal("out.t7", Settings.Instance.GeneralWizPage_File);

            // A different project folder loads its own mappings and settings, which are empty.
            PetrelProject.OpenProject(System.IO.Path.Combine(Folder, "other"));
            Assert.Null(DroidMapper.Instance.GetGuid(new Identified(), false));
            Assert.Equal("", Settings.Instance.GeneralWizPage_File);
        }
    }
}
