/*
 * Defines persistable Petrel domain objects for a plugin: a scenario folder attached as an
 * extension of a model collection, a vector-field attribute that keeps its point lists and display
 * styles in a separately stored bulk record, and a cloneable well-path display style. The scenario
 * and the vector field keep their parent (as a Droid or as a direct reference) plus lazily
 * resolved caches, and implement Copy and Overwrite so they can be duplicated into another
 * collection or data manager. Vector-field setters flag both the bulk reference and the data
 * source as dirty so both parts are saved. Display styles are kept per 3D window, keyed by the
 * window's Droid string, and a window seen for the first time gets a clone of the most recently
 * seeded window's style or of the import style.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Slb.Ocean.Core;
using Slb.Ocean.Data;
using Slb.Ocean.Units;
using Slb.Ocean.Geometry;
using Slb.Ocean.Basics;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Basics;
using Slb.Ocean.Petrel.Data.Persistence;
using Slb.Ocean.Petrel.Data;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.UI;
using TT.Plugins.Properties;
using TT.Util;
using ColorTables = Slb.Ocean.Petrel.DomainObject.ColorTables;

namespace TT.CDO
{
    #region Scenario
    /// <summary>
    /// Fields marked Archived are written by the structured archive data source; the other fields
    /// are runtime state.
    /// </summary>
    [Archivable(Version=1, FromRelease="2015.1")]
    public class EdScenarioDomainObject : AbstractFolderObject, ISyncable, ICopyable, IPropertyComparable
    {
        /// <summary>
        /// The parent is stored as a Droid and resolved on each access through Parent, so it
        /// survives save and reload without holding an object reference.
        /// </summary>
        [Archived]
        protected Droid parentDroid;

        public EdScenarioDomainObject(StructuredArchiveDataSource ds, ModelCollection parent, string name, Color color)
            : base(ds, name, color)
        {
            parentDroid = parent.Droid;
        }

        /// <summary>
        /// Copy constructor; the base copies the shared folder state and keeps the source Droid
        /// only when keepDroid is true.
        /// </summary>
        public EdScenarioDomainObject(StructuredArchiveDataSource ds, ModelCollection parent, EdScenarioDomainObject copy, bool keepDroid)
            : base(ds, copy, keepDroid)
        {
            parentDroid = parent.Droid;
            // The prefix is added only when a new identity is made and the copy lands in the same
            // collection as its source; for example "Base" copied within its own model collection
            // becomes "Copy of Base", while a copy into another collection keeps "Base".
            if (!keepDroid && parent.Droid == copy.Parent.Droid) name = "Copy of " + name;
        }

        public override string TypeName { get { return "T7 FaultED Scenario"; } }
        /// <summary>
        /// Yields null when no parent Droid is stored or when the resolved object is not a
        /// ModelCollection.
        /// </summary>
        public ModelCollection Parent { get { return parentDroid != null ? DataManager.DataSourceManager.Resolve(parentDroid) as ModelCollection : null; } }

        /// <summary>
        /// Paints a 16x16 icon of three offset blocks with vertical lines, in the given color plus
        /// a darker shade for the right-hand edges.
        /// </summary>
        public override Bitmap GetImage(Color imageColor)
        {
            Bitmap bm = new Bitmap(16, 16);
            bm.MakeTransparent();
            Graphics g = Graphics.FromImage(bm);
            // The shade subtracts 60 from each channel and clamps at 0, so (200, 50, 100) becomes
            // (140, 0, 40); its alpha is fully opaque whatever the input's alpha.
            Color sh = Color.FromArgb(imageColor.R > 60 ? imageColor.R - 60 : 0, imageColor.G > 60 ? imageColor.G - 60 : 0, imageColor.B > 60 ? imageColor.B - 60 : 0);
            SolidBrush brush = new SolidBrush(imageColor);
            Pen pen = new Pen(brush);
            SolidBrush shBrush = new SolidBrush(sh);
            Pen shPen = new Pen(shBrush);
            Point[] Fault1 = { new Point(1, 2), new Point(4, 2), new Point(4, 6), new Point(1, 6) };
            g.FillPolygon(brush, Fault1);
            g.DrawLine(pen, new Point(2, 6), new Point(2, 13));
            g.DrawLine(shPen, new Point(4, 2), new Point(4, 5));
            g.DrawLine(shPen, new Point(3, 6), new Point(3, 13));
            g.DrawLine(pen, new Point(7, 2), new Point(7, 7));
            Point[] Fault2 = { new Point(6, 8), new Point(9, 8), new Point(9, 12), new Point(6, 12) };
            g.FillPolygon(brush, Fault2);
            g.DrawLine(pen, new Point(7, 12), new Point(7, 13));
            g.DrawLine(shPen, new Point(8, 2), new Point(8, 7));
            g.DrawLine(shPen, new Point(9, 8), new Point(9, 11));
            g.DrawLine(shPen, new Point(8, 12), new Point(8, 13));
            g.DrawLine(pen, new Point(12, 2), new Point(12, 3));
            Point[] Fault3 = { new Point(11, 4), new Point(14, 4), new Point(14, 8), new Point(11, 8) };
            g.FillPolygon(brush, Fault3);
            g.DrawLine(pen, new Point(12, 8), new Point(12, 13));
            g.DrawLine(shPen, new Point(13, 2), new Point(13, 3));
            g.DrawLine(shPen, new Point(14, 4), new Point(14, 7));
            g.DrawLine(shPen, new Point(13, 8), new Point(13, 13));
            g.Flush();
            return bm;
        }

        /// <summary>
        /// Searches direct children only, not nested folders, and returns the first folder matching
        /// both type and subtype, or null.
        /// </summary>
        public EdFolderDomainObject GetFolder(short type, short subtype)
        {
            foreach (IIdentifiable item in items)
            {
                EdFolderDomainObject folder = item as EdFolderDomainObject;
                if (folder != null && folder.Type == type && folder.Subtype == subtype) return folder;
            }
            return null;
        }

        /// <summary>
        /// Depth-first, pre-order walk: each item is tested (a null verify accepts all), and
        /// folders are searched into even when they fail the test themselves. Results are appended
        /// to the caller's list, which is not cleared first.
        /// </summary>
        public void GetEdObjects(List<IIdentifiable> ret, EdObjectVerify verify)
        {
            foreach (IIdentifiable item in items)
            {
                if (verify == null || verify(item)) ret.Add(item);
                EdFolderDomainObject folder = item as EdFolderDomainObject;
                if (folder != null) folder.GetEdObjects(ret, verify);
            }
        }

        public static EdScenarioDomainObject CreateScenario(ModelCollection coll, string guid, string name, Color color)
        {
            // The object is created in the plugin's custom data source for the current project,
            // then registered as an extension of the collection so it shows up beneath it.
            EdScenarioDomainObject c = new EdScenarioDomainObject(CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager), coll, name, color);
            coll.Extensions.Add(c);
            return c;
        }

        /// <summary>
        /// Compares the exact runtime type, so a parent of a type derived from ModelCollection is
        /// refused.
        /// </summary>
        public override bool CanMove(MovingContext context)
        {
            return context.NewParent.GetType() == typeof(ModelCollection);
        }

        /// <summary>
        /// Parent is resolved from parentDroid, so the stored Droid must follow the move or the
        /// scenario would still point at its old collection.
        /// </summary>
        public override void OnMoving(MovingContext context)
        {
            IIdentifiable ident = context.NewParent as IIdentifiable;
            if (ident != null) parentDroid = ident.Droid;
        }

        /// <summary>
        /// Only name, color and audit fields are taken from the source; child folders stay as they
        /// are.
        /// </summary>
        public void Overwrite(object source, OverwriteContext context)
        {
            EdScenarioDomainObject sc = source as EdScenarioDomainObject;
            name = sc.Name;
            color = sc.Color;
            lastUpdate = sc.LastUpdate;
            lastUser = sc.LastUser;
        }

        public object CreateSnapshot()
        {
            return null;
        }

        /// <summary>
        /// Produces null unless the target is a ModelCollection. When elements are included, each
        /// syncable child is copied with its own context that targets the new scenario, requests
        /// all components, and keeps links only if identity is kept.
        /// </summary>
        public object Copy(CopyContext context)
        {
            EdScenarioDomainObject copy = null;
            if (context.TargetCollection is ModelCollection)
            {
                copy = new EdScenarioDomainObject(CustomDataSourceFactory.Instance.Get(context.TargetDataManager), context.TargetCollection as ModelCollection, this, context.KeepIdentity);
                if (!context.IgnoreElements)
                {
                    foreach (IIdentifiable item in items)
                    {
                        ISyncable content = item as ISyncable;
                        if (content != null)
                        {
                            CopyContext ctx = new CopyContext(context.SourceDataManager, context.TargetDataManager, context.SourceProjectInfo, context.TargetProjectInfo, context.SourceCoordinateReferenceSystem, context.TargetCoordinateReferenceSystem, context.CoordinateOperation, CopyContext.Elements.AllComponents, context.KeepIdentity ? CopyContext.Identity.WithLinks : CopyContext.Identity.NoLinks, copy, content);
                            // Only results that are EdFolderDomainObject instances are attached to
                            // the copy; other copied results are dropped.
                            IIdentifiable newItem = content.Copy(ctx) as EdFolderDomainObject;
                            if (newItem != null) copy.Add(newItem);
                        }
                    }
                }
            }
            return copy;
        }
    }
    #endregion

    #region VECTOR FIELD
    [Archivable(Version = 1, FromRelease = "2015.1")]
    public class EdVectorFieldDomainObject : AbstractDomainObject, IColorTableSource, IColorTableInfoSource, ITemplateInfoSource, ISyncable, ICopyable, IPropertyComparable
    {
        /// <summary>
        /// Held as a direct reference; GetEdRun climbs from it to the run.
        /// </summary>
        [Archived]
        private EdFolderDomainObject parent;
        /// <summary>
        /// The color table is saved by Droid and resolved into colorTable on first access after a
        /// load.
        /// </summary>
        [Archived]
        protected Droid colorTableDroid;
        /// <summary>
        /// Point lists and styles live in a repository record named "BulkData" tied to this
        /// object's Droid, apart from the main archived fields.
        /// </summary>
        [Archived]
        private RepositoryReference<BulkData> bulkData;
        [Archived]
        public XYZRange range;
        [Archived]
        public SRange1<float> magRange;
        [Archived]
        public int refIdx;
        /// <summary>
        /// The template is saved by name only; Template looks it up again after load.
        /// </summary>
        [Archived]
        string templateName;

        /// <summary>
        /// Runtime caches, not archived; each is rebuilt lazily by its property.
        /// </summary>
        Template template;
        ColorTables.ColorTable colorTable;
        ColorTableInfo colorTableInfo;
        TemplateInfo templateInfo;

        public EdVectorFieldDomainObject(StructuredArchiveDataSource ds, EdFolderDomainObject parent, string name, Template temp, List<VectorFieldPoint> vpoints, List<VectorFieldPoint> vpoints2, List<VectorFieldPoint> vpoints3, SRange1<float> magRange, XYZRange range, int refIdx, EdvfAttrStyle style)
            : base(ds, name, style.FixedColor)
        {
            this.parent = parent;
            bulkData = new RepositoryReference<BulkData>(Droid, "BulkData", new BulkData(vpoints, vpoints2, vpoints3, style));
            this.range = range;
            this.magRange = magRange;
            this.refIdx = refIdx;
            colorTable = ColorTables.ColorTableRoot.Get(PetrelProject.PrimaryProject).WellKnownColorTables.Other.GeneralContinuous;
            colorTableDroid = colorTable.Droid;
            this.template = temp;
            this.templateName = temp.Name;
        }

        /// <summary>
        /// Copy constructor: bulk data and range are deep-cloned and the magnitude range is
        /// rebuilt, while the color table and template are shared by reference.
        /// </summary>
        public EdVectorFieldDomainObject(StructuredArchiveDataSource ds, EdFolderDomainObject parent, EdVectorFieldDomainObject copy, bool keepDroid)
            : base(ds, copy.Name, copy.Color, keepDroid ? copy.Droid : null, copy.LastUpdate, copy.LastUser)
        {
            this.parent = parent;
            bulkData = new RepositoryReference<BulkData>(Droid, "BulkData", copy.bulkData.GetReference().Clone() as BulkData);
            range = copy.Range.Clone() as XYZRange;
            magRange = new SRange1<float>(copy.MagRange.Min, copy.magRange.Max);
            refIdx = copy.refIdx;
            colorTable = copy.ColorTable;
            colorTableDroid = copy.colorTableDroid;
            template = copy.Template;
            templateName = template.Name;
            // Same naming rule as the scenario copy: "Copy of" is added only for a new identity
            // within the same parent folder.
            if (!keepDroid && parent.Droid == copy.Parent.Droid) name = "Copy of " + name;
        }

        public EdFolderDomainObject Parent { get { return parent; } }
        /// <summary>
        /// Assigning a new list marks both the bulk reference and the data source dirty so both are
        /// saved; editing the returned list in place sets neither flag.
        /// </summary>
        public List<VectorFieldPoint> VPoints
        {
            get { return bulkData.GetReference().VPoints; }
            set
            {
                bulkData.GetReference().VPoints = value;
                bulkData.IsDirty = true;
                sarDs.IsDirty = true;
            }
        }
        public List<VectorFieldPoint> VPoints2
        {
            get { return bulkData.GetReference().VPoints2; }
            set
            {
                bulkData.GetReference().VPoints2 = value;
                bulkData.IsDirty = true;
                sarDs.IsDirty = true;
            }
        }
        public List<VectorFieldPoint> VPoints3
        {
            get { return bulkData.GetReference().VPoints3; }
            set
            {
                bulkData.GetReference().VPoints3 = value;
                bulkData.IsDirty = true;
                sarDs.IsDirty = true;
            }
        }
        /// <summary>
        /// Range and MagRange live in the main record, so only the data source is marked dirty.
        /// </summary>
        public XYZRange Range 
        {
            get { return range; }
            set
            {
                this.range = value;
                sarDs.IsDirty = true;
            }
        }
        public SRange1<float> MagRange 
        {
            get { return magRange; }
            set
            {
                this.magRange = value;
                sarDs.IsDirty = true;
            }
        }
        /// <summary>
        /// A null window resets styling: the per-window styles and the most-recent window are
        /// cleared and the import style replaced, so every window later seeds from the new import
        /// style. With a window, the given style object is stored for that window's key as is,
        /// without cloning.
        /// </summary>
        public void SetStyle(EdvfAttrStyle style, Window3D window)
        {
            if (window == null)
            {
                bulkData.GetReference().WindowStyles = new Dictionary<string, EdvfAttrStyle>();
                bulkData.GetReference().ImportStyle = style;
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
        /// A null window gets the import style. A window seen for the first time gets a clone of
        /// the most recent window's style, or of the import style if there is none, and becomes the
        /// most recent; for example, window A first gets a clone of the import style, then window B
        /// gets a clone of A's.
        /// </summary>
        public EdvfAttrStyle GetStyle(Window3D window)
        {
            if (window != null)
            {
                Dictionary<string, EdvfAttrStyle> styles = bulkData.GetReference().WindowStyles;
                string winDroid = window.Droid.ToString();
                if (!styles.ContainsKey(winDroid))
                {
                    string mru = bulkData.GetReference().MRUWindowDroid;
                    EdvfAttrStyle newStyle = mru != null ? styles[mru] : bulkData.GetReference().ImportStyle;
                    newStyle = newStyle.Clone() as EdvfAttrStyle;
                    styles.Add(winDroid, newStyle);
                    bulkData.GetReference().MRUWindowDroid = winDroid;
                    return newStyle;
                }

                return styles[winDroid];
            }
            return bulkData.GetReference().ImportStyle;
        }

        /// <summary>
        /// If no template has the stored name, the cache stays null and the lookup is tried again
        /// on the next access.
        /// </summary>
        public Template Template
        {
            get
            {
                if (template == null) template = PetrelSystem.TemplateService.FindTemplateByName(templateName);
                return template;
            }
        }
        public TemplateInfo TemplateInfo
        {
            // Created once from the template, then cached.
            get { return templateInfo ?? (templateInfo = new DefaultTemplateInfo(Template)); }
        }
        public ColorTableInfo ColorTableInfo
        {
            get { return colorTableInfo ?? (colorTableInfo = new CustomColorTableInfo(this)); }
        }
        public ColorTables.ColorTable ColorTable
        {
            // Resolved from the stored Droid on first access after a load; the setter keeps
            // colorTableDroid in step so the choice is saved.
            get { return colorTable ?? (colorTable = DataManager.Resolve(colorTableDroid) as ColorTables.ColorTable); }
            set
            {
                colorTable = value;
                colorTableDroid = colorTable.Droid;
                sarDs.IsDirty = true;
            }
        }
        public override string TypeName { get { return "T7 FaultED Vector Attribute"; } }
        public override Bitmap GetImage(Color imageColor)
        {
          return Resources.edvf;
        }

        /// <summary>
        /// Creates the field in the current project's custom data source and adds it to the parent
        /// folder.
        /// </summary>
        public static EdVectorFieldDomainObject CreateVectorField(EdFolderDomainObject parent, string name, Template temp, List<VectorFieldPoint> vpoints, List<VectorFieldPoint> vpoints2, List<VectorFieldPoint> vpoints3, SRange1<float> magRange, XYZRange range, int refIdx, EdvfAttrStyle style)
        {
            EdVectorFieldDomainObject VectorField = new EdVectorFieldDomainObject(CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager), parent, name, temp, vpoints, vpoints2, vpoints3, magRange, range, refIdx, style);
            parent.Add(VectorField);
            return VectorField;
        }

        /// <summary>
        /// Yields null when the folder's parent is not an EdRunDomainObject.
        /// </summary>
        public EdRunDomainObject GetEdRun()
        {
            return parent.Parent as EdRunDomainObject;
        }

        public object Copy(CopyContext context)
        {
            EdVectorFieldDomainObject copy = null;
            // A copy is made only into a folder whose Type is 53; any other target yields null.
            EdFolderDomainObject f = context.TargetCollection as EdFolderDomainObject;
            if (f != null && f.Type == 53) 
              copy = new EdVectorFieldDomainObject(CustomDataSourceFactory.Instance.Get(context.TargetDataManager), context.TargetCollection as EdFolderDomainObject, this, context.KeepIdentity);
            return copy;
        }

        /// <summary>
        /// Takes every field from the source: bulk data and range are deep-cloned into a new
        /// repository reference under this object's Droid, while the color table and template are
        /// shared.
        /// </summary>
        public void Overwrite(object source, OverwriteContext context)
        {
            EdVectorFieldDomainObject vf = source as EdVectorFieldDomainObject;
            name = vf.name;
            color = vf.color;
            colorTable = vf.colorTable;
            colorTableDroid = vf.colorTableDroid;
            bulkData = new RepositoryReference<BulkData>(Droid, "BulkData", vf.bulkData.GetReference().Clone() as BulkData);
            range = vf.range.Clone() as XYZRange;
            magRange = new SRange1<float>(vf.MagRange.Min, vf.magRange.Max);
            refIdx = vf.refIdx;
            templateName = vf.templateName;
            template = vf.template;
            lastUpdate = vf.LastUpdate;
            lastUser = vf.LastUser;
        }

        public object CreateSnapshot()
        {
            return null;
        }

        /// <summary>
        /// Forwards to the mapping with a null range and a true flag.
        /// </summary>
        public void UpdateColortable(EdvfColorMapping cmap)
        {
            cmap.UpdateColortable(this, SRange1<float>.NullRange, true);
        }

        /// <summary>
        /// Holds the heavy data stored in the separate repository record.
        /// </summary>
        [Archivable(Version = 1, FromRelease = "2015.1")]
        class BulkData : ICloneable
        {
            public BulkData(List<VectorFieldPoint> vpoints, List<VectorFieldPoint> vpoints2, List<VectorFieldPoint> vpoints3, EdvfAttrStyle style)
            {
                VPoints = vpoints;
                VPoints2 = vpoints2;
                VPoints3 = vpoints3;
                ImportStyle = style;
                WindowStyles = new Dictionary<string, EdvfAttrStyle>();
            }

            /// <summary>
            /// Deep copy: VPoints is always cloned, while VPoints2 and VPoints3 are cloned only
            /// when present and otherwise stay null. The import style and each window style are
            /// cloned; the most-recent window key is a string and is copied as is.
            /// </summary>
            public BulkData(BulkData orig)
            {
                VPoints = ClonePoints(orig.VPoints);
                VPoints2 = orig.VPoints2 != null ? ClonePoints(orig.VPoints2) : null;
                VPoints3 = orig.VPoints3 != null ? ClonePoints(orig.VPoints3) : null;
                ImportStyle = orig.ImportStyle.Clone() as EdvfAttrStyle;
                MRUWindowDroid = orig.MRUWindowDroid;
                WindowStyles = CloneWindowStyles(orig.WindowStyles);
            }
            [Archived]
            public List<VectorFieldPoint> VPoints { get; set; }
            [Archived]
            public List<VectorFieldPoint> VPoints2 { get; set; }
            [Archived]
            public List<VectorFieldPoint> VPoints3 { get; set; }
            [Archived]
            public EdvfAttrStyle ImportStyle { get; set; }
            [Archived]
            public string MRUWindowDroid { get; set; }
            [Archived]
            public Dictionary<string, EdvfAttrStyle> WindowStyles { get; set; }

            public object Clone()
            {
                return new BulkData(this);
            }

            /// <summary>
            /// Clones each point so the copy shares no point objects with the original.
            /// </summary>
            private List<VectorFieldPoint> ClonePoints(List<VectorFieldPoint> inPts)
            {
                List<VectorFieldPoint> newPts = new List<VectorFieldPoint>();
                foreach (VectorFieldPoint vp in inPts)
                    newPts.Add(vp.Clone() as VectorFieldPoint);
                return newPts;
            }

            /// <summary>
            /// Rebuilds the dictionary with a clone of every style under the same window key.
            /// </summary>
            private Dictionary<string, EdvfAttrStyle> CloneWindowStyles(Dictionary<string, EdvfAttrStyle> inStyles)
            {
                Dictionary<string, EdvfAttrStyle> newStyles = new Dictionary<string, EdvfAttrStyle>();
                foreach (string key in inStyles.Keys)
                    newStyles.Add(key, inStyles[key].Clone() as EdvfAttrStyle);
                return newStyles;
            }
        }
    }
    #endregion

    #region WELLPATH
    /// <summary>
    /// Defaults: lines shown with width 1 and style 0, points hidden with size 1.
    /// </summary>
    [System.SerializableAttribute]
    public class EdWellPathStyle : ICloneable
    {
        public EdWellPathStyle()
        {
            ShowLines = true;
            LineWidth = 1;
            LineStyle = 0;
            ShowPoints = false;
            PointSize = 1;
        }

        public bool ShowLines { get; set; }
        public int LineWidth { get; set; }
        public int LineStyle { get; set; }
        public bool ShowPoints { get; set; }
        public int PointSize { get; set; }

        /// <summary>
        /// Copies all five settings; they are value types, so the clone is fully independent of the
        /// original.
        /// </summary>
        public object Clone()
        {
            EdWellPathStyle clone = new EdWellPathStyle();
            clone.ShowLines = ShowLines;
            clone.LineStyle = LineStyle;
            clone.LineWidth = LineWidth;
            clone.ShowPoints = ShowPoints;
            clone.PointSize = PointSize;
            return clone;
        }
    }
    #endregion
}
