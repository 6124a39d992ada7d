// A plain stand-in for the host's API (Slb.Ocean.Petrel.UI): windows that show objects, the 3D
// window with its renderer and picking hooks, settings pages. Showing or hiding an object tells its
// element behaviour, as the host does.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using OIV.Inventor;
using OIV.Inventor.Nodes;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.Basics;
using Slb.Ocean.Petrel.DomainObject;

namespace Slb.Ocean.Petrel.UI
{
    public class ToggleWindow
    {
        private readonly List<object> visible = new List<object>();

        public ToggleWindow(string name)
        {
            Name = name;
            Droid = new Droid("Window", Guid.NewGuid().ToString("N"));
        }

        public string Name { get; private set; }
        public Droid Droid { get; private set; }
        public Domain Domain { get; set; }

        public bool IsVisible(object obj) { return visible.Contains(obj); }
        /// <summary>
        /// Every object is accepted here, whereas the host's window answers by the kind of object
        /// and the kind of window.
        /// </summary>
        public bool CanShowObject(object obj) { return true; }

        public void ShowObject(object obj)
        {
            if (visible.Contains(obj))
                return;
            visible.Add(obj);
            IElementBehavior b = obj as IElementBehavior;
            if (b != null)
                b.OnShow(obj, new ElementContext(this));
        }

        public void HideObject(object obj)
        {
            if (!visible.Remove(obj))
                return;
            IElementBehavior b = obj as IElementBehavior;
            if (b != null)
                b.OnHide(obj, new ElementContext(this));
        }
    }

    public class ActiveWindowChangedEventArgs : EventArgs
    {
    }

    /// <summary>The project's windows; the host sets the active one.</summary>
    public class ToggleWindows
    {
        private ToggleWindow active;

        public ToggleWindow Active
        {
            get { return active; }
            set
            {
                active = value;
                if (ActiveWindowChanged != null)
                    ActiveWindowChanged(this, new ActiveWindowChangedEventArgs());
            }
        }

        public event EventHandler<ActiveWindowChangedEventArgs> ActiveWindowChanged;
    }

    /// <summary>What a 3D window's camera was last asked to show; the host prints it.</summary>
    public class Camera3D
    {
        public SbBox3f ViewBox { get; private set; }

        public void ViewAll(SbBox3f box, SbViewportRegion region)
        {
            ViewBox = box;
            Console.WriteLine("3D: the camera frames " + box.Min + " to " + box.Max);
        }
    }

    /// <summary>A 3D window: world positions map to its scene with its vertical exaggeration.</summary>
    public class Window3D : ToggleWindow
    {
        public Window3D(string name) : base(name) { ZScale = 1; Camera3D = new Camera3D(); }

        public double ZScale { get; set; }
        public Camera3D Camera3D { get; private set; }

        public SbVec3f WorldToWindow(double x, double y, double z) { return new SbVec3f((float)x, (float)y, (float)z); }

        public SbVec3f WorldToWindow(Point3 p) { return WorldToWindow(p.X, p.Y, p.Z * ZScale); }

        public SbVec3f[] WorldToWindow(Point3[] points) { return Array.ConvertAll(points, p => WorldToWindow(p)); }
    }

    public class Window3DRendererContext
    {
        public Window3DRendererContext(Window3D window) { Window = window; }
        public Window3D Window { get; private set; }
        public Domain DomainIfAny { get; set; }
    }

    public class Window3DPickedPoint
    {
        public Window3DPickedPoint(SoPickedPoint detail, Point3 world)
        {
            PickDetail = detail;
            World = world;
            WorldHit = world;
        }

        public SoPickedPoint PickDetail { get; private set; }
        public SoPath PickPath { get { return PickDetail.GetPath(); } }
        public Point3 World { get; private set; }
        public Point3 WorldHit { get; private set; }
        public string[] PickString { get; set; }
    }

    public interface IWindow3DRenderer
    {
        bool CanCreate(object domainObj, Window3DRendererContext context);
        SoNode Create(object domainObj, Window3DRendererContext context);
        void Update(SoNode node, object domainObj, Window3DRendererContext context);
        void Dispose(SoNode node, object domainObj, Window3DRendererContext context);
    }

    public interface IWindow3DPicking
    {
        void GetPickInfo(object domainObj, Window3DPickedPoint point, Window3DRendererContext context);
    }

    /// <summary>A settings page: the host builds its control and raises Apply.</summary>
    public class DialogPage
    {
        private readonly Func<object, EventArgs, Control> create;

        public DialogPage(string title, Func<object, EventArgs, Control> create)
        {
            Title = title;
            this.create = create;
        }

        public string Title { get; private set; }
        public object DomainObject { get; set; }
        public event CancelEventHandler Apply;

        public Control CreateControl() { return create(this, EventArgs.Empty); }

        public bool RaiseApply()
        {
            CancelEventArgs e = new CancelEventArgs();
            if (Apply != null)
                Apply(this, e);
            return e.Cancel;
        }
    }

    public class DialogPageCollection : List<DialogPage>
    {
    }

    public interface IDialogPageFactory
    {
        bool IsMatch(object domainObject);
        void CreatePages(object domainObject, DialogPageCollection settingsPages);
    }
}
