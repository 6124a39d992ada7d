/*
 * Builds a Windows Forms tree of the primary Petrel project's seismic interpretation. The tree has
 * a root "Interpretation" node over interpretation collections, the seismic project, fault patch
 * sets and fault patch set collections, and reaches down to fault and horizon interpretations.
 * Each PopulateTree overload adds a node tagged with its domain object, recurses into its
 * children, and drops any container node that ends up empty. Only kept containers subscribe to
 * change events, while leaves always do. The UnPopulateTree overloads walk the same nodes by Tag
 * type and detach the same handlers, so both sides must stay in step.
 */
using System;
using System.Windows.Forms;

using TT.Util;

using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Petrel.DomainObject.Seismic;

namespace TT.Plugins.Export.Tree
{
   /// <summary>
   /// Tree view over seismic interpretation objects whose change handlers all funnel into starting
   /// updateTimer.
   /// </summary>
   public class InterpTreeView : DomTreeView
   {
      public override void PopulateTree()
      {
         SeismicRoot root = SeismicRoot.Get(Slb.Ocean.Petrel.PetrelProject.PrimaryProject);
         PopulateTree(root, null);

         // Nodes[0] is the root "Interpretation" node. If pruning removed every child, its text is
         // replaced so the user sees why the tree is empty.
         if (Nodes.Count > 0 && Nodes[0].Nodes.Count == 0)
            Nodes[0].Text = "No Interpretation Available";
      }

      public override void UnPopulateTree()
      {
         SeismicRoot root = SeismicRoot.Get(Slb.Ocean.Petrel.PetrelProject.PrimaryProject);
         // Only a populated tree has a root node to walk. Without this check, Nodes[0] would throw
         // on an empty tree.
         if (Nodes.Count > 0)
            UnPopulateTree(root, Nodes[0]);

         Nodes.Clear();
      }

      public override bool IsTypeCheckInheritable(Type domType)
      {
         // Returns true for every type passed in.
         return true;
      }

      public override bool IsDomainObjectLeaf(IDomainObject obj)
      {
         // These are exact type comparisons, so subclasses are not treated as leaves. A
         // HorizonInterpretation is not a leaf: its 3D and 2D children are.
         return obj.GetType() == typeof(FaultInterpretation)  ||
                obj.GetType() == typeof(HorizonInterpretation2D) ||
                obj.GetType() == typeof(HorizonInterpretation3D) ||
                obj.GetType() == typeof(FaultPatchSet);
      }

      private void PopulateTree(SeismicRoot root, TreeNode parentNode)
      {
         // The root node carries a null Tag, so UnPopulateTree(SeismicRoot) only inspects its
         // children's tags.
         TreeNode node = AddNode(parentNode, "Interpretation", null);
         // Unlike nested containers, the root subscribes unconditionally, even when no children
         // survive.
         root.InterpretationCollectionsChanged += InterpretationCollectionChanged;
         foreach (InterpretationCollection coll in root.InterpretationCollections)
            PopulateTree(coll, node);

         PopulateTree(root.SeismicProject, node);
         foreach (FaultPatchSet fault in root.FaultPatchSets)
            PopulateTree(fault, node);

         foreach (FaultPatchSetCollection coll in root.FaultPatchSetCollections)
            PopulateTree(coll, node);
      }

      private void PopulateTree(SeismicProject project, TreeNode parentNode)
      {
         TreeNode node = AddNode(parentNode, project.Name, project);
         foreach (InterpretationCollection coll in project.InterpretationCollections)
            PopulateTree(coll, node);

         // Pruning example: a project holding two collections that contain no time/depth
         // interpretations. Each collection removes itself, so node.Nodes.Count is 0 and the
         // project node is removed with no handlers attached.
         if (node.Nodes.Count == 0)
            RemoveNode(parentNode, node);
         else
         {
            project.Changed += DomainObjectChanged;
            project.InterpretationCollectionsChanged += InterpretationCollectionChanged;
         }
      }

      private void PopulateTree(InterpretationCollection coll, TreeNode parentNode)
      {
         TreeNode node = AddNode(parentNode, coll.Name, coll);

         foreach (InterpretationCollection subColl in coll.InterpretationCollections)
            PopulateTree(subColl, node);

         foreach (FaultInterpretation FaultInt in coll.FaultInterpretations)
         {
            // Interpretations are shown only when DomUtils.IsTimeDepthDomain accepts their domain.
            // A collection whose members all fail this check is pruned below.
            if (DomUtils.IsTimeDepthDomain(FaultInt.Domain))
               PopulateTree(FaultInt, node);
         }

         foreach (HorizonInterpretation horz in coll.HorizonInterpretations)
         {
            if (DomUtils.IsTimeDepthDomain(horz.Domain))
               PopulateTree(horz, node);
         }

         if (node.Nodes.Count == 0)
            RemoveNode(parentNode, node);
         else
         {
            // Handlers are attached only to nodes that stay in the tree, because UnPopulateTree
            // detaches by walking the tree. An object whose node was removed would never be
            // detached.
            coll.Changed += DomainObjectChanged;
            coll.FaultInterpretationsChanged += FaultInterpretationsChanged;
            coll.HorizonInterpretationsChanged += HorizonInterpretationsChanged;
            coll.InterpretationCollectionsChanged += InterpretationCollectionChanged;
         }
      }

      private void PopulateTree(FaultPatchSetCollection coll, TreeNode parentNode)
      {
         TreeNode node = AddNode(parentNode, coll.Name, coll);

         foreach (FaultPatchSetCollection collection in coll.FaultPatchSetCollections)
            PopulateTree(collection, node);

         foreach (FaultPatchSet set in coll.FaultPatchSets)
            PopulateTree(set, node);

         // Nested collections prune first, so an outer collection holding only empty
         // sub-collections is removed too.
         if (node.Nodes.Count == 0)
            RemoveNode(parentNode, node);
         else
         {
            coll.Changed += DomainObjectChanged;
            coll.FaultPatchSetCollectionsChanged += FaultPatchSetCollectionsChanged;
            coll.FaultPatchSetsChanged += FaultPatchSetsChanged;
         }
      }

      private void PopulateTree(FaultPatchSet set, TreeNode parentNode)
      {
         TreeNode node = AddNode(parentNode, set.Name, set);

         // Leaf objects always keep their node and subscribe, so a fault patch set alone keeps its
         // parent collection from being pruned.
         set.Changed += DomainObjectChanged;
      }

      private void PopulateTree(FaultInterpretation fault, TreeNode parentNode)
      {
         TreeNode node = AddNode(parentNode, fault.Name, fault);
         fault.Changed += DomainObjectChanged;
      }

      private void PopulateTree(HorizonInterpretation horz, TreeNode parentNode)
      {
         TreeNode node = AddNode(parentNode, horz.Name, horz);

         foreach (HorizonInterpretation3D hor3d in horz.HorizonInterpretation3Ds)
            PopulateTree(hor3d, node);

         foreach (HorizonInterpretation2D hor2d in horz.HorizonInterpretation2Ds)
            PopulateTree(hor2d, node);

         // A horizon interpretation without any 3D or 2D children is removed, even though it
         // passed the domain check in its collection.
         if (node.Nodes.Count == 0)
            RemoveNode(parentNode, node);
         else
         {
            horz.Changed += DomainObjectChanged;
            horz.HorizonInterpretation3DsChanged += HorizonInterpretation3DsChanged;
            horz.HorizonInterpretation2DsChanged += HorizonInterpretation2DsChanged;
         }
      }

      private void PopulateTree(HorizonInterpretation3D hor3d, TreeNode parentNode)
      {
         TreeNode node = AddNode(parentNode, hor3d.Name, hor3d);
         hor3d.Changed += DomainObjectChanged;
      }

      private void PopulateTree(HorizonInterpretation2D hor2d, TreeNode parentNode)
      {
         TreeNode node = AddNode(parentNode, hor2d.Name, hor2d);
         hor2d.Changed += DomainObjectChanged;
      }

      private void UnPopulateTree(SeismicRoot root, TreeNode node)
      {
         root.InterpretationCollectionsChanged -= InterpretationCollectionChanged;
         foreach (TreeNode childNode in node.Nodes)
         {
            // Dispatch is by exact Tag type and covers the four child kinds
            // PopulateTree(SeismicRoot) can add. A child of any other type is skipped without
            // detaching.
            if (childNode.Tag.GetType() == typeof(InterpretationCollection))
               UnPopulateTree((InterpretationCollection)childNode.Tag, childNode);
            else if (childNode.Tag.GetType() == typeof(SeismicProject))
               UnPopulateTree((SeismicProject)childNode.Tag, childNode);
            else if (childNode.Tag.GetType() == typeof(FaultPatchSetCollection))
               UnPopulateTree((FaultPatchSetCollection)childNode.Tag, childNode);
            else if (childNode.Tag.GetType() == typeof(FaultPatchSet))
               UnPopulateTree((FaultPatchSet)childNode.Tag, childNode);
         }

         // Children are cleared only after the loop, since clearing inside the foreach would
         // modify the collection being enumerated.
         node.Nodes.Clear();
      }

      private void UnPopulateTree(SeismicProject project, TreeNode node)
      {
         project.Changed -= DomainObjectChanged;
         project.InterpretationCollectionsChanged -= InterpretationCollectionChanged;
         foreach (TreeNode childNode in node.Nodes)
            UnPopulateTree((InterpretationCollection)childNode.Tag, childNode);

         node.Nodes.Clear();
      }

      private void UnPopulateTree(InterpretationCollection coll, TreeNode node)
      {
         coll.Changed -= DomainObjectChanged;
         coll.FaultInterpretationsChanged -= FaultInterpretationsChanged;
         coll.HorizonInterpretationsChanged -= HorizonInterpretationsChanged;
         coll.InterpretationCollectionsChanged -= InterpretationCollectionChanged;
         foreach (TreeNode childNode in node.Nodes)
         {
            // The final else assumes a FaultInterpretation. Any new child kind added in
            // PopulateTree(InterpretationCollection) needs its own branch here, or the cast throws
            // InvalidCastException.
            if (childNode.Tag.GetType() == typeof(InterpretationCollection))
               UnPopulateTree((InterpretationCollection)childNode.Tag, childNode);
            else if (childNode.Tag.GetType() == typeof(HorizonInterpretation))
               UnPopulateTree((HorizonInterpretation)childNode.Tag, childNode);
            else
               UnPopulateTree((FaultInterpretation)childNode.Tag, childNode);
         }

         node.Nodes.Clear();
      }

      private void UnPopulateTree(FaultPatchSetCollection coll, TreeNode node)
      {
         coll.Changed -= DomainObjectChanged;
         coll.FaultPatchSetCollectionsChanged -= FaultPatchSetCollectionsChanged;
         coll.FaultPatchSetsChanged -= FaultPatchSetsChanged;
         // Sub-collections nested under this node are unpopulated recursively; other children are
         // fault patch sets.
         foreach (TreeNode childNode in node.Nodes)
         {
            // Mirrors PopulateTree(FaultPatchSetCollection): sub-collection children recurse, and
            // all other children are fault patch sets.
            if (childNode.Tag.GetType() == typeof(FaultPatchSetCollection))
               UnPopulateTree((FaultPatchSetCollection)childNode.Tag, childNode);
            else
               UnPopulateTree((FaultPatchSet)childNode.Tag, childNode);
         }

         node.Nodes.Clear();
      }

      private void UnPopulateTree(FaultPatchSet set, TreeNode node)
      {
         // Leaf overloads have no children to visit. They only detach the single Changed handler
         // added in PopulateTree.
         set.Changed -= DomainObjectChanged;
      }

      private void UnPopulateTree(FaultInterpretation fault, TreeNode node)
      {
         fault.Changed -= DomainObjectChanged;
      }

      private void UnPopulateTree(HorizonInterpretation horz, TreeNode node)
      {
         horz.Changed -= DomainObjectChanged;
         horz.HorizonInterpretation3DsChanged -= HorizonInterpretation3DsChanged;
         horz.HorizonInterpretation2DsChanged -= HorizonInterpretation2DsChanged;

         foreach (TreeNode childNode in node.Nodes)
         {
            // A horizon node's children are only 3D or 2D interpretations. Anything not 3D is cast
            // as 2D.
            if (childNode.Tag.GetType() == typeof(HorizonInterpretation3D))
               UnPopulateTree((HorizonInterpretation3D)childNode.Tag, childNode);
            else
               UnPopulateTree((HorizonInterpretation2D)childNode.Tag, childNode);
         }

         node.Nodes.Clear();
      }

      private void UnPopulateTree(HorizonInterpretation3D hor3d, TreeNode node)
      {
         hor3d.Changed -= DomainObjectChanged;
      }

      private void UnPopulateTree(HorizonInterpretation2D hor2d, TreeNode node)
      {
         hor2d.Changed -= DomainObjectChanged;
      }

      /// <summary>
      /// None of the change handlers inspect sender or args. Each only starts updateTimer, which is
      /// null-checked so that events arriving while it is unset do nothing.
      /// </summary>
      private void FaultPatchSetsChanged(object sender, DomainObjectCollectionChangeEventArgs<FaultPatchSet> e)
      {
         if (updateTimer != null)
            updateTimer.Start();
      }

      private void FaultPatchSetCollectionsChanged(object sender, DomainObjectCollectionChangeEventArgs<FaultPatchSetCollection> e)
      {
         if (updateTimer != null)
            updateTimer.Start();
      }

      private void InterpretationCollectionChanged(object sender, DomainObjectCollectionChangeEventArgs<InterpretationCollection> args)
      {
         if (updateTimer != null)
            updateTimer.Start();
      }

      private void FaultInterpretationsChanged(object sender, DomainObjectCollectionChangeEventArgs<FaultInterpretation> args)
      {
         if (updateTimer != null)
            updateTimer.Start();
      }

      private void HorizonInterpretationsChanged(object sender, DomainObjectCollectionChangeEventArgs<HorizonInterpretation> args)
      {
         if (updateTimer != null)
            updateTimer.Start();
      }

      private void HorizonInterpretation3DsChanged(object sender, DomainObjectCollectionChangeEventArgs<HorizonInterpretation3D> args)
      {
         if (updateTimer != null)
            updateTimer.Start();
      }

      private void HorizonInterpretation2DsChanged(object sender, DomainObjectCollectionChangeEventArgs<HorizonInterpretation2D> args)
      {
         if (updateTimer != null)
            updateTimer.Start();
      }

      /// <summary>
      /// Shared by every subscribed object's Changed event, from projects down to leaf
      /// interpretations.
      /// </summary>
      private void DomainObjectChanged(object sender, DomainObjectChangeEventArgs e)
      {
         if (updateTimer != null)
            updateTimer.Start();
      }
   }
}
