/*
 * Stores a triangle mesh as an archived domain object whose bulk arrays (points, outline, normals,
 * indexed triangles and ST pairs) sit in a separate repository record. The object's parent is
 * either a project Collection, where it lives among the Extensions, or a run object. The parent is
 * tracked by Droid and, if none is stored, found by searching the project's collections. The
 * domain is kept as a string and exposed through TrimeshDomainInfo, so the domain can be switched
 * between elevation depth and elevation time. Creation, lookup by name, copying and overwriting
 * all work through the shared CustomDataSourceFactory data source. The helper types XYZRange and
 * ST, together with the STs surrogate, support the range and the packed storage of ST pairs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Basics;
using Slb.Ocean.Petrel.Data;
using Slb.Ocean.Petrel.Data.Persistence;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.ColorTables;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Units;

using TT.Util;

namespace TT.CDO
{
	/// <summary>
	/// This adapts the trimesh's domain to the DomainInfo interface. Setting the domain stores it,
	/// calls OnChanged and then raises the domain-changed notification, in that order.
	/// </summary>
	public class TrimeshDomainInfo : DomainInfo
	{
		TrimeshDomainObject trimesh;
		public TrimeshDomainInfo(TrimeshDomainObject trimesh)
				{ this.trimesh = trimesh; }

		public override Domain CurrentDomain
		{
			get { return trimesh.Domain; }
			set
			{
				trimesh.Domain = value;
				trimesh.OnChanged();
				OnCurrentDomainChanged(trimesh);
			}
		}
		public override bool CanChangeCurrentDomain
			{ get { return true; } }

		/// <summary>
		/// Only elevation depth and elevation time are offered as domains.
		/// </summary>
		private static List<Domain> supportedDomains = new List<Domain>()
				{ Domain.ELEVATION_DEPTH, Domain.ELEVATION_TIME };
		public override System.Collections.Generic.IEnumerable<Domain> SupportedDomains
			{ get { return supportedDomains; } }
	}
	
	/// <summary>
	/// These event args carry a toggled window and whether it is being shown.
	/// </summary>
	public class WindowToggledEvent : EventArgs
	{
		public ToggleWindow Window { get; private set; }
		public bool IsShow { get; private set; }

		public WindowToggledEvent(ToggleWindow window, bool isShow)
		{
			Window	= window;
			IsShow	= isShow;
		}
	}

	[Serializable]
	public class XYZRange : ICloneable
	{
		public XYZRange()
				{ }
		/// <summary>
		/// The default constructor leaves X, Y and Z null, so Union and Clone fail until all three
		/// are set.
		/// </summary>
		public XYZRange(double minX, double maxX, double minY, double maxY, double minZ, double maxZ)
		{
			X = new Util.SRange1<double>(minX, maxX);
			Y = new Util.SRange1<double>(minY, maxY);
			Z = new Util.SRange1<double>(minZ, maxZ);
		}
		public Util.SRange1<double> X { get; set; }
		public Util.SRange1<double> Y { get; set; }
		public Util.SRange1<double> Z { get; set; }

		/// <summary>
		/// This takes the per-axis minimum of the mins and maximum of the maxes, so X [0,10] joined
		/// with X [5,20] gives [0,20]. Neither input is changed.
		/// </summary>
		public XYZRange Union(XYZRange inRange)
		{
			XYZRange outRange = new XYZRange();
			outRange.X		= new Util.SRange1<double>(Math.Min(X.Min, inRange.X.Min), Math.Max(X.Max, inRange.X.Max));
			outRange.Y		= new Util.SRange1<double>(Math.Min(Y.Min, inRange.Y.Min), Math.Max(Y.Max, inRange.Y.Max));
			outRange.Z		= new Util.SRange1<double>(Math.Min(Z.Min, inRange.Z.Min), Math.Max(Z.Max, inRange.Z.Max));
			return outRange;
		}

		public object Clone()
		{
			return new XYZRange(X.Min, X.Max, Y.Min, Y.Max, Z.Min, Z.Max);
		}
		
		public override string ToString()
		{
			return X + "," + Y + "," + Z;
		}
	}

	/// <summary>
	/// Holds a pair of floats; a mesh keeps one per entry of its STs array.
	/// </summary>
	[Serializable]
	public class ST
	{
		public float S { get; set; }
		public float T { get; set; }
		public ST(float s, float t)
                { S = s; T = t; }
	}

	[Archivable(Version = 1, FromRelease = "2015.1")]
	public class TrimeshDomainObject : AbstractDMFolderObject, IMovableElement, IDomainSource, IDomainInfoSource, IDisposable, ISyncable, ICopyable, IPropertyComparable
	{
		/// <summary>
		/// This field is optional in the archive, so it can be null after loading; Parent then
		/// looks it up again.
		/// </summary>
		[Archived(IsOptional = true)]
		protected Droid parentDroid;
		[Archived]
		private RepositoryReference<BulkData> bulkData;
		[Archived]
		private string domainName;
		/// <summary>
		/// This field is not archived and is built on first use by the DomainInfo getter.
		/// </summary>
		private DomainInfo domainInfo;

		// Constructor for creation with consistent droid & archived data store
		public TrimeshDomainObject(StructuredArchiveDataSource ds, object parent, string name, Color color, Domain domain) : base(ds, name, color)
		{
			// The parent must implement IIdentifiable; otherwise the cast yields null and reading
			// Droid throws.
			parentDroid	= (parent as IIdentifiable).Droid;
			domainName	= domain.ToString();
			bulkData	= new RepositoryReference<BulkData>(Droid, "BulkData", new BulkData());
		}

		// Constructor for copying
		public TrimeshDomainObject(StructuredArchiveDataSource ds, object parent, TrimeshDomainObject copy, bool keepDroid) : base(ds, copy, keepDroid)
		{
			parentDroid	= (parent as IIdentifiable).Droid;
			domainName	= copy.domainName;
			// The bulk record is deep-cloned so that the copy shares no arrays with the source.
			bulkData	= new RepositoryReference<BulkData>(Droid, "BulkData", copy.bulkData.GetReference().Clone() as BulkData);
			
			IIdentifiable toParent   = parent as IIdentifiable;
			IIdentifiable fromParent = copy.Parent as IIdentifiable;
			// The name gets a prefix only when a new identity is made under the same parent; a
			// missing parent on either side skips the rename.
			if (!keepDroid && toParent != null && fromParent != null && toParent.Droid == fromParent.Droid)
				name = "Copy of " + name;
		}

		public override string TypeName
		{
			get { return "T7 Triangle Mesh"; }
		}

		/// <summary>
		/// When no parent Droid is stored, this searches the primary project's collections for the
		/// one whose Extensions contain this mesh and caches its Droid. The result is whatever the
		/// DataSourceManager resolves for that Droid, or null.
		/// </summary>
		public object Parent
		{
			get
			{
				if (parentDroid == null)
				{
					Collection parentCollection	= FindParentCollection(PetrelProject.PrimaryProject.Collections);
					if (parentCollection != null)
						parentDroid				= parentCollection.Droid;
				}
				
				return parentDroid != null ? DataManager.DataSourceManager.Resolve(parentDroid) : null;
			 }
		}
		
		public override object GetParent()
		{
			return Parent;
		}

		public DomainInfo DomainInfo
		{
			get { return (domainInfo = domainInfo ?? new TrimeshDomainInfo(this)); }
		}

		public Domain Domain
		{
			// The domain is rebuilt from the stored name each time; the setter marks only the main
			// record dirty, since the name is not in the bulk record.
			get { return DomainSystem.GetDomain(domainName); }
			set
			{
				domainName	= value.ToString();
				sarDs.IsDirty = true;
			}
		}

		/// <summary>
		/// Every bulk-array setter replaces the whole array and marks both the bulk reference and
		/// the data source dirty. Changing elements in place through a getter sets neither flag.
		/// </summary>
		public ST[] STs
		{
			get { return bulkData.GetReference().STs; }
			set
			{
				bulkData.GetReference().STs = value;
				bulkData.IsDirty            = true;
				sarDs.IsDirty				= true;
			}
		}

		public Point3[] Points
		{
			get { return bulkData.GetReference().Points; }
			set
			{
				bulkData.GetReference().Points = value;
				bulkData.IsDirty               = true;
				sarDs.IsDirty				   = true;
			}
		}
		
		public Point3[] Outline
		{
			get { return bulkData.GetReference().Outline; }
			set
			{
				bulkData.GetReference().Outline = value;
				bulkData.IsDirty                = true;
				sarDs.IsDirty					= true;
			}
		}

		public Direction3[] Normals
		{
			get { return bulkData.GetReference().Normals; }
			set
			{
				bulkData.GetReference().Normals = value;
				bulkData.IsDirty                = true;
				sarDs.IsDirty					= true;
			}
		}

		public IndexedTriangle[] Triangles
		{
			get { return bulkData.GetReference().Triangles; }
			set
			{
				bulkData.GetReference().Triangles = value;
				bulkData.IsDirty                  = true;
				sarDs.IsDirty					  = true;
			}
		}

		/// <summary>
		/// This checks the root color-table collection first, then each child collection in turn,
		/// and returns the first table with a matching Droid, or null.
		/// </summary>
		private ColorTable GetColorTableByDroid(Droid droid)
		{
			ColorTableRoot colorTableRoot = ColorTableRoot.Get(PetrelProject.PrimaryProject);
			foreach (ColorTable table in colorTableRoot.ColorTableCollection.ColorTables)
			{
				if (table.Droid.Equals(droid))
					return table;
			}
			
			foreach (ColorTableCollection collection in colorTableRoot.ColorTableCollections)
			{
				foreach (ColorTable table in collection.ColorTables)
				{
					if (table.Droid.Equals(droid))
						return table;
				}
			}
			
			return null;
		}

		/// <summary>
		/// A Collection container gets the mesh as an extension; any other container is cast to a
		/// run object, so the container must be one of the two.
		/// </summary>
		public static TrimeshDomainObject CreateTrimesh(object container, string guid, string name, Color color, Domain domain)
		{
			var DS			= CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager);
			var trimesh		= new TrimeshDomainObject(DS, container, name, color, domain);
			if (container is Collection)
				(container as Collection).Extensions.Add(trimesh);
			else							//edit mode run
				(container as EdRunDomainObject).Add(trimesh);
			return trimesh;
		}

		/// <summary>
		/// This returns the first mesh with an exactly matching name, or null. A run object is
		/// scanned element by element; otherwise the container is treated as a Collection and its
		/// Extensions are scanned.
		/// </summary>
		public static TrimeshDomainObject FindTrimeshByName(object container, string name)
		{
			TrimeshDomainObject trimesh = null;

			if (container is EdRunDomainObject)
			{
				EdRunDomainObject edr	= container as EdRunDomainObject;
				foreach (var ext in edr)
				{
					var tdo = ext as TrimeshDomainObject;
					if (tdo != null && tdo.Name == name)
					{
						trimesh = tdo;
						break;
					}
				}
			}
			else
			{
				Collection coll = container as Collection;
				foreach (object obj in coll.Extensions)
				{
					if (obj is TrimeshDomainObject)
					{
						var tdo	= obj as TrimeshDomainObject;
						if (tdo.Name == name)
						{
							trimesh = tdo;
							break;
						}
					}
				}
			}
			return trimesh;
		}
		
		/// <summary>
		/// Only the collections in the given sequence are checked, not their sub-collections; the
		/// first one holding this mesh wins.
		/// </summary>
		private Collection FindParentCollection(IEnumerable<Collection> colls)
		{
			Collection colltn = null;
			foreach (Collection subcoll in colls)
			{
				if (subcoll.Extensions.Contains(this))
				{
					colltn = subcoll;
					break;
				}
			}
			return colltn;
		}
		
		/// <summary>
		/// This draws a 16×16 icon: a silhouette filled in the requested color, then black facet
		/// outlines over it.
		/// </summary>
		public override Bitmap GetImage(Color imageColor)
		{
			Bitmap	bitmap		= new Bitmap(16, 16);
			bitmap.MakeTransparent();
			Graphics graphics	= Graphics.FromImage(bitmap);
			SolidBrush brush	= new SolidBrush(imageColor);
			Pen pen				= new Pen(Color.Black);

			Point[] silhouette		= new Point[] { new Point(8, 1), new Point(0, 9), new Point(0, 10), new Point(4, 14), new Point(12, 14), new Point(15, 11), new Point(15, 8) };
			graphics.FillPolygon(brush, silhouette);
			graphics.DrawPolygon(pen, new Point[] { /*PL*/ new Point(8,1), /*Y*/ new Point(4,5), /*PR*/ new Point(12,5) });
	        graphics.DrawPolygon(pen, new Point[] { /*PL*/ new Point(4,5), /*YL*/ new Point(0,9), /*Y*/ new Point(8,9) });
	        graphics.DrawPolygon(pen, new Point[] { /*PL*/ new Point(4,5), /*PR*/ new Point(12,5), /*Y*/ new Point(8,9) });
	        graphics.DrawPolygon(pen, new Point[] { /*Y*/ new Point(8,9), /*YR*/ new Point(15,9), /*YU*/ new Point(15,8), /*PR*/ new Point(12,5) });
	        graphics.DrawPolygon(pen, new Point[] { /*YL*/ new Point(0,9), /*YLD*/ new Point(0,10), /*PLD*/ new Point(4,14), /*Y*/ new Point(8,10), /*Y*/ new Point(8,9) });
	        graphics.DrawPolygon(pen, new Point[] { /*Y*/ new Point(8,10), /*PLD*/ new Point(4,14), /*PRD*/ new Point(12,14) });
	        graphics.DrawPolygon(pen, new Point[] { /*Y*/ new Point(8,9), /*Y*/ new Point(8,10), /*PRD*/ new Point(12,14), /*YRD*/ new Point(15,11), /*YR*/ new Point(15,9) });
			graphics.Flush();
			
			return bitmap;
		}

		#region IMovableElement Members
		/// <summary>
		/// A move is allowed only when both the old and the new parent are Collections, so meshes
		/// inside run objects cannot be moved.
		/// </summary>
		public bool CanMove(MovingContext context)
		{
			return context.OldParent is Collection && context.NewParent is Collection;
		}

		/// <summary>
		/// The stored parent Droid follows the move so that Parent resolves to the new collection.
		/// </summary>
		public void OnMoving(MovingContext context)
		{
			IIdentifiable parent = context.NewParent as IIdentifiable;
			if (parent != null)
				parentDroid      = parent.Droid;
		}
		#endregion

		#region IDisposable Members
		protected override void Dispose(bool disposing)
		{
			// The bulk reference is released only on the first explicit dispose; the base class
			// still runs every time.
			if (!disposed && disposing)
				bulkData = null;
			base.Dispose(disposing);
		}
		#endregion

		#region ISyncable Members

		public object CreateSnapshot()
		{
			return null;
		}

		/// <summary>
		/// This takes everything except the parent from the source, rebuilding the bulk record as a
		/// clone under this object's own Droid.
		/// </summary>
		public void Overwrite(object source, OverwriteContext context)
		{
			TrimeshDomainObject tdo	= source as TrimeshDomainObject;
			name					= tdo.Name;
			color					= tdo.Color;
			domainName				= tdo.domainName;
			bulkData				= new RepositoryReference<BulkData>(Droid, "BulkData", tdo.bulkData.GetReference().Clone() as BulkData);
			range					= tdo.Range.Clone() as XYZRange;
			lastUpdate				= tdo.LastUpdate;
			lastUser				= tdo.LastUser;
		}

		#endregion

		#region ICopyable Members

		/// <summary>
		/// Copying works for either kind of container and returns null for any other target.
		/// Display methods are copied with element copying switched off and attached to the new
		/// mesh.
		/// </summary>
		public object Copy(CopyContext context)
		{
			TrimeshDomainObject tdo = null;

			if (context.TargetCollection is Collection || context.TargetCollection is EdRunDomainObject)
			{
				var TDS	= CustomDataSourceFactory.Instance.Get(context.TargetDataManager);
				tdo		= new TrimeshDomainObject(TDS, context.TargetCollection, this, context.KeepIdentity);

				if (!context.IgnoreElements)
				{
					foreach (AbstractDMDomainObject dm in DisplayMethods)
					{
						CopyContext dmContext = new CopyContext(context.SourceDataManager, context.TargetDataManager,
																context.SourceProjectInfo, context.TargetProjectInfo,
																context.SourceCoordinateReferenceSystem, context.TargetCoordinateReferenceSystem, context.CoordinateOperation,
																CopyContext.Elements.Ignore,
																context.KeepIdentity ? CopyContext.Identity.Keep : CopyContext.Identity.Overwrite,
																tdo, dm);
						ISyncable syncable		= dm as ISyncable;
						var copied				= ((ICopyable)syncable).Copy(dmContext) as AbstractDMDomainObject;
						if (copied != null) tdo.AddDisplayMethod(copied);
					}
				}
			}
			return tdo;
		}

		#endregion

		#region BulkData
		[Archivable(Version = 1, FromRelease = "2015.1")]
		class BulkData : ICloneable
		{
			/// <summary>
			/// Starting with empty arrays means a newly created mesh never returns null from its
			/// array getters.
			/// </summary>
			public BulkData()
			{
				Points		= new Point3[0];
				Outline		= new Point3[0];
				Normals		= new Direction3[0];
				Triangles	= new IndexedTriangle[0];
				STs			= new ST[0];
			}
			/// <summary>
			/// Every array is copied element by element, so the clone shares no points, normals,
			/// triangles or ST pairs with the original.
			/// </summary>
			public BulkData(BulkData orig)
			{
				Points		= Clone (orig.Points);
				Outline		= Clone (orig.Outline);
				Normals		= Clone (orig.Normals);
				Triangles	= Clone (orig.Triangles);
				STs			= Clone (orig.STs);
			}

			[Archived(Surrogate = typeof(Point3ArraySurrogate))]
			public Point3[] Points { get; set; }
			[Archived(Surrogate = typeof(Point3ArraySurrogate))]
			public Point3[] Outline { get; set; }
			[Archived(Surrogate = typeof(Direction3Surrogate))]
			public Direction3[] Normals { get; set; }
			[Archived(Surrogate = typeof(IndexedTriangleSurrogate))]
			public IndexedTriangle[] Triangles { get; set; }
			[Archived (Surrogate = typeof(STSurrogate))]
			public ST[] STs { get; set; }
				
			public object Clone()
			{
				return new BulkData(this);
			}
			
			private Point3[] Clone(Point3[] orig)
			{
				Point3[] clone	= new Point3[orig.Length];
				for (int i = 0; i < orig.Length; i++)
					clone[i]	= new Point3(orig[i]);
				return clone;
			}
			
			private Direction3[] Clone(Direction3[] orig)
			{
				Direction3[] clone	= new Direction3[orig.Length];
				for (int i = 0; i < orig.Length; i++)
					clone[i]		= new Direction3(orig[i]);
				return clone;
			}
			
			private IndexedTriangle[] Clone(IndexedTriangle[] orig)
			{
				IndexedTriangle[] clone	= new IndexedTriangle[orig.Length];
				for (int i = 0; i < orig.Length; i++)
					clone[i]			= new IndexedTriangle(orig[i].Vertex1, orig[i].Vertex2, orig[i].Vertex3);
				return clone;
			}
			
			private ST[] Clone(ST[] orig)
			{
				ST[] clone = new ST[orig.Length];
				for (int i = 0; i < orig.Length; i++)
					clone[i] = new ST(orig[i].S, orig[i].T);
				return clone;
			}
			
			/// <summary>
			/// On save, the pairs are flattened into one float array: (1,2),(3,4) becomes
			/// [1,2,3,4]. CreateInstance rebuilds Length/2 pairs, reading S then T through
			/// left-to-right argument evaluation.
			/// </summary>
			private class STSurrogate : ArchivableSurrogate<ST[]>
			{
				protected override ST[] Serialize(IStructuredArchive ar, ST[] sts)
				{
					if (ar.IsSaving)
					{
						float[] packed	= new float[sts.Length * 2];
						int i			= 0;
						foreach (var st in sts)
						{
							packed[i++]	= st.S;
							packed[i++]	= st.T;
						}
						ar.SaveReference("STSurrogate", packed);
					}
					// The array is returned unchanged; loading is done by CreateInstance, not
					// here.
					return sts;
				}
				
				protected override ST[] CreateInstance(IStructuredArchive ar)
				{
					float[] packed	= ar.LoadReference<float[]>("STSurrogate");
					ST[] sts		= new ST[(packed.Length/2)];
					int i			= 0;
					for (int il = 0; il < sts.Length; il++)
					{
						sts[il]		= new ST(packed[i++], packed[i++]);
					}
					return sts;
				}
			}
		}
		#endregion
	}
}
