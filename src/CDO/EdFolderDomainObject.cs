/*
 * Defines the folders that group FaultED runs and vector attributes under a scenario or a run.
 * Each folder is identified by an archived parent, type and subtype, and the type drives its
 * display name, icon and element behaviour. Folders and EdRunDomainObject call each other's
 * GetEdObjects to walk the whole tree. Copy creates a folder only where the target has none of the
 * same type and subtype, then copies the child items one by one. CompareTo matches folders by
 * parent Droid, type and subtype rather than by their own Droid.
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
using TT.Util;
namespace TT.CDO
{
  [ArchivableAttribute(Version = 1, FromRelease = "2015.1")]
  public class EdFolderDomainObject : AbstractFolderObject, IElementBehavior, ISyncable, ICopyable
  {
    /// <summary>Model-run folder subtypes, as GetFolderName names them (TT.Util.CDAType codes).</summary>
    public static class SubtypeId
    {
      public const short EdGridDefinition = TT.Util.CDAType.GDEF;
      public const short EdHorizon = TT.Util.CDAType.HRZN;
      public const short EdFaultPlaneRepresentation = TT.Util.CDAType.FPLN;
      public const short EdWellboreDefinition = TT.Util.CDAType.WELL;
    }

    [ArchivedAttribute]
    AbstractFolderObject parent;
    [ArchivedAttribute]
    short type;
    [ArchivedAttribute]
    short subtype;
    public event EventHandler ElementBehaviorChanged;

    /// <summary>
    /// The display name is derived from type and subtype once, at construction; Overwrite later
    /// copies the name directly.
    /// </summary>
    public EdFolderDomainObject(Slb.Ocean.Petrel.Data.StructuredArchiveDataSource ds, AbstractFolderObject parent, short type, short subtype) : base(ds, GetFolderName(type, subtype),Color.Black) {
      this.parent=parent;
      this.type=type;
      this.subtype=subtype;
    }

    public EdFolderDomainObject(Slb.Ocean.Petrel.Data.StructuredArchiveDataSource ds, AbstractFolderObject parent, EdFolderDomainObject copy, bool keepDroid) : base(ds, copy, keepDroid) {
      this.parent=parent;
      name=copy.name;
      color=copy.color;
      type=copy.type;
      subtype=copy.subtype;
    }

    public AbstractFolderObject Parent {
      get { return parent; }
    }

    public short Type {
      get { return type; }
    }

    public short Subtype {
      get { return subtype; }
    }

    /// <summary>
    /// Only type 50 gets a subtype suffix. For example, type 50 with subtype 13 gives "Model-Run:
    /// Horizon", type 50 with an unlisted subtype gives "Model-Run: " with nothing after it, and
    /// any unlisted type gives "Unknown".
    /// </summary>
    private static  string GetFolderName(short type,short subtype) {
      string name="Unknown";
      if(type==50) {
        name="Model-Run: ";
        if(subtype==48) name+="Grid Definition";
        else if(subtype==13) name+="Horizon";
        else if(subtype==18) name+="Fault Plane";
        else if(subtype==31) name+="Well";
      }
      else if(type==49) {
        name="Element-Run";
      }
      else if(type==53) {
        name="Vector Attributes";
      }
      return name;
    }

    public override string TypeName {
      get {
        return "T7 FaultED Folder";
      }
    }

    public override Bitmap GetImage(Color imageColor) {
      // Types other than 50, 49 and 53 get no image, so this returns null.
      Bitmap image=null;
      switch(type) {
        case 50:// MODEL RUN
          image = TT.Plugins.Properties.Resources.edmr_folder;
          break;

        case 49://PROGRESSIVE RUN
          image = TT.Plugins.Properties.Resources.edpr_folder;
          break;

        case 53://VECTOR()
          image = TT.Plugins.Properties.Resources.edvf_folder;
          break;
      }
      return image;
    }
    public ElementBehaviors GetBehavior(object domainObj, ElementContext context) {
      // Type 53 folders return one behaviour value and all other folder types return another.
      return type==53?(ElementBehaviors)6:(ElementBehaviors)7;
    }

    public void OnShow(object domainObj, ElementContext context) {
    }

    public void OnHide(object domainObj, ElementContext context) {
    }

    /// <summary>
    /// The folder is created in the data source for the current DataSourceManager and added to
    /// parent before it is returned.
    /// </summary>
    public static EdFolderDomainObject CreateEDFolder(AbstractFolderObject parent, short type, short subtype) {
      var folder = new EdFolderDomainObject(CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager), parent, type, subtype);
      parent.Add(folder);
      return folder;
    }

    public void GetEdObjects(List<IIdentifiable> ret, Util.EdObjectVerify verify) {
      // A null verify collects every item. Items inside runs are reached through
      // EdRunDomainObject.GetEdObjects, which in turn recurses into nested folders.
      foreach(IIdentifiable item in items) {
        if(verify==null || verify(item)) ret.Add(item);
        if(item is EdRunDomainObject) (item as EdRunDomainObject).GetEdObjects(ret, verify);
      }
    }

    public void Overwrite(object source, OverwriteContext context) {
      EdFolderDomainObject copy=source as EdFolderDomainObject;
      name=copy.Name;
      color=copy.Color;
      type=copy.Type;
      subtype=copy.Subtype;
      lastUpdate=copy.LastUpdate;
      lastUser=copy.LastUser;
    }

    public object CreateSnapshot() {
      return null;
    }

    public object Copy(CopyContext context) {
      EdFolderDomainObject ret=null;
      PetrelLogger.InfoOutputWindow(GetType().Name+": "+(context.TargetCollection==Parent));
      // Because && binds tighter than ||, a copy is made only into a scenario or run that has no
      // folder of this type and subtype yet. Otherwise this returns null and no duplicate folder
      // appears.
      if(context.TargetCollection is EdScenarioDomainObject && (context.TargetCollection as EdScenarioDomainObject).GetFolder(type,subtype)==null || context.TargetCollection is EdRunDomainObject && (context.TargetCollection as EdRunDomainObject).GetFolder(type,subtype)==null) {
        ret=new EdFolderDomainObject(CustomDataSourceFactory.Instance.Get(context.TargetDataManager), context.TargetCollection as AbstractFolderObject, this, context.KeepIdentity);
        if(!context.IgnoreElements) {
          foreach(IIdentifiable item in items) {
            var syncItem=item as ISyncable;
            if(syncItem!=null) {
              // Each child is copied with its own context, whose target collection is the new
              // folder and whose element setting is Elements.No. Children that are not ISyncable,
              // or whose Copy returns null, are left out.
              var ctx=new CopyContext(context.SourceDataManager, context.TargetDataManager, context.SourceProjectInfo, context.TargetProjectInfo, context.SourceCoordinateReferenceSystem, context.TargetCoordinateReferenceSystem, context.CoordinateOperation, CopyContext.Elements.No, context.KeepIdentity?CopyContext.Identity.Yes:CopyContext.Identity.No, ret, syncItem);
              var newItem=syncItem.Copy(ctx) as IIdentifiable;
              if(newItem!=null) ret.Add(newItem);
            }
          }
        }
      }
      return ret;
    }

    public override ComparisonResult CompareTo(object other,CompareContext context) {
      if(other.GetType()==GetType()) {
        var o=other as EdFolderDomainObject;
        if(context.Comparison==WellKnownComparisons.ByIdentity) {
          // Identity compares parent Droid, type and subtype, not this folder's own Droid. Two
          // folders that agree on all three therefore compare Equal even if their own Droids
          // differ.
          return (o.Parent.Droid==parent.Droid&&o.Type==type&&o.Subtype==subtype)?ComparisonResult.Equal:ComparisonResult.NotEqual;
        }
        else if(context.Comparison==WellKnownComparisons.ByVersion) {
          // Versions are ordered by LastUpdate in UTC: the older folder is LessAndNotEqual, and
          // equal times give Equal.
          if(LastUpdate.ToUniversalTime()<o.LastUpdate.ToUniversalTime()) return ComparisonResult.LessAndNotEqual;
          else if(LastUpdate.ToUniversalTime()>o.LastUpdate.ToUniversalTime()) return ComparisonResult.GreaterAndNotEqual;
          else return ComparisonResult.Equal;
        }
        else {
          return ComparisonResult.NotSupported;
        }
      }
      else return ComparisonResult.NotEqual;
    }
  }
}
