/*
 * Adapts an AbstractDomainObject's color to ColorInfo, so the color can always be read and edited
 * through it.
 */
using System.Drawing;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel; 
using Slb.Ocean.Petrel.Data.Persistence;
using Slb.Ocean.Petrel.Data;
using System.Windows.Forms;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.UI.Behaviors;
using Slb.Ocean.Petrel.Basics;
using Slb.Ocean.Petrel.UI.Controls;
using Slb.Ocean.Petrel.UI.DataTypes;
using Slb.Ocean.Petrel.UI.DragAndDrop;
using Petrel.EarthModel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.Seismic;

namespace TT.CDO
{
	public class AbstractColorInfo : ColorInfo
    {
       private AbstractDomainObject obj = null;
       
		public AbstractColorInfo(AbstractDomainObject obj) 
		{
			this.obj = obj;
		}

		public override bool CanChangeColor
		{
			get { return true; }
		}

		public override System.Drawing.Color Color
		{
			get 
			{
				return (System.Drawing.Color) obj.Color ;
			}
			set 
			{
				// Order matters: the object stores the color and raises its own change first, so
				// listeners to the color-changed notice read the new value.
				obj.Color = value;
				this.obj.OnChanged();
				base.OnColorChanged(this);
			}
		}
      
   }

}
