/*
 * Renders a well path in a 3D window colored by one continuous display method, and supplies pick
 * text for it. It reuses the base class's line and point builders, passing the display method so
 * colors come from its color table. The scene is rebuilt on every change to the well path and
 * whenever that well path is toggled in a window. Geometry is drawn only when both the well path
 * and the display method are visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.ColorTables;
using Slb.Ocean.Petrel.DomainObject.PillarGridModeling;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Units;
using OIV.Inventor;
using OIV.Inventor.Details;
using OIV.Inventor.Nodes;
using OIV.Inventor.SbLinear;


using Slb.Ocean.Petrel.DomainObject.FrameworkModeling;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.StructuralGeology;

namespace TT.CDO.Renderer
{
	public class WellPathDMRenderer : WellPathRenderer, IWindow3DPicking
	{
		/// <summary>
		/// The display method whose values color the path; the well path itself is taken from its
		/// parent by the base constructor.
		/// </summary>
		ContinuousDMDomainObject dm;

		/// <summary>
		/// Uses the base constructor that only sets the well path, so this class makes its own
		/// subscriptions and first Update.
		/// </summary>
		public WellPathDMRenderer(Window3D window, ContinuousDMDomainObject dm) : base(window, dm)
		{
			this.dm = dm;
			
			AbstractDMFolderObject.WindowToggled += new AbstractDMFolderObject.WindowToggledHandler(WellPathDomainObject_WindowToggled);

			Update();

			eddw.Changed += new EventHandler(Eddw_Changed);
		}

		void Eddw_Changed(object sender, EventArgs e)
		{
			Update();
		}
		
		public override void DisposeRenderer()
		{
			this.RemoveAllChildren();
			// New delegate instances still match the handlers added in the constructor, since
			// delegates compare by target and method.
			AbstractDMFolderObject.WindowToggled -= new AbstractDMFolderObject.WindowToggledHandler(WellPathDomainObject_WindowToggled);
			eddw.Changed -= new EventHandler(Eddw_Changed);
		}
		
		void WellPathDomainObject_WindowToggled(object sender, WindowToggledEvent ev)
		{
			var edobj = (sender as EdWellPathDomainObject);
			// Reacts only to toggles raised by this renderer's own well path.
			if (edobj != null && edobj == eddw)
				Update();
		}
		
		public override void Update()
		{
			RemoveAllChildren();

			if (window.IsVisible(eddw) && window.IsVisible(dm) && eddw.Path.Length != 0)
			{
				EdWellPathStyle style = eddw.GetStyle(window);

				dm.UpdateColortable(false);

				if (style.ShowLines)
					CreateLine(style, dm);

				if (style.ShowPoints)
					CreatePoints(style, dm);
			}
		}

		// Adds pickinfo for the given object at specific point
		public void GetPickInfo(object domainObject, Window3DPickedPoint point, Window3DRendererContext context)
		{
			// Builds the pick text line by line: the hit point's x, y and z in display units, the
			// scenario and well names, the point count, the path's Z range, and the picked
			// segment's value when the pick carries line detail.
			List<string> info = new List<string>();
			SoPickedPoint soPickedPoint = point.PickDetail;
			SoLineDetail detail = soPickedPoint.GetDetail() as SoLineDetail;

			double x = PetrelUnitSystem.ConvertToUI(Domain.X, point.WorldHit.X);
			info.Add("x: " + String.Format("{0:0.00}", x) + " " + PetrelUnitSystem.GetDisplayUnit(Domain.X.Template).Symbol);

			double y = PetrelUnitSystem.ConvertToUI(Domain.Y, point.WorldHit.Y);
			info.Add("y: " + String.Format("{0:0.00}", y) + " " + PetrelUnitSystem.GetDisplayUnit(Domain.Y.Template).Symbol);

			double z = PetrelUnitSystem.ConvertToUI(Domain.ELEVATION_DEPTH, point.WorldHit.Z);
			info.Add("z: " + String.Format("{0:0.00}", z) + " " + PetrelUnitSystem.GetDisplayUnit(Domain.ELEVATION_DEPTH.Template).Symbol);

			// The well path's parent must be a run; both the scenario and the well name shown come
			// from it.
			EdRunDomainObject runObj = eddw.Parent as EdRunDomainObject;
			EdScenarioDomainObject scenarioObj = runObj.GetEdScenario();
			info.Add("Scenario: " + scenarioObj.Name);
			info.Add("Well: " + runObj.Name);
			info.Add("No. points: " + dm.AttribValues.Length);

			double MaxZ = PetrelUnitSystem.ConvertToUI(Domain.ELEVATION_DEPTH, this.eddw.Range.Z.Max);
			double MinZ = PetrelUnitSystem.ConvertToUI(Domain.ELEVATION_DEPTH, this.eddw.Range.Z.Min);
			info.Add("Z range: " + String.Format("{0:0.00}", MaxZ) +
								" to " + String.Format("{0:0.00}", MinZ) +
								" " + PetrelUnitSystem.GetDisplayUnit(Domain.ELEVATION_DEPTH.Template).Symbol);

			if (detail != null)
			{
				// CreateLine writes one two-vertex line per consecutive point pair, so the line
				// index equals the index of the segment's first path point. For example, a pick on
				// the third segment gives index 2 and shows the value at path point 2.
				int index = detail.GetLineIndex();
				// The value is converted to the UI unit of the display method's template and shown
				// with up to five decimals.
				IUnitConverter uiConverter = PetrelUnitSystem.GetConverterToUI(dm.Template);
				float val = uiConverter.Convert(dm.AttribValues[index]);
				info.Add(dm.Name + " : " + String.Format("{0:0.#####}", val) + " " + PetrelUnitSystem.GetDisplayUnit(dm.Template).Symbol);
			}

			point.PickString = info.ToArray();
		}

	}
}
