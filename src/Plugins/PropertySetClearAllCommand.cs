/*
 * Shared logic for show-all and hide-all commands on fracture patch properties; derived classes
 * pass a flag that picks showing or hiding. CanExecute admits exactly one selected regular or
 * dictionary fracture patch property that the active window can display and whose network belongs
 * to a real model collection. Execute then reads that property's name and collection, walks every
 * fracture network in the collection, and toggles the first property with that name in each
 * network. Exceptions in either method are written to the output window instead of being thrown
 * on.
 */
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Commands;
using Slb.Ocean.Petrel.Contexts;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Basics;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.UI;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TT.Plugins
{
    public abstract class PropertySetClearAllCommand : SimpleCommandHandler
    {
        /// <summary>
        /// True makes Execute show matching properties and false makes it hide them; it is set only
        /// by the constructor.
        /// </summary>
        protected bool set;

        protected PropertySetClearAllCommand(bool set)
        {
            this.set = set;
        }

        public override void Execute(Context context)
        {
            try
            {
                ToggleWindow window = context.GetActiveWindow();
                // Execute relies on CanExecute having confirmed a single selected object, so only
                // objs[0] is read.
                List<object> objs = GetObjectsFromContext<object>(context);
                string name = "";
                ModelCollection coll;
                // Any selection that is not a FracturePatchProperty is treated as a dictionary
                // property, matching the two types CanExecute admits.
                if (objs[0] is FracturePatchProperty)
                {
                    FracturePatchProperty fratureProperty = objs[0] as FracturePatchProperty;
                    name = fratureProperty.Name;
                    coll = fratureProperty.FractureNetwork.ParentModelCollection;
                }
                else
                {
                    DictionaryFracturePatchProperty fractureProperty = objs[0] as DictionaryFracturePatchProperty;
                    name = fractureProperty.Name;
                    coll = fractureProperty.FractureNetwork.ParentModelCollection;

                }

                // Copies the collection's fracture networks into a list so the loop walks a fixed
                // snapshot.
                List<FractureNetwork> fnList = new List<FractureNetwork>(coll.GetFractureNetworkAccess().FractureNetworks);
                foreach (FractureNetwork fn in fnList)
                {
                    // Records whether a regular property matched, so the dictionary properties are
                    // searched only when none did.
                    bool found = false;
                    foreach (FracturePatchProperty prop in fn.Properties)
                    {
                        // Matching is by exact, case-sensitive name, so the selected property and
                        // its namesakes in other networks are all affected.
                        if (prop.Name == name)
                        {
                            if (set)
                            {
                                // Visibility is checked first so objects already in the wanted
                                // state are left untouched.
                                if (!window.IsVisible(prop))
                                {
                                    window.ShowObject(prop);
                                }
                            }
                            else
                            {
                                if (window.IsVisible(prop))
                                {
                                    window.HideObject(prop);
                                }
                            }
                            found = true;
                            // Only the first name match in each network is toggled.
                            break;
                        }
                    }
                    if (found)
                    {
                        continue;
                    }
                    // Example: if network A has a regular property X and network B only a
                    // dictionary property X, selecting either and running the set command shows
                    // both.
                    foreach (DictionaryFracturePatchProperty prop in fn.DictionaryProperties)
                    {
                        if (prop.Name == name)
                        {
                            if (set)
                            {
                                if (!window.IsVisible(prop))
                                {
                                    window.ShowObject(prop);
                                }
                            }
                            else if (window.IsVisible(prop))
                            {
                                window.HideObject(prop);
                            }

                            break;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // The failure is logged as its message followed by its stack trace, and the
                // command ends without rethrowing.
                PetrelLogger.InfoOutputWindow(ex.Message);
                PetrelLogger.InfoOutputWindow(ex.StackTrace);
            }
            finally
            {
                // Resets the mouse cursor whether the loop finished or failed.
                Cursor.Current = Cursors.Default;
            }
        }

        public override bool CanExecute(Context context)
        {
            try
            {
                List<object> objs = GetObjectsFromContext<object>(context);
                // Zero or several selected objects disable the command.
                if (objs.Count != 1)
                {
                    return false;
                }
                if (!(objs[0] is FracturePatchProperty) && !(objs[0] is DictionaryFracturePatchProperty))
                {
                    return false;
                }
                ToggleWindow window = context.GetActiveWindow();
                // No active window, or one that cannot display this object, disables the command.
                if (window == null || !window.CanShowObject(objs[0]))
                {
                    return false;
                }
                if (objs[0] is FracturePatchProperty)
                {
                    FracturePatchProperty fratureProperty = objs[0] as FracturePatchProperty;
                    // A property with no network, or whose network's collection is the null
                    // object, would leave Execute no collection to search.
                    if (null == fratureProperty.FractureNetwork ||
                        fratureProperty.FractureNetwork.ParentModelCollection == ModelCollection.NullObject)
                    {
                        return false;
                    }
                }
                else
                {
                    DictionaryFracturePatchProperty fractureProperty = objs[0] as DictionaryFracturePatchProperty;
                    if (null == fractureProperty.FractureNetwork ||
                        fractureProperty.FractureNetwork.ParentModelCollection == ModelCollection.NullObject)
                    {
                        return false;
                    }
                }
                
                return true;
            }
            catch (Exception ex)
            {
                PetrelLogger.InfoOutputWindow(ex.Message);
                PetrelLogger.InfoOutputWindow(ex.StackTrace);
                // Any exception while checking disables the command after it is logged.
                return false;
            }
        }

        /// <summary>
        /// Collects the context's selected objects of type T into a new list.
        /// </summary>
        private List<T> GetObjectsFromContext<T>(Context ctx) where T : class
        {
            List<T> objects = new List<T>(ctx.GetSelectedObjects<T>());
            return objects;
        }
    }
}
