/*
 * Shows, in the active 3D window, every display method that has the same name as the one selected
 * display method, across all trimeshes in the selected one's parent collection. CanExecute enables
 * the command only for exactly one selected display method in a Window3D, which Execute relies on
 * when it reads the first list item and the active window.
 */
using Slb.Ocean.Data;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Contexts;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Units;
using System;
using System.Collections.Generic;

namespace TT.CDO
{
    public class DisplayMethodSetAllCommand : AbstractSimpleCommand
    {
        public static String ID = "TT.CDO.AttribSetAllCommand";

        public override void Execute(Context context)
        {
            try
            {
                List<AbstractDMDomainObject> list = GetObjectsFromContext<AbstractDMDomainObject>(context);

                // Only the first selected item is used. Its trimesh's parent collection sets the
                // scope, and a trimesh with no parent collection makes the command do nothing.
                Collection collection = list[0].Trimesh.GetParentCollection();
                if (collection == null)
                    return;

                ToggleWindow activewindow = context.GetActiveWindow();
                foreach (object o in collection.Extensions)
                {
                    // Collection extensions can hold other kinds of object, and the cast skips
                    // anything that is not a trimesh.
                    TrimeshDomainObject trimesh = o as TrimeshDomainObject;
                    if (trimesh != null)
                    {
                        foreach (AbstractDMDomainObject dm in trimesh.DisplayMethods)
                        {
                            // Matching is by name only. With a display method named X selected,
                            // the display method named X on every sibling trimesh is shown.
                            if (dm.Name.Equals(list[0].Name))
                            {
                                if (!activewindow.IsVisible(dm))
                                    activewindow.ShowObject(dm);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                PetrelLogger.InfoOutputWindow(e.Message);
                PetrelLogger.InfoOutputWindow(e.StackTrace);
            }
        }

        public override bool CanExecute(Context context)
        {
            try
            {
                List<AbstractDMDomainObject> list = GetObjectsFromContext<AbstractDMDomainObject>(context);
                ToggleWindow activewindow = context.GetActiveWindow();

                return list.Count == 1 &&
                       activewindow != null &&
                       activewindow is Window3D;
            }
            catch (Exception e)
            {
                PetrelLogger.InfoOutputWindow(e.Message);
                PetrelLogger.InfoOutputWindow(e.StackTrace);

                return false;
            }
        }
    }
}
