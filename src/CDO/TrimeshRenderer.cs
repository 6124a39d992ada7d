/*
 * Draws a trimesh's plain surface into a 3D window as an Open Inventor scene graph, which is
 * rebuilt from scratch on each Update. The renderer listens to the static display-method
 * WindowToggled event and redraws when a display method of its own trimesh is toggled, so the
 * surface hides while one of its display methods is shown. DisposeRenderer must be called to
 * detach from that static event.
 */
using OIV.Inventor.Nodes;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.Geometry.Internal;
using Slb.Ocean.Petrel.Presentations;
using Slb.Ocean.Petrel.UI;

namespace TT.CDO
{
    public class TrimeshRenderer : AbstractTrimeshRenderer
    {
        public TrimeshRenderer(TrimeshDomainObject trimesh, Window3D window) : base(trimesh, window)
        {
            AbstractDMDomainObject.WindowToggled += new AbstractDMDomainObject.WindowToggledHandler(DisplayMethodDomainObject_WindowToggled);
            Update();
        }

        private void DisplayMethodDomainObject_WindowToggled(object sender, WindowToggledEvent ev)
        {
            AbstractDMDomainObject dmDomainObject = sender as AbstractDMDomainObject;
            if (dmDomainObject != null && dmDomainObject.Trimesh== trimesh)
                Update();
        }

        public void DisposeRenderer()
        {
            RemoveAllChildren();
            // Removing a newly built delegate works because delegates compare by target and
            // method. Without this, the static event keeps the renderer reachable and calling
            // Update.
            AbstractDMDomainObject.WindowToggled -= new AbstractDMDomainObject.WindowToggledHandler(DisplayMethodDomainObject_WindowToggled);
        }

        public void Update()
        {
            RemoveAllChildren();

            AbstractDMDomainObject dmdo = trimesh.GetCurrentDisplayMethod(window);
            // The surface is drawn only when the trimesh is visible and either it has no current
            // display method for this window or that method is hidden.
            if (window.IsVisible(trimesh) && (dmdo == null || !window.IsVisible(dmdo)))
            {
                //Trimesh.Points can be empty if Trimesh only has an attribute (table) and no geometry
                if (trimesh.Points.Length > 0 && trimesh.Triangles.Length > 0 && trimesh.Normals.Length > 0)
                {
                    SoSeparator outlineNode = null;

                    if (trimesh.Outline.Length > 0)
                    {
                        // Separate SoSeparator nodes keep the outline's draw style and the
                        // surface's material from affecting each other.
                        outlineNode = new SoSeparator();
                        outlineNode.AddChild(CreateDrawStyleNode());
                        outlineNode.AddChild(CreateLineSetNode());

                        AddChild(outlineNode);
                    }

                    SoSeparator geomNode = new SoSeparator();
                    geomNode.AddChild(CreateMaterialNode(trimesh.Color));
                    geomNode.AddChild(CreateShapeHintsNode());
                    geomNode.AddChild(CreateIndexedTriangleSetNode());

                    AddChild(geomNode);
                }
            }
        }
    }
}
