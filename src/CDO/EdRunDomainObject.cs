/*
 * Defines a FaultED run, a folder object held inside an EdFolderDomainObject. The parent folder's
 * type decides whether the run is shown as a model run or an element run. A run holds further
 * folders and display-method folders; GetEdObjects walks them together with
 * EdFolderDomainObject.GetEdObjects, and GetFolder finds a child folder by type and subtype. Copy
 * accepts only a target folder with the same type and subtype as the current parent, then copies
 * each syncable child into the new run.
 */
using System;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Core;
using System.Drawing;
using Slb.Ocean.Petrel.Data.Persistence;
using Slb.Ocean.Petrel.Basics;
using Slb.Ocean.Petrel;
using Slb.Ocean.Geometry;
using System.Collections.Generic;

namespace TT.CDO
{
  [ArchivableAttribute(Version = 1, FromRelease = "2015.1")]
  public class EdRunDomainObject : AbstractFolderObject, ISyncable, ICopyable
  {
    /// <summary>The run kinds: element run and model run (TT.Util.CDAType's EDPR and EDMR).</summary>
    public enum CDAType : short { PR = TT.Util.CDAType.EDPR, MR = TT.Util.CDAType.EDMR }

    [ArchivedAttribute]
    private EdFolderDomainObject parent;
    public event EventHandler ElementBehaviorChanged;
    public EdRunDomainObject(Slb.Ocean.Petrel.Data.StructuredArchiveDataSource ds, EdFolderDomainObject folder, string name, Color color) : base(ds,name,color) {
      this.parent=folder;
    }

    public EdRunDomainObject(Slb.Ocean.Petrel.Data.StructuredArchiveDataSource ds, EdFolderDomainObject folder, EdRunDomainObject copy, bool keepDroid) : base(ds, copy, keepDroid) {
      parent=folder;
      // A copy without kept identity, placed in the source's own folder, gets a "Copy of " prefix.
      if(!keepDroid && folder.Droid==copy.Parent.Droid) name = "Copy of "+name;
    }

    public EdFolderDomainObject Parent {
      get { return parent; }
    }

    public override string TypeName {
      get {
        // Only parent type 50 reads as "Model-Run"; every other parent type is labelled
        // "Element-Run". GetImage follows the same split.
        return "T7 FaultED "+(parent.Type==50?"Model-Run":"Element-Run");
      }
    }

    public override Bitmap GetImage(Color imageColor) {
      return parent.Type==50?TT.Plugins.Properties.Resources.edmr:TT.Plugins.Properties.Resources.edpr;
    }

    /// <summary>
    /// The run is created in the current DataSourceManager's data source and added to folder; name
    /// and color are used as given.
    /// </summary>
    public static EdRunDomainObject CreateModelRun(EdFolderDomainObject folder, string guid, string name, Color color) {
      var run = new EdRunDomainObject(CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager), folder, name, color);
      folder.Add(run);
      return run;
    }

    public EdScenarioDomainObject GetEdScenario() {
      // Returns null when the parent folder sits under something other than a scenario.
      return parent.Parent as EdScenarioDomainObject;
    }

    public void GetEdObjects(List<IIdentifiable> ret, Util.EdObjectVerify verify) {
      foreach(IIdentifiable item in items) {
        if(verify==null || verify(item)) ret.Add(item);
        if(item is EdFolderDomainObject) (item as EdFolderDomainObject).GetEdObjects(ret,verify);
        else if(item is AbstractDMFolderObject) (item as AbstractDMFolderObject).GetEdObjects(ret,verify);
      }
    }

    public EdFolderDomainObject GetFolder(short type, short subtype) {
      foreach(IIdentifiable item in items) {
        var folder=item as EdFolderDomainObject;
        // Returns the first match. EdFolderDomainObject.Copy relies on a null result here to
        // decide whether to create a folder.
        if(folder!=null && folder.Type==type && folder.Subtype==subtype) return folder;
      }
      return null;
    }

    public object Copy(CopyContext context) {
      EdRunDomainObject ret = null;
      PetrelLogger.InfoOutputWindow(GetType().Name+": "+(context.TargetCollection==Parent));
      var folder = context.TargetCollection as EdFolderDomainObject;
      // Type and subtype must match the source's parent folder, so a run cannot be dropped into a
      // folder of another kind. In that case this returns null.
      if (folder != null && folder.Type == parent.Type && folder.Subtype == parent.Subtype) {
        ret = new EdRunDomainObject(CustomDataSourceFactory.Instance.Get(context.TargetDataManager), context.TargetCollection as EdFolderDomainObject, this, context.KeepIdentity);
        if (!context.IgnoreElements) {
          foreach(IIdentifiable item in items) {
            var syncItem=item as ISyncable;
            if(syncItem!=null) {
              var ctx=new CopyContext(context.SourceDataManager, context.TargetDataManager, context.SourceProjectInfo, context.TargetProjectInfo, context.SourceCoordinateReferenceSystem, context.TargetCoordinateReferenceSystem, context.CoordinateOperation, CopyContext.Elements.No, context.KeepIdentity?CopyContext.Identity.Yes:CopyContext.Identity.No, ret, syncItem);
              var newItem=syncItem.Copy(ctx) as IIdentifiable;
              if(newItem!=null) ret.Add(newItem);
            }
          }
        }
      }
      return ret;
    }

    public void Overwrite(object source, OverwriteContext context) {
      // Only name, colour and the last-update details are replaced; the parent and child items
      // stay as they are.
      EdRunDomainObject copy=source as EdRunDomainObject;
      name=copy.Name;
      color=copy.Color;
      lastUpdate=copy.LastUpdate;
      lastUser=copy.LastUser;
    }

    public object CreateSnapshot() {
      return null;
    }
  }
}
