/*
 * Builds and tears down a Windows Forms tree of Petrel model objects under one root node titled
 * "Models". The objects shown are structural geology frameworks, framework-modeling collections,
 * model collections with their depth grids and property collections, and fracture networks.
 * PopulateTree walks each hierarchy with type-specific overloads that add a node, recurse, then
 * remove the node again when it ended up with no children, subscribing to change events only on
 * the nodes that stay. UnPopulateTree walks those same nodes by the exact type of each Tag,
 * detaching the handlers before clearing the nodes, so it must run against the tree PopulateTree
 * built. Every change handler only starts updateTimer.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.FrameworkModeling;
using Slb.Ocean.Petrel.DomainObject.Internal;
using Slb.Ocean.Petrel.DomainObject.PillarGrid;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.DomainObject.StructuralGeology;
using Slb.Ocean.Petrel.DomainObjectExtensions;
using System.Collections.Generic;
using Image = System.Drawing.Image;
using Horizon = Slb.Ocean.Petrel.DomainObject.StructuralGeology.Horizon;

namespace TT.Plugins.Export.Tree
{
  public class ModelTreeView : DomTreeView
  {
    #region DomTreeView Methods and Overrides

    public override void PopulateTree()
    {
      // The root node has a null Tag, while every node added beneath it carries its domain object
      // as Tag, which UnPopulateTree reads to choose the matching overload.
      TreeNode modelNode = AddNode(null, "Models", null);

      IEnumerable<ModelCollection> modelCollections = PetrelProject.PrimaryProject.ModelCollections;
      // The project-level handlers attached here are removed in the top-level UnPopulateTree, and
      // only when the tree still holds a root node.
      PetrelProject.PrimaryProject.ModelCollectionsChanged += ModelCollectionsChanged;

      IFractureNetworkAccess fna = PetrelProject.PrimaryProject.GetFractureNetworkAccess();
      fna.FractureNetworksChanged += FractureNetworksChanged;

      StructuralGeologyRoot sgRoot = StructuralGeologyRoot.Get(PetrelProject.PrimaryProject);
      // Structural geology frameworks are added first, and each removes its own node again if it
      // has neither structural models nor a fault framework to show.
      foreach (Slb.Ocean.Petrel.DomainObject.StructuralGeology.StructuralFramework framework in sgRoot.StructuralFrameworks)
        PopulateTree(framework, modelNode);
      sgRoot.StructuralFrameworksChanged += SgStructuralFrameworksChanged;

      StructuralFrameworkCollection defaultCollection = FrameworkModelingRoot.GetInstance().StructuralFrameworkCollectionRoot;
      // The default collection is skipped inside the loop and added afterwards only if the
      // enumeration did not yield it; when the enumeration does yield it, this method gives it no
      // node.
      bool foundDefault = false;
      foreach (StructuralFrameworkCollection modelingColl in FrameworkModelingRoot.GetInstance().StructuralFrameworkCollections)
      {
        if (modelingColl != defaultCollection) PopulateTree(modelingColl, modelNode);
        else foundDefault = true;
      }
      if (!foundDefault) PopulateTree(defaultCollection, modelNode);

      // Model collections come from the enumerable read at the top and are placed after the
      // framework nodes.
      foreach (ModelCollection coll in modelCollections)
        PopulateTree(coll, modelNode);

      // Fracture networks held directly by the project go straight under the root, and their nodes
      // are always kept because the FractureNetwork overload never removes its node.
      foreach (FractureNetwork fn in fna.FractureNetworks)
        PopulateTree(fn, modelNode);
      
      // When every branch was pruned, the root's text becomes the empty-state message; Nodes[0] is
      // the root added above only if the tree held no nodes before this call.
      if (Nodes.Count > 0 && Nodes[0].Nodes.Count == 0)
        Nodes[0].Text = "No Models Available";
    }

    public override void UnPopulateTree()
    {
      // An empty tree means nothing was populated, so the project-level handlers are left
      // untouched as well.
      if (Nodes.Count > 0)
      {
        TreeNode modelNode = Nodes[0];

        foreach (TreeNode childNode in modelNode.Nodes)
        {
          // Dispatch compares exact runtime types, so a Tag of a derived type matches no branch
          // and is skipped, and a child with a null Tag throws here.
          if (childNode.Tag.GetType() == typeof(ModelCollection))
            UnPopulateTree((ModelCollection) childNode.Tag, childNode);
          else if (childNode.Tag.GetType() == typeof(FractureNetwork))
            UnPopulateTree((FractureNetwork) childNode.Tag, childNode);
          else if (childNode.Tag.GetType() == typeof(StructuralFrameworkCollection))
            UnPopulateTree((StructuralFrameworkCollection)childNode.Tag, childNode);
          else if (childNode.Tag.GetType() == typeof(Slb.Ocean.Petrel.DomainObject.StructuralGeology.StructuralFramework))
            UnPopulateTree((Slb.Ocean.Petrel.DomainObject.StructuralGeology.StructuralFramework)childNode.Tag, childNode);
        }
        // Clearing comes after the walk because the walk reads each node's Tag to know which
        // handlers to detach.
        Nodes.Clear();

        PetrelProject.PrimaryProject.ModelCollectionsChanged -= ModelCollectionsChanged;
        IFractureNetworkAccess fna = PetrelProject.PrimaryProject.GetFractureNetworkAccess();
        fna.FractureNetworksChanged -= FractureNetworksChanged;
        StructuralGeologyRoot.Get(PetrelProject.PrimaryProject).StructuralFrameworksChanged -= SgStructuralFrameworksChanged;
      }
    }

    public override bool IsTypeCheckInheritable(Type domType)
    {
      // Grid is the only type answered with false; every other type, including types derived from
      // Grid, returns true.
      return (domType != typeof(Grid));
    }

    public override bool IsDomainObjectLeaf(IDomainObject obj)
    {
      bool isleaf = false;

      // Seven types count as leaves, matched by exact runtime type so subclasses do not; Grid is
      // among them even though PopulateTree places a property collection under each grid node.
      if (obj.GetType() == typeof(Grid))
        isleaf = true;
      else if (obj.GetType() == typeof(FractureNetwork))
        isleaf = true;
      else if (obj.GetType() == typeof(FaultModel))
        isleaf = true;
      else if (obj.GetType() == typeof(HorizonModel))
        isleaf = true;
      else if (obj.GetType() == typeof(FinalFault))
        isleaf = true;
      else if (obj.GetType() == typeof(Horizon))
        isleaf = true;
      else if (obj.GetType() == typeof(InitialFault))
        isleaf = true;

      return isleaf;
    }

    #endregion DomTreeView Methods and Overrides

    #region Specializations for Building and Removing the Tree

    /*
     * Populate the tree
     */

    private void PopulateTree(Slb.Ocean.Petrel.DomainObject.StructuralGeology.StructuralFramework framework, TreeNode parentNode)
    {
      // Only StructuralModelsChanged is watched at this level; the fault framework branch attaches
      // its own handler.
      TreeNode fmwkNode = AddNode(parentNode, framework.Name, framework);
      foreach (StructuralModel model in framework.StructuralModels)
        PopulateTree(model, fmwkNode);
      if (framework.FaultFramework != null)
        PopulateTree(framework.FaultFramework, fmwkNode);
      // Pruning and subscribing exclude each other: a node is either removed or gets handlers, so
      // every attached handler stays reachable by UnPopulateTree through a node that still exists.
      if (fmwkNode.Nodes.Count == 0)
        RemoveNode(parentNode, fmwkNode);
      else
        framework.StructuralModelsChanged += SGStructuralModelsChanged;
    }

    private void PopulateTree(FaultFramework fmwk, TreeNode parentNode)
    {
      TreeNode fmwkNode = AddNode(parentNode, fmwk.Name, fmwk);
      // Initial faults are bare nodes with no handlers; changes to the list reach the tree only
      // through InitialFaultsChanged on the framework.
      foreach (InitialFault f in fmwk.InitialFaults)
        AddNode(fmwkNode, f.Name, f);
      if (fmwkNode.Nodes.Count == 0)
        RemoveNode(parentNode, fmwkNode);
      else
        fmwk.InitialFaultsChanged += InitialFaultsChanged;
    }

    private void PopulateTree(StructuralModel model, TreeNode parentNode)
    {
      // A structural model attaches no handler itself, and its node stays only if its fault or
      // horizon collection survived pruning.
      TreeNode modelNode = AddNode(parentNode, model.Name, model);
      PopulateTree(model.FinalFaultCollection, modelNode);
      PopulateTree(model.HorizonCollection, modelNode);
      if (modelNode.Nodes.Count == 0)
        RemoveNode(parentNode, modelNode);
    }

    private void PopulateTree(FinalFaultCollection faultColl, TreeNode parentNode)
    {
      TreeNode fltNode = AddNode(parentNode, faultColl.Name, faultColl);
      foreach (FinalFault flt in faultColl.FinalFaults)
        AddNode(fltNode, flt.Name, flt);
      if (fltNode.Nodes.Count == 0)
        RemoveNode(parentNode, fltNode);
      else
        faultColl.FinalFaultsChanged += FinalFaultsChanged;
    }

    private void PopulateTree(HorizonCollection horColl, TreeNode parentNode)
    {
      TreeNode horNode = AddNode(parentNode, horColl.Name, horColl);
      // Horizons, like final faults, are added as bare nodes, and only the collection's
      // HorizonsChanged event is watched.
      foreach (Horizon hor in horColl.Horizons)
        AddNode(horNode, hor.Name, hor);
      if (horNode.Nodes.Count == 0)
        RemoveNode(parentNode, horNode);
      else
        horColl.HorizonsChanged += HorizonsChanged;
    }

    private void PopulateTree(StructuralFrameworkCollection coll, TreeNode parentNode)
    {
      TreeNode modelCollNode = AddNode(parentNode, coll.Name, coll);
      // Child collections recurse into this same overload before the frameworks, so nested
      // collections are listed first and are pruned on their own when empty.
      foreach (StructuralFrameworkCollection childColl in coll.StructuralFrameworkCollections)
        PopulateTree(childColl, modelCollNode);
      foreach (Slb.Ocean.Petrel.DomainObject.FrameworkModeling.StructuralFramework framework in coll.StructuralFrameworks)
        PopulateTree(framework, modelCollNode);

      if (modelCollNode.Nodes.Count == 0)
        RemoveNode(parentNode, modelCollNode);
      else
      {
        // These three subscriptions are removed together in the StructuralFrameworkCollection
        // UnPopulateTree, which must stay in step if one is added here.
        coll.Changed += DomainObjectChanged;
        coll.StructuralFrameworkCollectionsChanged += StructuralFrameworkCollectionsChanged;
        coll.StructuralFrameworksChanged += StructuralFrameworksChanged;
      }
    }

    private void PopulateTree(Slb.Ocean.Petrel.DomainObject.FrameworkModeling.StructuralFramework sfw, TreeNode parentNode)
    {
      TreeNode sfwNode = AddNode(parentNode, sfw.Name, sfw);
      // FaultModelCount and HorizonModelCount decide whether the grouping nodes exist at all, so a
      // group is only created when it will receive at least one model node and never needs
      // pruning.
      if (sfw.FaultModelCount != 0)
      {
        // This grouping node is tagged with the FaultModels collection. UnPopulateTree for the
        // framework walks the children of each grouping node to detach the FaultModel handlers
        // below it.
        TreeNode fltsNode = AddNode(sfwNode, "Faults", Resources.fault_model_closed, Resources.fault_model_closed, sfw.FaultModels);
        foreach (FaultModel flt in sfw.FaultModels)
          PopulateTree(flt, fltsNode);
      }
      if (sfw.HorizonModelCount != 0)
      {
        // The same resource is passed for both image arguments, mirroring the Faults group above.
        TreeNode horsNode = AddNode(sfwNode, "Horizons", Resources.horiz_model_closed, Resources.horiz_model_closed, sfw.HorizonModels);
        foreach (HorizonModel hor in sfw.HorizonModels)
          PopulateTree(hor, horsNode);
      }

      // A framework is kept whenever at least one grouping node was added.
      if (sfwNode.Nodes.Count == 0)
        RemoveNode(parentNode, sfwNode);
      else
      {
        sfw.Changed += DomainObjectChanged;
        sfw.FaultModelsChanged += FaultModelsChanged;
        sfw.HorizonModelsChanged += HorizonModelsChanged;
      }
    }

    private void PopulateTree(FaultModel faultModel, TreeNode parentNode)
    {
      // Model leaf nodes are never pruned and always subscribe to Changed; each is undone by the
      // matching UnPopulateTree overload reached through its grouping node.
      TreeNode fNode = AddNode(parentNode, faultModel.Name, faultModel);
      faultModel.Changed += DomainObjectChanged;
    }

    private void PopulateTree(HorizonModel horizModel, TreeNode parentNode)
    {
      TreeNode hNode = AddNode(parentNode, horizModel.Name, horizModel);
      horizModel.Changed += DomainObjectChanged;
    }

    private void PopulateTree(ModelCollection coll, TreeNode parentNode)
    {
      TreeNode modelCollNode = AddNode(parentNode, coll.Name, coll);

      PillarGridRoot pillarGridRoot = PillarGridRoot.Get(PetrelProject.PrimaryProject);
      IEnumerable<Grid> grids = pillarGridRoot.GetGrids(coll);
      foreach (Grid grid in grids)
      {
        // Only elevation-depth grids are shown, so a collection whose grids are all in other
        // domains and that has no fracture networks gets pruned.
        if (grid.Domain == Domain.ELEVATION_DEPTH)
          PopulateTree(grid, modelCollNode);
      }

      // The collection's own fracture-network access supplies both the nodes below and the
      // FractureNetworksChanged subscription, which shares its handler with the project-level
      // networks.
      IFractureNetworkAccess fna = coll.GetFractureNetworkAccess();
      foreach (FractureNetwork net in fna.FractureNetworks)
        PopulateTree(net, modelCollNode);

      if (modelCollNode.Nodes.Count == 0)
        RemoveNode(parentNode, modelCollNode);
      else
      {
        coll.Changed += DomainObjectChanged;
        coll.ModelsChanged += ModelsChanged;
        fna.FractureNetworksChanged += FractureNetworksChanged;
      }
    }

    private void PopulateTree(Grid grid, TreeNode parentNode)
    {
      TreeNode gridNode = AddNode(parentNode, grid.Name, grid);
      grid.Changed += DomainObjectChanged;
      // A grid node is always kept, even when its property collection is pruned for having nothing
      // in it.
      PopulateTree(grid.PropertyCollection, gridNode);
    }

    private void PopulateTree(PropertyCollection coll, TreeNode parentNode)
    {
      TreeNode propCollNode = AddNode(parentNode, coll.Name, coll);
      // Nested property collections recurse before the properties and are pruned independently, so
      // an empty sub-collection leaves no node behind.
      foreach (PropertyCollection childColl in coll.PropertyCollections)
        PopulateTree(childColl, propCollNode);
      foreach (Property prop in coll.Properties)
        PopulateTree(prop, propCollNode);

      if (propCollNode.Nodes.Count == 0)
        RemoveNode(parentNode, propCollNode);
      else
      {
        coll.Changed += DomainObjectChanged;
        coll.PropertiesChanged += PropertiesChanged;
        coll.PropertyCollectionsChanged += PropertyCollectionsChanged;
      }
    }

    private void PopulateTree(Property prop, TreeNode parentNode)
    {
      TreeNode propNode = AddNode(parentNode, prop.Name, prop);
      prop.Changed += DomainObjectChanged;
    }

    private void PopulateTree(FractureNetwork net, TreeNode parentNode)
    {
      // Because this node is never removed, any collection that receives a fracture network always
      // survives pruning.
      TreeNode netNode = AddNode(parentNode, net.Name, net);
      net.Changed += DomainObjectChanged;
    }


    /*
     *  Unpopulate Tree
     */

    private void UnPopulateTree (Slb.Ocean.Petrel.DomainObject.StructuralGeology.StructuralFramework framework, TreeNode node)
    {
      // Handlers are detached first; the child walk then reaches structural models and the fault
      // framework, and any other Tag type is ignored.
      framework.StructuralModelsChanged -= SGStructuralModelsChanged;
      foreach (TreeNode child in node.Nodes)
      {
        if (child.Tag.GetType() == typeof(StructuralModel))
          UnPopulateTree((StructuralModel)child.Tag, child);
        else if (child.Tag.GetType() == typeof(FaultFramework))
          UnPopulateTree((FaultFramework)child.Tag, child);
      }
      node.Nodes.Clear();
    }

    private void UnPopulateTree(FaultFramework fmwk, TreeNode node)
    {
      fmwk.InitialFaultsChanged -= InitialFaultsChanged;
      node.Nodes.Clear();
    }

    private void UnPopulateTree(StructuralModel model, TreeNode node)
    {
      // A structural model has no handler of its own, so only its fault and horizon collection
      // children need detaching.
      foreach (TreeNode child in node.Nodes)
      {
        if (child.Tag.GetType() == typeof(FinalFaultCollection))
          UnPopulateTree((FinalFaultCollection)child.Tag, child);
        else if (child.Tag.GetType() == typeof(HorizonCollection))
          UnPopulateTree((HorizonCollection)child.Tag, child);
      }
      node.Nodes.Clear();
    }

    private void UnPopulateTree(FinalFaultCollection faultColl, TreeNode node)
    {
      faultColl.FinalFaultsChanged -= FinalFaultsChanged;
      // Final fault nodes carry no handlers, so clearing them needs no walk over the children.
      node.Nodes.Clear();
    }

    private void UnPopulateTree(HorizonCollection horColl, TreeNode node)
    {
      horColl.HorizonsChanged -= HorizonsChanged;
      node.Nodes.Clear();
    }

    private void UnPopulateTree(StructuralFrameworkCollection coll, TreeNode node)
    {
      // Handlers are detached before recursing, and nested collections and frameworks are then
      // reached through the child nodes with the exact-type check.
      coll.Changed -= DomainObjectChanged;
      coll.StructuralFrameworkCollectionsChanged -= StructuralFrameworkCollectionsChanged;
      coll.StructuralFrameworksChanged -= StructuralFrameworksChanged;

      foreach (TreeNode child in node.Nodes)
      {
        if (child.Tag.GetType() == typeof(StructuralFrameworkCollection))
          UnPopulateTree((StructuralFrameworkCollection)child.Tag, child);
        else if (child.Tag.GetType() == typeof(Slb.Ocean.Petrel.DomainObject.FrameworkModeling.StructuralFramework))
          UnPopulateTree((Slb.Ocean.Petrel.DomainObject.FrameworkModeling.StructuralFramework)child.Tag, child);
      }

      node.Nodes.Clear();
    }

    private void UnPopulateTree(Slb.Ocean.Petrel.DomainObject.FrameworkModeling.StructuralFramework sfw, TreeNode node)
    {
      sfw.Changed -= DomainObjectChanged;
      sfw.FaultModelsChanged -= FaultModelsChanged;
      sfw.HorizonModelsChanged -= HorizonModelsChanged;

      // The walk goes two levels down, past the Faults and Horizons grouping nodes to the model
      // nodes; a grouping node's own Tag matches neither type and is skipped.
      foreach (TreeNode child in node.Nodes)
      {
        foreach (TreeNode leaf in child.Nodes)
        {
          if (leaf.Tag.GetType() == typeof(FaultModel))
            UnPopulateTree((FaultModel)leaf.Tag, leaf);
          else if (leaf.Tag.GetType() == typeof(HorizonModel))
            UnPopulateTree((HorizonModel)leaf.Tag, leaf);
        }
      }
      node.Nodes.Clear();
    }

    private void UnPopulateTree(FaultModel model, TreeNode node)
    {
      // Leaf nodes have no children, so only the Changed handler is detached, and the node itself
      // is cleared by its parent.
      model.Changed -= DomainObjectChanged;
    }

    private void UnPopulateTree(HorizonModel model, TreeNode node)
    {
      model.Changed -= DomainObjectChanged;
    }

    private void UnPopulateTree(ModelCollection coll, TreeNode node)
    {
      coll.Changed -= DomainObjectChanged;
      coll.ModelsChanged -= ModelsChanged;
      // The fracture-network handler is detached through the collection's access object, matching
      // where PopulateTree attached it.
      IFractureNetworkAccess fna = coll.GetFractureNetworkAccess();
      fna.FractureNetworksChanged -= FractureNetworksChanged;
      foreach (TreeNode child in node.Nodes)
      {
        if (child.Tag.GetType() == typeof (Grid))
          UnPopulateTree((Grid) child.Tag, child);
        else if (child.Tag.GetType() == typeof (FractureNetwork))
          UnPopulateTree((FractureNetwork) child.Tag, child);
      }

      node.Nodes.Clear();
    }

    private void UnPopulateTree(PropertyCollection coll, TreeNode node)
    {
      coll.Changed -= DomainObjectChanged;
      coll.PropertiesChanged -= PropertiesChanged;
      coll.PropertyCollectionsChanged -= PropertyCollectionsChanged;

      foreach (TreeNode child in node.Nodes)
      {
        if (child.Tag.GetType() == typeof (PropertyCollection))
          UnPopulateTree((PropertyCollection) child.Tag, child);
        else if (child.Tag.GetType() == typeof (Property))
          UnPopulateTree((Property) child.Tag, child);
      }

      node.Nodes.Clear();
    }

    private void UnPopulateTree(Grid grid, TreeNode node)
    {
      grid.Changed -= DomainObjectChanged;
      // A grid node only ever holds its single property collection node.
      foreach (TreeNode child in node.Nodes)
      {
        if (child.Tag.GetType() == typeof (PropertyCollection))
          UnPopulateTree((PropertyCollection) child.Tag, child);
      }
      node.Nodes.Clear();
    }

    private void UnPopulateTree(Property prop, TreeNode node)
    {
      prop.Changed -= DomainObjectChanged;
    }

    private void UnPopulateTree(FractureNetwork net, TreeNode node)
    {
      net.Changed -= DomainObjectChanged;
    }
    #endregion Specializations for Building and Removing the Tree

    #region Changed Event Handling

    /// <remarks>
    /// This is used to to handle the domain object change events.
    /// </remarks>
    private void DomainObjectChanged(object sender, DomainObjectChangeEventArgs e)
    {
      // All change handlers share this body: they ignore the event arguments, start updateTimer,
      // and do nothing when it is null; none of them edits the tree directly.
      if (updateTimer != null)
        updateTimer.Start();
    }

    /// <remarks>
    /// This is used to to handle the domain object collection change events.
    /// </remarks>
    private void SgStructuralFrameworksChanged(object sender, Slb.Ocean.Petrel.Basics.ElementEnumerableChangeEventArgs e)
    {
      if (updateTimer != null)
        updateTimer.Start();
    }

    private void SGStructuralModelsChanged(object sender, Slb.Ocean.Petrel.Basics.ElementEnumerableChangeEventArgs e)
    {
      if (updateTimer != null)
        updateTimer.Start();
    }
    private void FinalFaultsChanged(object sender, Slb.Ocean.Petrel.Basics.ElementEnumerableChangeEventArgs e)
    {
      if (updateTimer != null)
        updateTimer.Start();
    }

    private void InitialFaultsChanged(object sender, Slb.Ocean.Petrel.Basics.ElementEnumerableChangeEventArgs e)
    {
      if (updateTimer != null)
        updateTimer.Start();
    }

    private void HorizonsChanged(object sender, Slb.Ocean.Petrel.Basics.ElementEnumerableChangeEventArgs e)
    {
      if (updateTimer != null)
        updateTimer.Start();
    }

    private void StructuralFrameworksChanged (object sender, DomainObjectCollectionChangeEventArgs<Slb.Ocean.Petrel.DomainObject.FrameworkModeling.StructuralFramework> e)
    {
      if (updateTimer != null)
        updateTimer.Start();
    }

    private void StructuralFrameworkCollectionsChanged (object sender, DomainObjectCollectionChangeEventArgs<StructuralFrameworkCollection> e)
    {
      if (updateTimer != null)
        updateTimer.Start();
    }

    private void FaultModelsChanged(object sender, DomainObjectCollectionChangeEventArgs<FaultModel> e)
    {
      if (updateTimer != null)
        updateTimer.Start();
    }

    private void HorizonModelsChanged(object sender, DomainObjectCollectionChangeEventArgs<HorizonModel> e)
    {
      if (updateTimer != null)
        updateTimer.Start();
    }

    private void ModelsChanged(object sender, DomainObjectCollectionChangeEventArgs<Model> args)
    {
      if (updateTimer != null)
        updateTimer.Start();
    }

    /// <summary>
    /// This and SgStructuralFrameworksChanged are attached directly to project-level objects in the
    /// top-level PopulateTree; FractureNetworksChanged is also subscribed there through the
    /// project's fracture-network access.
    /// </summary>
    private void ModelCollectionsChanged(object sender, DomainObjectCollectionChangeEventArgs<ModelCollection> args)
    {
      if (updateTimer != null)
        updateTimer.Start();
    }

    /// <summary>
    /// Shared by the project's fracture-network access object and by the access object of every
    /// kept model collection.
    /// </summary>
    private void FractureNetworksChanged(object sender, DomainObjectCollectionChangeEventArgs<FractureNetwork> e)
    {
      if (updateTimer != null)
        updateTimer.Start();
    }

    private void PropertyCollectionsChanged(object sender, DomainObjectCollectionChangeEventArgs<PropertyCollection> e)
    {
      if (updateTimer != null)
        updateTimer.Start();
    }

    private void PropertiesChanged(object sender, DomainObjectCollectionChangeEventArgs<Property> e)
    {
      if (updateTimer != null)
        updateTimer.Start();
    }
    #endregion Changed Event Handling
  }
}
