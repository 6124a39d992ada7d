/*
 * Registers a Petrel plug-in module with the host through the Ocean API. Initialize adds a data
 * source factory for the custom objects. Integrate then adds export and import processes to the
 * process diagram, registers 3D rendering, picking, statistics and settings-page services for
 * chosen domain types, creates the commands, and subscribes to workspace events. Disintegrate
 * undoes this registration. The workspace handlers load and save two singletons, and a separate
 * appearance class supplies the module's display metadata.
 */
using System;
using System.Collections.Generic;
using Slb.Ocean;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Commands;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.UI;
using TT.CDO;
using TT.CDO.Command;


using System.ComponentModel;



namespace TT.Plugins.Export {
  [ModuleAppearance(typeof(ExportProtoAppearance))]
  public class Module : IModule, IDisposable {
    #region IModule Members

    private ExportProcess exportProcess = new ExportProcess("Export to TrapTester");
    private Import.ImportProcess importProcess = new Import.ImportProcess("Import from T7");
    /// <summary>
    /// One renderer factory instance serves every rendered type, as both its renderer and its
    /// picking service.
    /// </summary>
    private TT.CDO.Renderer.Custom3DRendererFactory rendererFactory = new TT.CDO.Renderer.Custom3DRendererFactory();
    /// <summary>
    /// Every type here gets renderer, picking and statistics services; the types in settingsTypes
    /// also get a settings dialog page.
    /// </summary>
    private Type[] renderedTypes = { typeof(TrimeshDomainObject), typeof(EdWellPathDomainObject), typeof(AbstractDMDomainObject), typeof(EdVectorFieldDomainObject) };
    private Type[] settingsTypes = { typeof(EdVectorFieldDomainObject), typeof(EdWellPathDomainObject) };
    /// <summary>
    /// Commands are keyed by their own ID, so one key set drives both creation in Integrate and
    /// removal in Disintegrate; a duplicate ID would make this initializer throw when the module is
    /// constructed.
    /// </summary>
    private Dictionary<string, ICommandHandler> commands = new Dictionary<string, ICommandHandler> {
      { TTCommand.ID, new TTCommand() }, { Import.ImportCommand.ID, new Import.ImportCommand() }, { ExportCommand.ID, new ExportCommand() },
      { ShowInViewerCommand.ID, new ShowInViewerCommand() }, { TrimeshConvertCommand.ID, new TrimeshConvertCommand() },
      { DisplayMethodSetAllCommand.ID, new DisplayMethodSetAllCommand() }, { DisplayMethodClearAllCommand.ID, new DisplayMethodClearAllCommand() },
      { PropertySetAllCommand.ID, new PropertySetAllCommand() }, { PropertyClearAllCommand.ID, new PropertyClearAllCommand() } };

    /// <summary>
    /// The custom objects' data source is registered first, before the project loads them.
    /// </summary>
    public void Initialize() {
      PetrelSystem.AddDataSourceFactory(CustomDataSourceFactory.Instance);
    }

    public void Integrate() {
      PetrelSystem.ProcessDiagram.Add(exportProcess, "Plug-ins");
      PetrelSystem.ProcessDiagram.Add(importProcess, "Plug-ins");
      foreach (Type type in renderedTypes) {
        // Each type registers the shared rendererFactory twice, once per interface, while
        // statistics gets a fresh factory per type.
        CoreSystem.Services.AddService(type, typeof(IWindow3DRenderer), rendererFactory);
        CoreSystem.Services.AddService(type, typeof(IWindow3DPicking), rendererFactory);
        CoreSystem.Services.AddService(type, typeof(IStatisticsFactory), new CustomStatisticsFactory());
      }
      foreach (Type type in settingsTypes)
        CoreSystem.Services.AddService(type, typeof(IDialogPageFactory), new TT.CDO.Settings.CustomSettingsFactory());
      foreach (string id in commands.Keys)
        PetrelSystem.CommandManager.CreateCommand(id, commands[id]);

      // New delegate instances are used here and when unsubscribing; removal still matches because
      // delegate equality compares target and method.
      DataManager.WorkspaceOpened += new EventHandler(WorkspaceOpened);
      DataManager.WorkspaceClosing += new CancelEventHandler(WorkspaceClosing);
    }

    /// <summary>
    /// Integrate the user interface in the Presentation step.
    /// </summary>
    public void IntegratePresentation() {
    }

    public void Disintegrate() {
      DataManager.WorkspaceOpened -= new EventHandler(WorkspaceOpened);
      DataManager.WorkspaceClosing -= new CancelEventHandler(WorkspaceClosing);
      PetrelSystem.ProcessDiagram.Remove(exportProcess);
      PetrelSystem.ProcessDiagram.Remove(importProcess);
      foreach (Type type in renderedTypes) {
        CoreSystem.Services.RemoveService(type, typeof(IWindow3DRenderer));
        CoreSystem.Services.RemoveService(type, typeof(IWindow3DPicking));
        CoreSystem.Services.RemoveService(type, typeof(IStatisticsFactory));
      }
      foreach (Type type in settingsTypes)
        CoreSystem.Services.RemoveService(type, typeof(IDialogPageFactory));
      foreach (string id in commands.Keys)
        PetrelSystem.CommandManager.RemoveCommand(id);
      // The data source factory is removed last, mirroring its registration in Initialize before
      // Integrate runs.
      PetrelSystem.RemoveDataSourceFactory(CustomDataSourceFactory.Instance);
    }

    #endregion
    private void WorkspaceOpened(object sender, EventArgs e) {
      // Runs each time a workspace opens, so both singletons reload their state for that
      // workspace.
      TT.Util.DroidMapper.Instance.Load();
      TT.Util.Settings.Instance.Load();
    }

    private void WorkspaceClosing(object sender, CancelEventArgs e) {
      // The cancel argument is left untouched, so saving never stops the workspace from closing.
      TT.Util.DroidMapper.Instance.Save();
      TT.Util.Settings.Instance.Save();
    }

    #region IDisposable Members

    /// <summary>
    /// Holds nothing to release; all unregistration is done in Disintegrate.
    /// </summary>
    public void Dispose() {
    }

    #endregion
  }

  /// <summary>
  /// Attached to Module through the ModuleAppearance attribute; each property returns a fixed
  /// value, and ModuleUri builds a new Uri on every read.
  /// </summary>
  class ExportProtoAppearance : IModuleAppearance {
    #region IModuleAppearance Members

    public string Description {
      get { return "A module provided by Syledor Geoscience Limited\nallowing the transfer of data between Petrel and TrapTester"; }
    }

    public string DisplayName {
      get { return "Syledor Link Module"; }
    }

    public string ImageResourceName {
      get { return "teltanix.tt_icon"; }
    }

    public Uri ModuleUri {
      get { return new Uri("http://www.teltanix.example"); }
    }

    #endregion
  }
}
