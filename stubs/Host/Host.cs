// The host's part of the stand-in (not the host): Host.exe [project folder] loads the plug-in's
// module, calls it as the host does, opens the project, and shows the project's objects with a
// menu of the registered commands and processes. Closing it closes the project and unloads the
// module.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Commands;
using Slb.Ocean.Petrel.Contexts;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.Workflow;

namespace Host
{
    public class MainWindow : Form
    {
        private readonly IModule module;
        private readonly TreeView tree = new TreeView { Dock = DockStyle.Fill };
        private readonly Window3D window = new Window3D("3D");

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
            menu.Items.Add(commands);
            menu.Items.Add(processes);
            menu.Items.Add("Refresh", null, delegate { FillTree(); });
            Controls.Add(tree);
            Controls.Add(menu);
            MainMenuStrip = menu;
            FillTree();
        }

        /// <summary>The project's objects, each node tagged with its object.</summary>
        private void FillTree()
        {
            tree.Nodes.Clear();
            tree.Nodes.Add(Node(PetrelProject.PrimaryProject));
            tree.ExpandAll();
        }

        private TreeNode Node(object obj)
        {
            PropertyInfo name = obj.GetType().GetProperty("Name");
            TreeNode node = new TreeNode((name != null ? name.GetValue(obj, null) : obj) + " (" + obj.GetType().Name + ")") { Tag = obj };
            PropertyInfo children = obj.GetType().GetProperty("TreeChildren");
            if (children != null)
                foreach (object child in (IEnumerable<object>)children.GetValue(obj, null))
                    node.Nodes.Add(Node(child));
            return node;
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
