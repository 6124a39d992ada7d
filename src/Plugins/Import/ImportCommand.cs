/*
 * Opens the import window when the command runs. A new modeless window hosting an ImportForm is
 * built only when none is open, and any open export window is disposed first. Failures are written
 * to the output window.
 */
using System;
using Slb.Ocean.Petrel.Contexts;
using Slb.Ocean.Petrel;
using TT.Plugins.Import;

namespace TT.Plugins.Import
{
	
	public class ImportCommand : ImpExpCommand
	{
		
		public static String ID = "TT.Plugins.Import.ImportCommand";
		
		public override void  Execute(Context context)
		{
			try
			{
				// Runs only when no usable import window exists, so running the command again
				// while one is open does not stack windows.
				if (impForm == null || impForm.IsDisposed)
				{
					if (expForm != null && !expForm.IsDisposed)
						expForm.Dispose();
					
					impForm = new System.Windows.Forms.Form();
					impForm.Text = "Import from T7";
                    impForm.Icon = System.Drawing.Icon.FromHandle(Resources.tt_icon.GetHicon());
					ImportForm form = new ImportForm();
					impForm.Controls.Add(form);
					impForm.ClientSize = form.Size;
					impForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
					form.Dock = System.Windows.Forms.DockStyle.Fill;
					
					// ShowModeless returns at once, so Execute ends while the window stays open.
					PetrelSystem.ShowModeless(impForm);
				}
			}
			catch (System.Exception e)
			{
				PetrelLogger.InfoOutputWindow(e.Message + e.StackTrace);
			}
		}
	}
}
