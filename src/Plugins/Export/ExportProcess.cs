/*
 * Makes the export wizard a workflow process step: a new ExportWizard is created as the step's UI,
 * and the IAppearance members give the step's name and icon. If building the wizard throws, the
 * error is logged and no UI is returned.
 */
using System;
using Slb.Ocean.Petrel.UI;
using System.Windows.Forms;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Workflow;

namespace TT.Plugins.Export
{
	public class ExportProcess : Process, IAppearance
	{
		public ExportProcess(string name):base(name)
		{
		}

		protected override Control CreateUICore()
		{
			try {
				return new ExportWizard();
			} catch (Exception e) {
				PetrelLogger.InfoOutputWindow(e.Message + e.StackTrace.ToString());
				return null;
			}
		}

		#region IAppearance Members

		public event EventHandler<ImageChangedEventArgs> ImageChanged;

		public event EventHandler<TextChangedEventArgs> TextChanged;

		public string Text
		{
			get { return "Export to T7"; }
		}

		public System.Drawing.Bitmap Image
		{
			get { return Resources.tt_icon; }
		}

		#endregion
	}
}
