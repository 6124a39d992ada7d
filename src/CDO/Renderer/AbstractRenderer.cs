using OIV.Inventor;
using OIV.Inventor.Nodes;
using Slb.Ocean.Petrel.UI;
using System.Linq;
using Slb.Ocean.Petrel;

using System.Drawing;


namespace TT.CDO.Renderer
{
    /// <summary>
    /// A base class that defines the behavior of a 'domain object renderer'
    /// </summary>
    public abstract class AbstractRenderer : SoSeparator
    {
        protected Window3D window;

        public AbstractRenderer(Window3D window)
        {
            this.window = window;
        }

        /// <summary>
        /// Called by the renderer factory when the view drops this node, so this is where resources
        /// must be released.
        /// </summary>
        public abstract void DisposeRenderer();

        /// <summary>
        /// Update the main render routine (rather than reconstruct the render from scratch on LinkedDomainChanged). 
        /// A.Free up resources (maybe just call destructor). B.Add nodes to reflect Changes in the domain. 
        /// </summary>
        
        public abstract void Update();

        /// <summary>
        /// Packs the colour as RGBA, red in the top byte and alpha in the bottom, the order Open
        /// Inventor's orderedRGBA expects; opaque pure red becomes 0xFF0000FF.
        /// </summary>
        protected uint ColorToRgba(Color col)
        {
            return (uint)col.R << 24 | (uint)col.G << 16 | (uint)col.B << 8 | (uint)col.A;
        }
    }
}
