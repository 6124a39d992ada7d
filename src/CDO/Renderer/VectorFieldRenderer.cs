/*
 * Builds an Open Inventor scene graph that draws each point of a vector-field domain object as a
 * glyph in a Petrel 3D window, and answers pick queries on those glyphs. Update clears the
 * children and, when the object is visible, adds a shared material and then picks one builder:
 * UpdateStrain when refIdx is -1, Update2D for symbols 1 and 3, and Update3D for any other symbol.
 * Each builder gets per-point colours from GetColors and sets the most frequent one once at group
 * level. A point gets its own colour node, inside its own separator, only when its colour differs.
 * Every pickable shape stores its point index in UserData, which GetPickInfo reads back to look up
 * the point and format its coordinates and magnitudes. The constructor subscribes to the object's
 * Changed event so that edits rebuild the graph, and DisposeRenderer unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OIV.Inventor;
using OIV.Inventor.Nodes;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.UI.Visualization3D;
using Slb.Ocean.Petrel.DomainObject;

using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject.ColorTables;
using Slb.Ocean.Petrel.UI;
using TT.Util;
using OIV.Inventor.Details;
using Slb.Ocean.Petrel.DomainObject.FrameworkModeling;
using OIV.Inventor.Devices;
using OIV.Inventor.Fields;
using OIV.Inventor.Generic;

namespace TT.CDO.Renderer {
    /// <summary>
    /// Holds the generated nodes as its own children and implements IWindow3DPicking, so picks on
    /// those children come back to GetPickInfo with this object's data.
    /// </summary>
    public class VectorFieldRenderer : AbstractRenderer, IWindow3DPicking {

        /// <summary>
        /// Source of all geometry and pick data: the point lists, the per-window style, the colour
        /// table, the template, the run and the scenario.
        /// </summary>
        protected EdVectorFieldDomainObject edvf;

        /// <summary>
        /// The first Update runs before the Changed subscription, so the initial graph is built
        /// exactly once here. Later changes rebuild it through Edvf_Changed.
        /// </summary>
        public VectorFieldRenderer(Window3D window, EdVectorFieldDomainObject edvf): base(window) {
            this.edvf = edvf;
            this.Update();
            edvf.Changed += Edvf_Changed;
        }

        /// <summary>
        /// Any change to the domain object rebuilds the whole graph; nothing is patched in place.
        /// </summary>
        private void Edvf_Changed(object sender, EventArgs e) {
            Update();
        }

        /// <summary>
        /// Detaching the handler stops the domain object from calling Update on a renderer whose
        /// nodes have already been removed.
        /// </summary>
        public override void DisposeRenderer() {
            this.RemoveAllChildren();
            edvf.Changed -= Edvf_Changed;
        }

        /// <summary>
        /// Clearing first means every call replaces the graph rather than adding to it. When the
        /// object is hidden in this window, the graph is left empty.
        /// </summary>
        public override void Update() {
            this.RemoveAllChildren();
            if (window.IsVisible(edvf)) {

                // The material is added first so it applies to every glyph after it. SoBaseColor
                // nodes added later replace only its diffuse colour, so ambient, specular and
                // shininess stay shared by all points.
                SoMaterial material = new SoMaterial(); // set up basic SoMaterial
                material.ambientColor.SetValue(new SbVec3f(0.8f, 0.8f, 0.8f));
                material.diffuseColor.SetValue(new SbVec3f(0.7f, 0.7f, 0.7f));
                material.specularColor.SetValue(new SbVec3f(0.5f, 0.5f, 0.5f));
                material.shininess.SetValue(.6f);
                this.AddChild(material);
                
                // Only the Update2D and Update3D branches use this list; UpdateStrain reads
                // VPoints, VPoints2 and VPoints3 from edvf itself.
                List<VectorFieldPoint> vpoints = edvf.VPoints;
                EdvfAttrStyle style = edvf.GetStyle(window);

                // A refIdx of -1 chooses the three-list path whatever the symbol is. There the
                // symbol only decides between a sphere and a cube.
                if (edvf.refIdx == -1)
                {
                    UpdateStrain(style);
                }
                else
                {
                    // Symbols 1 and 3 take the flat cylinder path. Every other value falls to
                    // Update3D, including values Update3D has no case for.
                    switch (style.Symbol)
                    {
                        case 1:
                        case 3:
                            Update2D(vpoints, style);
                            break;
                        default:
                            Update3D(vpoints, style);
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// For each index i, draws one ellipsoid (symbol 0) or one box (any other symbol) at point
        /// i. Its frame comes from the vectors at index i of VPoints, VPoints2 and VPoints3, and
        /// its three sizes come from their magnitudes. The three lists are read by the same index,
        /// so VPoints2 and VPoints3 need at least as many entries as VPoints.
        /// </summary>
        private void UpdateStrain(EdvfAttrStyle style)
        {
            List<VectorFieldPoint> vpoints = edvf.VPoints;
            List<VectorFieldPoint> vpoints2 = edvf.VPoints2;
            List<VectorFieldPoint> vpoints3 = edvf.VPoints3;

            // This group-level scale divides Z by ZScale for every point separator added after it,
            // so the glyph shapes themselves are not vertically stretched.
            SoScale scale = new SoScale();
            scale.scaleFactor.Value = new SbVec3f(1.0f, 1.0f, 1.0f / (float)window.ZScale);
            this.AddChild(scale);

            // colors has one entry per point of vpoints. Setting mostFreqCol once at group level
            // lets most points inherit it without a node of their own.
            List<Color> colors = GetColors(vpoints, style);
            Color mostFreqCol = GetMostFreqColor(colors);

            SoBaseColor basecolor = new SoBaseColor();
            basecolor.rgb[0] = new SbColor(mostFreqCol.R / 255f, mostFreqCol.G / 255f, mostFreqCol.B / 255f);
            this.AddChild(basecolor);

            // Taking absolute values keeps the exponent and the multiplier non-negative whatever
            // sign the style holds.
            double scaleValue = Math.Abs(style.ScaleValue);
            double radScaleValue = Math.Abs(style.RadScaleValue);

            for (int i = 0; i < vpoints.Count; i++)
            {
                // Only the first list supplies positions; VPoints2 and VPoints3 contribute only
                // vectors and magnitudes.
                Point3 windowPoint = new Point3(vpoints[i].Point.X, vpoints[i].Point.Y, vpoints[i].Point.Z);
                Vector3 primVect = vpoints[i].Vector;
                Vector3 secVect = vpoints2[i].Vector;
                Vector3 ternVect = vpoints3[i].Vector;

                SoSeparator vecSep = new SoSeparator();
                
                SoTranslation translation = new SoTranslation();
                // Z is multiplied by ZScale before conversion because this translation sits under
                // the group 1/ZScale scale, which divides it back out.
                translation.translation.Value = window.WorldToWindow(new Point3(windowPoint.X, windowPoint.Y, windowPoint.Z * window.ZScale));
                vecSep.AddChild(translation);

                // Each semi-axis is (1 + magnitude) raised to ScaleValue, times RadScaleValue. For
                // example, magnitude 0.5, ScaleValue 2 and RadScaleValue 10 give 1.5² × 10 = 22.5.
                // With ScaleValue 0, every axis equals RadScaleValue. A magnitude below -1 makes
                // the base negative, and Math.Pow then returns NaN for a non-integer exponent.
                double X = Math.Pow(1.0 + vpoints[i].Magnitude, scaleValue) * radScaleValue;
                double Y = Math.Pow(1.0 + vpoints2[i].Magnitude, scaleValue) * radScaleValue; 
                double Z = Math.Pow(1.0 + vpoints3[i].Magnitude, scaleValue) * radScaleValue;

                scale = new SoScale();
                // Mirrors local Z inside this point's separator before the rotation below, so the
                // rotation acts in a Z-flipped frame.
                scale.scaleFactor.Value = new SbVec3f(1.0f, 1.0f, -1f);
                vecSep.AddChild(scale);

                // The rows are the primary, secondary and tertiary vectors. SbRotation extracts a
                // rotation from this matrix, which matches the vectors exactly only when they are
                // mutually perpendicular unit vectors.
                float[] matrixArr = { (Single)primVect.X, (Single)primVect.Y, (Single)primVect.Z, 0f,
                          (Single)secVect.X, (Single)secVect.Y, (Single)secVect.Z, 0f,
                          (Single)ternVect.X, (Single)ternVect.Y, (Single)ternVect.Z, 0f,
                          0f, 0f, 0f, 1f};
                SbMatrix matrix = new SbMatrix(matrixArr);
                SbRotation rot = new SbRotation(matrix);
                SoRotation rotation = new SoRotation();
                rotation.rotation.Value = rot;
                vecSep.AddChild(rotation);

                // Only points whose colour differs from the group colour get their own
                // SoBaseColor. The enclosing separator stops it from leaking to later points.
                if (colors[i] != mostFreqCol)
                {
                    basecolor = new SoBaseColor();
                    basecolor.rgb[0] = new SbColor(colors[i].R / 255f, colors[i].G / 255f, colors[i].B / 255f);
                    vecSep.AddChild(basecolor);
                }

                // Symbol 0 scales a unit sphere per axis into an ellipsoid with semi-axes X, Y and
                // Z. Any other symbol draws a box; SoCube sizes are full edge lengths, which is
                // why X, Y and Z are doubled to act as half-sizes.
                if (style.Symbol == 0)
                {
                    scale = new SoScale();                    
                    scale.scaleFactor.Value = new SbVec3f((float)X, (float)Y, (float)Z);
                    vecSep.AddChild(scale);

                    SoComplexity complexity = new SoComplexity();
                    complexity.value.Value = 0.3f;
                    AddChild(complexity);

                    SoSphere sphere = new SoSphere();
                    sphere.radius.Value = 1f;           
                    // GetPickInfo casts this value back to int to find the picked point. It also
                    // uses the SoSphere/SoCube node type to report the E1 to E3 magnitudes.
                    sphere.UserData = i;
                    vecSep.AddChild(sphere);
                }
                else
                {
                    SoCube cube = new SoCube();
                    cube.width.Value = (float)X * 2f;
                    cube.height.Value = (float)Y * 2f;
                    cube.depth.Value = (float)Z * 2f;
                    cube.UserData = i;
                    vecSep.AddChild(cube);
                }

                AddChild(vecSep);
            }
        }

        /// <summary>
        /// Draws each point as a cylinder of height 1 whose radius comes from RadScaleValue and
        /// RadScaleMode. Its axis is turned toward the point's vector, so only the thickness, not
        /// the length, reflects magnitude. Symbol 3 uses a much lower complexity and an extra 45°
        /// turn about Z; symbol 1 uses complexity 0.2.
        /// </summary>
        private void Update2D(List<VectorFieldPoint> pts, EdvfAttrStyle style)
        {

            SoComplexity complex = new SoComplexity();
            complex.value.Value = style.Symbol == 3 ? 0.05f : 0.2f;
            AddChild(complex);

            List<Color> colors = GetColors(pts, style);
            Color mostFreqCol = GetMostFreqColor(colors);

            SoBaseColor basecolor = new SoBaseColor();
            basecolor.rgb[0] = new SbColor(mostFreqCol.R / 255f, mostFreqCol.G / 255f, mostFreqCol.B / 255f);
            this.AddChild(basecolor);

            for (int i = 0; i < pts.Count; i++)
            {
                Point3 windowPoint = new Point3(pts[i].Point.X, pts[i].Point.Y, pts[i].Point.Z);

                SoSeparator vecSep = new SoSeparator();

                // Uses the same scaling rule as Update3D's radius, so mode 2 gives 0 for products
                // below 1 and all modes give a non-negative radius.
                float radius = GetRadiusLength(style.RadScaleValue, pts[i].Magnitude, style.RadScaleMode);

                Vector3 normVect = new Vector3(pts[i].Vector.X, pts[i].Vector.Y, pts[i].Vector.Z);

                SoTranslation translation = new SoTranslation();
                // The position is not multiplied by ZScale here because the 1/ZScale scale comes
                // after this translation inside the separator and so does not affect it.
                translation.translation.Value = window.WorldToWindow(windowPoint);
                vecSep.AddChild(translation);

                SoScale scale = new SoScale();
                // This per-point scale divides Z by ZScale for the rotated cylinder only, so the
                // disc is not stretched vertically.
                scale.scaleFactor.Value = new SbVec3f(1.0f, 1.0f, 1.0f / (float)window.ZScale);
                vecSep.AddChild(scale);

               //with cylinder coordinates the whole vector is oriented by way of the vertical (y axis)
               
                 SbRotation cylinderRot = new SbRotation(new SbVec3f(-1, 0, 0), (float)(Math.PI / 2)); //vertical now y-axis

                // For symbol 3 the 45° turn about Z is composed into cylinderRot before the data
                // rotation, so it changes only how the cylinder sits around its own axis.
                if (style.Symbol == 3)
                {
                   SbRotation symbolRot = new SbRotation(new SbVec3f(0, 0, 1), (float)(Math.PI / 4));
                   cylinderRot.Mult(symbolRot);
                }

                // The vector's rotation is composed last, in the same order that
                // GetCylinderRotation uses.
                SbRotation dataRot = GetRotationFromVector(normVect);
                cylinderRot.Mult(dataRot);

                SoRotation rotation = new SoRotation();
                rotation.rotation.Value = cylinderRot;
                vecSep.AddChild(rotation);


                if (colors[i] != mostFreqCol)
                {
                    basecolor = new SoBaseColor();
                    basecolor.rgb[0] = new SbColor(colors[i].R / 255f, colors[i].G / 255f, colors[i].B / 255f);
                    vecSep.AddChild(basecolor);
                }

                SoCylinder cylinder = new SoCylinder();
                cylinder.radius.Value = radius;
                cylinder.height.Value = 1f;
                // Index for GetPickInfo. A cylinder is neither a cube nor a sphere, so picking it
                // reports magnitude, dip and azimuth.
                cylinder.UserData = i;
                vecSep.AddChild(cylinder);
                AddChild(vecSep);

            }
        }

        /// <summary>
        /// Draws each point as a tube, double tube, arrow or double arrow. Radius comes from
        /// RadScaleValue and RadScaleMode, and length comes from ScaleValue and ScaleMode. The
        /// direction is first corrected for vertical exaggeration, and a single group 1/ZScale
        /// scale keeps shapes unstretched. The shape is chosen per point by symbol, and for symbols
        /// 4 and 5 also by the sign of the magnitude.
        /// </summary>
        private void Update3D(List<VectorFieldPoint> pts, EdvfAttrStyle style)
        {
            SoComplexity complex = new SoComplexity();
            complex.value.Value = 0.2f;
            AddChild(complex);

            SoScale scale = new SoScale();
            scale.scaleFactor.Value = new SbVec3f(1.0f, 1.0f, 1.0f / (float)window.ZScale);
            AddChild(scale);

            List<Color> colors = GetColors(pts, style);
            Color mostFreqCol = GetMostFreqColor(colors);

            SoBaseColor basecolor = new SoBaseColor();
            basecolor.rgb[0] = new SbColor(mostFreqCol.R / 255f, mostFreqCol.G / 255f, mostFreqCol.B / 255f);
            this.AddChild(basecolor);

            for (int i = 0; i < pts.Count; i++)
            {
                Point3 windowPoint = new Point3(pts[i].Point.X, pts[i].Point.Y, pts[i].Point.Z);

                SoSeparator vecSep = new SoSeparator();
                float radius = GetRadiusLength(style.RadScaleValue, pts[i].Magnitude, style.RadScaleMode);
                // Radius and length are scaled independently, so a style can, for example, keep a
                // fixed radius (mode 0) while the length grows with magnitude (mode 1).
                float length = GetRadiusLength(style.ScaleValue, pts[i].Magnitude, style.ScaleMode);

                // Only symbols 0 and 2 get their length stretched by the exaggerated vector's
                // length. The other symbols keep the computed length and only use the corrected
                // direction.
                Vector3 aspVect = GetAspectCorrectedVector(pts[i].Vector, style.Symbol == 0 || style.Symbol == 2, ref length);

                SoTranslation translation = new SoTranslation();
                // Z is pre-multiplied by ZScale because the group scale added above divides this
                // translation's Z by ZScale.
                translation.translation.Value = window.WorldToWindow(new Point3(windowPoint.X, windowPoint.Y, windowPoint.Z * window.ZScale));
                vecSep.AddChild(translation);

                if (colors[i] != mostFreqCol)
                {
                    basecolor = new SoBaseColor();
                    basecolor.rgb[0] = new SbColor(colors[i].R / 255f, colors[i].G / 255f, colors[i].B / 255f);
                    vecSep.AddChild(basecolor);
                }

                SoSeparator childSep = null;

                // A symbol value with no case leaves childSep null, so that point gets only a
                // translation and possibly a colour, with no visible shape.
                switch (style.Symbol)
                {
                    case 2: // tube symbol is a cylinder
                        childSep = CreateTubeObject(pts[i], i, style, aspVect, radius, length);                        
                        break;
                    case 6: // double tube symbol is a cylinder
                        childSep = CreateDoubleTubeObject(pts[i], i, style, aspVect, radius, length);
                        break;
                    case 0: // arrow
                        childSep = CreateArrowObject(pts[i], i, style, aspVect, radius, length);
                        break;
                    case 5: // bi-direction arrow, apart if magnitude is negative
                        // A magnitude of exactly zero counts as non-negative for both symbol 4 and
                        // symbol 5.
                        childSep = pts[i].Magnitude < 0 ? CreateArrowApartObject(pts[i], i, style, aspVect, radius, length) : CreateArrowTogetherObject(pts[i], i, style, aspVect, radius, length);
                        break;
                    case 4: // bi-direction arrow, together if magnitude is negative
                        childSep = pts[i].Magnitude < 0 ? CreateArrowTogetherObject(pts[i], i, style, aspVect, radius, length) : CreateArrowApartObject(pts[i], i, style, aspVect, radius, length);
                        break;
                }
                if (childSep != null)
                    vecSep.AddChild(childSep);
                AddChild(vecSep);
            }
        }

        /// <summary>
        /// SoCylinder is centred on its origin along local Y, so shifting it by half its length
        /// puts one end on the data point. With length 4 and a positive magnitude, the centre moves
        /// to -2 and the tube spans -4 to 0 in the rotated frame. A zero or negative magnitude
        /// shifts it to +2, spanning 0 to 4.
        /// </summary>
        private SoSeparator CreateTubeObject(VectorFieldPoint vfp, int vfpIdx, EdvfAttrStyle style, Vector3 aspVect, float radius, float length)
        {
            SoSeparator childSep = new SoSeparator();                        
            childSep.AddChild(GetCylinderRotation(aspVect));
           
            SoTranslation objectTranslation = new SoTranslation();
            objectTranslation.translation.Value = new SbVec3f(0, vfp.Magnitude > 0 ? - length / 2 : length / 2, 0);
            childSep.AddChild(objectTranslation);

            SoCylinder cyl = new SoCylinder();
            cyl.radius.Value = radius;
            cyl.height.Value =  length;
            cyl.UserData = vfpIdx;
            childSep.AddChild(cyl);

            return childSep;
        }

        /// <summary>
        /// The cylinder is twice the length and stays centred on the point, so it reaches length
        /// units out on both sides. It ignores the sign of the magnitude.
        /// </summary>
        private SoSeparator CreateDoubleTubeObject(VectorFieldPoint vfp, int vfpIdx, EdvfAttrStyle style, Vector3 aspVect, float radius, float length)
        {
            SoSeparator childSep = new SoSeparator();
            childSep.AddChild(GetCylinderRotation(aspVect));           

            SoCylinder cyl = new SoCylinder();
            cyl.radius.Value = radius;
            cyl.height.Value = length * 2;
            cyl.UserData = vfpIdx;       
            childSep.AddChild(cyl);

            return childSep;
        }

        /// <summary>
        /// Builds a shaft and a cone in separate separators. The shaft is rotated by aspVect and
        /// the cone by the reversed vector. Each cone is three radii high with a base of 1.5 radii.
        /// With radius 1 and length 10, the arrow height is 3. For a positive magnitude the shaft
        /// centre sits at -5 and the cone centre at 11.5. Otherwise the shaft centre sits at 8 and
        /// the cone centre at -1.5, each measured along its own frame's Y.
        /// </summary>
        private SoSeparator CreateArrowObject(VectorFieldPoint vfp, int vfpIdx, EdvfAttrStyle style, Vector3 aspVect, float radius, float length)
        {
            float arrow = radius * 3;
            SoSeparator parentSep = new SoSeparator();
            SoSeparator childSep = new SoSeparator();
            childSep.AddChild(GetCylinderRotation(aspVect));

            SoTranslation translation = new SoTranslation();
            translation.translation.Value = new SbVec3f(0, vfp.Magnitude > 0 ? -length / 2 : length / 2 + arrow, 0);
            childSep.AddChild(translation);

            SoCylinder cyl = new SoCylinder();
            cyl.radius.Value = radius;
            cyl.height.Value = length;
            cyl.UserData = vfpIdx;
            childSep.AddChild(cyl);
            parentSep.AddChild(childSep);

            childSep = new SoSeparator();
            childSep.AddChild(GetCylinderRotation(-aspVect));

            translation = new SoTranslation();
            translation.translation.Value = new SbVec3f(0, vfp.Magnitude > 0 ? length + arrow / 2 : -arrow / 2, 0);
            childSep.AddChild(translation);

            SoCone cone = new SoCone();
            cone.bottomRadius.Value = radius * 1.5f;
            cone.height.Value = arrow;
            cone.UserData = vfpIdx;
            childSep.AddChild(cone);
            parentSep.AddChild(childSep);

            return parentSep;
        }

        /// <summary>
        /// Builds one shaft of twice the length centred on the point, plus one cone in the aspVect
        /// frame and one in the reversed frame, each offset by length + arrow/2. With radius 1 and
        /// length 10, the shaft spans -10 to 10 and each cone is centred 11.5 along its own frame's
        /// Y.
        /// </summary>
        private SoSeparator CreateArrowApartObject(VectorFieldPoint vfp, int vfpIdx, EdvfAttrStyle style, Vector3 aspVect, float radius, float length)
        {
            float arrow = radius * 3;
            SoSeparator parentSep = new SoSeparator();

            SoSeparator childSep = new SoSeparator();
            childSep.AddChild(GetCylinderRotation(aspVect));

            SoCylinder cyl = new SoCylinder();
            cyl.radius.Value = radius;
            cyl.height.Value = length * 2;
            cyl.UserData = vfpIdx;
            childSep.AddChild(cyl);
            parentSep.AddChild(childSep);

            childSep = new SoSeparator();
            childSep.AddChild(GetCylinderRotation(aspVect));

            SoTranslation translation = new SoTranslation();
            translation.translation.Value = new SbVec3f(0, length + arrow / 2, 0);
            childSep.AddChild(translation);

            SoCone cone = new SoCone();
            cone.bottomRadius.Value = radius * 1.5f;
            cone.height.Value = arrow;
            cone.UserData = vfpIdx;
            childSep.AddChild(cone);
            parentSep.AddChild(childSep);

            childSep = new SoSeparator();
            childSep.AddChild(GetCylinderRotation(-aspVect));

            translation = new SoTranslation();
            translation.translation.Value = new SbVec3f(0, length + arrow / 2, 0);
            childSep.AddChild(translation);

            cone = new SoCone();
            cone.bottomRadius.Value = radius * 1.5f;
            cone.height.Value = arrow;
            cone.UserData = vfpIdx;
            childSep.AddChild(cone);
            parentSep.AddChild(childSep);

            return parentSep;
        }

        /// <summary>
        /// Builds two shafts and two cones, each pair split between the aspVect frame and the
        /// reversed frame. Each shaft starts one arrow height from the point, and each cone sits
        /// between the point and the arrow height. With radius 1 and length 10 (arrow height 3),
        /// each shaft spans 3 to 13 and each cone spans -3 to 0 along its own frame's Y.
        /// </summary>
        private SoSeparator CreateArrowTogetherObject(VectorFieldPoint vfp, int vfpIdx, EdvfAttrStyle style, Vector3 aspVect, float radius, float length)
        {
            float arrow = radius * 3;
            SoSeparator parentSep = new SoSeparator();

            SoSeparator childSep = new SoSeparator();
            childSep.AddChild(GetCylinderRotation(-aspVect));

            SoTranslation translation = new SoTranslation();
            translation.translation.Value = new SbVec3f(0, arrow + length / 2, 0);
            childSep.AddChild(translation);

            SoCylinder cyl = new SoCylinder();
            cyl.radius.Value = radius;
            cyl.height.Value = length;
            cyl.UserData = vfpIdx;
            childSep.AddChild(cyl);
            parentSep.AddChild(childSep);

            childSep = new SoSeparator();
            childSep.AddChild(GetCylinderRotation(aspVect));

            translation = new SoTranslation();
            translation.translation.Value = new SbVec3f(0, arrow + length / 2, 0);
            childSep.AddChild(translation);

            cyl = new SoCylinder();
            cyl.radius.Value = radius;
            cyl.height.Value = length;
            cyl.UserData = vfpIdx;
            childSep.AddChild(cyl);
            parentSep.AddChild(childSep);

            childSep = new SoSeparator();
            childSep.AddChild(GetCylinderRotation(-aspVect));

            translation = new SoTranslation();
            translation.translation.Value = new SbVec3f(0, -arrow / 2, 0);
            childSep.AddChild(translation);

            SoCone cone = new SoCone();
            cone.bottomRadius.Value = radius * 1.5f;
            cone.height.Value = arrow;
            cone.UserData = vfpIdx;
            childSep.AddChild(cone);
            parentSep.AddChild(childSep);

            childSep = new SoSeparator();
            childSep.AddChild(GetCylinderRotation(aspVect));

            translation = new SoTranslation();
            translation.translation.Value = new SbVec3f(0, -arrow / 2, 0);
            childSep.AddChild(translation);

            cone = new SoCone();
            cone.bottomRadius.Value = radius * 1.5f;
            cone.height.Value = arrow;
            cone.UserData = vfpIdx;
            childSep.AddChild(cone);
            parentSep.AddChild(childSep);

            return parentSep;
        }

        /// <summary>
        /// Normalises v, multiplies Z by ZScale, then normalises again. aspLength is the length of
        /// the exaggerated unit vector. For example, v = (0, 1, 1) with ZScale 2 gives (0, 0.707,
        /// 1.414), aspLength 1.581 and direction (0, 0.447, 0.894). A length of 10 then becomes
        /// 15.81 when updateLength is set. With ZScale 1, aspLength is 1 and neither value changes.
        /// </summary>
        private Vector3 GetAspectCorrectedVector(Vector3 v, bool updateLength, ref float length)
        {
            Vector3 normalVect = v.ToNormalized();
            Vector3 aspVect = new Vector3(normalVect.X, normalVect.Y, normalVect.Z * window.ZScale);
            float aspLength = (float) Math.Sqrt(aspVect.X * aspVect.X + aspVect.Y * aspVect.Y + aspVect.Z * aspVect.Z);
            aspVect = new Vector3(aspVect.X / aspLength, aspVect.Y / aspLength, aspVect.Z / aspLength);
            if(updateLength)
                length = length * aspLength;
            return aspVect;
        }

        /// <summary>
        /// SoCylinder's axis is local Y. The quarter turn about -X takes local Y to -Z and is
        /// composed with the vector's rotation. The result aims the cylinder along the vector in
        /// the same way for every Create*Object method.
        /// </summary>
        private SoRotation GetCylinderRotation(Vector3 aspVect)
        {
            SbRotation cylinderRotation = new SbRotation(new SbVec3f(-1, 0, 0), (float) (Math.PI / 2));
            SbRotation dataRotation = GetRotationFromVector(aspVect);
            cylinderRotation.Mult(dataRotation);
            SoRotation rotation = new SoRotation();
            rotation.rotation.Value = cylinderRotation;
            return rotation;
        }

        /// <summary>
        /// Mode 0 uses the value as is, 1 scales it linearly by magnitude, and 2 by log10(value ×
        /// |magnitude|), clamped to 0 when that is below 1. For example, value 10 and magnitude 100
        /// give 10 × 3 = 30. In mode 2 a non-positive product gives NaN or -∞ from Log10; NaN fails
        /// the &gt;= test and becomes 0, and so does -∞. The absolute value keeps negative
        /// magnitudes from producing negative sizes.
        /// </summary>
        private float GetRadiusLength(float value, float mag, int mode)
        {
            float length = value;
            // Any mode other than 1 or 2 falls through and returns the absolute value unchanged.
            switch (mode)
            {
                case 1:
                    length = length * mag;
                    break;
                case 2:
                    float log = (float)Math.Log10(length * Math.Abs(mag));
                    length = log >= 0 ? length * log : 0;
                    break;
            }
            return Math.Abs(length);
        }

        /// <summary>
        /// Builds a 4×4 matrix whose first three rows are the basis vectors from GOM.OrthoBasisZA,
        /// with the last row and column set to identity. SbRotation then extracts the rotation from
        /// that matrix.
        /// </summary>
        private SbRotation GetRotationFromVector(Vector3 vec) 
        {
            float[] matrixArr = { 0f, 0f, 0f, 0f,
                                  0f, 0f, 0f, 0f,
                                  0f, 0f, 0f, 0f,
                                  0f, 0f, 0f, 1f };

            //Z is negated here to match the flipped Z axis
           float[,] orthoBasisZ = GOM.OrthoBasisZA(new Vector3(vec.X, vec.Y, -vec.Z));
           
            //orthoBasisZ[0][] is Major Axis, orthoBasisZ[1][] medium axis and orthoBasisZ[2][] the minor axis
            matrixArr[0] = orthoBasisZ[0, 0];
            matrixArr[1] = orthoBasisZ[0, 1];
            matrixArr[2] = orthoBasisZ[0, 2];

            matrixArr[4] = orthoBasisZ[1, 0];
            matrixArr[5] = orthoBasisZ[1, 1];
            matrixArr[6] = orthoBasisZ[1, 2];

            matrixArr[8] = orthoBasisZ[2, 0];
            matrixArr[9] = orthoBasisZ[2, 1];
            matrixArr[10] = orthoBasisZ[2, 2];

            SbMatrix matrix = new SbMatrix(matrixArr);
            SbRotation rot = new SbRotation(matrix);
            return rot;
        }

        /// <summary>
        /// Counts each colour, sorts the pairs by ascending count and takes the last pair. For
        /// example, [red, blue, red] gives red. When counts tie, the winner depends on List.Sort's
        /// ordering, not on position in the input. An empty list yields White.
        /// </summary>
        private Color GetMostFreqColor(List<Color> cols)
        {
            Color mostFreq = Color.White;
            if (cols.Count > 0)
            {
                Dictionary<Color, int> colRanking = new Dictionary<Color, int>();
                foreach (Color color in cols)
                {
                    // Reads the current count, or 0 for a colour not yet seen, then stores count +
                    // 1 under the same key.
                    Int32 count = colRanking.ContainsKey(color) ? colRanking[color] : 0;
                    count++;
                    colRanking[color] = count;
                }
                var list = colRanking.ToList();
                list.Sort((pair1, pair2) => pair1.Value.CompareTo(pair2.Value));
                mostFreq = list[list.Count - 1].Key;
            }
            return mostFreq;
        }

        
        /// <summary>
        /// ByCOAngle maps each point's magnitude through the colour table attached to edvf, giving
        /// one colour per point. The object, scenario and run modes repeat a single colour once per
        /// point. Any other mode value returns null.
        /// </summary>
        private List<Color> GetColors(List<VectorFieldPoint> pts, EdvfAttrStyle style)
        {
            List<Color> colors = null;
            ColorTableRoot colorTableRoot = ColorTableRoot.Get(PetrelProject.PrimaryProject);
            ColorTableAccess colorTableAccess = colorTableRoot.GetColorTableAccess(edvf);
            switch (style.ColorMode)
            {
                case VectorFieldColorModes.ByCOAngle:
                    float[] cos = new float[pts.Count];
                    for (int i = 0; i < pts.Count; i++)
                        cos[i] = pts[i].Magnitude;
                    colors = new List<Color>(colorTableAccess.GetColors(cos));
                    break;
                case VectorFieldColorModes.ByObject:
                    colors = new List<Color>(Enumerable.Repeat(edvf.Color, pts.Count));
                    break;
                case VectorFieldColorModes.ByScenario:
                    EdScenarioDomainObject scenario = edvf.GetEdRun().GetEdScenario();
                    colors = new List<Color>(Enumerable.Repeat(scenario.Color, pts.Count));
                    break;
                case VectorFieldColorModes.ByRun:
                    EdRunDomainObject run = edvf.GetEdRun();
                    colors = new List<Color>(Enumerable.Repeat(run.Color, pts.Count));
                    break;
            }
            return colors;
        }

        #region IWindow3DPicking Members

        /// <summary>
        /// Takes the tail node of the pick path as the shape and its UserData as the point index.
        /// An index outside VPoints leaves PickString as an empty array. The hit position is
        /// converted to display units per axis. Cubes and spheres report E1 to E3 from the three
        /// lists; other shapes report magnitude, dip and azimuth of the point's vector.
        /// </summary>
        public void GetPickInfo(object domainObject, Slb.Ocean.Petrel.UI.Window3DPickedPoint point, Slb.Ocean.Petrel.UI.Window3DRendererContext context)
        {
            var strs = new List<string>();
            SoPickedPoint pickedpnt = point.PickDetail;
            SoNode node = pickedpnt.GetPath().GetTail();
            int idx = (int)node.UserData;

            if (idx >= 0 && idx < edvf.VPoints.Count)
            {
                VectorFieldPoint vfp = edvf.VPoints[idx];
                strs.Add("Point: " + idx);
                double uiX = PetrelUnitSystem.ConvertToUI(Domain.X, point.WorldHit.X);
                strs.Add("x: " + string.Format("{0:0.00}", uiX) + " " + PetrelUnitSystem.GetDisplayUnit(Domain.X.Template).Symbol);
                double uiY = PetrelUnitSystem.ConvertToUI(Domain.Y, point.WorldHit.Y);
                strs.Add("y: " + string.Format("{0:0.00}", uiY) + " " + PetrelUnitSystem.GetDisplayUnit(Domain.Y.Template).Symbol);
                double uiZ = PetrelUnitSystem.ConvertToUI(Domain.ELEVATION_DEPTH, point.WorldHit.Z);
                strs.Add("z: " + string.Format("{0:0.00}", uiZ) + " " + PetrelUnitSystem.GetDisplayUnit(Domain.ELEVATION_DEPTH.Template).Symbol);
                EdRunDomainObject run = edvf.GetEdRun();
                // The label comes from the run's parent folder subtype. Any other subtype leaves
                // typestr null, and the concatenation below then starts with ": ".
                EdFolderDomainObject type = run.Parent;
                string typestr = null;
                switch (type.Subtype)
                {
                    case EdFolderDomainObject.SubtypeId.EdGridDefinition:
                        typestr = "Grid Definition";
                        break;
                    case EdFolderDomainObject.SubtypeId.EdHorizon:
                        typestr = "Horizon";
                        break;
                    case EdFolderDomainObject.SubtypeId.EdFaultPlaneRepresentation:
                        typestr = "Fault Plane";
                        break;
                    case EdFolderDomainObject.SubtypeId.EdWellboreDefinition:
                        typestr = "Well";
                        break;
                }
                strs.Add("Scenario: " + run.GetEdScenario().Name);
                strs.Add(typestr + ": " + run.Name);

                if (node is SoCube || node is SoSphere)
                {
                    float magnitude;

                    if (node is SoCube)
                    {
                        // Cube picks also report which face was hit and the intersection point,
                        // printed as raw floats without unit conversion.
                        SoCubeDetail faceDetail = pickedpnt.GetDetail() as SoCubeDetail;
                        strs.Add("Cube face: " + faceDetail.GetPart());
                        SbVec3f cubePoint = pickedpnt.GetPoint();
                        strs.Add("Cube XYZ: " + cubePoint.X + "," + cubePoint.Y + "," + cubePoint.Z );
                    }

                    magnitude = PetrelUnitSystem.ConvertToUI(edvf.Template, vfp.Magnitude);
                    strs.Add("E1: " + string.Format("{0:0.0000}", magnitude) + " " + PetrelUnitSystem.GetDisplayUnit(edvf.Template).Symbol);

                    // E2 and E3 are listed only when their lists exist and are long enough to hold
                    // this index.
                    if (edvf.VPoints2 != null && edvf.VPoints2.Count > idx)
                    {
                        magnitude = PetrelUnitSystem.ConvertToUI(edvf.Template, edvf.VPoints2[idx].Magnitude);
                        strs.Add("E2: " + string.Format("{0:0.0000}", magnitude) + " " + PetrelUnitSystem.GetDisplayUnit(edvf.Template).Symbol);
                    }

                    if (edvf.VPoints3 != null && edvf.VPoints3.Count > idx)
                    {
                        magnitude = PetrelUnitSystem.ConvertToUI(edvf.Template, edvf.VPoints3[idx].Magnitude);
                        strs.Add("E3: " + string.Format("{0:0.0000}", magnitude) + " " + PetrelUnitSystem.GetDisplayUnit(edvf.Template).Symbol);
                    }
                }
                else
                {
                    float magnitude = PetrelUnitSystem.ConvertToUI(edvf.Template, vfp.Magnitude);
                    strs.Add("Magnitude: " + string.Format("{0:0.0000}", magnitude) + " " + PetrelUnitSystem.GetDisplayUnit(edvf.Template).Symbol);
                    Slb.Ocean.Petrel.DomainObject.Template template = PetrelProject.WellKnownTemplates.GeometricalGroup.DipAngle;
                    // Dip and azimuth are computed from the stored vector, not from the
                    // aspect-corrected one used for drawing, so vertical exaggeration does not
                    // affect them.
                    double dip = PetrelUnitSystem.ConvertToUI(template, Get3DVectorDip(vfp.Vector));
                    strs.Add("Dip: " + string.Format("{0:0.00}", dip) + " " + PetrelUnitSystem.GetDisplayUnit(template).Symbol);
                    template = PetrelProject.WellKnownTemplates.GeometricalGroup.DipAzimuth;
                    double azimuth = PetrelUnitSystem.ConvertToUI(template, Get3DVectorAzimuth(vfp.Vector));
                    strs.Add("Azimuth: " + string.Format("{0:0.00}", azimuth) + " " + PetrelUnitSystem.GetDisplayUnit(template).Symbol);
                }
            }
            point.PickString = strs.ToArray();
        }

        /// <summary>
        /// Returns atan(z / horizontal length), between -π/2 and π/2. For example, (1, 0, 1) gives
        /// π/4. A purely vertical vector gives ±π/2, and the zero vector takes the else branch and
        /// gives -π/2.
        /// </summary>
        private double Get3DVectorDip(Vector3 v)
        {
            double dip = 0;
            double hyp = Math.Sqrt(v.X * v.X + v.Y * v.Y);
            if (hyp != 0)
            {
                dip = Math.Atan(v.Z / hyp);
            }
            else
            {
                dip = v.Z > 0 ? Math.PI / 2 : -Math.PI / 2;
            }
            return dip;
        }

        /// <summary>
        /// Returns an angle in [0, 2π) measured from +Y toward +X, chosen by quadrant. For example,
        /// (1, 1) gives π/4, (1, -1) gives 3π/4, (-1, -1) gives 5π/4 and (-1, 1) gives 7π/4. On the
        /// axes, (1, 0) gives π/2 and (-1, 0) gives 3π/2. The zero vector returns 3π/2 through the
        /// y == 0 shortcut.
        /// </summary>
        private double Get3DVectorAzimuth(Vector3 v)
        {
            double azim = 0;
            double x, y;
            x = v.X;
            y = v.Y;

            if (x > 0 && y > 0)
            {
                azim = Math.Atan(x / y);
            }
            else if (x <= 0 && y <= 0)
            {
                if (y == 0) return Math.PI * 1.5;
                azim = Math.PI + Math.Atan(x / y);
            }
            else if (x > 0 && y <= 0)
            {
                azim = Math.PI / 2 - Math.Atan(y / x);
            }
            else if (x <= 0 && y > 0)
            {
                if (x == 0) return 0;
                azim = Math.PI * 1.5 - Math.Atan(y / x);
            }
            return azim;
        }

        #endregion

        #region Instanced Vector Field Renderer

        /// <summary>
        /// Builds one four-vertex face per point inside a single SoFaceSet. Each face starts as the
        /// corners (±1, ±1, 0), is rotated by the vector's rotation and scaled by the radius rule,
        /// with Z also divided by ZScale. It is then offset to the point and converted with
        /// WorldToWindow. Unlike GetRadiusLength, no absolute value is taken, so a negative length
        /// mirrors the corners through the point.
        /// </summary>
        private void UpdateSquare(List<VectorFieldPoint> pts, EdvfAttrStyle style)
        {
            float zScale = 1f / (float)window.ZScale;
            SbVec3f[] verts = new SbVec3f[pts.Count * 4];
            
            for (int i = 0; i < pts.Count; i++)
            {
                VectorFieldPoint vfp = pts[i];
                verts[i * 4] = new SbVec3f(-1, 1, 0);
                verts[i * 4 + 1] = new SbVec3f(1, 1, 0);
                verts[i * 4 + 2] = new SbVec3f(1, -1, 0);
                verts[i * 4 + 3] = new SbVec3f(-1, -1, 0);
                SbRotation rot = GetRotationFromVector(vfp.Vector);
                for (int j = i * 4; j < i * 4 + 4; j++)
                {
                    float length = style.RadScaleValue;
                    switch (style.RadScaleMode)
                    {
                        case 1:
                            length *= pts[i].Magnitude;
                            break;
                        case 2:
                            float log = (float)Math.Log10(length * Math.Abs(pts[i].Magnitude));
                            length = log >= 0 ? length * log : 0;
                            break;
                    }
                    rot.MultVec(ref verts[j], ref verts[j]);
                    verts[j].X *= length;
                    verts[j].Y *= length;
                    verts[j].Z *= length * zScale;
                    verts[j].X += (float)vfp.Point.X;
                    verts[j].Y += (float)vfp.Point.Y;
                    verts[j].Z += (float)vfp.Point.Z;
                    verts[j] = window.WorldToWindow(new Point3((double)verts[j].X, (double)verts[j].Y, (double)verts[j].Z));
                }
            }

            // A crease angle of π smooths the shading across every edge. The unknown shape type
            // tells Open Inventor not to treat the faces as a closed solid.
            SoShapeHints shapeHints = new SoShapeHints();
            shapeHints.vertexOrdering.Value = SoShapeHints.VertexOrderings.CLOCKWISE;
            shapeHints.creaseAngle.Value = (float)Math.PI;
            shapeHints.shapeType.Value = SoShapeHints.ShapeTypes.UNKNOWN_SHAPE_TYPE;
            shapeHints.useVBO.Value = true;
            AddChild(shapeHints);

            SoFaceSet faceSet = new SoFaceSet();
            SoVertexProperty vertexProperty = new SoVertexProperty();
            int[] numVertices = Enumerable.Repeat(4, pts.Count).ToArray();
            vertexProperty.vertex.Count = pts.Count * 4;
            vertexProperty.vertex.SetValues(0, verts);

            List<Color> colors = GetColors(pts, style);
            // PER_FACE binding gives colour i to face i, so colors needs one entry per point, in
            // the same order as the faces.
            vertexProperty.materialBinding.Value = SoVertexProperty.Bindings.PER_FACE;
            vertexProperty.orderedRGBA.Count = colors.Count;
            for (int i = 0; i < colors.Count; i++)
                vertexProperty.orderedRGBA[i] = ColorToRgba(colors[i]);

            faceSet.numVertices.Count = pts.Count;
            faceSet.numVertices.SetValues(0, numVertices);
            faceSet.vertexProperty.Value = vertexProperty;
            AddChild(faceSet);
        }


        /// <summary>
        /// Draws every point as an instance of one unit algebraic cylinder. Per-instance
        /// translation, scale, rotation and colour are held in GL buffer parameters indexed by
        /// point. A GL context is bound while the buffers are created and filled, and unbound after
        /// the node is added.
        /// </summary>
        private void UpdateDisc(List<VectorFieldPoint> pts, EdvfAttrStyle style)
        {
            SoGLContext ctx = new SoGLContext(true);
            ctx.Bind();

            SoMultipleInstance instances = new SoMultipleInstance();
            instances.numInstances.Value = (uint)pts.Count;
            instances.parameters[0] = GetTranslationParameter(pts);
            instances.parameters[1] = GetScaleParameter(pts, style);
            instances.parameters[2] = GetRotationParameter(pts);
            instances.parameters[3] = GetColorParameter(pts, style);

            SoAlgebraicCylinder algCyl = new SoAlgebraicCylinder();
            algCyl.height.Value = 1f;
            algCyl.radius.Value = 1f;
            instances.AddChild(algCyl);

            AddChild(instances);

            ctx.Unbind();
        }

        /// <summary>
        /// Stores four floats per instance: the quaternion x, y, z, w of the same
        /// quarter-turn-then-vector rotation as GetCylinderRotation, but built from the raw vector
        /// without aspect correction.
        /// </summary>
        private SoInstanceParameter GetRotationParameter(List<VectorFieldPoint> pts)
        {
            SoInstanceParameter param = new SoInstanceParameter();
            param.components.Value = 4;
            param.type.Value = SbDataType.DataTypes.FLOAT;
            SoGLBufferObject glbuf = new SoGLBufferObject(SoGLBufferObject.Usages.DYNAMIC_DRAW);
            glbuf.SetSize((ulong)(pts.Count * 4 * sizeof(float)));
            // Writes go through the mapped handle. The buffer is unmapped before it is attached to
            // the parameter.
            SbNativeArray<float> handle = (SbNativeArray<float>)glbuf.Map(SoBufferObject.AccessModes.SET);
            
            for (int i = 0; i < pts.Count; i++)
            {
                SbRotation cylinderRotation = new SbRotation(new SbVec3f(-1, 0, 0), (float)(Math.PI / 2));
                SbRotation dataRotation = GetRotationFromVector(pts[i].Vector);
                cylinderRotation.Mult(dataRotation);
                float qX, qY, qZ, qW;
                cylinderRotation.GetValue(out qX, out qY, out qZ, out qW);
                handle[i * 4] = qX;
                handle[i * 4 + 1] = qY;
                handle[i * 4 + 2] = qZ;
                handle[i * 4 + 3] = qW;
            }
            
            glbuf.Unmap();
            param.value.Value = glbuf;
            param.name.Value = SoInstanceParameter.GetPredefinedParameterName(SoInstanceParameter.PredefinedParameters.ROTATION);
            return param;
        }

        /// <summary>
        /// Stores three floats per instance. Points are converted with WorldToWindow only; there is
        /// no ZScale pre-multiplication and no group scale on this path.
        /// </summary>
        private SoInstanceParameter GetTranslationParameter(List<VectorFieldPoint> pts)
        {
            SoInstanceParameter param = new SoInstanceParameter();
            param.components.Value = 3;
            param.type.Value = SbDataType.DataTypes.FLOAT;
            SoGLBufferObject glbuf = new SoGLBufferObject(SoGLBufferObject.Usages.DYNAMIC_DRAW);
            glbuf.SetSize((ulong)(pts.Count * 3 * sizeof(float)));           
            SbNativeArray<float> handle = (SbNativeArray<float>)glbuf.Map(SoBufferObject.AccessModes.SET);

            for (int i = 0; i < pts.Count; i++)
            {
                SbVec3f point = window.WorldToWindow(pts[i].Point);
                handle[i * 3] = (float) point.X;
                handle[i * 3 + 1] = (float) point.Y;
                handle[i * 3 + 2] = (float) point.Z;
            }
            glbuf.Unmap();
            param.value.Value = glbuf;
            param.name.Value = SoInstanceParameter.GetPredefinedParameterName(SoInstanceParameter.PredefinedParameters.TRANSLATION);
            return param;
        }

        /// <summary>
        /// The cylinder's radial X and Z get the radius length, with Z divided by ZScale, while its
        /// axis Y is fixed at 0.1, making a thin disc. For example, RadScaleValue 2, mode 1,
        /// magnitude 3 and ZScale 2 give (6, 0.1, 3). No absolute value is taken here.
        /// </summary>
        private SoInstanceParameter GetScaleParameter(List<VectorFieldPoint> pts, EdvfAttrStyle style)
        {
            SoInstanceParameter param = new SoInstanceParameter();
            param.components.Value = 3;
            param.type.Value = SbDataType.DataTypes.FLOAT;
            SoGLBufferObject glbuf = new SoGLBufferObject(SoGLBufferObject.Usages.DYNAMIC_DRAW);
            glbuf.SetSize((ulong)(pts.Count * 3 * sizeof(float)));
            SbNativeArray<float> handle = (SbNativeArray<float>)glbuf.Map(SoBufferObject.AccessModes.SET);
            float invZAspect = (float)(1.0 / window.ZScale);
            for (int i = 0; i < pts.Count; i++)
            {
                float length = style.RadScaleValue;
                switch (style.RadScaleMode)
                {
                    case 1:
                        length *= pts[i].Magnitude;
                        break;
                    case 2:
                        float log = (float)Math.Log10(length * Math.Abs(pts[i].Magnitude));
                        length = log >= 0 ? length * log : 0;
                        break;
                }
                handle[i * 3] = length;
                handle[i * 3 + 1] = 0.1f;
                handle[i * 3 + 2] = length * invZAspect;
            }
            glbuf.Unmap();
            param.value.Value = glbuf;
            param.name.Value = SoInstanceParameter.GetPredefinedParameterName(SoInstanceParameter.PredefinedParameters.SCALE);
            return param;
        }

        /// <summary>
        /// Stores three floats per instance: RGB scaled from 0–255 to 0–1, so 255 becomes 1.0.
        /// Alpha is not stored.
        /// </summary>
        private SoInstanceParameter GetColorParameter(List<VectorFieldPoint> pts, EdvfAttrStyle style)
        {
            SoInstanceParameter param = new SoInstanceParameter();
            param.components.Value = 3;
            param.type.Value = SbDataType.DataTypes.FLOAT;            
            SoGLBufferObject glbuf = new SoGLBufferObject(SoGLBufferObject.Usages.DYNAMIC_DRAW);
            glbuf.SetSize((ulong)(pts.Count * 3 * sizeof(float)));
            SbNativeArray<float> handle = (SbNativeArray<float>)glbuf.Map(SoBufferObject.AccessModes.SET);
            List<Color> colors = GetColors(pts, style);
            for (int i = 0; i < colors.Count; i++)
            {
                handle[i * 3] = colors[i].R / 255f;
                handle[i * 3 + 1] = colors[i].G / 255f;
                handle[i * 3 + 2] = colors[i].B / 255f;
            }
            glbuf.Unmap();
            param.value.Value = glbuf;
            param.name.Value = SoInstanceParameter.GetPredefinedParameterName(SoInstanceParameter.PredefinedParameters.COLOR);
            return param;
        }

        #endregion

    }
}
