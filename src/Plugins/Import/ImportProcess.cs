/*
 * Registers the import as a Petrel workflow process whose UI is an ImportForm, shown with a fixed
 * title and icon.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.Workflow;

namespace TT.Plugins.Import
{
/// <summary>
/// ProcessUI
/// </summary>
public class ImportProcess : Process, IAppearance
{
  public ImportProcess(string name) : base(name)
    {
    }

  /// <summary>
  /// Create UI Control for Process
  /// </summary>
  /// <returns>Control object</returns>
  protected override System.Windows.Forms.Control CreateUICore()
  {
    // If building the form throws, the message and stack trace go to Petrel's output window and
    // null is returned in place of a control.
    try
      {
      return new ImportForm();
      }
    catch (Exception e)
      {
      PetrelLogger.InfoOutputWindow(e.Message + e.StackTrace.ToString());

      return null;
      }
  }


  #region IAppearance Members
  public event EventHandler<ImageChangedEventArgs> ImageChanged;
  public event EventHandler<TextChangedEventArgs> TextChanged;
  public string Text
    {
    get { return "Import from T7"; }
    }

  public System.Drawing.Bitmap Image
    {
    get { return Resources.tt_icon; }
    }
  #endregion
}
}
