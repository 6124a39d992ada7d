/*
 * Draws a trimesh with its own colour, as an optional outline plus a shaded triangle set, only
 * while its current display method for the window is absent or hidden. Update rebuilds the nodes
 * when the trimesh changes or one of its display methods is toggled, so this renderer and the
 * display method renderer take turns.
 */
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.DomainObject;
using OIV.Inventor.Nodes;
using System;

namespace TT.CDO.Renderer
{
    public class TrimeshRenderer : AbstractTrimeshRenderer
    {
        public TrimeshRenderer(Window3D window, TrimeshDomainObject trimesh)
            : base(window, trimesh) {
            AbstractDMDomainObject.WindowToggled += DisplayMethodDomainObject_WindowToggled;
            Update();
            trimesh.Changed += Trimesh_Changed;
        }

        private void Trimesh_Changed(object sender, EventArgs e) {
            Update();
        }

        private void DisplayMethodDomainObject_WindowToggled(object sender, WindowToggledEvent ev) {
            AbstractDMDomainObject o = sender as AbstractDMDomainObject;
            if (o != null && o.Parent == trimesh)
                Update();
        }

        /// <summary>
        /// Detaches both handlers, including the static WindowToggled one that would otherwise keep
        /// this renderer alive.
        /// </summary>
        public override void DisposeRenderer() {
            RemoveAllChildren();
            trimesh.Changed -= Trimesh_Changed;
            AbstractDMDomainObject.WindowToggled -= DisplayMethodDomainObject_WindowToggled;
        }

        public override void Update() {
            RemoveAllChildren();
            var currentDM = trimesh.GetCurrentDisplayMethod(window);
            if (window.IsVisible(trimesh) && (currentDM == null || !window.IsVisible(currentDM)) && trimesh.Points.Length > 0 && trimesh.Triangles.Length > 0 && trimesh.Normals.Length > 0) {
                SoSeparator sep = null;
                // Unlike the display method renderer, the outline is drawn whenever present.
                if (trimesh.Outline.Length > 0) {
                    sep = new SoSeparator();
                    sep.AddChild(CreateDrawStyleNode());
                    sep.AddChild(CreateLineSetNode());
                    AddChild(sep);
                }
                sep = new SoSeparator();
                sep.AddChild(CreateMaterialNode(trimesh.Color));
                sep.AddChild(CreateShapeHintsNode());
                sep.AddChild(CreateIndexedTriangleSetNode());
                AddChild(sep);
            }
        }
    }
}
