/*
 * Base class for archived display-method objects that hold a color table as a size, an int color
 * array and a transparency flag, and that sit under an AbstractDMFolderObject parent. Setters mark
 * the archive data source dirty. Showing or hiding one in a window asks the parent to hide its
 * other visible display methods there, then raises the static WindowToggled event shared by all
 * instances. Change notices are passed on to the parent, and after loading, a missing parent is
 * taken from the obsolete trimesh field.
 */
using System;
using System.Drawing;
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

namespace TT.CDO
{
	[ArchivableAttribute(Version=1, FromRelease = "2015.1")]
	public abstract class AbstractDMDomainObject : AbstractDomainObject, IElementBehavior
	{
		[ArchivedAttribute]
		protected Droid colorTableDroid = null;

		[ArchivedAttribute]
		protected Size size;
		[ArchivedAttribute]
		protected RepositoryReference<int[]> colors;
		[ArchivedAttribute(IsOptional=true)]
		protected bool transparency;

		/// <summary>
		/// Optional in the archive; when it is absent after loading, OnDeserialized falls back to
		/// the trimesh field.
		/// </summary>
		[ArchivedAttribute(IsOptional = true)]
		protected AbstractDMFolderObject parent = null;

		[Obsolete]
		[ArchivedAttribute]
		protected TrimeshDomainObject trimesh = null;

        public event EventHandler ElementBehaviorChanged;
        public static event WindowToggledHandler WindowToggled;
        public abstract void UpdateColortable(bool force);

		/// <summary>
		/// Copy constructor: keepDroid chooses between reusing the source's Droid and passing null
		/// to the base instead. The color array is cloned, so the two objects never share one
		/// array.
		/// </summary>
		public AbstractDMDomainObject(StructuredArchiveDataSource ds, AbstractDMFolderObject parent, AbstractDMDomainObject copy, bool keepDroid)
            : base(ds, copy.Name, copy.Color, keepDroid ? copy.Droid : null, copy.LastUpdate, copy.LastUser)
		{
            this.parent = parent;
			// Set when the parent is a TrimeshDomainObject and null otherwise, because
			// OnDeserialized uses it as the parent fallback.
			trimesh = parent as TrimeshDomainObject;
			size = new Size(copy.Size.Width, copy.Size.Height);
			colors = new RepositoryReference<int[]>(Droid, "colors", copy.Colors.Clone() as int[]);
			transparency = copy.Transparency;
		}

		public AbstractDMDomainObject(StructuredArchiveDataSource ds, AbstractDMFolderObject parent, string name, Color color)
			: base(ds, name, color)
		{
			this.parent = parent;
			trimesh = parent as TrimeshDomainObject;
			size = new Size(0,0);
			colors = new RepositoryReference<int[]>(Droid, "colors",new int[0]);
			transparency = false;

		}

		public override string TypeName
		{
			get { return "T7 Display Method"; }
		}


		public AbstractDomainObject Parent
		{
			get
			{
				return parent;
			}
		}

		public int[] Colors
		{
			get
			{
				return colors.GetReference();
			}
			set
			{
				// Both the reference and the data source are flagged, so each records that the
				// array changed.
				colors.SetReference(value);
				colors.IsDirty = true;
				sarDs.IsDirty = true;
			}
		}


		public bool Transparency
		{
			get
			{
				return transparency;
			}
			set
			{
				transparency = value;
				sarDs.IsDirty = true;
			}

		}


		public Size Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
				sarDs.IsDirty = true;

			}
		}

		/// <summary>
		/// Draws a 16 by 16 icon: a nine-point outline filled with imageColor and traced in black
		/// on a transparent background.
		/// </summary>
		public override Bitmap GetImage(Color imageColor)
		{
			Bitmap bmp = new Bitmap(16, 16);
			bmp.MakeTransparent();
			Graphics g = Graphics.FromImage(bmp);
			SolidBrush brush = new SolidBrush(imageColor);
			g.FillPolygon(brush, new Point[]{new Point(1,4),
															   new Point(1,14),
															   new Point(14,14),
															   new Point(14,5),
															   new Point(10,9),
															   new Point(10,1),
															   new Point(4,7),
															   new Point(3,7),
															   new Point(3,6)});
			Pen pen = new Pen(Color.Black);
			g.DrawPolygon(pen, new Point[]{new Point(1,4),
															 new Point(1,14),
															 new Point(14,14),
															 new Point(14,5),
															 new Point(10,9),
															 new Point(10,1),
															 new Point(4,7),
															 new Point(3,7),
															 new Point(3,6)});  
			g.Flush();
			return bmp;
		}

		#region IElementBehavior Members

		public ElementBehaviors GetBehavior(object domainObj, ElementContext context)
		{
			return ElementBehaviors.Move | ElementBehaviors.Rename | ElementBehaviors.Remove;
		}

		// Vis hack to support "focus" radio-button style 
		public void OnShow(object domainObj, ElementContext context)
		{
			// Show and hide both call Radio, which hides every other visible display method of the
			// same parent in that window, so after a show only this one remains visible among its
			// siblings there.
			if (parent != null)
			{
				parent.Radio(this, context.Window);
			}
			if (WindowToggled != null)
			{
				// The bool tells subscribers whether the object became visible (true) or hidden
				// (false) in that window.
				WindowToggled(domainObj, new WindowToggledEvent(context.Window, true));
			}
		}
		public void OnHide(object domainObj, ElementContext context)
		{
			if (parent != null)
			{
				parent.Radio(this, context.Window);
			}
			if (WindowToggled != null)
			{
				WindowToggled(domainObj, new WindowToggledEvent(context.Window, false));
			}
		}
		#endregion
		
		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				colors = null;
				parent = null;
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// Forwards the change to the parent, so the parent must be set before this is called.
		/// </summary>
		public override void OnChanged()
		{
			base.OnChanged();
			parent.OnChanged();
		}

		/// <summary>
		/// Runs after loading: when the archive had no parent value, the obsolete trimesh reference
		/// becomes the parent.
		/// </summary>
		[OnDeserialized]
		void OnDeserialized(StreamingContext context)
		{
			if(Parent == null) {
				parent = trimesh;
			}
		}

        public delegate void WindowToggledHandler(object sender, WindowToggledEvent ev);

    }
}
