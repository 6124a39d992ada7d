/*
 * Petrel's 3D window uses this factory to decide whether it can draw a domain object, to build a
 * scene-graph node for it, and later to refresh, release and pick that node. CanCreate and Create
 * apply the same type tests, routing display-method objects by their parent, and both look up the
 * trimesh domain in the same way: CheckDomain compares it with the window's domain, and
 * SetDomainIfAny stores it on the context. Update and Dispose forward only to nodes derived from
 * AbstractRenderer, while GetPickInfo hands picks on display-method objects and vector fields to
 * the picked nodes themselves.
 */
using OIV.Inventor;
using OIV.Inventor.Nodes;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.UI;

namespace TT.CDO.Renderer
{
    /// <summary>
    /// A class that creates the 3d renderers for various domain objects
    /// </summary>
    public class Custom3DRendererFactory : IWindow3DRenderer, IWindow3DPicking
    {
        public bool CanCreate(object domainObj, Window3DRendererContext context)
        {
            // Both tests must pass: the object has to be one of the four supported kinds, and its
            // domain has to fit the window.
            bool ret = true;

            //check for premitives - these must be handled on a domain specific basis
            if (!(domainObj is TrimeshDomainObject) && !(domainObj is EdWellPathDomainObject) && !typeof(AbstractDMDomainObject).IsAssignableFrom(domainObj.GetType()) && !(domainObj is EdVectorFieldDomainObject))
                ret = false;

            //minimum check for domains
            if (!CheckDomain(domainObj, context))
                ret = false;

            return ret;
        }

        public OIV.Inventor.Nodes.SoNode Create(object domainObj, Window3DRendererContext context)
        {
            // Stays null when no branch matches, for example a display-method object whose parent
            // is neither a trimesh nor a well path, or a non-continuous one under a well path;
            // exact type comparison also means subclasses of the trimesh, well path and vector
            // field types get no node here even though CanCreate accepts them.
            SoNode node = null;

            //set up the individual renderer for a class
            if (domainObj.GetType() == typeof(TrimeshDomainObject))
            {
                node = new TrimeshRenderer(context.Window, domainObj as TrimeshDomainObject);
            }
            else if (domainObj.GetType() == typeof(EdWellPathDomainObject))
            {
                node = new WellPathRenderer(context.Window, domainObj as EdWellPathDomainObject);
            }
            else if (typeof(AbstractDMDomainObject).IsAssignableFrom(domainObj.GetType()))
            {
                AbstractDMDomainObject dmdo = domainObj as AbstractDMDomainObject;
                // The parent decides the renderer: any display-method object on a trimesh uses
                // DisplayMethodRenderer, while well paths take only the continuous kind.
                if (dmdo.Parent is TrimeshDomainObject)
                    node = new DisplayMethodRenderer(context.Window, dmdo);
                else if ((domainObj is ContinuousDMDomainObject) && (dmdo.Parent is EdWellPathDomainObject))
                    node = new WellPathDMRenderer(context.Window, (ContinuousDMDomainObject)dmdo);
            }
            else if (domainObj.GetType() == typeof(EdVectorFieldDomainObject))
            {
                node = new VectorFieldRenderer(context.Window, domainObj as EdVectorFieldDomainObject);
            }

            //set domain of the renderer
            SetDomainIfAny(domainObj, context);

            return node;
        }

        public void Update(OIV.Inventor.Nodes.SoNode node, object domainObj, Window3DRendererContext context)
        {
            AbstractRenderer renderer = node as AbstractRenderer;
            if (renderer != null)
                renderer.Update();
        }

        public void Dispose(OIV.Inventor.Nodes.SoNode node, object domainObj, Window3DRendererContext context)
        {
            AbstractRenderer renderer = node as AbstractRenderer;
            if (renderer != null)
                renderer.DisposeRenderer();
        }

        public void GetPickInfo(object domainObj, Window3DPickedPoint point, Window3DRendererContext context)
        {
            // Other object kinds yield no pick information from this factory.
            if (typeof(AbstractDMDomainObject).IsAssignableFrom(domainObj.GetType()) || typeof(EdVectorFieldDomainObject).IsAssignableFrom(domainObj.GetType()))
            {
                // Every node on the pick path that implements IWindow3DPicking is asked in turn
                // from index 0 upward, so several nodes may add to the same picked point.
                for (int i = 0; i < point.PickPath.Length; ++i)
                {
                    IWindow3DPicking pick = point.PickPath.GetNode(i) as IWindow3DPicking;
                    if (pick != null)
                        pick.GetPickInfo(domainObj, point, context);
                }
            }
        }

        private bool CheckDomain(object domainObj, Window3DRendererContext context)
        {
            TrimeshDomainObject trimesh;
            // Objects without a trimesh, such as well paths, vector fields and display methods on
            // other parents, keep this default and are compared as elevation depth.
            Domain domain = Domain.ELEVATION_DEPTH; //arbitrary default value

            if (domainObj.GetType() == typeof(TrimeshDomainObject))
            {
                trimesh = domainObj as TrimeshDomainObject;
                domain = trimesh.Domain;
            }
            else if (typeof(AbstractDMDomainObject).IsAssignableFrom(domainObj.GetType()))
            {
                AbstractDMDomainObject dmdo = domainObj as AbstractDMDomainObject;
                if (dmdo.Parent is TrimeshDomainObject)
                {
                    trimesh = dmdo.Parent as TrimeshDomainObject;
                    domain = trimesh.Domain;
                }
            }

            // A window with no domain yet accepts any object; otherwise the domains must be equal,
            // so a vector field is shown only in an elevation-depth window.
            return context.Window.Domain == null || context.Window.Domain == domain;
        }
        private void SetDomainIfAny(object domainObj, Window3DRendererContext context)
        {
            TrimeshDomainObject trimesh;
            Domain domain = Domain.ELEVATION_DEPTH; //arbitrary default value

            if (domainObj.GetType() == typeof(TrimeshDomainObject))
            {
                trimesh = domainObj as TrimeshDomainObject;
                domain = trimesh.Domain;
            }
            else if (typeof(AbstractDMDomainObject).IsAssignableFrom(domainObj.GetType()))
            {
                AbstractDMDomainObject dmdo = domainObj as AbstractDMDomainObject;
                if (dmdo.Parent is TrimeshDomainObject)
                {
                    trimesh = dmdo.Parent as TrimeshDomainObject;
                    domain = trimesh.Domain;
                }
            }

            // Runs after the node is built in Create and stores the same value that CheckDomain
            // compared, so non-trimesh objects report elevation depth.
            context.DomainIfAny = domain;
        }

    }
}
