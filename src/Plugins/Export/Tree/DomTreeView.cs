using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Slb.Ocean.Data.Hosting;

using TT.Plugins.Export.Wizard;
using TT.Util;

namespace TT.Plugins.Export.Tree
{
    /// <summary>
    /// Raised when the tree's checks or its objects change.
    /// </summary>
    public class DomNodeChangedEvent : EventArgs
    {
    }

    /// <summary>
    /// A tree of project objects with check boxes, each node tagged with its object. A check
    /// passes down to the children of the types that inherit it. When the project's objects change,
    /// the subclass restarts updateTimer, and the tree is built again keeping its checks.
    /// </summary>
    public abstract class DomTreeView : TreeView
    {
        public delegate void DomNodeChangedHandler(object sender, DomNodeChangedEvent e);

        public delegate bool ValidObjDelegate<T>(T obj);

        public event DomNodeChangedHandler DomNodeChanged;

        protected Timer updateTimer;

        private bool checking = false;
        private Dictionary<TreeNode, string[]> iconKeys = new Dictionary<TreeNode, string[]>();

        protected DomTreeView()
        {
            CheckBoxes = true;
            PathSeparator = "/";
            ImageList = new ImageList();
            updateTimer = new Timer();
            updateTimer.Interval = 500;
            updateTimer.Tick += new EventHandler(updateTimer_Tick);
        }

        public abstract void PopulateTree();

        public abstract void UnPopulateTree();

        /// <summary>Whether a check on an object of this type passes down to its children.</summary>
        public virtual bool IsTypeCheckInheritable(Type domType)
        {
            return true;
        }

        /// <summary>A leaf shows one icon whether or not it is expanded.</summary>
        public virtual bool IsDomainObjectLeaf(IDomainObject obj)
        {
            return false;
        }

        /// <summary>Adds a node with the object's own icons from the project tree.</summary>
        protected TreeNode AddNode(TreeNode parent, string text, object tag)
        {
            Image closedIcon = null, openIcon = null;
            IDomainObject obj = tag as IDomainObject;
            if (obj != null)
                DomUtils.ImageForDomainObject(obj, ref closedIcon, ref openIcon, IsDomainObjectLeaf(obj));
            return AddNode(parent, text, closedIcon, openIcon, tag);
        }

        protected TreeNode AddNode(TreeNode parent, string text, Image closedIcon, Image openIcon, object tag)
        {
            TreeNode node = new TreeNode(text);
            node.Tag = tag;
            if (closedIcon != null)
            {
                string closedKey = AddIcon(closedIcon);
                node.ImageKey = node.SelectedImageKey = closedKey;
                iconKeys[node] = new string[] { closedKey, openIcon != null ? AddIcon(openIcon) : closedKey };
            }
            if (parent == null)
                Nodes.Add(node);
            else
                parent.Nodes.Add(node);
            return node;
        }

        protected void RemoveNode(TreeNode parent, TreeNode node)
        {
            if (parent == null)
                Nodes.Remove(node);
            else
                parent.Nodes.Remove(node);
            iconKeys.Remove(node);
        }

        public List<T> GetObjectsForTagType<T>(TreeNode root, bool checkedOnly)
        {
            return GetObjectsForTagType<T>(root, checkedOnly, null);
        }

        /// <summary>
        /// The objects of type T under root (the whole tree when null), checked ones only when
        /// asked, and only those that valid accepts; each object once.
        /// </summary>
        public List<T> GetObjectsForTagType<T>(TreeNode root, bool checkedOnly, ValidObjDelegate<T> valid)
        {
            List<T> objects = new List<T>();
            foreach (TreeNode node in AllNodes(root))
                if (node.Tag is T && (node.Checked || !checkedOnly) && (valid == null || valid((T)node.Tag)) && !objects.Contains((T)node.Tag))
                    objects.Add((T)node.Tag);
            return objects;
        }

        public List<TreeNode> GetNodesForTagTypes(TreeNode root, bool checkedOnly, params Type[] types)
        {
            List<TreeNode> nodes = new List<TreeNode>();
            foreach (TreeNode node in AllNodes(root))
                if ((node.Checked || !checkedOnly) && IsOfTypes(node.Tag, types))
                    nodes.Add(node);
            return nodes;
        }

        public TreeNode GetNodeForObject(TreeNode root, object obj)
        {
            foreach (TreeNode node in AllNodes(root))
                if (node.Tag == obj)
                    return node;
            return null;
        }

        /// <summary>
        /// The names the objects of these types are sent with: NAME_GEN_OBJECT the object's name,
        /// NAME_GEN_TREE its path in the tree, and NAME_GEN_AUTO the object's name unless another
        /// of them has the same, then its path.
        /// </summary>
        public Dictionary<object, string> GetObjectNames(short nameGen, params Type[] types)
        {
            Dictionary<object, string> names = new Dictionary<object, string>();
            List<TreeNode> nodes = GetNodesForTagTypes(null, false, types);
            Dictionary<string, int> counts = new Dictionary<string, int>();
            foreach (TreeNode node in nodes)
            {
                string name = DomUtils.GetDomainObjectName(node.Tag);
                counts[name] = counts.ContainsKey(name) ? counts[name] + 1 : 1;
            }
            foreach (TreeNode node in nodes)
            {
                string name = DomUtils.GetDomainObjectName(node.Tag);
                if (nameGen == GeneralWizPage.NAME_GEN_TREE || (nameGen == GeneralWizPage.NAME_GEN_AUTO && counts[name] > 1))
                    name = node.FullPath;
                names[node.Tag] = name;
            }
            return names;
        }

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            base.OnAfterCheck(e);
            if (checking)
                return;
            checking = true;
            CheckChildren(e.Node);
            checking = false;
            RaiseDomNodeChanged();
        }

        protected override void OnAfterExpand(TreeViewEventArgs e)
        {
            base.OnAfterExpand(e);
            if (iconKeys.ContainsKey(e.Node))
                e.Node.ImageKey = e.Node.SelectedImageKey = iconKeys[e.Node][1];
        }

        protected override void OnAfterCollapse(TreeViewEventArgs e)
        {
            base.OnAfterCollapse(e);
            if (iconKeys.ContainsKey(e.Node))
                e.Node.ImageKey = e.Node.SelectedImageKey = iconKeys[e.Node][0];
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                updateTimer.Dispose();
                updateTimer = null;
            }
            base.Dispose(disposing);
        }

        private void CheckChildren(TreeNode node)
        {
            if (node.Tag != null && !IsTypeCheckInheritable(node.Tag.GetType()))
                return;
            foreach (TreeNode child in node.Nodes)
            {
                child.Checked = node.Checked;
                CheckChildren(child);
            }
        }

        /// <summary>Builds the tree again from the project, keeping the checked objects checked.</summary>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            updateTimer.Stop();
            List<object> checkedObjects = GetObjectsForTagType<object>(null, true);
            BeginUpdate();
            UnPopulateTree();
            iconKeys.Clear();
            ImageList.Images.Clear();
            PopulateTree();
            checking = true;
            foreach (TreeNode node in AllNodes(null))
                node.Checked = node.Tag != null && checkedObjects.Contains(node.Tag);
            checking = false;
            EndUpdate();
            RaiseDomNodeChanged();
        }

        private void RaiseDomNodeChanged()
        {
            if (DomNodeChanged != null)
                DomNodeChanged(this, new DomNodeChangedEvent());
        }

        private string AddIcon(Image icon)
        {
            string key = ImageList.Images.Count.ToString();
            ImageList.Images.Add(key, icon);
            return key;
        }

        private bool IsOfTypes(object tag, Type[] types)
        {
            foreach (Type type in types)
                if (type.IsInstanceOfType(tag))
                    return true;
            return false;
        }

        private IEnumerable<TreeNode> AllNodes(TreeNode root)
        {
            TreeNodeCollection nodes = root != null ? root.Nodes : Nodes;
            foreach (TreeNode node in nodes)
            {
                yield return node;
                foreach (TreeNode child in AllNodes(node))
                    yield return child;
            }
        }
    }
}
