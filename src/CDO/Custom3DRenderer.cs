/*
 * Tells Petrel's 3D window how to draw trimesh objects and their display-method objects and how to
 * report picks on them. Create builds a TrimeshRenderer or a DisplayMethodRenderer scene node for
 * the object, and Update, Dispose and GetPickInfo later receive that same node and cast it back by
 * testing the object's type again, so the type tests in all four must stay in step. Display
 * methods are resolved through the trimesh they belong to when matching a window's domain.
 */
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.Basics;
using Slb.Ocean.Petrel.Contexts;
using Slb.Ocean.Petrel.Geometry;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.Data;
using OIV.Inventor;
using OIV.Inventor.Nodes;
using Slb.Ocean.Petrel;
    using Slb.Ocean.Petrel.UI;
    using Slb.Ocean.Petrel.Commands;

namespace TT.CDO
{
    public class Custom3DRenderer : IWindow3DRenderer, IWindow3DPicking
    {
        #region IWindow3DRenderer Members

        /// <summary>
        /// Starts from true and only refuses; the domain check below turns down objects whose mesh
        /// belongs to a different domain than the window.
        /// </summary>
        public bool CanCreate(object domainObj, Window3DRendererContext context)
        {
            bool res = true;

            if (domainObj.GetType() != typeof(TrimeshDomainObject) && domainObj.GetType().IsAssignableFrom(typeof(AbstractDMDomainObject)))
                res = false;

            if (!CheckDomain(domainObj, context))
                res = false;
            //Render only domain-specific objects in the window for particular domain (if window linked to such one)
            return res;
        }
        public SoNode Create(object domainObj, Window3DRendererContext context)
        {
            SoNode res = null;

            if (domainObj.GetType() == typeof(TrimeshDomainObject))
            {
                res = new TrimeshRenderer((TrimeshDomainObject)domainObj, context.Window);
            }
            else if (typeof(AbstractDMDomainObject).IsAssignableFrom(domainObj.GetType()))
            {
                res = new DisplayMethodRenderer((AbstractDMDomainObject)domainObj, context.Window);
            }

            // Passes the mesh's domain, possibly null, on to the render context.
            SetDomainIfAny(domainObj, context);

            return res;
        }

        /// <summary>
        /// The display-method test comes first, so any object derived from AbstractDMDomainObject
        /// goes to DisplayMethodRenderer.Update.
        /// </summary>
        public void Update(SoNode node, object domainObj, Window3DRendererContext context)
        {
            if (typeof(AbstractDMDomainObject).IsAssignableFrom(domainObj.GetType()))
                ((DisplayMethodRenderer)node).Update();
            else if (domainObj.GetType() == typeof(TrimeshDomainObject))
                ((TrimeshRenderer)node).Update(); // TrimeshDomainObject-based renderer
        }

        public void Dispose(SoNode node, object domainObj, Window3DRendererContext context)
        {
            if (typeof(AbstractDMDomainObject).IsAssignableFrom(domainObj.GetType()))
                ((DisplayMethodRenderer)node).DisposeRenderer();
            else if (domainObj.GetType() == typeof(TrimeshDomainObject))
                ((TrimeshRenderer)node).DisposeRenderer();
        }

        #endregion

        #region IWindow3DPicking Members

        /// <summary>
        /// Pick handling only applies to display methods: every DisplayMethodRenderer found along
        /// the pick path is asked to fill in the pick strings for the picked point.
        /// </summary>
        public void GetPickInfo(object domainObj, Window3DPickedPoint point, Window3DRendererContext context)
        {
            if (typeof(AbstractDMDomainObject).IsAssignableFrom(domainObj.GetType()))
            {
                for (int i = 0; i < point.PickPath.Length; i++)
                {
                    DisplayMethodRenderer renderer = point.PickPath.GetNode(i) as DisplayMethodRenderer;
                    if (renderer != null)
                    {
                        renderer.GetPickInfo(domainObj, point, context);
                    }
                }
            }
        }

        /// <summary>
        /// A window with no domain accepts every mesh; otherwise the mesh, taken directly or
        /// through the display method's Trimesh, must share the window's domain.
        /// </summary>
        bool CheckDomain(object domainObj, Window3DRendererContext context)
        {
            TrimeshDomainObject trimesh;
            if (domainObj.GetType() == typeof(TrimeshDomainObject))
            { trimesh = domainObj as TrimeshDomainObject; }
            else
            {
                AbstractDMDomainObject dm = domainObj as AbstractDMDomainObject;
                trimesh = dm.Trimesh;
            }

            return (context.Window.Domain == null || context.Window.Domain == trimesh.Domain);
        }

        void SetDomainIfAny(object domainObj, Window3DRendererContext context)
        {
            TrimeshDomainObject trimesh;
            if (domainObj.GetType() == typeof(TrimeshDomainObject))
            { trimesh = domainObj as TrimeshDomainObject; }
            else
            {
                AbstractDMDomainObject dm = domainObj as AbstractDMDomainObject;
                trimesh = dm.Trimesh;
            }

            context.DomainIfAny = trimesh.Domain;
        }

        #endregion
    }
}
