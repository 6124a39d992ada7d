/*
 * Lists the primary project's well folders as a tree, with subfolders first and then boreholes.
 * The top borehole folder is the tree's only root node. Each listed folder's Changed event starts
 * the base's timer, which rebuilds the tree on its tick. UnPopulateTree removes those handlers
 * before the rebuild adds them again.
 */
using System;
using System.Windows.Forms;

using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.Well;

namespace TT.Plugins.Export.Tree
{
    /// <summary>
    /// Tree of the primary project's wells: the well folders and the boreholes in them. A change
    /// to a listed folder restarts updateTimer.
    /// </summary>
    public class WellTreeView : DomTreeView
    {
        public override void PopulateTree()
        {
            WellRoot root = WellRoot.Get(PetrelProject.PrimaryProject);
            // Without a borehole folder, the tree holds one untagged node, and that node is left
            // unchecked after a rebuild.
            if (root.HasBoreholeCollection)
                PopulateTree(root.BoreholeCollection, null);
            else
                AddNode(null, "No Wells Available", null);
        }

        public override void UnPopulateTree()
        {
            foreach (TreeNode node in Nodes)
                UnPopulateTree(node);
            Nodes.Clear();
        }

        public override bool IsDomainObjectLeaf(IDomainObject obj)
        {
            // Boreholes show one icon, while folders swap between their open and closed icons.
            return obj is Borehole;
        }

        private void PopulateTree(BoreholeCollection coll, TreeNode parentNode)
        {
            TreeNode node = AddNode(parentNode, coll.Name, coll);
            foreach (BoreholeCollection c in coll.BoreholeCollections)
                PopulateTree(c, node);
            foreach (Borehole bore in coll.Boreholes)
                AddNode(node, bore.Name, bore);
            // The folder is subscribed once per build, so UnPopulateTree must run before the next
            // build or the folder would get two handlers.
            coll.Changed += new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
        }

        private void UnPopulateTree(TreeNode node)
        {
            if (node.Tag is BoreholeCollection)
                ((BoreholeCollection)node.Tag).Changed -= new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
            foreach (TreeNode child in node.Nodes)
                UnPopulateTree(child);
        }

        private void DomainObjectChanged(object sender, DomainObjectChangeEventArgs e)
        {
            // The timer is null after Dispose, and then changes are ignored.
            if (updateTimer != null)
                updateTimer.Start();
        }
    }
}
