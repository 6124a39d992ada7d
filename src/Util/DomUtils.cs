/*
 * Static helpers for an Ocean plug-in that read and set the name, colour, icon and well symbol of
 * Petrel domain objects, compare points and doubles within a tolerance, and walk the seismic,
 * interpretation, fault and marker hierarchies of PetrelProject.PrimaryProject. Folder handling
 * runs in three layers: the Find*ByName methods search one level of the tree, the Create* methods
 * add an object under a caller's transaction after locking its parent, and GetCreateAllList and
 * GetCreateScenarioCollection combine the two in their own transaction. The class keeps no state
 * beyond its public name fields, which the find-or-create methods dispatch on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel.Design;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.DomainObject.PillarGrid;
using Slb.Ocean.Petrel.DomainObject.Well;
using static Slb.Ocean.Petrel.PetrelProject;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.UI.Controls;
using Slb.Ocean.Petrel.UI.Visualization3D;
using Slb.Ocean.Petrel.Undo;
using Slb.Ocean.Geometry;
using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Basics;
using Slb.Ocean.Units.Extensions;
using Slb.Ocean.Units;
using OIV.Inventor;
using OIV.Inventor.Nodes;
using OIV.Util;
using Horizon = Slb.Ocean.Petrel.DomainObject.Well.Horizon;
using Surface = Slb.Ocean.Petrel.DomainObject.Well.Surface;

namespace TT.Util
{
  public class DomUtils
  {   
    /// <summary>The project domains the peer names at login.</summary>
    public const string DOM_DEPTH = "DEPTH";
    public const string DOM_TIME = "TIME";

    /// <summary>
    ///  Special domain object names
    /// </summary>
    public static string ALL_HRZN_INTERP_LIST = "Unlisted T7 Horizon Interpretations";
    public static string ALL_FPLN_INTERP_LIST = "Unlisted T7 Fault Interpretations";
    public static string ALL_HRZN_SHAPE_LIST = "Unlisted T7 Horizon Shapes";
    public static string ALL_FPLN_SHAPE_LIST = "Unlisted T7 Fault Shapes";
    public static string ALL_SHAPE_LIST = "Unlisted T7 Shapes";
    public static string ALL_WELL_LIST = "Unlisted T7 Wells";
    public static string ALL_FNWK_LIST = "Unlisted T7 Fracture Networks";
    public static string ALL_SRVY_LIST = "Unlisted T7 Surveys";
    public static string ALL_EDSC_LIST = "Unlisted FaultED Scenarios";
    public static string POLYGON_LIST = "T7 Polygons";
    public static string TT_MARKER_COL = "T7 Well Tops";
    public static string TT_CELL_MODELS = "T7 Cellular Models";

    /// <summary>
    /// Fills closedIcon and openIcon with the tree images for both expand states of domObject. It
    /// does this by briefly toggling the node's expand state and then restoring it. Returns true
    /// even when no image service exists, in which case the icons are left untouched. Any exception
    /// sets both icons to null and returns false.
    /// </summary>
    public static bool ImageForDomainObject(object domObject, ref Image closedIcon, ref Image openIcon, bool leafOnly)
    {
      bool ret;
      try
      {
        // True here means the node is currently collapsed. This flag decides which of the two icon
        // slots the first image fills.
        bool uncoll = PetrelProject.TreeOperations.IsCollapsed(domObject);
        Image img = GetDomainObjectImage(domObject);
        if (img != null)
        {
          // With leafOnly set and the node collapsed, the toggle is skipped and one image serves
          // for both states.
          if (leafOnly == false || uncoll == false)
          {
            if (uncoll == true)
              closedIcon = img;
            else
              openIcon = img;
            // Switching to the opposite state makes the image service report the other icon. The
            // second SetExpanded call puts the node back, so the user's tree layout is unchanged
            // afterwards.
            PetrelProject.TreeOperations.SetExpanded(domObject,
              uncoll == true ? TreeElementState.Uncollapsed : TreeElementState.Collapsed);
            img = GetDomainObjectImage(domObject);
            if (uncoll == true)
              openIcon = img;
            else
              closedIcon = img;
            PetrelProject.TreeOperations.SetExpanded(domObject,
              uncoll == true ? TreeElementState.Collapsed : TreeElementState.Uncollapsed);
          }
          else
          {
            closedIcon = openIcon = img;
          }
        }
        ret = true;
      }
      catch (Exception)
      {
        closedIcon = openIcon = null;
        ret = false;
      }
      return ret;
    }

    /// <summary>
    /// Only ELEVATION_TIME, TWT and ELEVATION_DEPTH count. Every other Domain value gives false.
    /// </summary>
    public static bool IsTimeDepthDomain(Domain srcDomain)
    {
      return (srcDomain == Domain.ELEVATION_TIME || srcDomain == Domain.TWT || srcDomain == Domain.ELEVATION_DEPTH);

    }

    /// <summary>
    /// Each axis is tested on its own, and a difference exactly equal to tol still counts as a
    /// match. For example, with tol 0.01, X values 1.00 and 1.01 pass, while 1.00 and 1.02 fail.
    /// </summary>
    public static bool ComparePoints(Slb.Ocean.Geometry.Point2 p1, Slb.Ocean.Geometry.Point2 p2, float tol)
    {
      if (Math.Abs(p1.X - p2.X) > tol)
        return false;
      else if (Math.Abs(p1.Y - p2.Y) > tol)
        return false;
      return true;
    }

    public static bool ComparePoints(Point3 p1, Point3 p2, float tol)
    {
      if (Math.Abs(p1.X - p2.X) > tol)
        return false;
      else if (Math.Abs(p1.Y - p2.Y) > tol)
        return false;
      else if (Math.Abs(p1.Z - p2.Z) > tol)
        return false;
      return true;
    }

    /// <summary>
    /// Both values are rounded to prec decimal places with Math.Round's default midpoint-to-even
    /// rule and then compared exactly. For example, 1.234 and 1.2349 match at prec 2 (both 1.23)
    /// but not at prec 3 (1.234 against 1.235).
    /// </summary>
    public static bool CompareDoubles(double v1, double v2, int prec)
    {
      Double va = Math.Round(v1, prec);
      Double vb = Math.Round(v2, prec);
      return va.Equals(vb);
    }

    /// <summary>
    /// Reads the public Name property through reflection, so any object type that has one works. A
    /// type without a Name property makes info null and the call throws.
    /// </summary>
    public static String GetDomainObjectName(object obj)
    {
      PropertyInfo info = obj.GetType().GetProperty("Name");
      return (String)info.GetValue(obj, null);
    }

    public static void SetDomainObjectName(object obj, String name)
    {
      PropertyInfo info = obj.GetType().GetProperty("Name");
      info.SetValue(obj, name, null);
    }

    /// <summary>
    /// Returns a default Color when the object has no colour service or no colour info, so callers
    /// cannot tell a missing colour from a real one.
    /// </summary>
    public static Color GetDomainObjectColor(object obj)
    {
      Color color = new Color();
      IColorInfoFactory factory = CoreSystem.GetService<IColorInfoFactory>(obj);
      if (factory != null)
      {
        ColorInfo info = factory.GetColorInfo(obj);
        if (info != null)
          color = info.Color;
      }
      return color;
    }

    /// <summary>
    /// Does nothing, without any error, when there is no colour service, no colour info, or
    /// CanChangeColor is false.
    /// </summary>
    public static void SetDomainObjectColor(object obj, Color color)
    {
      IColorInfoFactory factory = CoreSystem.GetService<IColorInfoFactory>(obj);
      if (factory != null)
      {
        ColorInfo info = factory.GetColorInfo(obj);
        if (info != null)
          if (info.CanChangeColor)
            info.Color = color;
      }
    }

    public static Image GetDomainObjectImage(object obj)
    {
      Image img = null;
      IImageInfoFactory factory = CoreSystem.GetService<IImageInfoFactory>(obj);
      if (factory != null)
      {
        ImageInfo info = factory.GetImageInfo(obj);
        if (info != null)
          img = info.TypeImage;
      }
      return img;
    }

    /// <summary>
    /// The borehole settings service is used without a null check, so a borehole with no such
    /// service throws instead of returning null.
    /// </summary>
    public static WellSymbolDescription GetWellSymbol(Borehole bore)
    {
      WellSymbolDescription ret = null;
      IBoreholeSettingsFactory factory = CoreSystem.GetService<IBoreholeSettingsFactory>(bore);
      IBoreholeSettings set = factory.GetBoreholeSettings(bore);
      ret = set.WellSymbol;
      return ret;
    }

    public static void SetWellSymbol(Borehole bore, WellSymbolDescription symbol)
    {
      IBoreholeSettingsFactory factory = CoreSystem.GetService<IBoreholeSettingsFactory>(bore);
      IBoreholeSettings set = factory.GetBoreholeSettings(bore);
      set.WellSymbol = symbol;
    }                

    /// <summary>
    /// Recurses up ParentSeismicCube until it reaches a cube with no parent, which is then
    /// returned. A cube with no parent returns itself.
    /// </summary>
    public static SeismicCube GetTopLevelSeismicCube(SeismicCube cube)
    {
      if (cube.ParentSeismicCube != null)
        return GetTopLevelSeismicCube(cube.ParentSeismicCube);
      return cube;
    }

    public static SeismicLine2DCollection GetTopLevelSeismicLine2DCollection(SeismicLine2DCollection coll)
    {
      if (coll.ParentSeismicLine2DCollection != null)
        return GetTopLevelSeismicLine2DCollection(coll.ParentSeismicLine2DCollection);
      return coll;
    }

   /// <summary>
   /// Climbing stops at the first parent that is not a SeismicCollection, such as a survey folder.
   /// That last SeismicCollection is returned.
   /// </summary>
   public static SeismicCollection GetTopLevelSeismicCollection(SeismicCollection coll)
    {
      if (coll.ParentCollection != null && coll.ParentCollection is SeismicCollection)
        return GetTopLevelSeismicCollection(coll.ParentCollection as SeismicCollection);
      return coll;
    }

    /// <summary>
    /// Starts from srvy's parent, not from srvy itself, and climbs through SeismicCollection
    /// parents until a SurveyCollection appears. It returns null when the chain ends or a parent of
    /// any other type is met.
    /// </summary>
    public static SurveyCollection GetSurveyCollection(SeismicCollection srvy)
    {
      SurveyCollection ret = null;
      while (srvy.ParentCollection != null)
      {
        if (srvy.ParentCollection is SurveyCollection)
        {
          ret = srvy.ParentCollection as SurveyCollection;
          break;
        }
        else if (srvy.ParentCollection is SeismicCollection)
        {
          srvy = srvy.ParentCollection as SeismicCollection;
        }
        else
          break;
      }
      return ret;
    }

    /// <summary>
    /// Appends to ret every scenario object found among the extensions of the project's top-level
    /// model collections, plus whatever each scenario's own GetEdObjects adds. A null verify
    /// accepts everything.
    /// </summary>
    public static void GetEdObjects(List<IIdentifiable> ret, EdObjectVerify verify)
    {
      foreach (ModelCollection coll in PetrelProject.PrimaryProject.ModelCollections)
      {
        foreach (object obj in coll.Extensions)
        {
          if (obj is CDO.EdScenarioDomainObject)
          {
            // The scenario's own GetEdObjects runs even when verify rejects the scenario, so its
            // contents can be listed without it.
            if (verify == null || verify((IIdentifiable)obj) == true)
              ret.Add((IIdentifiable)obj);
            (obj as CDO.EdScenarioDomainObject).GetEdObjects(ret, verify);
          }
        }
      }
    }

    /// <summary>
    /// Finds the special folder called name, creating it when it is missing, and returns it, or
    /// null. ALL_EDSC_LIST matches the first branch, so it is always treated as a model collection.
    /// A name that matches no constant returns null, although an empty transaction is still opened
    /// and committed.
    /// </summary>
    public static IDomainObject GetCreateAllList(string name)
    {
      IDomainObject list = null;
      if ( name.Equals(ALL_FNWK_LIST) ||
           name.Equals(TT_CELL_MODELS) ||
           name.Equals(ALL_EDSC_LIST) ) 
      {
        list = FindModelCollectionByName(name);
      }
      else if (name.Equals(ALL_SRVY_LIST))
      {
        // Survey and interpretation folders can only exist inside a seismic project. Without one,
        // the lookup is skipped and the create path further down makes the project.
        if (SeismicRoot.Get(PetrelProject.PrimaryProject).HasSeismicProject)
        {
          SeismicProject proj = SeismicRoot.Get(PetrelProject.PrimaryProject).SeismicProject;
          list = FindSurveyCollectionByName(proj, name);
        }
      }
      else if ( name.Equals(POLYGON_LIST) ||
                name.Equals(ALL_HRZN_SHAPE_LIST) ||
                name.Equals(ALL_FPLN_SHAPE_LIST) ||
                name.Equals(ALL_SHAPE_LIST) ||
                name.Equals(ALL_EDSC_LIST) )
      {
        list = FindCollectionByName(name);
      }
      else if (name.Equals(TT_MARKER_COL))
      {
        list = FindMarkerCollectionByName(name);
      }
      else if (name.Equals(ALL_WELL_LIST))
      {
        list = FindBoreholeCollectionByName(name);
      }
      else if (name.Equals(ALL_HRZN_INTERP_LIST) ||
               name.Equals(ALL_FPLN_INTERP_LIST))
      {
        if (SeismicRoot.Get(PetrelProject.PrimaryProject).HasSeismicProject)
        {
          SeismicProject proj = SeismicRoot.Get(PetrelProject.PrimaryProject).SeismicProject;
          list = FindInterpretationCollectionByName(proj, name);
        }
      }
      if (list == null)
      {
        // The Create* helpers lock their parent in this transaction but do not commit. The commit
        // here is what saves the new folder.
        using (ITransaction trans = DataManager.NewTransaction())
        {
          try
          {
            if ( name.Equals(ALL_FNWK_LIST) ||
                 name.Equals(TT_CELL_MODELS) ||
                 name.Equals(ALL_EDSC_LIST) )
            {
              Diag.Msg(0, "Creating new model collection folder {0}\n", name);
              list = CreateModelCollection(trans, name);
            }
            else if (name.Equals(ALL_SRVY_LIST))
            {
              Diag.Msg(0, "Creating new survey folder {0}\n", name);
              list = CreateSurveyCollection(trans, name);
            }
            else if ( name.Equals(POLYGON_LIST) ||
                      name.Equals(ALL_HRZN_SHAPE_LIST) ||
                      name.Equals(ALL_FPLN_SHAPE_LIST) ||
                      name.Equals(ALL_SHAPE_LIST) )
            {
              Diag.Msg(0, "Creating new folder {0}\n", name);
              list = CreateCollection(trans, name);
            }
            else if (name.Equals(TT_MARKER_COL))
            {
              Diag.Msg(0, "Creating new well tops {0}\n", name);
              list = CreateMarkerCollection(trans, name);
            }
            else if (name.Equals(ALL_WELL_LIST))
            {
              Diag.Msg(0, "Creating new well folder {0}\n", name);
              list = CreateBoreholeCollection(trans, name);
            }
            else if ( name.Equals(ALL_HRZN_INTERP_LIST) ||
                      name.Equals(ALL_FPLN_INTERP_LIST) )
            {
              Diag.Msg(0, "Creating new interpretation folder {0}\n", name);
              list = CreateInterpretationCollection(trans, name);
            }
          }
          catch (Exception ex)
          {
            Diag.Msg(0, "{0}\n{1}\n", ex.Message, ex.StackTrace);
          }
          finally
          {
            // Runs in finally, so the transaction is committed even after a logged exception. In
            // that case list stays null or holds whatever was created before the failure.
            trans.Commit();
          }
        }
      }
      return list;
    }

    /// <summary>
    /// Only the top-level marker collections of the well root are searched. The first one whose
    /// name equals name, or name with "T7" replaced by "TT", is returned.
    /// </summary>
    public static MarkerCollection FindMarkerCollectionByName(string name)
    {
      MarkerCollection coll = null;
      string mname = name.Replace("T7", "TT");
      foreach (MarkerCollection mkColl in WellRoot.Get(PetrelProject.PrimaryProject).MarkerCollections)
      {
        if (mkColl.Name == name || mkColl.Name == mname)
        {
          coll = mkColl;
          break;
        }
      }
      return coll;
    }

    /// <summary>
    /// Locks the well root before adding to it. The caller's transaction must be committed for the
    /// new collection to persist.
    /// </summary>
    public static MarkerCollection CreateMarkerCollection(ITransaction trans, string name)
    {
      WellRoot root = WellRoot.Get(PetrelProject.PrimaryProject);
      trans.Lock(root);
      return root.CreateMarkerCollection(name);
    }

    public static ModelCollection CreateModelCollection(ITransaction trans, string name)
    {
      trans.Lock(PetrelProject.PrimaryProject);
      return PetrelProject.PrimaryProject.CreateModelCollection(name);
    }

    /// <summary>
    /// Returns the marker collection that holds surf and sets pos to its index among that
    /// collection's members of the same kind. For example, the second fault in a collection gives
    /// pos 1. When no collection holds surf, it returns null with pos -1.
    /// </summary>
    public static MarkerCollection GetMarkerCollectionForSurface(Surface surf, out int pos)
    {
      MarkerCollection coll = null;
      pos = -1;
      // Now find the Marker Collection Directory
      foreach (MarkerCollection markList in WellRoot.Get(PetrelProject.PrimaryProject).MarkerCollections)
      {
        List<Surface> surfs = new List<Surface>();
        // The kind is chosen by exact runtime type. Anything that is not exactly Horizon or Fault
        // is looked up among the Interfaces.
        if (surf.GetType() == typeof(Horizon))
        {
          foreach (Horizon h in markList.AllHorizons)
            surfs.Add(h);
        }
        else if (surf.GetType() == typeof(Fault))
        {
          foreach (Fault f in markList.Faults)
            surfs.Add(f);
        }
        else // Interface
        {
          foreach (Interface f in markList.Interfaces)
            surfs.Add(f);
        }
        if (surfs.Contains(surf))
        {
          coll = markList;
          pos = surfs.IndexOf(surf);
          break;
        }
      }
      return coll;
    }

    /// <summary>
    /// Reads a Droid property by reflection and returns it as a string. The object must have a
    /// Droid property of type Droid, or the call throws.
    /// </summary>
    public static string GetCollectionDroid(object coll)
    {
      PropertyInfo info = coll.GetType().GetProperty("Droid");
      Droid droid = (Droid)info.GetValue(coll, null);
      return droid.ToString();
    }

    public static string GetCollectionName(object coll)
    {
      PropertyInfo info = coll.GetType().GetProperty("Name");
      return (String)info.GetValue(coll, null);
    }

    /// <summary>
    /// Searches only the project's top-level collections, not nested ones. The first exact or
    /// "T7"→"TT" name match wins.
    /// </summary>
    public static Collection FindCollectionByName(string name)
    {
      Collection listColl = null;
      string lname = name.Replace("T7", "TT");
      foreach (Collection coll in PetrelProject.PrimaryProject.Collections)
      {
        if (coll.Name == name || coll.Name == lname)
        {
          listColl = coll;
          break;
        }
      }
      return listColl;
    }

    /// <summary>
    /// Scenario folders are stored under the name prefixed with "Scenario: ". Unlike the other
    /// finders, the whole collection tree is searched and no "T7"/"TT" variant is tried.
    /// </summary>
    public static Collection FindScenarioCollectionByName(string name)
    {
      String sname = "Scenario: " + name;
      return FindScenarioCollectionByName(PetrelProject.PrimaryProject.Collections, sname);
    }

    /// <summary>
    /// Depth-first and pre-order: each collection is tested before its children, so the match
    /// closest to the top along the first branch is returned.
    /// </summary>
    private static Collection FindScenarioCollectionByName(IEnumerable<Collection> colls, string name)
    {
      foreach (Collection coll in colls)
      {
        if (coll.Name.Equals(name))
          return coll;
        Collection ret = FindScenarioCollectionByName(coll.Collections, name);
        if (ret != null)
          return ret;
      }
      return null;
    }

    /// <summary>
    /// Although the search covers nested collections, a missing scenario folder is always created
    /// at the top level of the project. As in GetCreateAllList, the commit runs in finally even
    /// after an exception.
    /// </summary>
    public static Collection GetCreateScenarioCollection(string name)
    {
      Collection list = null;
      list = FindScenarioCollectionByName(name);
      if (list == null)
      {
        string sname = "Scenario: " + name;
        using (ITransaction trans = DataManager.NewTransaction())
        {
          try
          {
            Diag.Msg(0, "Creating new scenario list {0}\n", sname);
            trans.Lock(PetrelProject.PrimaryProject);
            list = PetrelProject.PrimaryProject.CreateCollection(sname);
          }
          catch (Exception ex)
          {
            Diag.Msg(0, "{0}\n{1}\n", ex.Message, ex.StackTrace);
          }
          finally
          {
            trans.Commit();
          }
        }
      }
      return list;
    }

    public static SurveyCollection FindSurveyCollectionByName(SeismicProject proj, string name)
    {
      SurveyCollection coll = null;
      string cname = name.Replace("T7", "TT");
      foreach (SurveyCollection srvyColl in proj.SurveyCollections)
      {
        if (srvyColl.Name == name || srvyColl.Name == cname)
        {
          coll = srvyColl;
          break;
        }
      }
      return coll;
    }

    public static InterpretationCollection FindInterpretationCollectionByName(SeismicProject proj, string name)
    {
      InterpretationCollection coll = null;
      string cname = name.Replace("T7", "TT");
      foreach (InterpretationCollection intColl in proj.InterpretationCollections)
      {
        if (intColl.Name == name || intColl.Name == cname)
        {
          coll = intColl;
          break;
        }
      }
      return coll;
    }

    /// <summary>
    /// Returns null when the well root has no borehole collection. Otherwise it looks only at the
    /// direct children of that root collection.
    /// </summary>
    public static BoreholeCollection FindBoreholeCollectionByName(string name)
    {
      BoreholeCollection coll = null;
      string bname = name.Replace("T7", "TT");
      if (WellRoot.Get(PetrelProject.PrimaryProject).HasBoreholeCollection)
      {
        foreach (BoreholeCollection brCOll in WellRoot.Get(PetrelProject.PrimaryProject).BoreholeCollection.BoreholeCollections)
        {
          if (brCOll.Name == name || brCOll.Name == bname)
          {
            coll = brCOll;
            break;
          }
        }
      }
      return coll;
    }

    public static ModelCollection FindModelCollectionByName(string name)
    {
      ModelCollection coll = null;
      string cname = name.Replace("T7", "TT");
      foreach (ModelCollection modelColl in PetrelProject.PrimaryProject.ModelCollections)
      {
        if (modelColl.Name == name || modelColl.Name == cname)
        {
          coll = modelColl;
          break;
        }
      }
      return coll;
    }

    /// <summary>
    /// Collects every 2D line collection under the seismic project's seismic and survey folders.
    /// Nested line collections come before their parents, because each one is added only after its
    /// children.
    /// </summary>
    public static List<SeismicLine2DCollection> GetAllSeismicLine2DCollections()
    {
      List<SeismicLine2DCollection> colls = new List<SeismicLine2DCollection>();
      var seisRoot = SeismicRoot.Get(PetrelProject.PrimaryProject);
      
      if (seisRoot.SeismicProject != null)
      {
        SeismicProject proj = SeismicRoot.Get(PetrelProject.PrimaryProject).SeismicProject;
        foreach (SeismicCollection coll in proj.SeismicCollections)
          GetSeismicLine2DCollections(coll, colls);
        foreach (SurveyCollection coll in proj.SurveyCollections)
          GetSeismicLine2DCollections(coll, colls);
      }
      return colls;
    }

    /// <summary>
    /// Survey folders add nothing themselves. They only pass the walk down to nested survey and
    /// seismic folders.
    /// </summary>
    private static void GetSeismicLine2DCollections(SurveyCollection coll, List<SeismicLine2DCollection> lineColls)
    {
      foreach (SurveyCollection scoll in coll.SurveyCollections)
        GetSeismicLine2DCollections(scoll, lineColls);
      foreach (SeismicCollection scoll in coll.SeismicCollections)
        GetSeismicLine2DCollections(scoll, lineColls);
    }

    private static void GetSeismicLine2DCollections(SeismicCollection coll, List<SeismicLine2DCollection> lineColls)
    {
      foreach (SeismicLine2DCollection dcoll in coll.SeismicLine2DCollections)
        GetSeismicLine2DCollections(dcoll, lineColls);
      foreach (SeismicCollection scoll in coll.SeismicCollections)
        GetSeismicLine2DCollections(scoll, lineColls);
    }

    /// <summary>
    /// Post-order: children are added first and then coll, so a parent always follows its
    /// sub-collections in the list.
    /// </summary>
    private static void GetSeismicLine2DCollections(SeismicLine2DCollection coll, List<SeismicLine2DCollection> lineColls)
    {
      foreach (SeismicLine2DCollection dcoll in coll.SeismicLine2DCollections)
        GetSeismicLine2DCollections(dcoll, lineColls);
      lineColls.Add(coll);
    }

    /// <summary>
    /// Survey folders are walked but never added. Each SeismicCollection is added before its
    /// children, so parents precede sub-collections.
    /// </summary>
    public static List<SeismicCollection> GetAllSeismicCollections()
    {
      List<SeismicCollection> colls = new List<SeismicCollection>();
      var seisRoot = SeismicRoot.Get(PetrelProject.PrimaryProject);
      if (seisRoot.SeismicProject != null)
      {
        SeismicProject proj = SeismicRoot.Get(PetrelProject.PrimaryProject).SeismicProject;
        foreach (SeismicCollection coll in proj.SeismicCollections)
          GetSeismicCollections(colls, coll);
        foreach (SurveyCollection coll in proj.SurveyCollections)
          GetSeismicCollections(colls, coll);
      }
      return colls;
    }

    public static void GetSeismicCollections(List<SeismicCollection> colls, SurveyCollection srvyColl)
    {
      foreach (SeismicCollection subColl in srvyColl.SeismicCollections)
        GetSeismicCollections(colls, subColl);
      foreach (SurveyCollection subColl in srvyColl.SurveyCollections)
        GetSeismicCollections(colls, subColl);
    }

    public static void GetSeismicCollections(List<SeismicCollection>colls, SeismicCollection seisColl)
    {
      colls.Add(seisColl);
      foreach (SeismicCollection subColl in seisColl.SeismicCollections)
        GetSeismicCollections(colls, subColl);
    }

    /// <summary>
    /// Starts from the grid's root fault collection and lists it first, followed by its
    /// sub-collections in pre-order. It returns an empty list when the grid has none.
    /// </summary>
    public static List<FaultCollection> GetAllFaultCollections(Grid grid)
    {
      List<FaultCollection> colls = new List<FaultCollection>();
      if (grid.FaultCollection != null)
        GetFaultCollections(colls, grid.FaultCollection);
      return colls;
    }

    public static void GetFaultCollections(List<FaultCollection> colls, FaultCollection coll)
    {
      colls.Add(coll);
      foreach (FaultCollection subColl in coll.FaultCollections)
        GetFaultCollections(colls, subColl);
    }

    public static List<SeismicCube> GetSeismicCubesForSeismicCollection(SeismicCollection srvy)
    {
      List<SeismicCube> cubes = new List<SeismicCube> ();
      GetSeismicCubesForSeismicCollection(srvy, cubes);
      return cubes;
    }

    /// <summary>
    /// Sub-collections are visited before the collection's own cubes, so their cubes come first in
    /// the list.
    /// </summary>
    private static void GetSeismicCubesForSeismicCollection(SeismicCollection srvy, List<SeismicCube> cubes)
    {
      foreach (SeismicCollection subColl in srvy.SeismicCollections)
        GetSeismicCubesForSeismicCollection(subColl, cubes);
      foreach (SeismicCube cube in srvy.SeismicCubes)
      {
        // A cube whose IsStorageGood is false is skipped together with every cube derived from it,
        // since the recursion only descends through accepted cubes.
        if (cube.IsStorageGood)
        {
          cubes.Add(cube);
          GetSeismicCubesForSeismicCube(cube, cubes);
        }
      }
     }

    private static void GetSeismicCubesForSeismicCube(SeismicCube cube, List<SeismicCube> cubes)
    {
      foreach (SeismicCube subcube in cube.SeismicCubes)
      {
        if (subcube.IsStorageGood)
        {
          cubes.Add(subcube);
          GetSeismicCubesForSeismicCube(subcube, cubes);
        }
      }
    }

    /// <summary>
    /// Searches interpretation folders on the seismic root and on the seismic project.
    /// SeismicProject is read without a null check, so a project with no seismic project throws
    /// here.
    /// </summary>
    public static List<HorizonInterpretation3D> GetHorizonInterpretation3DForSeismicCollection(SeismicCollection srvy)
    {
      List<HorizonInterpretation3D> hrzn3ds = new List<HorizonInterpretation3D>();
      SeismicRoot seisRoot = SeismicRoot.Get(PetrelProject.PrimaryProject);
      foreach (InterpretationCollection interpColl in seisRoot.InterpretationCollections)
        GetHorizonInterpretation3DForSeismicCollection(srvy, interpColl, hrzn3ds);
      foreach (InterpretationCollection interpColl in seisRoot.SeismicProject.InterpretationCollections)
        GetHorizonInterpretation3DForSeismicCollection(srvy, interpColl, hrzn3ds);
      return hrzn3ds;
    }

    private static void GetHorizonInterpretation3DForSeismicCollection(SeismicCollection srvy, InterpretationCollection coll, List<HorizonInterpretation3D> hrzn3ds)
    {
      foreach (HorizonInterpretation interp in coll.HorizonInterpretations)
      {
        foreach (HorizonInterpretation3D hrzn in interp.HorizonInterpretation3Ds)
        {
          // Keeps only 3D interpretations whose SeismicCollection is srvy, compared with ==.
          // Sub-folders are then searched recursively with the same test.
          if (hrzn.SeismicCollection == srvy)
            hrzn3ds.Add(hrzn);
        }
      }
      foreach (InterpretationCollection intCol in coll.InterpretationCollections)
        GetHorizonInterpretation3DForSeismicCollection(srvy, intCol, hrzn3ds);
    }

    /// <summary>
    /// True only for an object whose runtime type is exactly one of the five listed collection
    /// types and whose name starts with "Unlisted TT" or "Unlisted T7". The name is read before the
    /// type check, so coll must expose a Name property.
    /// </summary>
    public static bool IsCollectionAllList(object coll)
    {
      string prevAll = "Unlisted TT";
      string lastAll = "Unlisted T7";
      string name = GetCollectionName(coll);

      if (coll.GetType() != typeof(InterpretationCollection) &&
          coll.GetType() != typeof(Collection) &&
          coll.GetType() != typeof(ModelCollection) &&
          coll.GetType() != typeof(BoreholeCollection) &&
          coll.GetType() != typeof(SurveyCollection))
        return false;
      return name.StartsWith(prevAll) || name.StartsWith(lastAll);
    }

    /// <summary>
    /// Locks parentColl in the caller's transaction before adding the sub-collection. Committing is
    /// left to the caller.
    /// </summary>
    public static FaultCollection CreateFaultCollection(ITransaction trans, FaultCollection parentColl, string name)
    {
      trans.Lock(parentColl);
      return parentColl.CreateFaultCollection(name);
    }

    public static Collection CreateCollection(ITransaction trans, string name)
    {
      trans.Lock(PetrelProject.PrimaryProject);
      return PetrelProject.PrimaryProject.CreateCollection(name);
    }

    /// <summary>
    /// When the project has no seismic project yet, the root is locked and one is created first.
    /// Otherwise the existing project is locked. Either way the new interpretation folder is added
    /// to that project.
    /// </summary>
    public static InterpretationCollection CreateInterpretationCollection(ITransaction trans, string name)
    {
      SeismicProject proj;
      SeismicRoot root = SeismicRoot.Get(PetrelProject.PrimaryProject);
      if (root.HasSeismicProject == false)
      {
        trans.Lock(root);
        proj = root.CreateSeismicProject();
      }
      else
      {
        proj = SeismicRoot.Get(PetrelProject.PrimaryProject).SeismicProject;
        trans.Lock(proj);

      }
      return proj.CreateInterpretationCollection(name);
    }

    public static SurveyCollection CreateSurveyCollection(ITransaction trans, string name)
    {
      SeismicProject proj;
      SeismicRoot root = SeismicRoot.Get(PetrelProject.PrimaryProject);
      if (root.HasSeismicProject == false)
      {
        trans.Lock(root);
        proj = root.CreateSeismicProject();
      }
      else
      {
        proj = SeismicRoot.Get(PetrelProject.PrimaryProject).SeismicProject;
        trans.Lock(proj);
      }
      return proj.CreateSurveyCollection(name);
    }

    /// <summary>
    /// Creating the root borehole collection locks the whole project. When the root already exists,
    /// only that collection is locked. The named folder is then added inside the root collection.
    /// </summary>
    public static BoreholeCollection CreateBoreholeCollection(ITransaction trans, string name)
    {
      WellRoot root = WellRoot.Get(PetrelProject.PrimaryProject);
      BoreholeCollection boreColl = null;
      if (root.HasBoreholeCollection == false)
      {
        trans.Lock(PetrelProject.PrimaryProject);
        boreColl = root.CreateBoreholeCollection();
      }
      else
      {
        boreColl = root.BoreholeCollection;
        trans.Lock(boreColl);
      }
      return boreColl.CreateBoreholeCollection(name);
    }

    /// <summary>
    /// Locks coll, creates the network in the given domain, applies the colour and passes guid with
    /// the new object to DroidMapper's AddDroid. Colour is silently skipped when it cannot be
    /// changed.
    /// </summary>
    public static FractureNetwork CreateFractureNetwork(ITransaction trans, ModelCollection coll, String name, string guid, Color color, Domain domain)
    {
      trans.Lock(coll);
      FractureNetwork fnwk = coll.CreateFractureNetwork( name, domain);
      SetDomainObjectColor(fnwk, color);
      DroidMapper.Instance.AddDroid(guid, fnwk);
      return fnwk;
    }

    /// <summary>
    /// The same lock, create, colour and AddDroid order applies to fault and horizon
    /// interpretations, with the domain logged as well for faults.
    /// </summary>
    public static FaultInterpretation CreateFaultInterpretation(ITransaction trans, InterpretationCollection coll, String name, 
      string guid, Color color, Domain domain)
    {
      trans.Lock(coll);
      Diag.Msg(0, "Create fault interpretation {0} with domain {1}\n", name, domain);
      FaultInterpretation fInterp = coll.CreateFaultInterpretation(name, domain );
      SetDomainObjectColor(fInterp, color);
      DroidMapper.Instance.AddDroid(guid, fInterp);
      return fInterp;
    }

    public static HorizonInterpretation CreateHorizonInterpretation(ITransaction trans, InterpretationCollection coll, String name, 
      string guid, Color color, Domain domain)
    {
      trans.Lock(coll);
      HorizonInterpretation hInterp = coll.CreateHorizonInterpretation(name, domain);
      SetDomainObjectColor(hInterp, color);
      DroidMapper.Instance.AddDroid(guid, hInterp);
      return hInterp;
    }

    /// <summary>
    /// Unlike the other creators, this one registers guid through DroidMapper's SetDroid rather
    /// than AddDroid.
    /// </summary>
    public static Borehole CreateBorehole(ITransaction trans, BoreholeCollection coll, String name, string guid, Color color)
    {
      trans.Lock(coll);
      Borehole bore = coll.CreateBorehole(name);
      SetDomainObjectColor(bore, color);
      DroidMapper.Instance.SetDroid(guid, bore);
      return bore;
    }
  }
}
