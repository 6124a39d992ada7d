/*
 * Holds one well path for a run object: the 3D point array and the per-window display styles go in
 * a separate bulk record, while the parent run, the type code and the range stay on the object
 * itself. CreateWellPath builds the object against the current data source and adds it to the run.
 * The copy constructor, Copy and Overwrite all deep-clone the bulk record, so copies never share
 * point arrays or style objects. Every mutator marks both the bulk reference and the data source
 * dirty so that both get saved. GetStyle creates a style for each new window on demand, seeded
 * from the window used most recently.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Basics;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.Data;
using Slb.Ocean.Petrel.Data.Persistence;
using Slb.Ocean.Petrel.DomainObjectExtensions;
using Slb.Ocean.Petrel.UI;

using TT.Plugins.Properties;
using TT.Util;

namespace TT.CDO
{
	[Archivable(Version = 1, FromRelease = "2015.1")]
	public class EdWellPathDomainObject : AbstractDMFolderObject, ISyncable, ICopyable, IPropertyComparable

	{
		[Archived]
		private EdRunDomainObject parent;
		[Archived]
		private short type;
		[Archived]
		private RepositoryReference<BulkData> bulkData;

		public EdWellPathDomainObject(StructuredArchiveDataSource ds, EdRunDomainObject parent, string name, short type, Point3[] path, XYZRange range) : base (ds, name, Color.Black)
		{
			this.parent = parent;
			this.type	= type;
			// The bulk record is keyed by this object's Droid, which the base constructor has
			// already set before this body runs.
			bulkData	= new RepositoryReference<BulkData>(Droid, "BulkData", new BulkData(path));
			this.range	= range;
		}
		
		public EdWellPathDomainObject(StructuredArchiveDataSource ds, EdRunDomainObject parent, EdWellPathDomainObject copy, bool keepDroid) : base(ds, copy, keepDroid)
		{
			this.parent	= parent;
			this.type	= copy.type;
			// The bulk record and the range are cloned so that editing the copy leaves the source
			// untouched.
			bulkData	= new RepositoryReference<BulkData>(Droid, "BulkData", copy.bulkData.GetReference().Clone() as BulkData);
			this.range	= copy.Range.Clone() as XYZRange;
			
			// The name gets a prefix only when a new identity is made inside the same run, which
			// keeps two siblings from sharing a name; a copy into another run keeps the plain
			// name.
			if (!keepDroid && parent.Droid == copy.Parent.Droid)
				this.name = "Copy of " + this.name;
		}

		public override string TypeName
		{
			// Type code 55 reads as a deformation path; any other value reads as pre-deformation.
			get { return "T7 FaultED " + (type == 55 ? "deformation well-path" : "pre-deformation well-path"); }
		}
		
		public override Bitmap GetImage(Color imageColor)
		{
			return Resources.eddw;
		}
		
		public EdRunDomainObject Parent
		{
			get { return parent; }
		}

		public override object GetParent()
		{
			return parent;
		}

		public short Type
		{
			get { return type; }
		}

		public Point3[] Path
		{
			get { return bulkData.GetReference().Path; }
			set
			{
				// Both dirty flags are set because the points live in the bulk record, not the
				// main record.
				bulkData.GetReference().Path = value;
				bulkData.IsDirty = true;
				sarDs.IsDirty = true;
			}
		}


		public void SetStyle(EdWellPathStyle style, Window3D window)
		{
			// A null window clears every per-window style and the most-recent window, so the next
			// GetStyle call for any window starts from a default style.
			if (window == null)
			{
				bulkData.GetReference().WindowStyles = new Dictionary<string, EdWellPathStyle>();
				bulkData.GetReference().MRUWindowDroid = null;
			 }
			else
			{
				bulkData.GetReference().WindowStyles[window.Droid.ToString()] = style;
			}
			bulkData.IsDirty = true;
			sarDs.IsDirty = true;
		}

		/// <summary>
		/// A null window gets a new default style that is not stored. An unseen window gets a clone
		/// of the most-recent window's style, or a default if there is none, and becomes the
		/// most-recent window. For example, window A is seen first and gets a default; window B
		/// then gets a copy of A's style. A known window gets its stored instance back, so changes
		/// to it apply in place.
		/// </summary>
		public EdWellPathStyle GetStyle(Window3D window)
		{
			EdWellPathStyle style;
			if (window == null)
				style = new EdWellPathStyle();
			else
			{
				var windowStyles = bulkData.GetReference().WindowStyles;
				var wDroid = window.Droid.ToString();
				if (!windowStyles.ContainsKey(wDroid))
				{
					string mruDroid	= bulkData.GetReference().MRUWindowDroid;
					style			= mruDroid != null ? windowStyles[mruDroid].Clone() as EdWellPathStyle : new EdWellPathStyle();
					windowStyles.Add(wDroid, style);
					bulkData.GetReference().MRUWindowDroid = wDroid;
				}
				else
					style = windowStyles[wDroid];
			}
			return style;
		}

		/// <summary>
		/// The data source comes from the current DataSourceManager, and the new path is added to
		/// the given run before it is returned.
		/// </summary>
		public static EdWellPathDomainObject CreateWellPath(EdRunDomainObject edmr, string name, short type, Point3[] path, XYZRange range)
		{
			var DS = CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager);
			var wp = new EdWellPathDomainObject(DS, edmr, name, type, path, range);
			edmr.Add(wp);
			return wp;
		}

		#region ISyncable Members

		/// <summary>
		/// This takes everything except the parent from the source. The bulk record is rebuilt as a
		/// clone under this object's own Droid.
		/// </summary>
		public void Overwrite(object source, OverwriteContext context)
		{
			EdWellPathDomainObject edwpdo	= source as EdWellPathDomainObject;
			name							= edwpdo.Name;
			color							= edwpdo.Color;
			type							= edwpdo.Type;
			bulkData						= new RepositoryReference<BulkData>(Droid, "BulkData", edwpdo.bulkData.GetReference().Clone() as BulkData);
			range							= edwpdo.Range.Clone() as XYZRange;
			lastUpdate						= edwpdo.LastUpdate;
			lastUser						= edwpdo.LastUser;
		}

		public object CreateSnapshot()
		{
			return null;
		}

		#endregion

		#region ICopyable Members

		/// <summary>
		/// This returns null unless the target is a run. Display methods are copied with element
		/// copying switched off, follow the context's identity choice, and are attached to the new
		/// path.
		/// </summary>
		public object Copy(CopyContext context)
		{
			EdWellPathDomainObject ewpdo = null;

			if (context.TargetCollection is EdRunDomainObject)
			{
				var TDS = CustomDataSourceFactory.Instance.Get(context.TargetDataManager);
				ewpdo	= new EdWellPathDomainObject(TDS, context.TargetCollection as EdRunDomainObject, this, context.KeepIdentity);

				if (!context.IgnoreElements)
				{
					foreach (AbstractDMDomainObject dm in DisplayMethods)
					{
						CopyContext dmContext = new CopyContext(context.SourceDataManager, context.TargetDataManager,
																context.SourceProjectInfo, context.TargetProjectInfo,
																context.SourceCoordinateReferenceSystem, context.TargetCoordinateReferenceSystem, context.CoordinateOperation,
																CopyContext.Elements.Ignore,
																context.KeepIdentity ? CopyContext.Identity.Keep : CopyContext.Identity.Overwrite,
																ewpdo, dm);
						ISyncable syncable		= dm as ISyncable;
						var	xpe					= syncable.Copy(dmContext) as AbstractDMDomainObject;
						if (xpe != null) ewpdo.AddDisplayMethod(xpe);
					}
				}
			}
			return ewpdo;
		}

		#endregion

		#region BulkData
		[Archivable(Version = 1, FromRelease = "2015.1")]
		class BulkData : ICloneable
		{
			[Archived(Surrogate = typeof(Point3ArraySurrogate))]
			public Point3[] Path { get; set; }
			[Archived]
			public Dictionary<string, EdWellPathStyle> WindowStyles { get; set; }
			[Archived]
			public string MRUWindowDroid { get; set; }
			
			public BulkData(Point3[] path)
			{
				Path			= path;
				WindowStyles	= new Dictionary<string, EdWellPathStyle>();
			}
			
			/// <summary>
			/// This deep-copies the points and each style but keeps the most-recent window key as
			/// it is.
			/// </summary>
			public BulkData(BulkData orig)
			{
				Path			= ClonePoints(orig.Path);
				MRUWindowDroid	= orig.MRUWindowDroid;
				WindowStyles	= CloneWindowStyles(orig.WindowStyles);
			}
			
			public object Clone()
			{
				return new BulkData(this);
			}
			
			/// <summary>
			/// A new Point3 is built for each element, so the clone shares no point instances with
			/// the original.
			/// </summary>
			private Point3[] ClonePoints(Point3[] orig)
			{
				Point3[] copy	= new Point3[orig.Length];
				for (int i = 0; i < orig.Length; i++)
					copy[i]		= new Point3(orig[i]);
				return copy;
			}
			
			private Dictionary<string, EdWellPathStyle> CloneWindowStyles(Dictionary<string, EdWellPathStyle> inStyles)
			{
				var outStyles	= new Dictionary<string, EdWellPathStyle>();
				foreach (var droid in inStyles.Keys)
					outStyles.Add(droid, inStyles[droid].Clone() as EdWellPathStyle);
				return outStyles;
			}
		}
		#endregion
	}
}
