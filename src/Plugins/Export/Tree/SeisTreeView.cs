/*
 * Builds a tree view of the primary project's seismic data and watches the shown objects for
 * changes. The PopulateTree overloads recurse from the seismic project through survey and seismic
 * collections down to cubes, 3D lines, 2D line collections and 2D lines. Each level adds a node
 * through AddNode and attaches change handlers. The UnPopulateTree overloads walk the built nodes
 * and pick an overload from the runtime type of each node's Tag, which they expect to be the
 * domain object the node was made from. They detach the same handlers and clear the child nodes.
 * Every handler only starts updateTimer when it is set, so how the tree refreshes is left to
 * whatever handles that timer.
 */
using System;
using System.Windows.Forms;
using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Internal;
using TT.Util;

namespace TT.Plugins.Export.Tree
{
    public class SeisTreeView : DomTreeView
    {
        public override void PopulateTree()
        {
            // The tree always describes the seismic data of PetrelProject.PrimaryProject, reached
            // through its SeismicRoot.
            SeismicRoot project = SeismicRoot.Get(PetrelProject.PrimaryProject);
            // A null parent makes the project node the single root, Nodes[0], which the check
            // below reads.
            PopulateTree(project.SeismicProject, null);
            // If no seismic data was found, say so on the root node
            if ((Nodes.Count > 0) && (Nodes[0].Nodes.Count == 0))
                Nodes[0].Text = "No Seismic Available";
        }

        public override void UnPopulateTree()
        {
            SeismicRoot project = SeismicRoot.Get(PetrelProject.PrimaryProject);
            // Guards against the tree never having been populated, where Nodes[0] would not exist;
            // Nodes.Clear still runs in that case.
            if(Nodes.Count > 0)
                UnPopulateTree(project.SeismicProject, Nodes[0]);
            Nodes.Clear();
        }

        /// <summary>
        /// Uses an exact type comparison, so this returns false only for SeismicCube itself; any
        /// other type, a subclass of SeismicCube included, gives true.
        /// </summary>
        public override bool IsTypeCheckInheritable(Type domType)
        {
            if (typeof(SeismicCube) == domType)
                return false;
            return true;
        }

        public override bool IsDomainObjectLeaf(IDomainObject obj)
        {
            // A cube counts as a leaf when it has no child cubes, even if it holds 3D lines: a
            // cube with SeismicCubeCount 0 and three 3D lines returns true. Every SeismicLine2D is
            // a leaf, and SeismicLine2DCollection and SeismicLine3D objects are not.
            return ((obj.GetType() == typeof(SeismicCube) && ((SeismicCube)obj).SeismicCubeCount == 0) ||
                    (obj.GetType() == typeof(SeismicLine2D)));
        }

        private void PopulateTree(SeismicProject project, TreeNode parentNode)
        {
            // The project node is kept even when nothing is found below it, which is the case the
            // public PopulateTree relabels.
            TreeNode newNode = AddNode(parentNode, project.Name, project);

            foreach (SurveyCollection survey in project.SurveyCollections)
                PopulateTree(survey, newNode);
            foreach (SeismicCollection coll in project.SeismicCollections)
                PopulateTree(coll, newNode);
            // The project is watched for its own changes and for changes to both of its child
            // collection lists.
            project.Changed += new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
            project.SurveyCollectionsChanged += new EventHandler<DomainObjectCollectionChangeEventArgs<SurveyCollection>>(SurveyCollectionChanged);
            project.SeismicCollectionsChanged += new EventHandler<DomainObjectCollectionChangeEventArgs<SeismicCollection>>(SeismicCollectionChanged);
        }

        private void PopulateTree(SurveyCollection survey, TreeNode parentNode)
        {
            // The node is added before recursing so children have a parent, then dropped if the
            // recursion added nothing beneath it.
            TreeNode newNode = AddNode(parentNode, survey.Name, survey);

            foreach (SurveyCollection s in survey.SurveyCollections)
                PopulateTree(s, newNode);
            foreach (SeismicCollection coll in survey.SeismicCollections)
                PopulateTree(coll, newNode);
            // only add children if they exist
            if (newNode.Nodes.Count == 0)
                RemoveNode(parentNode, newNode);
            else
            {
                // Handlers are attached only to surveys that stay in the tree, so a removed survey
                // is never watched.
                survey.Changed += new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
                survey.SurveyCollectionsChanged += new EventHandler<DomainObjectCollectionChangeEventArgs<SurveyCollection>>(SurveyCollectionChanged);
                survey.SeismicCollectionsChanged += new EventHandler<DomainObjectCollectionChangeEventArgs<SeismicCollection>>(SeismicCollectionChanged);
            }
        }

        private void PopulateTree(SeismicCollection coll, TreeNode parentNode)
        {
            // Unlike a survey, an empty seismic collection keeps its node but gets no handlers.
            TreeNode newNode = AddNode(parentNode, coll.Name, coll);

            foreach (SeismicCollection c in coll.SeismicCollections)
                PopulateTree(c, newNode);
            foreach (SeismicCube s in coll.SeismicCubes)
            {
                // Only cubes for which DomUtils.IsTimeDepthDomain returns true are shown; unlike
                // child cubes, cubes directly under a collection are not filtered by name.
                if(DomUtils.IsTimeDepthDomain(s.Domain))
                    PopulateTree(s, newNode);
            }
            foreach (SeismicLine2DCollection c in coll.SeismicLine2DCollections)
            {
                // 2D line collections pass the same domain filter as cubes.
                if (DomUtils.IsTimeDepthDomain(c.Domain))
                    PopulateTree(c, newNode);
            }
            // The four collection handlers are attached only when at least one child node was
            // added.
            if (newNode.Nodes.Count > 0)
            {
                coll.Changed += new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
                coll.SeismicCollectionsChanged += new EventHandler<DomainObjectCollectionChangeEventArgs<SeismicCollection>>(SeismicCollectionChanged);
                coll.SeismicCubesChanged += new EventHandler<DomainObjectCollectionChangeEventArgs<SeismicCube>>(SeismicCubeChanged);
                coll.SeismicLine2DCollectionsChanged += new EventHandler<DomainObjectCollectionChangeEventArgs<SeismicLine2DCollection>>(SeismicLine2DCollectionChanged);
            }
        }

        private void PopulateTree(SeismicCube cube, TreeNode parentNode)
        {
            TreeNode newNode = AddNode(parentNode, cube.Name, cube);

            // Cube handlers are attached before its children are read, and whether or not the cube
            // has any children.
            cube.Changed += new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
            cube.SeismicCubesChanged += new EventHandler<DomainObjectCollectionChangeEventArgs<SeismicCube>>(SeismicCubeChanged);
            foreach (SeismicCube s in cube.SeismicCubes)
            {
                // Exclude cubes without a name & exclude non-time-depth cubes
                if (!s.Name.Equals("") && DomUtils.IsTimeDepthDomain(s.Domain))
                    PopulateTree(s, newNode);
            }
            // A 3D line is shown only when its TraceView reports IsValid.
            foreach (SeismicLine3D line in cube.SeismicLine3Ds)
                if (line.TraceView.IsValid)
                    PopulateTree(line, newNode);
        }

        private void PopulateTree(SeismicLine3D line, TreeNode parentNode)
        {
            AddNode(parentNode, line.Name, line);
            line.Changed += new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
        }

        private void PopulateTree(SeismicLine2DCollection lineColl, TreeNode parentNode)
        {
            TreeNode newNode = AddNode(parentNode, lineColl.Name, lineColl);
            lineColl.Changed += new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
            // Nested 2D collections are filtered by domain; the 2D lines below do not get their
            // own domain check.
            foreach (SeismicLine2DCollection c in lineColl.SeismicLine2DCollections)
                if (DomUtils.IsTimeDepthDomain(c.Domain))
                    PopulateTree(c, newNode);
            // The collection is enumerated directly to reach its 2D lines.
            foreach (SeismicLine2D line in lineColl)
                PopulateTree(line, newNode);
        }

        private void PopulateTree(SeismicLine2D line, TreeNode parentNode)
        {
            TreeNode newNode = AddNode(parentNode, line.Name, line);
            line.Changed += new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
        }

        /// <summary>
        /// Handlers are detached before the children are walked. The removal delegates are created
        /// fresh, which works because delegate equality compares the target and method.
        /// </summary>
        private void UnPopulateTree(SeismicProject project, TreeNode node)
        {
            project.Changed -= new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
            project.SurveyCollectionsChanged -= new EventHandler<DomainObjectCollectionChangeEventArgs<SurveyCollection>>(SurveyCollectionChanged);
            project.SeismicCollectionsChanged -= new EventHandler<DomainObjectCollectionChangeEventArgs<SeismicCollection>>(SeismicCollectionChanged);
            // The project node's children can only be survey or seismic collection nodes, so any
            // tag that is not a SurveyCollection is cast to SeismicCollection.
            foreach (TreeNode n in node.Nodes)
            {
                if (n.Tag.GetType() == typeof(SurveyCollection))
                    UnPopulateTree((SurveyCollection)n.Tag, n);
                else
                    UnPopulateTree((SeismicCollection)n.Tag, n);
            }
            // Clearing happens after the loop; each recursive call clears only its own child's
            // nodes, so the collection being enumerated is not changed during iteration.
            node.Nodes.Clear();
        }

        private void UnPopulateTree(SurveyCollection survey, TreeNode node)
        {
            survey.Changed -= new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
            survey.SurveyCollectionsChanged -= new EventHandler<DomainObjectCollectionChangeEventArgs<SurveyCollection>>(SurveyCollectionChanged);
            survey.SeismicCollectionsChanged -= new EventHandler<DomainObjectCollectionChangeEventArgs<SeismicCollection>>(SeismicCollectionChanged);
            // Survey nodes hold the same two child kinds as the project node, so the same dispatch
            // is used.
            foreach (TreeNode n in node.Nodes)
            {
                if (n.Tag.GetType() == typeof(SurveyCollection))
                    UnPopulateTree((SurveyCollection)n.Tag, n);
                else
                    UnPopulateTree((SeismicCollection)n.Tag, n);
            }
            node.Nodes.Clear();
        }

        private void UnPopulateTree(SeismicCollection coll, TreeNode node)
        {
            // These removals also run for an empty collection node whose handlers were never
            // attached.
            coll.Changed -= new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
            coll.SeismicCollectionsChanged -= new EventHandler<DomainObjectCollectionChangeEventArgs<SeismicCollection>>(SeismicCollectionChanged);
            coll.SeismicCubesChanged -= new EventHandler<DomainObjectCollectionChangeEventArgs<SeismicCube>>(SeismicCubeChanged);
            coll.SeismicLine2DCollectionsChanged -= new EventHandler<DomainObjectCollectionChangeEventArgs<SeismicLine2DCollection>>(SeismicLine2DCollectionChanged);
            // A collection node can hold nested collections, cubes or 2D line collections, and the
            // last branch treats anything else as a 2D line collection.
            foreach (TreeNode n in node.Nodes)
            {
                if (n.Tag.GetType() == typeof(SeismicCollection))
                    UnPopulateTree((SeismicCollection)n.Tag, n);
                else if (n.Tag.GetType() == typeof(SeismicCube))
                    UnPopulateTree((SeismicCube)n.Tag, n);
                else
                    UnPopulateTree((SeismicLine2DCollection)n.Tag, n);
            }
            node.Nodes.Clear();
        }

        private void UnPopulateTree(SeismicCube cube, TreeNode node)
        {
            cube.Changed -= new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
            cube.SeismicCubesChanged -= new EventHandler<DomainObjectCollectionChangeEventArgs<SeismicCube>>(SeismicCubeChanged);
            // Child cubes and 3D lines are dispatched; any other tag type is skipped.
            foreach (TreeNode n in node.Nodes)
            {
                if (n.Tag.GetType() == typeof(SeismicCube))
                    UnPopulateTree((SeismicCube)n.Tag, n);
                else if (n.Tag.GetType() == typeof(SeismicLine3D))
                    UnPopulateTree((SeismicLine3D)n.Tag, n);
            }
            node.Nodes.Clear();
        }

        private void UnPopulateTree(SeismicLine2DCollection lineColl, TreeNode node)
        {
            lineColl.Changed -= new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
            // Nested 2D collections and 2D lines are dispatched; other tag types are skipped.
            foreach (TreeNode n in node.Nodes)
            {
                if (n.Tag.GetType() == typeof(SeismicLine2DCollection))
                    UnPopulateTree((SeismicLine2DCollection)n.Tag, n);
                else if (n.Tag.GetType() == typeof(SeismicLine2D))
                    UnPopulateTree((SeismicLine2D)n.Tag, n);
            }
            node.Nodes.Clear();
        }

        /// <summary>
        /// 2D lines have no child nodes, so only the Changed handler needs detaching.
        /// </summary>
        private void UnPopulateTree(SeismicLine2D line, TreeNode node)
        {
            line.Changed -= new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
        }

        /// <summary>
        /// 3D lines are leaves as well; only Changed was attached to them in PopulateTree.
        /// </summary>
        private void UnPopulateTree(SeismicLine3D line, TreeNode node)
        {
            line.Changed -= new EventHandler<DomainObjectChangeEventArgs>(DomainObjectChanged);
        }

        /// <summary>
        /// Each collection-change handler ignores the event details and only starts updateTimer,
        /// and does nothing while the timer is null.
        /// </summary>
        private void SurveyCollectionChanged(object sender, DomainObjectCollectionChangeEventArgs<SurveyCollection> args)
        {
            if (updateTimer != null)
                updateTimer.Start();
        }

        private void SeismicCollectionChanged(object sender, DomainObjectCollectionChangeEventArgs<SeismicCollection> args)
        {
            if (updateTimer != null)
                updateTimer.Start();
        }

        private void SeismicCubeChanged(object sender, DomainObjectCollectionChangeEventArgs<SeismicCube> args)
        {
            if (updateTimer != null)
                updateTimer.Start();
        }

        private void SeismicLine2DCollectionChanged(object sender, DomainObjectCollectionChangeEventArgs<SeismicLine2DCollection> args)
        {
            if (updateTimer != null)
                updateTimer.Start();
        }

        /// <summary>
        /// Fires for edits to any watched object, including renames, and like the collection
        /// handlers only starts updateTimer when it is set.
        /// </summary>
        private void DomainObjectChanged(object sender, DomainObjectChangeEventArgs e)
        {
            if (updateTimer != null)
                updateTimer.Start();
        }
    }

}
