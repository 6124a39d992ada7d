/*
 * Scene node that draws one display method as a texture stretched over its trimesh, with the mesh
 * outline as a coloured line, and answers pick queries with the attribute value under the cursor.
 * Update rebuilds the node from scratch on creation, when the host asks, and when the static
 * WindowToggled event fires for its own mesh. Picking interpolates texture S and T at the picked
 * point from the hit triangle's corners and looks up the matching cell in the value array.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;

using OIV.Inventor;
using OIV.Inventor.Nodes;
using OIV.Inventor.Details;

using Slb.Ocean.Core;
using Slb.Ocean.Geometry;

using Slb.Ocean.Petrel;
    using Slb.Ocean.Petrel.Configuration;
    using Slb.Ocean.Petrel.Contexts;
    using Slb.Ocean.Petrel.DomainObject;
    using Slb.Ocean.Petrel.DomainObject.FaciesTable;
    using Slb.Ocean.Petrel.DomainObject.Seismic;
    using Slb.Ocean.Petrel.DomainObject.StructuralModeling;
    using Slb.Ocean.Petrel.Modeling;
    using Slb.Ocean.Petrel.Ui.Spi;
    using Slb.Ocean.Petrel.UI;
    using Slb.Ocean.Petrel.UI.Controls;
    using Slb.Ocean.Petrel.DomainObject.ColorTables;

namespace TT.CDO
{
    public class DisplayMethodRenderer : AbstractTrimeshRenderer, IWindow3DPicking
    {
        AbstractDMDomainObject dm;

        public DisplayMethodRenderer(AbstractDMDomainObject dm, Window3D window)
            : base(dm.Trimesh, window)
        {
            this.dm = dm;

            // The event is static, so the handler keeps this renderer reachable until
            // DisposeRenderer removes it.
            TrimeshDomainObject.WindowToggled += new TrimeshDomainObject.WindowToggledHandler(Trimesh_WindowToggled);

            Update();
        }

        private void Trimesh_WindowToggled(object sender, WindowToggledEvent ev)
        {
            TrimeshDomainObject trimesh = sender as TrimeshDomainObject;
            if (trimesh != null && trimesh == dm.Trimesh)
                Update();
        }

        public void DisposeRenderer()
        {
            this.RemoveAllChildren();

            TrimeshDomainObject.WindowToggled -= new TrimeshDomainObject.WindowToggledHandler(Trimesh_WindowToggled);
        }

        public void Update()
        {
            // Children are always cleared first, so a hidden or empty mesh ends up with nothing
            // drawn.
            this.RemoveAllChildren();

            if (dm.Trimesh != null && window.IsVisible(dm.Trimesh) && window.IsVisible(dm) && dm.Trimesh.Points.Length > 0 && dm.Trimesh.Triangles.Length > 0 && dm.Trimesh.Normals.Length > 0)
            {
                dm.UpdateColortable(false);

                SoSeparator sepOutline = null;
                // The outline gets its own separator so the line width set by its draw style node
                // does not spread to the textured surface.
                if (trimesh.Outline.Length > 0)
                {
                    sepOutline = new SoSeparator();
                    sepOutline.AddChild(CreateDrawStyleNode());
                    sepOutline.AddChild(CreateLineSetNode());
                    this.AddChild(sepOutline);
                }

                // Texture, white material and shape hints must precede the triangle set for
                // Inventor traversal to apply them; white keeps the texture colours from being
                // tinted.
                SoSeparator sep = new SoSeparator();
                sep.AddChild(CreateTextureNode());
                sep.AddChild(CreateMaterialNode(Color.White));
                sep.AddChild(CreateShapeHintsNode());
                sep.AddChild(CreateIndexedTriangleSetNode());
                this.AddChild(sep);

                
            }

        }

        private SoTexture2 CreateTextureNode()
        {
            // Each colour is read as 0xRRGGBB and split into three bytes, so 0x336699 becomes
            // 0x33, 0x66, 0x99; the bytes form a Width by Height image.
            byte[] pixels = new byte[dm.Colors.Length * 3];
            for (int j = 0; j < dm.Colors.Length; j++)
            {
                int col = (int)dm.Colors[j];

                pixels[j * 3] = (byte)((0xff0000 & col) >> 16);
                pixels[j * 3 + 1] = (byte)((0xff00 & col) >> 8);
                pixels[j * 3 + 2] = (byte)(0xff & col);
            }

            SoTexture2 node = new SoTexture2();

            node.image.SetValue(new SbVec2i32(dm.Size.Width, dm.Size.Height), 3, pixels);

            this.AddChild(node);

            return node;
        }

        #region IWindow3DPicking Members

        public void GetPickInfo(object domainObject, Window3DPickedPoint point, Window3DRendererContext context)
        {
            List<string> picking = new List<string>();

            if (dm.Trimesh != null)
            {
                picking.Add(@"Trimesh: " + dm.Trimesh.Name);

                SoPickedPoint pPoint = point.PickDetail;
                // Each of the hit triangle's corners yields a coordinate index that addresses
                // Points and STs alike.
                SoFaceDetail detail = point.PickDetail.GetDetail() as SoFaceDetail;

                Point3[] PlanePoints = new Point3[3];
                float[] Slim = new float[3];
                float[] Tlim = new float[3];
                for (int i = 0; i < 3; i++)
                {
                    SoPointDetail pointDetail = detail.GetPoint(i);
                    int index = pointDetail.GetCoordinateIndex();
                    PlanePoints[i] = dm.Trimesh.Points[index];
                    Slim[i] = dm.Trimesh.STs[index].S;
                    Tlim[i] = dm.Trimesh.STs[index].T;
                }

                // S and T are interpolated separately over the same three corner points.
                float St = (float)GetValueFromPlane(PlanePoints, Slim, point.World);
                float Tt = (float)GetValueFromPlane(PlanePoints, Tlim, point.World);

                // T selects the row and S the column: for a 100 by 50 image with S = 0.25 and T =
                // 0.5, row 25 and column 25 give index 25 × 100 + 25 = 2525.
                int i1 = (int)(dm.Size.Height * Tt);
                int j1 = (int)(dm.Size.Width * St);
                int num = i1 * dm.Size.Width + j1;

                if (dm is ContinuousDMDomainObject)
                {
                    ContinuousDMDomainObject ccdm = dm as ContinuousDMDomainObject;

                    if (num > 0 && num < ccdm.AttribValues.Length)
                    {
                        float v = ccdm.AttribValues[num];

                        // NaN adds no line; otherwise the value is converted to the UI unit of the
                        // object's template and printed with up to five decimals.
                        if (!float.IsNaN(v))
                        {
                            Slb.Ocean.Units.IUnitConverter c = PetrelUnitSystem.GetConverterToUI(ccdm.Template);
                            v = c.Convert(v);
                            picking.Add(@"Value: " + String.Format("{0:0.#####}", v));
                        }
                    }
                }
                else
                {
                    DictionaryDMDomainObject ddm = dm as DictionaryDMDomainObject;

                    if (num > 0 && num < ddm.AttribValues.Length)
                    {
                        int value = ddm.AttribValues[num];
                        DictionaryColorTableAccess access = ColorTableRoot.Get(PetrelProject.PrimaryProject).GetDictionaryColorTableAccess(ddm);

                        if (access != null)
                        {
                            // -1 maps to the table's undefined entry; any other code is looked up
                            // in the dictionary colour table.
                            DictionaryColorTableEntry entry = (value == -1) ? access.UndefinedEntry : access.FindEntry(value);
                            picking.Add(@"Value: " + entry.Name);
                        }
                    }
                }
            }

            point.PickString = picking.ToArray();
        }

        double Distance3D(Point3 origin, Point3 corner)
        {
            double dx = corner.X - origin.X;
            double dy = corner.Y - origin.Y;
            double dz = corner.Z - origin.Z;

            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Finds v at the intersection point by fitting a linear function through the three
        /// corners' values. The corners are shifted so the intersection is the origin and expressed
        /// in a frame whose first axis is the triangle's normal; the plane through (y, z, v) is
        /// then evaluated at y = z = 0.
        /// </summary>
        private double GetValueFromPlane(Point3[] P, float[] v, Point3 intersect)
        {
            //                                                             // here's what we have to start
            //                                                             // P - array of 3 points
            //                                                             // intersect - point in local trimesh coordinate system
            //                                                             // v - array of either s or t coordinates 
            int i;

            double A, B, C, D;                                             // a*y + b*z + c*v + d = 0 in the plane's local system
            double St;                                                     // St or Tt whichever being passed in as v
            double nx, ny, nz;                                             // normal of the poly plane
            double ux, uy, uz;                                             // first axis lying in the plane
            double wx, wy, wz;                                             // second axis lying in the plane
            Point3[] new_P = new Point3[3];
            Point3[] input = new Point3[3];

            for (i = 0; i < 3; i++)
            {                      //calculate distance-from-intersection vectors for the 3 points of the poly plane
                input[i] = new Point3(P[i].X - intersect.X, P[i].Y - intersect.Y, P[i].Z - intersect.Z);
            }

            // calculate the normalized normal vector of the poly plane; this will be the x-local axis for all coordinates that make up the poly plane
            Point3 Normal = NormalizedCrossProduct(input[0], input[1], input[0], input[2]);
            nx = Normal.X;
            ny = Normal.Y;
            nz = Normal.Z;

            // u is made perpendicular to the normal by zeroing its z part; it is not normalised,
            // which leaves the fitted value at the origin unchanged.
            if (nx != 0 || ny != 0)
            {
                ux = ny;
                uy = -nx;
                uz = 0;
            }
            else if (nz != 0)
            {
                ux = nz;
                uy = -nx;
                uz = 0;
            }
            else
            {
                ux = 1;
                uy = 0;
                uz = 0;
            }

            wx = ny * uz - nz * uy;
            wy = nz * ux - nx * uz;
            wz = nx * uy - ny * ux;

            for (i = 0; i < 3; i++)
            {
                // The first component is the distance along the normal and is ignored; y and z are
                // the in-plane coordinates used for the fit.
                new_P[i] = new Point3(nx * input[i].X + ny * input[i].Y + nz * input[i].Z,
                                      ux * input[i].X + uy * input[i].Y + uz * input[i].Z,
                                      wx * input[i].X + wy * input[i].Y + wz * input[i].Z);
            }

            double y0 = new_P[0].Y, z0 = new_P[0].Z;
            double y1 = new_P[1].Y, z1 = new_P[1].Z;
            double y2 = new_P[2].Y, z2 = new_P[2].Z;

            // A, B and C form the normal of the fitted plane in (y, z, v) space. Example: equal
            // values k at all corners give A = B = 0 and D = -C·k, so the result is k.
            A = (z1 - z0) * (v[2] - v[0]) - (v[1] - v[0]) * (z2 - z0);
            B = (v[1] - v[0]) * (y2 - y0) - (y1 - y0) * (v[2] - v[0]);
            C = (y1 - y0) * (z2 - z0) - (z1 - z0) * (y2 - y0);

            D = -A * y0 - B * z0 - C * v[0];

            // the intersection point lies at the local origin, so the value there is -D/C
            if (C == 0)
            {
                // C is zero when the projected corners are collinear and v cannot be solved for;
                // the method then returns 1 if D is zero and 0 otherwise.
                if (D == 0)
                    St = 1;
                else
                    St = 0;
            }
            else
            {
                St = -(D / C);
            }

            return St;
        }

        /// <summary>
        /// Cross product of the edges a1 - a0 and b1 - b0, scaled to unit length; parallel or
        /// zero-length edges give a zero vector, which is returned unscaled.
        /// </summary>
        private Point3 NormalizedCrossProduct(Point3 a0, Point3 a1, Point3 b0, Point3 b1)
        {
            Point3 A = new Point3(a1.X - a0.X, a1.Y - a0.Y, a1.Z - a0.Z);
            Point3 B = new Point3(b1.X - b0.X, b1.Y - b0.Y, b1.Z - b0.Z);

            Point3 result = new Point3((A.Y * B.Z) - (A.Z * B.Y), (A.Z * B.X) - (A.X * B.Z), (A.X * B.Y) - (A.Y * B.X));

            float length = (float)Math.Sqrt(result.X * result.X + result.Y * result.Y + result.Z * result.Z);
            if (length != 0.0f)
                result = new Point3(result.X / length, result.Y / length, result.Z / length);

            return result;
        }
        #endregion
    }
}
