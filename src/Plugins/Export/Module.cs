using System;
using Slb.Ocean;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;


using System.ComponentModel;



namespace TT.Plugins.Export {
  /// <summary>
  /// Petrel reads the module's name, description, icon resource and link from the type named in
  /// this attribute, not from the module class itself.
  /// </summary>
  [ModuleAppearance(typeof(ExportProtoAppearance))]
  public class Module : IModule, IDisposable {
    #region IModule Members

    public void Initialize() {
    }

    public void Integrate() {
      PetrelSystem.ProcessDiagram.Add(new ExportProcess("Export to TrapTester"), "Plug-ins");

      DataManager.WorkspaceOpened += new EventHandler(WorkspaceOpened);
      DataManager.WorkspaceClosing += new CancelEventHandler(WorkspaceClosing);
    }

    /// <summary>
    /// Integrate the user interface in the Presentation step.
    /// </summary>
    public void IntegratePresentation() {
    }

    public void Disintegrate() {
      // Removing the handlers stops saving and loading once the module is disintegrated; a new
      // delegate over the same method still removes the earlier subscription.
      DataManager.WorkspaceOpened -= new EventHandler(WorkspaceOpened);
      DataManager.WorkspaceClosing -= new CancelEventHandler(WorkspaceClosing);
    }

    #endregion
    private void WorkspaceOpened(object sender, EventArgs e) {
      // Mappings load before settings, and the closing handler saves them in the same order.
      Util.DroidMapper.Instance.Load();
      Util.Settings.Instance.Load();
    }

    /// <summary>
    /// Saving runs before the workspace closes, while its data can still be reached; the cancel
    /// flag is left untouched, so closing always goes ahead.
    /// </summary>
    private void WorkspaceClosing(object sender, CancelEventArgs e) {
      Util.DroidMapper.Instance.Save();
      Util.Settings.Instance.Save();
    }

    #region IDisposable Members

    public void Dispose() {
    }

    #endregion
  }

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
