/*
 * Implements a continuous attribute layer for the custom DM objects. It keeps float attribute
 * values and an integer color map, together with their ranges and a scale mode, in
 * repository-backed arrays. It chooses a unit template from its domain code, its attribute name
 * and its parent's time or depth domain, and it exposes a shared color table to Petrel. Copy and
 * Overwrite duplicate this state into a new or an existing object, cloning the arrays. The two
 * color table info classes forward reads and writes to their source and raise change notices, and
 * CustomDataSourceFactory supplies the structured archive data source that stores these objects.
 */
using System;
using System.Linq;

using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Basics;
using Slb.Ocean.Petrel.Data.FilterSupport;
using Slb.Ocean.Petrel.Data;
using Slb.Ocean.Petrel.Data.Persistence;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Collections;
using Slb.Ocean.Petrel.DomainObject.ColorTables;
using Slb.Ocean.Petrel.DomainObject.DataModel;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObjectExtensions;
using Slb.Ocean.Petrel.DomainObject.StructuralGeology;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Petrel.DomainObject.Well.Indicators;
using Slb.Ocean.Petrel.UI;

using TT.Util;

namespace TT.CDO {
    #region ContinuousDMDomainObject
    [Archivable(Version = 1, FromRelease = "2015.1")]
    public class ContinuousDMDomainObject : AbstractDMDomainObject, IColorTableSource, IColorTableInfoSource, ITemplateInfoSource, ISyncable, ICopyable, IPropertyComparable {
        /// <summary>
        /// These are the values stored in cmapScale and handed to ContinuousColorMapping; new
        /// objects start as linear.
        /// </summary>
        public const short CMAP_SCALE_LINEAR = 0;
        public const short CMAP_SCALE_AUTO = 1;
        public const short CMAP_SCALE_LOG = 2;

        #region domain object fields
        /// <summary>
        /// Created on first access from Template and not rebuilt afterwards, so a later UDomain
        /// change does not reach an existing TemplateInfo.
        /// </summary>
        private TemplateInfo templateInfo;

        /// <summary>
        /// Not archived; only colorTableDroid persists it. When this field is null, for example
        /// after loading, the ColorTable getter resolves the table from that Droid.
        /// </summary>
        private ColorTable colorTable;
        private ColorTableInfo colorTableInfo;

        /// <summary>
        /// The arrays live in repository references keyed by this object's Droid and a fixed name,
        /// so they are stored apart from the plain archived fields. Their setters mark both the
        /// reference and the data source dirty.
        /// </summary>
        [Archived]
        private RepositoryReference<float[]> attribValues;
        [Archived]
        private SRange1<float> attribRange;
        /// <summary>
        /// A domain code that, together with attribName and the parent's time or depth domain,
        /// chooses the template.
        /// </summary>
        [Archived]
        private short udomain;

        [Archived]
        private RepositoryReference<int[]> cmapValues;
        [Archived]
        private SRange1<float> cmapRange;
        [Archived]
        private short cmapScale;

        /// <summary>
        /// Attribute name, this is used to set an unique template
        /// </summary>
        [Archived(IsOptional = true)]
        private string attribName;
        #endregion

        /// <summary>
        /// Starts with the primary project's general continuous color table, empty arrays, zero
        /// ranges and linear scaling, so a primary project must be open.
        /// </summary>
        public ContinuousDMDomainObject(StructuredArchiveDataSource ds, AbstractDMFolderObject parent, 
            string name, System.Drawing.Color color, short udomain, 
            string attribName)
            : base(ds, parent, name, color) {
                this.colorTable = ColorTableRoot.Get(PetrelProject.PrimaryProject).WellKnownColorTables.Other.GeneralContinuous;
                this.colorTableDroid = this.colorTable.Droid;

                this.attribValues = new RepositoryReference<float[]>(this.Droid, "attribValues", new float[0]);
                this.attribRange = new SRange1<float>(0, 0);

                this.cmapValues = new RepositoryReference<int[]>(this.Droid, "cmapValues", new int[0]);
                this.cmapRange = new SRange1<float>(0, 0);
                this.cmapScale = CMAP_SCALE_LINEAR;

                this.udomain = udomain;
                this.attribName = attribName;
        }

        /// <summary>
        /// Clones both arrays so that the copy and its source never share storage; the ranges are
        /// rebuilt from their bounds. When identity is not kept and the copy goes into the same
        /// parent, the name gets a prefix, so "Porosity" becomes "Copy of Porosity".
        /// </summary>
        public ContinuousDMDomainObject(StructuredArchiveDataSource ds, AbstractDMFolderObject parent, 
            ContinuousDMDomainObject copy, bool keepDroid)
            : base(ds, parent, copy, keepDroid) {
            this.colorTable = copy.ColorTable;
            this.colorTableDroid = this.colorTable.Droid;

            this.attribValues = new RepositoryReference<float[]>(this.Droid, "attribValues", copy.AttribValues.Clone() as float[]);
            this.attribRange = new SRange1<float>(copy.AttribRange.Min, copy.AttribRange.Max);

            this.cmapValues = new RepositoryReference<int[]>(this.Droid, "cmapValues", copy.CmapValues.Clone() as int[]);
            this.cmapRange = new SRange1<float>(copy.CmapRange.Min, copy.cmapRange.Max);
            this.cmapScale = copy.CmapScale;

            this.udomain = copy.UDomain;
            this.attribName = copy.attribName;

            if (!keepDroid && parent.Droid == copy.Parent.Droid)
                this.name = "Copy of " + this.name;
        }

        /// <summary>
        /// Each setter below only stores the value and marks the data source dirty; none of them
        /// recomputes colors or raises Changed.
        /// </summary>
        public short CmapScale {
            get { return this.cmapScale; }
            set { this.cmapScale = value; this.sarDs.IsDirty = true; }
        }
        public SRange1<float> CmapRange {
            get { return this.cmapRange; }
            set { this.cmapRange = value; this.sarDs.IsDirty = true; }
        }
        public int[] CmapValues {
            get { return this.cmapValues.GetReference(); }
            set { this.cmapValues.SetReference(value); this.cmapValues.IsDirty = true; this.sarDs.IsDirty = true; }
        }
        public float[] AttribValues {
            get { return this.attribValues.GetReference(); }
            set { this.attribValues.SetReference(value); this.attribValues.IsDirty = true; this.sarDs.IsDirty = true; }
        }
        public SRange1<float> AttribRange {
            get { return this.attribRange; }
            set { this.attribRange = value; this.sarDs.IsDirty = true; }
        }
        public short UDomain {
            get { return this.udomain; }
            set { this.udomain = value; this.sarDs.IsDirty = true; }
        }

        /// <summary>
        /// Defaults to elevation depth and takes the domain from the parent only when the parent is
        /// a TrimeshDomainObject. TTUnits chooses the template from udomain, a time flag and
        /// attribName, and a null result falls back to the general miscellaneous template.
        /// </summary>
        public Template Template {
            get {
                Domain domain = Domain.ELEVATION_DEPTH;
                if (this.parent is TrimeshDomainObject) {
                    TrimeshDomainObject tri = this.parent as TrimeshDomainObject;
                    domain = tri.Domain;
                }
                Template tmpl = TT.Util.TTUnits.GetTemplateForUDomain(this.UDomain, domain == Domain.ELEVATION_TIME, this.attribName);
                if (tmpl == null) tmpl = PetrelProject.WellKnownTemplates.MiscellaneousGroup.General;
                return tmpl;
            }
        }
        public TemplateInfo TemplateInfo {
            get {
                if (this.templateInfo == null)
                    this.templateInfo = new DefaultTemplateInfo(this.Template);
                return this.templateInfo;
            }
        }
        public ColorTableInfo ColorTableInfo {
            get {
                if (this.colorTableInfo == null)
                    this.colorTableInfo = new CustomColorTableInfo(this);
                return this.colorTableInfo;
            }
        }
        public ColorTable ColorTable {
            get {
                if (this.colorTable == null) {
                    this.colorTable = DataManager.Resolve(this.colorTableDroid) as ColorTable;
                }
                return this.colorTable;
            }
            // The Droid is read straight away, so the value must not be null.
            set {
                this.colorTable = value;
                this.colorTableDroid = this.colorTable.Droid;
                this.sarDs.IsDirty = true;
            }
        }

        /// <summary>
        /// Returns null when the target collection is not an AbstractDMFolderObject. Otherwise it
        /// builds the copy in the target data manager's data source under that folder and keeps the
        /// Droid when the context asks for identity.
        /// </summary>
        public object Copy(CopyContext context) {
            ContinuousDMDomainObject copy = null;
            if (typeof(AbstractDMFolderObject).IsAssignableFrom(context.TargetCollection.GetType()))
                copy = new ContinuousDMDomainObject(CustomDataSourceFactory.Instance.Get(context.TargetDataManager), 
                    context.TargetCollection as AbstractDMFolderObject, this, context.KeepIdentity);
            return copy;
        }

        /// <summary>
        /// Replaces this object's state with the source's, including inherited size, colors and
        /// transparency, and the last-update stamp. Arrays are cloned into fresh repository
        /// references under this object's Droid. The source is expected to be a
        /// ContinuousDMDomainObject.
        /// </summary>
        public void Overwrite(object source, OverwriteContext context) {
            ContinuousDMDomainObject o = source as ContinuousDMDomainObject;

            this.name = o.Name;
            this.color = o.Color;
            this.size = new System.Drawing.Size(o.Size.Width, o.Size.Height);
            this.colors = new RepositoryReference<int[]>(this.Droid, "colors", o.Colors.Clone() as int[]);

            this.colorTable = o.ColorTable;
            this.colorTableDroid = this.colorTable.Droid;

            this.attribValues = new RepositoryReference<float[]>(this.Droid, "attribValues", o.AttribValues.Clone() as float[]);
            this.attribRange = new SRange1<float>(o.AttribRange.Min, o.AttribRange.Max);

            this.cmapValues = new RepositoryReference<int[]>(this.Droid, "cmapValues", o.CmapValues.Clone() as int[]);
            this.cmapRange = new SRange1<float>(o.CmapRange.Min, o.CmapRange.Max);
            this.cmapScale = o.CmapScale;

            this.udomain = o.UDomain;
            this.attribName = o.attribName;
            this.transparency = o.transparency;
            this.lastUpdate = o.LastUpdate;
            this.lastUser = o.LastUser;
        }

        /// <summary>
        /// No snapshot is offered for this type.
        /// </summary>
        public object CreateSnapshot() {
            return null;
        }
        #region IDisposable Members
        protected override void Dispose(bool disposing) {
            if (!this.disposed && disposing) {
                this.attribValues = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Builds a mapping from the current scale, color map values and color map range. It then
        /// applies the mapping to this object over the attribute range, always passing false to it.
        /// </summary>
        public override void UpdateColortable(bool force) {
            ContinuousColorMapping colorMapping = new ContinuousColorMapping(this.CmapScale, this.CmapValues, this.CmapRange);
            colorMapping.UpdateColortable(this, this.AttribRange, false);
        }
    }
    #endregion
    #region module specific colortable info
    /// <summary>
    /// Forwards the shared color table to its source and advertises only continuous tables. Setting
    /// a table updates the source, refreshes its stamp through OnChanged, and then raises the
    /// table-changed notice.
    /// </summary>
    public class CustomColorTableInfo : ColorTableInfo {
        private IColorTableSource src;
        public CustomColorTableInfo(IColorTableSource src) {
            this.src = src;
        }

        public override ColorTableSupport ColorTableSupport {
            get { return ColorTableSupport.SupportsContinuous; }
        }

        public override ColorTable CurrentSharedColorTable {
            get {
                return this.src.ColorTable;
            }
            set {
                this.src.ColorTable = value;
                this.src.OnChanged();
                this.OnCurrentSharedColorTableChanged(this.src);
            }
        }

        public override bool CanChangeCurrentSharedColorTable {
            get { return true; }
        }

        public override bool CanHavePrivateColorTable {
            get { return true; }
        }

    }
    /// <summary>
    /// The dictionary counterpart of CustomColorTableInfo, with the same write, stamp and notify
    /// order on set.
    /// </summary>
    public class CustomDictionaryColorTableInfo : DictionaryColorTableInfo {
        private IDictionaryColorTableSource src;
        public CustomDictionaryColorTableInfo(IDictionaryColorTableSource src) {
            this.src = src;
        }

        public override DictionaryColorTableSupport ColorTableSupport {
            get { return DictionaryColorTableSupport.SupportsDictionary; }
        }

        public override DictionaryColorTable CurrentSharedDictionaryColorTable {
            get {
                return this.src.DictionaryColorTable;
            }
            set {
                this.src.DictionaryColorTable = value;
                this.src.OnChanged();
                this.OnCurrentSharedDictionaryColorTableChanged(this.src);
            }
        }

        public override bool CanChangeCurrentSharedDictionaryColorTable {
            get { return true; }
        }

        public override bool CanHavePrivateDictionaryColorTable {
            get { return true; }
        }
    }
    #endregion
    #region data source
    /// <summary>
    /// A lazily created single instance whose data source id is fixed.
    /// </summary>
    public class CustomDataSourceFactory : DataSourceFactory {
        private static string DataSourceId = "Teltanix.Link.CDO";
        private static CustomDataSourceFactory instance;

        public static CustomDataSourceFactory Instance {
            get {
                if (instance == null)
                    instance = new CustomDataSourceFactory();
                return instance;
            }
        }

        /// <summary>
        /// Looks up this factory's source in the given data manager and returns null if it is
        /// absent or of another type.
        /// </summary>
        public StructuredArchiveDataSource Get(IDataSourceManager dsm) {
            return dsm.GetSource(DataSourceId) as StructuredArchiveDataSource;
        }

        /// <summary>
        /// Builds the archive data source under the fixed id and passes it the list of domain
        /// object types it handles.
        /// </summary>
        public override IDataSource GetDataSource() {
            StructuredArchiveDataSource ds = new StructuredArchiveDataSource(CustomDataSourceFactory.DataSourceId,
                new System.Type[] { typeof(TrimeshDomainObject), typeof(AbstractDMDomainObject), typeof(EdScenarioDomainObject), typeof(EdFolderDomainObject), typeof(EdRunDomainObject), typeof(EdWellPathDomainObject), typeof(EdVectorFieldDomainObject) });
            return ds;
        }
    }
    #endregion
}
