/*
 * Lists the primary project's folders as a tree, each folder with its subfolders first and then
 * its surfaces, triangle meshes, point sets and polyline sets. Building the tree subscribes to
 * every listed folder's Changed event, and UnPopulateTree removes those handlers again. The base's
 * timer tick calls UnPopulateTree before each rebuild, so each folder keeps one handler. A change
 * only starts the timer, and the rebuild runs on its tick.
 */
using System;
using System.Windows.Forms;

using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Shapes;

namespace TT.Plugins.Export.Tree
{
    /// <summary>
    /// Tree of the primary project's shapes: its folders with the surfaces, triangle meshes, point
    /// sets and polyline sets in them. A change to a listed folder restarts updateTimer.
    /// </summary>
    public class ShapeTreeView : DomTreeView
    {
        public override void PopulateTree()
        {
            // With a null tag, the top node gets no icon, and restoring checks after a rebuild
            // leaves it unchecked.
            TreeNode root = AddNode(null, "Shapes", null);
            foreach (Collection coll in PetrelProject.PrimaryProject.Collections)
                PopulateTree(coll, root);
            // This happens only when the project has no folders at all, because an empty folder
            // still adds a node.
            if (root.Nodes.Count == 0)
                root.Text = "No Shapes Available";
        }

        public override void UnPopulateTree()
        {
            // The handlers come off before the nodes go, since the next build subscribes every
            // listed folder again.
            foreach (TreeNode node in Nodes)
                UnPopulateTree(node);
            Nodes.Clear();
        }

        public override bool IsDomainObjectLeaf(IDomainObject obj)
        {
            // These shapes show one icon, while folders switch between their open and closed icons
            // on expand and collapse.
            return obj is Surface || obj is TriangleMesh || obj is PointSet || obj is PolylineSet;
        }

        private void PopulateTree(Collection coll, TreeNode parentNode)
        {
            TreeNode node = AddNode(parentNode, coll.Name, coll);
            foreach (Collection c in coll.Collections)
                PopulateTree(c, node);
            foreach (Surface surface in coll.Surfaces)
                AddNode(node, surface.Name, surface);
            foreach (TriangleMesh mesh in coll.GetTriangleMeshes())
                AddNode(node, mesh.Name, mesh);
            foreach (PointSet points in coll.PointSets)
                AddNode(node, points.Name, points);
            foreach (PolylineSet lines in coll.PolylineSets)
                AddNode(node, lines.Name, lines);
            coll.Changed += new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
        }

        private void UnPopulateTree(TreeNode node)
        {
            if (node.Tag is Collection)
                ((Collection)node.Tag).Changed -= new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
            foreach (TreeNode child in node.Nodes)
                UnPopulateTree(child);
        }

        private void DomainObjectChanged(object sender, DomainObjectChangeEventArgs e)
        {
            // The timer is null once the view is disposed, and then changes are ignored; changes
            // that arrive before the tick are all covered by the one rebuild that tick runs.
            if (updateTimer != null)
                updateTimer.Start();
        }
    }
}
