// The host's part of the stand-in (not the host): Host.exe [project folder] loads the plug-in's
// module, calls it as the host does, opens the project, and shows the project's objects with a
// menu of the registered commands and processes. An object shown in the 3D window, checked or
// shown by a command, is built through the renderer registered for its type (nothing is drawn:
// the host prints what the node holds); the Object menu picks, gives statistics and opens the
// style pages through the services registered for the selected object. Closing it closes the
// project and unloads the module.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using OIV.Inventor;
using OIV.Inventor.Details;
using OIV.Inventor.Fields;
using OIV.Inventor.Nodes;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Commands;
using Slb.Ocean.Petrel.Contexts;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.Workflow;

namespace Host
{
    public class MainWindow : Form
    {
        private readonly IModule module;
        private readonly TreeView tree = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true };
        private readonly Window3D window = new Window3D("3D");
        /// <summary>The node each shown object's renderer built.</summary>
        private readonly Dictionary<object, SoNode> shown = new Dictionary<object, SoNode>();

        [STAThread]
        public static void Main(string[] args)
        {
            Application.Run(new MainWindow(args.Length > 0 ? args[0] : Path.Combine(Environment.CurrentDirectory, "project")));
        }

        public MainWindow(string folder)
        {
            Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TT.Plugins.dll"));
            module = (IModule)Activator.CreateInstance(plugin.GetTypes().First(t => typeof(IModule).IsAssignableFrom(t) && !t.IsAbstract));
            module.Initialize();
            module.Integrate();
            module.IntegratePresentation();
            PetrelProject.OpenProject(folder);
            PetrelProject.ToggleWindows.Active = window;

            Text = "Host - " + PetrelProject.PrimaryProject.Name;
            Size = new System.Drawing.Size(500, 600);
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem commands = new ToolStripMenuItem("Commands");
            commands.DropDownOpening += delegate { FillCommands(commands); };
            ToolStripMenuItem processes = new ToolStripMenuItem("Processes");
            foreach (Process process in PetrelSystem.ProcessDiagram.Processes)
            {
                Process p = process;
                string name = p is IAppearance ? ((IAppearance)p).Text : p.Name;
                processes.DropDownItems.Add(name, null, delegate { Show(name, p.CreateUI()); });
            }
            ToolStripMenuItem objects = new ToolStripMenuItem("Object");
            objects.DropDownItems.Add("Pick", null, delegate { Pick(Selected()); });
            objects.DropDownItems.Add("Statistics", null, delegate { Statistics(Selected()); });
            objects.DropDownItems.Add("Settings", null, delegate { Settings(Selected()); });
            menu.Items.Add(commands);
            menu.Items.Add(processes);
            menu.Items.Add(objects);
            menu.Items.Add("Refresh", null, delegate { FillTree(); });
            tree.AfterCheck += Tree_AfterCheck;
            Controls.Add(tree);
            Controls.Add(menu);
            MainMenuStrip = menu;
            FillTree();
        }

        /// <summary>The project's objects, each node tagged with its object and checked where it is shown.</summary>
        private void FillTree()
        {
            foreach (object obj in shown.Keys.Where(o => !window.IsVisible(o)).ToList())
                Drop(obj);
            tree.Nodes.Clear();
            tree.Nodes.Add(Node(PetrelProject.PrimaryProject));
            tree.ExpandAll();
        }

        private static string NameOf(object obj)
        {
            PropertyInfo name = obj.GetType().GetProperty("Name");
            return (name != null ? name.GetValue(obj, null) : obj) + " (" + obj.GetType().Name + ")";
        }

        /// <summary>A folder's children and extensions, or the elements of an element collection.</summary>
        private TreeNode Node(object obj)
        {
            TreeNode node = new TreeNode(NameOf(obj)) { Tag = obj, Checked = window.IsVisible(obj) };
            if (node.Checked && !shown.ContainsKey(obj))
                Build(obj);
            PropertyInfo children = obj.GetType().GetProperty("TreeChildren");
            IEnumerable items = obj is IObservableElementCollection ? (IEnumerable)obj : children != null ? (IEnumerable)children.GetValue(obj, null) : null;
            if (items != null)
                foreach (object child in items)
                    node.Nodes.Add(Node(child));
            return node;
        }

        private object Selected() { return tree.SelectedNode != null ? tree.SelectedNode.Tag : null; }

        /// <summary>Checking shows the object in the 3D window through its renderer; unchecking hides it.</summary>
        private void Tree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (e.Action == TreeViewAction.Unknown)
                return;
            object obj = e.Node.Tag;
            Drop(obj);
            if (!e.Node.Checked)
            {
                window.HideObject(obj);
                return;
            }
            window.ShowObject(obj);
            Build(obj);
        }

        /// <summary>The object's registered renderer builds its node, whoever showed the object.</summary>
        private void Build(object obj)
        {
            IWindow3DRenderer renderer = CoreSystem.GetService<IWindow3DRenderer>(obj);
            Window3DRendererContext context = new Window3DRendererContext(window);
            SoNode node = renderer != null && renderer.CanCreate(obj, context) ? renderer.Create(obj, context) : null;
            if (node == null)
            {
                Console.WriteLine("3D: " + NameOf(obj) + " shown, no renderer");
                return;
            }
            shown[obj] = node;
            int[] counts = new int[2];
            Count(node, counts);
            Console.WriteLine("3D: " + NameOf(obj) + " shown as " + node.GetType().Name + ": " + counts[0] + " vertices, " + counts[1] + " points, " + ((SoGroup)node).GetNumChildren() + " child nodes");
        }

        /// <summary>The renderer disposes the node it built for the object.</summary>
        private void Drop(object obj)
        {
            SoNode node;
            if (obj == null || !shown.TryGetValue(obj, out node))
                return;
            CoreSystem.GetService<IWindow3DRenderer>(obj).Dispose(node, obj, new Window3DRendererContext(window));
            shown.Remove(obj);
        }

        /// <summary>A shape's vertices, or null for a node that has none.</summary>
        private static SoMField<SbVec3f> Vertices(SoNode node)
        {
            SoVertexShape shape = node as SoVertexShape;
            return shape != null && shape.vertexProperty.Value is SoVertexProperty ? ((SoVertexProperty)shape.vertexProperty.Value).vertex : null;
        }

        /// <summary>The vertices of the shapes under the node, and the symbols that stand at a point.</summary>
        private static void Count(SoNode node, int[] counts)
        {
            if (Vertices(node) != null)
                counts[0] += Vertices(node).Count;
            if (node.UserData is int)
                counts[1]++;
            SoGroup group = node as SoGroup;
            for (int i = 0; group != null && i < group.GetNumChildren(); i++)
                Count(group.GetChild(i), counts);
        }

        /// <summary>The host picks the shown object at the centre of the first triangle of its node, or, where it has none, at the first point.</summary>
        private void Pick(object obj)
        {
            SoNode node;
            IWindow3DPicking picking = obj != null ? CoreSystem.GetService<IWindow3DPicking>(obj) : null;
            // In Petrel, the picked point comes from a user's click in the 3D window. Here no
            // click is involved: a pass that looks only for triangles runs first, and a pass that
            // also accepts vertices and point symbols runs only if the first finds nothing.
            SoPickedPoint hit = picking != null && shown.TryGetValue(obj, out node) ? Hit(node, new List<SoNode>(), new SbVec3f(), true) ?? Hit(node, new List<SoNode>(), new SbVec3f(), false) : null;
            if (hit == null)
            {
                Console.WriteLine("Pick: nothing shown to pick");
                return;
            }
            SbVec3f at = hit.GetPoint();
            Window3DPickedPoint point = new Window3DPickedPoint(hit, new Point3(at.X, at.Y, at.Z / window.ZScale));
            picking.GetPickInfo(obj, point, new Window3DRendererContext(window));
            Console.WriteLine("Pick " + NameOf(obj) + " at " + at + ": " + string.Join("; ", point.PickString ?? new string[0]));
        }

        private static SoPickedPoint Hit(SoNode node, List<SoNode> path, SbVec3f at, bool trianglesOnly)
        {
            path.Add(node);
            SoIndexedTriangleSet triangles = node as SoIndexedTriangleSet;
            SoMField<SbVec3f> vertex = Vertices(node);
            if (triangles != null && triangles.coordIndex.Count >= 3 && vertex != null)
            {
                SbVec3f a = vertex[triangles.coordIndex[0]], b = vertex[triangles.coordIndex[1]], c = vertex[triangles.coordIndex[2]];
                SbVec3f centre = new SbVec3f((a.X + b.X + c.X) / 3, (a.Y + b.Y + c.Y) / 3, (a.Z + b.Z + c.Z) / 3);
                return new SoPickedPoint(new SoPath(path.ToArray()), new SoFaceDetail(triangles.coordIndex[0], triangles.coordIndex[1], triangles.coordIndex[2]), centre);
            }
            if (!trianglesOnly && triangles == null && vertex != null && vertex.Count > 0)
                return new SoPickedPoint(new SoPath(path.ToArray()), new SoPointDetail(0), vertex[0]);
            if (!trianglesOnly && node.UserData is int)
                return new SoPickedPoint(new SoPath(path.ToArray()), node is SoCube ? new SoCubeDetail(0) : (SoDetail)new SoPointDetail(0), at);
            SoGroup group = node as SoGroup;
            for (int i = 0; group != null && i < group.GetNumChildren(); i++)
            {
                SoTranslation move = group.GetChild(i) as SoTranslation;
                if (move != null)
                    at = new SbVec3f(at.X + move.translation.Value.X, at.Y + move.translation.Value.Y, at.Z + move.translation.Value.Z);
                SoPickedPoint hit = Hit(group.GetChild(i), path, at, trianglesOnly);
                if (hit != null)
                    return hit;
            }
            path.RemoveAt(path.Count - 1);
            return null;
        }

        private static void Statistics(object obj)
        {
            if (obj == null)
                return;
            Console.WriteLine("Statistics of " + NameOf(obj) + ":");
            foreach (AxisInfoItem axis in StatisticsService.GetStatistics(obj).Axes)
                Console.WriteLine("  " + axis.Name + ": " + axis.Min + " to " + axis.Max);
        }

        /// <summary>The style pages of the object in a window whose OK and Apply raise each page's Apply.</summary>
        private static void Settings(object obj)
        {
            IDialogPageFactory factory = obj != null ? CoreSystem.GetService<IDialogPageFactory>(obj) : null;
            if (factory == null || !factory.IsMatch(obj))
            {
                Console.WriteLine("Settings: no pages for the selected object");
                return;
            }
            DialogPageCollection pages = new DialogPageCollection();
            factory.CreatePages(obj, pages);
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            System.Drawing.Size size = new System.Drawing.Size(300, 200);
            foreach (DialogPage page in pages)
            {
                Control control = page.CreateControl();
                size = new System.Drawing.Size(Math.Max(size.Width, control.Width), Math.Max(size.Height, control.Height));
                control.Dock = DockStyle.Fill;
                TabPage tab = new TabPage(page.Title);
                tab.Controls.Add(control);
                tabs.TabPages.Add(tab);
            }
            Form form = new Form { Text = "Settings - " + NameOf(obj), ClientSize = new System.Drawing.Size(size.Width + 10, size.Height + 70) };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 35 };
            Button cancel = new Button { Text = "Cancel" }, apply = new Button { Text = "Apply" }, ok = new Button { Text = "OK" };
            cancel.Click += delegate { form.Close(); };
            apply.Click += delegate { pages.ForEach(p => p.RaiseApply()); };
            ok.Click += delegate { pages.ForEach(p => p.RaiseApply()); form.Close(); };
            buttons.Controls.AddRange(new Control[] { cancel, apply, ok });
            form.Controls.Add(tabs);
            form.Controls.Add(buttons);
            form.Show();
        }

        /// <summary>A group lists its commands; the others act on the selected object.</summary>
        private void FillCommands(ToolStripMenuItem menu)
        {
            Context context = new Context(tree.SelectedNode != null ? new[] { tree.SelectedNode.Tag } : new object[0], window);
            menu.DropDownItems.Clear();
            List<string> grouped = new List<string>();
            foreach (string id in PetrelSystem.CommandManager.CommandIds)
            {
                GroupCommandHandler group = PetrelSystem.CommandManager.GetHandler(id) as GroupCommandHandler;
                if (group == null)
                    continue;
                ToolStripMenuItem item = new ToolStripMenuItem(id) { Enabled = group.CanExecute(context) };
                foreach (CommandItem c in group.GetCommands(context))
                {
                    item.DropDownItems.Add(Item(c.Id, context));
                    grouped.Add(c.Id);
                }
                menu.DropDownItems.Add(item);
            }
            foreach (string id in PetrelSystem.CommandManager.CommandIds)
                if (!grouped.Contains(id) && !(PetrelSystem.CommandManager.GetHandler(id) is GroupCommandHandler))
                    menu.DropDownItems.Add(Item(id, context));
        }

        private ToolStripMenuItem Item(string id, Context context)
        {
            ICommandHandler handler = PetrelSystem.CommandManager.GetHandler(id);
            ToolStripMenuItem item = new ToolStripMenuItem(id) { Enabled = handler.CanExecute(context) };
            item.Click += delegate { handler.Execute(context); };
            return item;
        }

        private static void Show(string title, Control control)
        {
            Form form = new Form { Text = title, ClientSize = control.Size };
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            PetrelProject.CloseProject();
            module.Disintegrate();
            if (module is IDisposable)
                ((IDisposable)module).Dispose();
            base.OnFormClosing(e);
        }
    }
}
