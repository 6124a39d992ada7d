/*
 * Draws a trimesh coloured by a display method's image in a 3D window and reports the value under
 * a picked point. Update rebuilds the nodes from scratch when the display method changes or its
 * trimesh is toggled in a window. It packs the method's colours into a texture, then adds an
 * outline separator and a textured triangle separator. Picking interpolates the picked triangle's
 * texture coordinates at the hit point, maps them to an image cell and reads a continuous or
 * dictionary value there.
 */
using OIV.Inventor;
using OIV.Inventor.Details;
using OIV.Inventor.Nodes;
using Slb.Ocean.Basics;
using Slb.Ocean.Data;
using Slb.Ocean.Data.Persistence;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.ColorTables;
using Slb.Ocean.Petrel.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace TT.CDO.Renderer
{
    public class DisplayMethodRenderer : AbstractTrimeshRenderer, IWindow3DPicking
    {
        private AbstractDMDomainObject dm;

        /// <summary>
        /// If the display method's parent is not a TrimeshDomainObject, the base receives null and
        /// every Update draws nothing. The first Update runs before Changed is attached, so the
        /// scene is built once up front.
        /// </summary>
        public DisplayMethodRenderer(Window3D window, AbstractDMDomainObject dm) : base(window, dm.Parent as TrimeshDomainObject) {
            this.dm = dm;
            AbstractDMFolderObject.WindowToggled += Trimesh_WindowToggled;
            Update();
            dm.Changed += Dm_Changed;
        }

        private void Dm_Changed(object sender, EventArgs e) {
            if(trimesh != null)
                Update();
        }

        private void Trimesh_WindowToggled(object sender, WindowToggledEvent ev) {
            TrimeshDomainObject dmo = sender as TrimeshDomainObject;
            if(dmo != null && dmo == dm.Parent)
                Update();
        }

        /// <summary>
        /// Detaching from the static WindowToggled event matters, since a static event holds this
        /// renderer and would keep calling Update after disposal.
        /// </summary>
        public override void DisposeRenderer() {
            RemoveAllChildren();
            AbstractDMFolderObject.WindowToggled -= Trimesh_WindowToggled;
            dm.Changed -= Dm_Changed;
        }

        /// <summary>
        /// Clearing first keeps repeated calls from stacking geometry. Nothing is drawn unless the
        /// trimesh and the display method are both visible in this window and the mesh has points,
        /// triangles and normals.
        /// </summary>
        public override void Update() {
            RemoveAllChildren();
            if (trimesh != null && window.IsVisible(trimesh) && window.IsVisible(dm) && trimesh.Points.Length > 0 && trimesh.Triangles.Length > 0 && trimesh.Normals.Length > 0) {
                dm.UpdateColortable(false);
                SoSeparator sep = null;
                SoTexture2 texNode = CreateTextureNode();
                // Transparent display methods get no outline; an opaque one's outline has its own
                // separator so its draw style does not reach the surface.
                if (trimesh.Outline.Length > 0 && !dm.Transparency) {
                    sep = new SoSeparator();
                    sep.AddChild(CreateDrawStyleNode());
                    sep.AddChild(CreateLineSetNode());
                    AddChild(sep);
                }
                sep = new SoSeparator();
                sep.AddChild(texNode);
                sep.AddChild(CreateMaterialNode(Color.White));
                sep.AddChild(CreateShapeHintsNode());
                sep.AddChild(CreateIndexedTriangleSetNode());
                AddChild(sep);
            }
        }

        /// <summary>
        /// Turns each packed ARGB int into 3 RGB bytes, or 4 RGBA bytes when the method is
        /// transparent, in one flat buffer. For example 0x80FF0000 gives FF 00 00 80 with
        /// transparency and FF 00 00 without. Each iteration writes only its own slot, so
        /// Parallel.For needs no locking.
        /// </summary>
        private SoTexture2 CreateTextureNode() {
            int[] colors = dm.Colors;
            int dim = dm.Transparency ? 4 : 3;
            byte[] colBytes = new byte[colors.Length * dim];
            Parallel.For(0, colors.Length, i => {
                int col = colors[i];
                colBytes[i * dim] = (byte)((col >> 16) & 0xFF);
                colBytes[i * dim + 1] = (byte)((col >> 8) & 0xFF);
                colBytes[i * dim + 2] = (byte)(col & 0xFF);
                if (dim == 4)
                    colBytes[i * dim + 3] = (byte)((col >> 24) & 0xFF);
            });
            SoTexture2 tex = new SoTexture2();
            // The image is Width by Height texels of dim bytes each, so Colors must hold one entry
            // per texel.
            tex.image.SetValue(new SbVec2i32(dm.Size.Width, dm.Size.Height), dim, colBytes);
            AddChild(tex);
            return tex;
        }


        /// <summary>
        /// Pick text holds the trimesh name and, when the hit lies on a triangle and maps to a
        /// valid image cell, a value line.
        /// </summary>
        public void GetPickInfo(object domainObject, Window3DPickedPoint point, Window3DRendererContext context) {
            List<String> pickStrings = new List<string>();
            if (trimesh != null) {
                pickStrings.Add("Trimesh: " + trimesh.Name);

                SoPickedPoint picked = point.PickDetail;
                // Only a pick on a face of the triangle set reports a value. The three corner indices select
                // both positions and texture coordinates.
                SoFaceDetail faceDetail = point.PickDetail.GetDetail() as SoFaceDetail;
                if (faceDetail == null) {
                    point.PickString = pickStrings.ToArray();
                    return;
                }
                Point3[] p = new Point3[3];
                float[] u = new float[3];
                float[] v = new float[3];
                for (int i = 0; i < 3; i++) {
                    SoPointDetail det = faceDetail.GetPoint(i);
                    int index = det.GetCoordinateIndex();
                    p[i] = trimesh.Points[index];
                    u[i] = trimesh.STs[index].S;
                    v[i] = trimesh.STs[index].T;
                }
                float uv = (float)GetValueFromPlane(p, u, point.World);
                float vv = (float)GetValueFromPlane(p, v, point.World);

                // Maps texture coordinates to a row-major cell. For a 100 × 50 image, uv 0.25 and
                // vv 0.5 give row 25, col 25 and index 2525.
                int row = (int)(dm.Size.Height * vv), col = (int)(dm.Size.Width * uv);
                int index2 = (row * dm.Size.Width + col);

                if (dm is ContinuousDMDomainObject) {
                    ContinuousDMDomainObject cdm = dm as ContinuousDMDomainObject; 
                    // A cell outside the array, or a NaN value, adds no value line; a valid value
                    // is converted to the display units of the method's template.
                    if (index2 >= 0 && index2 < cdm.AttribValues.Length) {
                        float val = cdm.AttribValues[index2];
                        if (!float.IsNaN(val)) {
                            var converter = PetrelUnitSystem.GetConverterToUI(cdm.Template);
                            val = (float)converter.Convert(val);
                            pickStrings.Add("Value: " + String.Format("{0:0.#####}", val));
                        }
                    }
                }
                else {
                    DictionaryDMDomainObject ddm = dm as DictionaryDMDomainObject;
                    if (index2 >= 0 && index2 < ddm.AttribValues.Length) {
                        int val = ddm.AttribValues[index2];
                        DictionaryColorTableAccess access = ColorTableRoot.Get(PetrelProject.PrimaryProject).GetDictionaryColorTableAccess(ddm);
                        if (access != null) {
                            // -1 marks an undefined cell and shows the colour table's undefined
                            // entry name.
                            DictionaryColorTableEntry entry = val == -1 ? access.UndefinedEntry : access.FindEntry(val);
                            pickStrings.Add("Value: " + entry.Name);
                        }
                    }
                }
            }
            point.PickString = pickStrings.ToArray();
        }

        private double Distance3D(Point3 origin, Point3 corner) {
            double dx = corner.X - origin.X, dy = corner.Y - origin.Y, dz = corner.Z - origin.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Interpolates the corner values v at intersect. Corners are shifted so intersect is the
        /// origin, then expressed in a frame whose first axis is the triangle's unit normal and
        /// whose other two axes lie in its plane. A plane v = f(y, z) fitted through the projected
        /// corners is evaluated at the origin as -d/c.
        /// </summary>
        private double GetValueFromPlane(Point3[] p, float[] v, Point3 intersect) {
            Point3[] rotateToXYPlane, rotateFromXYPlane;
            double x1, y1, x2, y2, x3, y3, at, bt, ct;
            Point3 normal;
            double z1, z2, z3, a, b, c, d, inter;
            int i;

            rotateToXYPlane = new Point3[3];
            for (i = 0; i < 3; i++) {
                rotateToXYPlane[i] = new Point3(p[i].X - intersect.X, p[i].Y - intersect.Y, p[i].Z - intersect.Z);
            }
            normal = NormalizedCrossProduct(rotateToXYPlane[0], rotateToXYPlane[1], rotateToXYPlane[0], rotateToXYPlane[2]);
            b = normal.X;
            c = normal.Y;
            d = normal.Z;
            // Each branch picks a vector perpendicular to the normal (b, c, d); the last covers
            // the zero normal of a degenerate triangle.
            if (Math.Abs(b) != 0) {
                at = c;
                ct = -b;
                bt = 0;
            }
            else if (Math.Abs(c) != 0) {
                at = c;
                ct = -b;
                bt = 0;
            }
            else if (Math.Abs(d) != 0) {
                at = d;
                ct = -b;
                bt = 0;
            }
            else {
                at = 1;
                ct = 0;
                bt = 0;
            }
            x1 = c * bt - d * ct;
            x2 = d * at - b * bt;
            x3 = b * ct - c * at;
            rotateFromXYPlane = new Point3[3];
            for (i = 0; i < 3; i++) {
                rotateFromXYPlane[i] = new Point3(b * rotateToXYPlane[i].X + c * rotateToXYPlane[i].Y + d * rotateToXYPlane[i].Z,
                    at * rotateToXYPlane[i].X + ct * rotateToXYPlane[i].Y + bt * rotateToXYPlane[i].Z,
                    x1 * rotateToXYPlane[i].X + x2 * rotateToXYPlane[i].Y + x3 * rotateToXYPlane[i].Z);
            }
            y1 = rotateFromXYPlane[0].Y;
            z1 = rotateFromXYPlane[0].Z;
            y2 = rotateFromXYPlane[1].Y;
            z2 = rotateFromXYPlane[1].Z;
            y3 = rotateFromXYPlane[2].Y;
            z3 = rotateFromXYPlane[2].Z;
            // (a, b, c) is the cross product of the edges in (y, z, v) space and d puts the first
            // corner on the plane. If all three v are 5, a and b are 0 and -d/c gives 5.
            a = ((z2 - z1) * (v[2] - v[0])) - (((v[1] - v[0]) * (z3 - z1)));
            b = ((v[1] - v[0]) * (y3 - y1)) - (((y2 - y1) * (v[2] - v[0])));
            c = ((y2 - y1) * (z3 - z1)) - ((z2 - z1) * (y3 - y1));
            d = -(a * y1) - (b * z1) - (c * v[0]);
            // c is 0 when the projected corners are collinear; the result is then 1 or 0 instead
            // of a division by zero.
            if (c == 0) {
                if (d == 0)
                    inter = 1;
                else
                    inter = 0;
            }
            else
                inter = -(d / c);

            return inter;
        }

        /// <summary>
        /// Unit normal of a1 - a0 and b1 - b0; a zero-length result from collinear corners is
        /// returned as is.
        /// </summary>
        private Point3 NormalizedCrossProduct(Point3 a0, Point3 a1, Point3 b0, Point3 b1) {
            Point3 ln = new Point3(a1.X - a0.X, a1.Y - a0.Y, a1.Z - a0.Z);
            Point3 ln2 = new Point3(b1.X - b0.X, b1.Y - b0.Y, b1.Z - b0.Z);
            Point3 ln3 = new Point3(((ln.Y * ln2.Z) - (ln.Z * ln2.Y)), ((ln.Z * ln2.X) - (ln.X * ln2.Z)), ((ln.X * ln2.Y) - (ln.Y * ln2.X)));
            float length = (float)Math.Sqrt((ln3.X * ln3.X) + (ln3.Y * ln3.Y) + (ln3.Z * ln3.Z));
            if (length != 0)
                ln3 = new Point3(ln3.X / length, ln3.Y / length, ln3.Z / length);
            return ln3;
        }
    }
}
