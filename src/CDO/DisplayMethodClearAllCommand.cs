/*
 * Menu command that hides, in the active window, every visible display method of every trimesh in
 * the same collection as the selected trimesh or display method. CanExecute enables it only for a
 * single selected trimesh or display method in a 3D window, and both methods log any exception's
 * message and stack trace to Petrel's output window instead of letting it escape.
 */
using System;
using System.Windows.Forms;

using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.Configuration;
using Slb.Ocean.Petrel.Contexts;
using Slb.Ocean.Petrel.Commands;
using Slb.Ocean.Petrel.Workflow;

namespace TT.CDO
{
    public class DisplayMethodClearAllCommand : AbstractSimpleCommand
    {
        #region SimpleCommandHandler Members

        public override void Execute(Context context)
        {
            try
            {
                System.Collections.Generic.List<AbstractDMDomainObject> sel = GetObjectsFromContext<AbstractDMDomainObject>(context);
                System.Collections.Generic.List<TrimeshDomainObject> selrep = GetObjectsFromContext<TrimeshDomainObject>(context);

                // A selected display method takes precedence and its trimesh's parent is used;
                // otherwise the first selected trimesh's parent is. After CanExecute has passed,
                // one of the two lists has an entry.
                Collection collection = sel.Count > 0 ? sel[0].Trimesh.GetParentCollection() : selrep[0].GetParentCollection();

                if (collection == null)
                    return;

                ToggleWindow w = context.GetActiveWindow();
                foreach (object d in collection.Extensions)
                {
                    TrimeshDomainObject trimesh = d as TrimeshDomainObject;
                    if (trimesh != null)
                    {
                        foreach (AbstractDMDomainObject attrib in trimesh.DisplayMethods)
                        {
                            // Only objects currently shown are hidden, so already hidden ones are
                            // left untouched.
                            if (w.IsVisible(attrib))
                                w.HideObject(attrib);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PetrelLogger.InfoOutputWindow(ex.Message);
                PetrelLogger.InfoOutputWindow(ex.StackTrace);
            }
        }

        public override bool CanExecute(Context context)
        {
            try
            {
                System.Collections.Generic.List<AbstractDMDomainObject> sel = GetObjectsFromContext<AbstractDMDomainObject>(context);
                System.Collections.Generic.List<TrimeshDomainObject> selrep = GetObjectsFromContext<TrimeshDomainObject>(context);

                ToggleWindow w = context.GetActiveWindow();

                // Either list must hold exactly one object, and the active window must be a 3D
                // window.
                return (sel.Count == 1 || selrep.Count == 1) && w != null && w is Window3D;
            }
            catch (Exception ex)
            {
                PetrelLogger.InfoOutputWindow(ex.Message);
                PetrelLogger.InfoOutputWindow(ex.StackTrace);
                return false;
            }
        }

        #endregion

        public static string ID = "TT.CDO.AttribClearAllCommand";
    }
}
