/*
 * Opens the export wizard in its own modeless window, unless an export window from an earlier run
 * is still open. An open import window, kept in an inherited field next to the export one, is
 * disposed first, so the two never show together. A wait-cursor progress indicator covers the
 * window's construction. Any exception is written to the output window instead of propagating.
 */
using System;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Contexts;
using Slb.Ocean.Petrel.UI;
using System.Windows.Forms;
using Slb.Ocean.Petrel.UI.Visualization3D;
using Slb.Ocean.Petrel.Workflow;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.Seismic;
using Slb.Ocean.Geometry;
using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel.Well;
using Slb.Ocean.Units;

namespace TT.Plugins.Export
{
	public class ExportCommand : ImpExpCommand
	{
		public static string ID = "TT.Plugins.Export.ExportCommand";

		public override void Execute(Context context)
		{
			try {
				if (expForm == null || expForm.IsDisposed) {
					using (IProgress progress = PetrelLogger.NewProgress(0, 1, ProgressType.Default, Cursors.WaitCursor)) {
						progress.SetProgressText("Please wait...");
						if (impForm != null && !impForm.IsDisposed) {
							impForm.Dispose();
						}
						expForm = new Form();
						expForm.Text = "Export to T7";
						expForm.Icon = System.Drawing.Icon.FromHandle(Resources.tt_icon.GetHicon());

						ExportWizard wiz = new ExportWizard();
						expForm.Controls.Add(wiz);
						// The form takes the wizard's size before the wizard is docked to fill it,
						// so the window opens at the wizard's own size.
						expForm.Size = wiz.Size;
						expForm.StartPosition = FormStartPosition.CenterScreen;
						wiz.Dock = DockStyle.Fill;

						PetrelSystem.ShowModeless(expForm);

						progress.ProgressStatus = 1;
					}
				}
			} catch (Exception e) {
				PetrelLogger.InfoOutputWindow(e.Message + e.StackTrace.ToString());
			}
		}
	}
}
