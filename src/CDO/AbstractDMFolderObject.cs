/*
 * Base class for an archived folder that keeps its display methods in a list ordered by name at
 * insertion and exposes them as an observable collection. Adding or removing raises
 * EnumerableChanged, marks the data source dirty and subscribes or unsubscribes the child's
 * Deleted event, so a child deleted elsewhere is dropped from the list. Radio lets a child's show
 * or hide leave only that child visible among its siblings in a window. Deleting the folder
 * deletes every child, while disposing only empties the list.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Collections;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel; 
using Slb.Ocean.Petrel.Data.Persistence;
using Slb.Ocean.Petrel.Data;
using System.Windows.Forms;
using System.Runtime.Serialization;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.UI.Behaviors;
using Slb.Ocean.Petrel.Basics;
using Slb.Ocean.Petrel.UI.Controls;
using Slb.Ocean.Petrel.UI.DataTypes;
using Slb.Ocean.Petrel.UI.DragAndDrop;
using Petrel.EarthModel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.Seismic;
using TT.Util;

namespace TT.CDO
{
	[ArchivableAttribute(Version=1, FromRelease = "2015.1")]
	public abstract class AbstractDMFolderObject : AbstractDomainObject, IElementBehavior, IObservableElementCollection 
	{
		[ArchivedAttribute]
		protected List<AbstractDMDomainObject> displayMethods;
		[ArchivedAttribute]
		public XYZRange range;

		/// <summary>
		/// Set only while Radio is hiding a sibling, to stop a nested Radio call.
		/// </summary>
		bool progHide = false;

        public event EventHandler ElementBehaviorChanged;

        public abstract object GetParent();

		public event EventHandler<ElementEnumerableChangeEventArgs> EnumerableChanged;


        public static event WindowToggledHandler WindowToggled;

		public AbstractDMFolderObject(StructuredArchiveDataSource ds, string name, Color color)
			: base(ds, name, color)
		{
            range = new XYZRange();
			displayMethods = new List<AbstractDMDomainObject>();
		}

		/// <summary>
		/// The copy gets a cloned range but starts with no display methods.
		/// </summary>
		public AbstractDMFolderObject(StructuredArchiveDataSource ds, AbstractDMFolderObject copy, bool keepDroid)
            : base(ds, copy.Name, copy.Color, keepDroid ? copy.Droid : null, copy.LastUpdate, copy.LastUser)
		{
            range = copy.Range.Clone() as XYZRange;
			displayMethods = new List<AbstractDMDomainObject>();
		}

        public XYZRange Range
		{
			get
			{
				return range;
			}
			set
			{
                range = value;
				sarDs.IsDirty = true;

			}
		}

		#region IElementBehavior Members

		/// <summary>
		/// No tree actions are offered for the folder itself.
		/// </summary>
		public ElementBehaviors GetBehavior(object domainObj, ElementContext context)
		{
			return ElementBehaviors.None;
		}

		// Hack to support "focus" radio-button style
		public void OnShow(object domainObj, ElementContext context)
		{
			if (WindowToggled != null)
			{
				WindowToggled(domainObj, new WindowToggledEvent(context.Window, true));
			}
		}
		public void OnHide(object domainObj, ElementContext context)
		{
			if (WindowToggled != null)
			{
				WindowToggled(domainObj, new WindowToggledEvent(context.Window, false));
			}
		}
		/// <summary>
		/// Hides each display method other than dm that is visible in window; dm itself is left as
		/// it is.
		/// </summary>
		public void Radio(AbstractDMDomainObject dm, ToggleWindow window)
		{
			// Guard against reentrance
			if (progHide)
			{
				return;
			}
            foreach (AbstractDMDomainObject dmo in displayMethods)
            {
				if (dmo != dm && window.IsVisible(dmo))
				{
					progHide = true;
					window.HideObject(dmo);
					progHide = false;
				}
            }
		}
		#endregion

		#region IEnumerable Members
		public IEnumerator GetEnumerator()
		{
			return displayMethods.GetEnumerator();
		}

		#endregion

		public List<AbstractDMDomainObject> DisplayMethods
		{
			get
			{
				return displayMethods;
			}
		}
		#region IObservableElementCollection Members

		public bool CanAddElement(object element, AddElementContext context)
		{
			return true;
		}

		/// <summary>
		/// Elements that are not AbstractDMDomainObject are ignored, even though CanAddElement
		/// accepts anything.
		/// </summary>
		public void AddElement(object element, AddElementContext context)
		{
			AbstractDMDomainObject dm = element as AbstractDMDomainObject;
			if (dm != null)
			{
				AddDisplayMethod(dm);
			}
		}

		public void AddDisplayMethod(AbstractDMDomainObject dm)
		{
			if (!displayMethods.Contains(dm))
			{
				// Insert in alpha order
				int i;
				// Finds the first entry whose name sorts after the new one; for example, with A
				// and C, adding B stops at index 1 and gives A, B, C. Equal names go after
				// existing ones.
				for (i = 0; i < displayMethods.Count; i++)
				{
					if (displayMethods[i].Name.CompareTo(dm.Name) > 0)
					{
						break;
					}
				}
				if (i < displayMethods.Count)
					displayMethods.Insert(i, dm);
				else
					displayMethods.Add(dm);
				if (EnumerableChanged != null)
					EnumerableChanged(this, ElementEnumerableChangeEventArgs.FromElement(dm, ElementEnumerableChangeAction.Add));
				// Lets the folder drop the child from its list when the child is deleted
				// elsewhere.
				dm.Deleted += new EventHandler(Dm_Deleted);

				sarDs.IsDirty = true;
			}
		}
        
		public bool CanRemoveElement(object element, RemoveElementContext context)
		{
			return true;
		}

		public void RemoveElement(object element, RemoveElementContext context)
		{
			AbstractDMDomainObject dm = element as AbstractDMDomainObject;
			if (dm != null)
			{
				RemoveDisplayMethod(dm, false);
			}
		}

		public void RemoveDisplayMethod(AbstractDMDomainObject dm, bool invokeChildDelete)
		{
			if (displayMethods.Contains(dm))
			{
				displayMethods.Remove(dm);
				// A new delegate still removes the handler, because delegates compare by target
				// and method. It is removed before dm.Delete, so that call does not reenter
				// through Dm_Deleted.
				dm.Deleted -= new EventHandler(Dm_Deleted);
				if (invokeChildDelete)
					dm.Delete();
                sarDs.IsDirty = true;
				if (EnumerableChanged != null)
					EnumerableChanged(this, ElementEnumerableChangeEventArgs.FromElement(dm, ElementEnumerableChangeAction.Delete));
			}
		}
		#endregion
		
		/// <summary>
		/// The name of a TrimeshDisplayMethodDomainObject can change during execution if
		/// it is for "focused" window.  In this case, we need to be able to look
		/// up a DM not by name but by Droid.  We use droid for the serialization/deserialization
		/// so DM's can't rely on the names of the DM's in the arrays being the same.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
        public AbstractDMDomainObject GetDisplayMethodForName(string name)
        {
			// Compares names exactly and returns the first match, or null.
			foreach (AbstractDMDomainObject dm in displayMethods)
				if (dm.Name.Equals(name))
					return dm;
			return null;
        }

        public AbstractDMDomainObject GetDisplayMethodForDroid(Droid droid)
        {
            foreach (AbstractDMDomainObject dm in displayMethods)
                if (dm.Droid.Equals(droid))
                    return dm;
            return null;
        }

		// Returns the first display method visible in the window
		public AbstractDMDomainObject GetCurrentDisplayMethod(ToggleWindow window)
		{
			// Stays null when none is visible. The search follows list order, which is name order
			// at insertion.
			AbstractDMDomainObject data = null;
            foreach (AbstractDMDomainObject dmo in DisplayMethods)
            {
                if (window.IsVisible(dmo))
                {
                    data = dmo as AbstractDMDomainObject;
                    break;
                }
            }
			return data;
		}
		#region EdObjectSource
		public void GetEdObjects(List<IIdentifiable> ret, EdObjectVerify verify)
		{
            // A null verify adds every display method.
            foreach (AbstractDMDomainObject dmo in displayMethods)
			    if (verify == null || verify(dmo))
				    ret.Add(dmo as IIdentifiable);
		}
		#endregion

		void Dm_Deleted(object sender, EventArgs e)
		{
            // Passes false because the child is already being deleted, then reports the folder
            // itself as changed.
            RemoveDisplayMethod(sender as AbstractDMDomainObject, false);
			OnChanged();
		}

		[OnDeserialized]
        protected void OnDeserialized(StreamingContext context)
        {
			// Event subscriptions are not archived fields, so each loaded child's Deleted handler
			// is attached again here.
			foreach (AbstractDMDomainObject dm in displayMethods)
				dm.Deleted += new EventHandler(Dm_Deleted);
		}
		public override void Delete()
		{
			foreach (AbstractDMDomainObject dm in displayMethods)
			{
				// The handler is detached first; otherwise a Deleted raised by the child would
				// call RemoveDisplayMethod and change displayMethods during this foreach.
				dm.Deleted -= new EventHandler(Dm_Deleted);
				dm.Delete();
			}
			base.Delete();
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				// Only empties the list; the children are neither deleted nor disposed here.
				displayMethods.Clear();
			}
			base.Dispose(disposing);
		}

        public delegate void WindowToggledHandler(object sender, WindowToggledEvent ev);
    }
}
