/*
 * Two commands that show or hide, in the active 3D window, every display method with the same name
 * as the single selected one. They differ only in the flag passed to the shared base: true shows
 * and false hides. Execute finds same-named display methods in one of two ways: through the folder
 * extensions of the collection above the selected item's folder, or by searching the data folder
 * above its run. CanExecute allows only one selected display method in a 3D window.
 */
using System;
using System.Collections.Generic;

using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Contexts;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.UI;

using TT.Util;

namespace TT.CDO.Command
{
	public class DisplayMethodClearAllCommand : DisplayMethodSetClearAllCommand
	{
		public DisplayMethodClearAllCommand() : base(false) { }

		public static string ID = "TT.CDO.AttribClearAllCommand";
	}
	
	public class DisplayMethodSetAllCommand : DisplayMethodSetClearAllCommand
	{
		public DisplayMethodSetAllCommand() : base(true) { }

		public static string ID = "TT.CDO.AttribSetAllCommand";
	}

	public abstract class DisplayMethodSetClearAllCommand : AbstractSimpleCommand
	{
		/// <summary>
		/// True makes Execute show matching display methods that are hidden; false hides matching
		/// ones that are visible.
		/// </summary>
		protected bool set;
		protected DisplayMethodSetClearAllCommand(bool set)
		{
			this.set = set;
		}

		public override void Execute(Context context)
		{
			try
			{
				ToggleWindow win = context.GetActiveWindow();
				List<AbstractDMDomainObject> objs = GetObjectsFromContext<AbstractDMDomainObject>(context);

				// Only the first selected object is used, which CanExecute guarantees is the only
				// one. The type of its folder's parent decides which branch searches for
				// same-named display methods.
				AbstractDMFolderObject folderObj = objs[0].Parent as AbstractDMFolderObject;
				if (folderObj.GetParent() is Collection)
				{
					Collection col = folderObj.GetParent() as Collection;
					// Every folder extension of the collection is scanned, so a same-named display
					// method is toggled in each folder, the selected one's own folder included.
					foreach (var ext in col.Extensions)
					{
						folderObj = ext as AbstractDMFolderObject;
						if (folderObj != null)
						{
							foreach (AbstractDMDomainObject dm in folderObj.DisplayMethods)
							{
								if (dm.Name.Equals(objs[0].Name))
								{
									if (set && !win.IsVisible(dm))
										win.ShowObject(dm);
									else if (!set && win.IsVisible(dm))
										win.HideObject(dm);
								}
							}
						}
					}
				}
				else if (folderObj.GetParent() is EdRunDomainObject)
				{
					// For a run, the search goes up to the folder holding the run, so same-named
					// display methods under sibling runs are toggled too.
					EdFolderDomainObject dataFolder = (folderObj.GetParent() as EdRunDomainObject).Parent;
					List<IIdentifiable> checkObjs = new List<IIdentifiable>();
					// The filter already keeps only objects whose visibility needs to change; the
					// loop below checks again before toggling.
					dataFolder.GetEdObjects(checkObjs,
							(IIdentifiable check) =>
							{
								AbstractDMDomainObject dm = check as AbstractDMDomainObject;
								return dm != null && dm.Name.Equals(objs[0].Name) &&
								((set && !win.IsVisible(dm)) || (!set && win.IsVisible(dm)));
							});

					foreach (IIdentifiable dm in checkObjs)
					{
						if (set && !win.IsVisible(dm))
							win.ShowObject(dm);
						else if (!set && win.IsVisible(dm))
							win.HideObject(dm);
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are written to the output window and do not escape the command.
				PetrelLogger.InfoOutputWindow(ex.Message);
				PetrelLogger.InfoOutputWindow(ex.StackTrace);
			}
		}

		public override bool CanExecute(Context context)
		{
			try
			{
				List<AbstractDMDomainObject> dms = GetObjectsFromContext<AbstractDMDomainObject>(context);
				ToggleWindow win = context.GetActiveWindow();
				// Requires a single display method because Execute reads only the first selection
				// and works through 3D window visibility.
				return dms.Count == 1 && win != null && win is Window3D;
			}
			catch (Exception ex)
			{
				PetrelLogger.InfoOutputWindow(ex.Message);
				PetrelLogger.InfoOutputWindow(ex.StackTrace);
				return false;
			}
		}
	}
}
