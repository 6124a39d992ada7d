/*
 * Stores a dictionary display method on a trimesh. It keeps three persisted arrays (attribute
 * values, colour-map names, colour-map ARGB values) through repository references keyed by this
 * object's Droid, plus a dictionary colour table remembered by its Droid. The property setters
 * flag both the reference and the data source as dirty. The copy constructor, Copy and Overwrite
 * all clone the source arrays rather than share them. UpdateColortable pushes CmapNames and
 * CmapValues into the project's dictionary colour table access as private entries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Basics;
using Slb.Ocean.Petrel.Data;
using Slb.Ocean.Petrel.Data.Persistence;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.ColorTables;
using Slb.Ocean.Petrel.DomainObject.Internal;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Units;

using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Util;

namespace TT.CDO {
  // -------------------------------------------------------------------------
  [ArchivableAttribute(Version = 1, FromRelease = "2015.1")]
  public class DictionaryDMDomainObject : AbstractDMDomainObject, IDictionaryColorTableSource, IDictionaryColorTableInfoSource, IDictionaryTemplateInfoSource, ISyncable, ICopyable {
    /// <summary>
    /// Not archived; DictionaryColorTable re-resolves the table from colorTableDroid whenever this
    /// is null.
    /// </summary>
    private DictionaryColorTable colorTable;
    private DictionaryColorTableInfo colorTableInfo;
    private DefaultDictionaryTemplateInfo templateInfo;

    [ArchivedAttribute]
    public RepositoryReference<int[]> attribValues;
    [ArchivedAttribute]
    public RepositoryReference<string[]> cmapNames;
    [ArchivedAttribute]
    public RepositoryReference<int[]> cmapValues;

    // ----------------------------------------------------------------------- 
    public DictionaryDMDomainObject(StructuredArchiveDataSource ds, TrimeshDomainObject trimesh, string name, Color color) : base(ds, trimesh, name, color) {
      // A new display method starts with the project's general discrete table, and its Droid is
      // stored next so the table can be found again.
      this.colorTable = ColorTableRoot.Get(PetrelProject.PrimaryProject).WellKnownColorTables.DiscreteColorTables.GeneralDiscrete;
      this.colorTableDroid = colorTable.Droid;
      // Each array starts empty and is stored under a fixed key on this object's Droid.
      attribValues = new RepositoryReference<int[]>(Droid, "attribValues", new int[0]);
      cmapNames = new RepositoryReference<string[]>(Droid, "cmapNames", new string[0]);
      cmapValues = new RepositoryReference<int[]>(Droid, "cmapValues", new int[0]);
    }

    public DictionaryDMDomainObject(StructuredArchiveDataSource ds, TrimeshDomainObject trimesh, DictionaryDMDomainObject copy, bool keepDroid) : base(ds, trimesh, copy, keepDroid) {
      this.colorTable = copy.DictionaryColorTable;
      this.colorTableDroid = colorTable.Droid;
      // Clones give the new object its own arrays, so later edits to one object's arrays do not
      // change the other's.
      attribValues = new RepositoryReference<int[]>(Droid, "attribValues", copy.AttribValues.Clone() as int[]);
      cmapNames = new RepositoryReference<string[]>(Droid, "cmapNames", copy.CmapNames.Clone() as string[]);
      cmapValues = new RepositoryReference<int[]>(Droid, "cmapValues", copy.CmapValues.Clone() as int[]);


      // A copy without kept identity, placed in the same parent as its source, gets a "Copy of "
      // prefix. Copies into another trimesh keep the name unchanged.
      if(!keepDroid && parent.Droid==copy.Parent.Droid) name = "Copy of "+name;
    }

    // ----------------------------------------------------------------------- 
    public string[] CmapNames {
      get { return cmapNames.GetReference(); }
      set {
        // Both the reference and its data source are marked dirty, so the new array is flagged as
        // changed at both levels.
        cmapNames.SetReference(value);
        cmapNames.IsDirty = true;
        sarDs.IsDirty = true;
      }
    }

    public int[] CmapValues {
      get { return cmapValues.GetReference(); }
      set {
        cmapValues.SetReference(value);
        cmapValues.IsDirty = true;
        sarDs.IsDirty = true;
      }
    }

    public int[] AttribValues {
      get { return attribValues.GetReference(); }
      set {
        attribValues.SetReference(value);
        attribValues.IsDirty = true;
        sarDs.IsDirty = true;
      }
    }

    // ----------------------------------------------------------------------- 
    public DictionaryTemplateInfo DictionaryTemplateInfo {
      get {
        if (templateInfo == null) templateInfo = new DefaultDictionaryTemplateInfo(PetrelProject.WellKnownTemplates.FaciesGroup.Strings);
        return templateInfo;
      }
    }

    public DictionaryColorTableInfo DictionaryColorTableInfo {
      get {
        if (colorTableInfo == null) colorTableInfo = new CustomDictionaryColorTableInfo(this);
        return colorTableInfo;
      }
    }

    public DictionaryColorTable DictionaryColorTable {
      get {
        // Resolved lazily from the stored Droid; this yields null if the Droid resolves to nothing
        // or to an object of another type.
        if (colorTable == null) colorTable = DataManager.Resolve(colorTableDroid) as DictionaryColorTable;
        return colorTable;
      }
      set {
        colorTable = value;
        colorTableDroid = colorTable.Droid;
        sarDs.IsDirty=true;
      }
    }

    public object Copy(CopyContext context) {

      DictionaryDMDomainObject ret = null;
      // Only a TrimeshDomainObject target produces a copy; any other target makes this return
      // null.
      if (context.TargetCollection is TrimeshDomainObject) ret = new DictionaryDMDomainObject(CustomDataSourceFactory.Instance.Get(context.TargetDataManager), context.TargetCollection as TrimeshDomainObject, this, context.KeepIdentity);
      return ret;
    }

    public void Overwrite(object source, OverwriteContext context) {
      DictionaryDMDomainObject copy = source as DictionaryDMDomainObject;
      name = copy.Name;
      color = copy.Color;
      size = new Size(copy.Size.Width, copy.Size.Height);
      // New references are built on this object's Droid from cloned source arrays. They replace
      // the old references rather than writing into them.
      colors = new RepositoryReference<int[]>(Droid, "colors", copy.Colors.Clone() as int[]);
      colorTable = copy.DictionaryColorTable;
      colorTableDroid = colorTable.Droid;
      attribValues = new RepositoryReference<int[]>(Droid, "attribValues", copy.AttribValues.Clone() as int[]);
      cmapNames = new RepositoryReference<string[]>(Droid, "cmapNames", copy.CmapNames.Clone() as string[]);
      cmapValues = new RepositoryReference<int[]>(Droid, "cmapValues", copy.CmapValues.Clone() as int[]);
      transparency = copy.transparency;
      lastUpdate = copy.LastUpdate;
      lastUser = copy.LastUser;
    }

    public object CreateSnapshot() {
      return null;
    }

    public override void UpdateColortable(bool force) {
      var dcta = ColorTableRoot.Get(PetrelProject.PrimaryProject).GetDictionaryColorTableAccess(this);
      // By operator precedence this reads dcta != null && ((scope != Private) | force). Nothing
      // happens without an access object, and a table that is already private is rebuilt only when
      // force is true.
      if (dcta != null && dcta.ColorTableScope != ColorTableScope.Private | force) {
        using (var transaction = DataManager.NewTransaction()) {
          try {
            transaction.Lock(new object[] { dcta });
            // The scope is switched to Private before the entries are replaced, so the replacement
            // lands in this object's own table.
            if (dcta.ColorTableScope != ColorTableScope.Private) dcta.ColorTableScope = ColorTableScope.Private;
            var entries = new List<DictionaryColorTableEntry>();
            // Entry i pairs CmapNames[i] with CmapValues[i] read as ARGB; for example, a value of
            // -65536 (0xFFFF0000) gives opaque red. CmapValues must be at least as long as
            // CmapNames. Otherwise the index throws, the exception is logged, and the transaction
            // is still committed in finally.
            for (int i = 0; i < CmapNames.Length; i++) {
              entries.Add(new DictionaryColorTableEntry(i, CmapNames[i],Color.FromArgb(CmapValues[i]),(PatternStyle)34));
            }
            dcta.ReplaceEntries(entries);
          }
          catch (Exception ex) { Diag.Exception(ex); }
          finally { transaction.Commit(); }
        }
      }
    }

    // ----------------------------------------------------------------------- 
    protected override void Dispose(bool disposing) {
      // This runs only for explicit disposal of an object not yet disposed. Only attribValues is
      // released here before the base class does its part.
      if (!disposed & disposing) {
        attribValues = null;
      }
      base.Dispose(disposing);
    }
  }
}
