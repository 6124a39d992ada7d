/*
 * Renders a well path in a 3D window as an Open Inventor line set, point set or both, following
 * the window's well path style. This class draws the plain path only when no current continuous
 * display method is visible. The subclass draws the colored version, and both share CreateLine and
 * CreatePoints. Update always clears the children and rebuilds them. It runs on construction, on
 * every change to the well path, and when one of its continuous display methods is toggled.
 */
using System;
using System.Linq;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.ColorTables;
using Slb.Ocean.Petrel.DomainObject.PillarGridModeling;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.UI.Visualization3D;
using Slb.Ocean.Units;
using OIV.Inventor;
using OIV.Inventor.Details;
using OIV.Inventor.Fields;
using OIV.Inventor.Nodes;
using OIV.Inventor.SbLinear;

using Rectangle = System.Drawing.Rectangle;

using Slb.Ocean.Petrel.DomainObject.FrameworkModeling;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.StructuralGeology;

namespace TT.CDO.Renderer
{
	public class WellPathRenderer : AbstractRenderer
	{
		/// <summary>
		/// Line patterns chosen by style.LineStyle, each built from a 16-character dash string.
		/// </summary>
		ushort[] LineStyles = { StipplePattern("----------------"), StipplePattern("------------    "),
									StipplePattern("---     ---     "), StipplePattern("--------   ---  ")
							  };

		protected EdWellPathDomainObject eddw;

		/// <summary>
		/// Used by the subclass: sets only the well path, from the display method's parent, without
		/// subscribing to events or calling Update.
		/// </summary>
		protected WellPathRenderer(Window3D window, ContinuousDMDomainObject dm) : base(window)
		{
			eddw = dm.Parent as EdWellPathDomainObject;
		}

		public WellPathRenderer(Window3D window, EdWellPathDomainObject eddw) : base(window)
		{
			this.eddw = eddw;
			AbstractDMDomainObject.WindowToggled += new AbstractDMDomainObject.WindowToggledHandler(DisplayMethodDomainObject_WindowToggled);

			Update();

			eddw.Changed += new EventHandler(Eddw_Changed);
		}

		private void Eddw_Changed(object sender, EventArgs e)
		{
			Update();
		}

		public override void DisposeRenderer()
		{
			this.RemoveAllChildren();
			eddw.Changed -= new EventHandler(Eddw_Changed);
			
			AbstractDMDomainObject.WindowToggled -= new AbstractDMDomainObject.WindowToggledHandler(DisplayMethodDomainObject_WindowToggled);
		}

		/// <summary>
		/// Only continuous display methods belonging to this well path trigger a rebuild.
		/// </summary>
		private void DisplayMethodDomainObject_WindowToggled(object sender, WindowToggledEvent ev)
		{
			ContinuousDMDomainObject dm = sender as ContinuousDMDomainObject;
			if (dm != null && dm.Parent == eddw)
				Update();
		}

		public override void Update()
		{
			RemoveAllChildren();

			ContinuousDMDomainObject dm = eddw.GetCurrentDisplayMethod(window) as ContinuousDMDomainObject;
			EdWellPathStyle style = eddw.GetStyle(window);

			// Draws only when the well path is visible, has points, and its current display method
			// is missing or hidden.
			if (window.IsVisible(eddw) && (dm == null || !window.IsVisible(dm)) && eddw.Path.Length != 0)
			{
				if (style.ShowLines)
					CreateLine(style, null);

				if (style.ShowPoints)
					CreatePoints(style, null);
			}
		}

		protected void CreateLine(EdWellPathStyle style, ContinuousDMDomainObject dm)
		{
			// A line needs at least two path points, so a single-point path gets no line set.
			if (eddw.Path.Length < 2)
				return;

			SoSeparator LineSep = new SoSeparator();

			SoDrawStyle LineDrawStyle = new SoDrawStyle();
			LineDrawStyle.lineWidth.Value = (float)style.LineWidth;
			LineDrawStyle.linePattern.Value = LineStyles[style.LineStyle];
			LineSep.AddChild(LineDrawStyle);

			SoLineSet lineSet = new SoLineSet();
			SoVertexProperty vertProp = new SoVertexProperty();

			// Each segment is stored as its own two-vertex line, so interior points appear twice.
			// For example, 4 path points give 3 lines and 6 vertices: P0 P1, P1 P2, P2 P3.
			int numVerts = (eddw.Path.Length - 1) * 2;
			int numLines = eddw.Path.Length - 1;
			vertProp.vertex.Count = numVerts;
			var vect3Array = new SbVec3f[numVerts];

			// j advances twice for interior points and once for the first and last, filling
			// exactly numVerts entries.
			for (int i = 0, j = 0; i < eddw.Path.Length; i++)
			{
				vect3Array[j++] = window.WorldToWindow(eddw.Path[i]);
				if (i > 0 && i < eddw.Path.Length - 1)
					vect3Array[j++] = window.WorldToWindow(eddw.Path[i]);
			}
			vertProp.vertex.SetValues(0, vect3Array);

			ColorTableAccess colTable = null;
			// Per-value coloring is used only when the display method has one value per path
			// point; any other count falls back to a single color.
			if (dm != null && dm.AttribValues.Length == eddw.Path.Length)
			{
				ColorTableRoot colTableRoot = ColorTableRoot.Get(PetrelProject.PrimaryProject);
				colTable = colTableRoot.GetColorTableAccess(dm);
			}
			if (colTable != null)
			{
				// One color per segment, taken from the value at the segment's first point, so the
				// last point's value does not color any line.
				vertProp.orderedRGBA.Count = numLines;
				vertProp.materialBinding.Value = SoVertexProperty.Bindings.PER_FACE;

				uint[] colors = new uint[numLines];

				for (int i = 0; i < eddw.Path.Length - 1; ++i)
					colors[i] = ColorToRgba(colTable.GetColor(dm.AttribValues[i]));

				vertProp.orderedRGBA.SetValues(0, colors);
			}
			else
			{
				vertProp.orderedRGBA.Count = 1;
				vertProp.materialBinding.Value = SoVertexProperty.Bindings.OVERALL;
				// The whole set takes the color of the well path's parent.
				vertProp.orderedRGBA[0] = ColorToRgba(eddw.Parent.Color);
			}

			lineSet.numVertices.Count = numLines;
			// Every line has exactly two vertices, matching the vertex layout built above.
			lineSet.numVertices.SetValues(0, Enumerable.Repeat(2, numLines).ToArray());
			lineSet.vertexProperty.Value = vertProp;

			LineSep.AddChild(lineSet);
			this.AddChild(LineSep);
		}

		protected void CreatePoints(EdWellPathStyle style, ContinuousDMDomainObject dm)
		{
			SoSeparator pointSep = new SoSeparator();
			SoDrawStyle pointsDrawStyle = new SoDrawStyle();
			pointsDrawStyle.pointSize.Value = (float)style.PointSize;
			pointSep.AddChild(pointsDrawStyle);

			SoPointSet pointSet = new SoPointSet();
			SoVertexProperty vertProp = new SoVertexProperty();
			vertProp.vertex.Count = eddw.Path.Length;

			var vect3Array = new SbVec3f[vertProp.vertex.Count];
			for (int i = 0; i < eddw.Path.Length; i++)
				vect3Array[i] = window.WorldToWindow(eddw.Path[i]);

			vertProp.vertex.SetValues(0, vect3Array);

			ColorTableAccess colTable = null;
			if (dm != null && dm.AttribValues.Length == eddw.Path.Length)
			{
				ColorTableRoot colTableRoot = ColorTableRoot.Get(PetrelProject.PrimaryProject);
				colTable = colTableRoot.GetColorTableAccess(dm);
			}
			if(colTable != null)
			{
				// Points are colored per vertex, so every path point's value is used, unlike in
				// CreateLine.
				vertProp.materialBinding.Value = SoVertexProperty.Bindings.PER_VERTEX;

				vertProp.orderedRGBA.Count = vertProp.vertex.Count;
				uint[] colors = new uint[vertProp.vertex.Count];
				for (int i = 0; i < eddw.Path.Length; ++i)
					colors[i] = ColorToRgba(colTable.GetColor(dm.AttribValues[i]));

				vertProp.orderedRGBA.SetValues(0, colors);
			}
			else
			{
				vertProp.materialBinding.Value = SoVertexProperty.Bindings.OVERALL;

				vertProp.orderedRGBA.Count = 1;
				vertProp.orderedRGBA[0] = ColorToRgba(eddw.Parent.Color);
			}

			pointSet.numPoints.Value = vertProp.vertex.Count;
			pointSet.vertexProperty.Value = vertProp;

			pointSep.AddChild(pointSet);
			this.AddChild(pointSep);
		}

		/// <summary>
		/// Turns a 16-character string into a 16-bit stipple mask in which character i sets bit i
		/// when it is not a space. For example, "------------    " sets bits 0 to 11, giving
		/// 0x0FFF. The string must have at least 16 characters.
		/// </summary>
		static ushort StipplePattern(string patternStr)
		{
			ushort bitPer = 1, pat = 0;
			for (int i = 0; i < 16; i++)
			{
				if (patternStr[i] != ' ')
					pat += bitPer;
				bitPer *= 2;
			}

			return pat;
		}
	}
}
