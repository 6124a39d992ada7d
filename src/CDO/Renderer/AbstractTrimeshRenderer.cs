/*
 * Base for renderers of a TrimeshDomainObject: it keeps the mesh alongside the inherited window
 * and builds the Open Inventor nodes that a concrete renderer assembles into its separator.
 * Geometry goes through window.WorldToWindow so vertices land in the window's display coordinates,
 * while the material, shape-hint and draw-style builders read no mesh data. Each builder returns a
 * new node on every call, so a subclass can rebuild pieces from the current mesh.
 */
using OIV.Inventor;
using OIV.Inventor.Nodes;
using Slb.Ocean.Petrel.UI;
using System;
using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using System.Drawing;


namespace TT.CDO.Renderer
{
    public abstract class AbstractTrimeshRenderer : AbstractRenderer
    {
        protected TrimeshDomainObject trimesh;

        public AbstractTrimeshRenderer(Window3D window, TrimeshDomainObject trimesh)
            : base(window)
        {
            this.trimesh = trimesh;
        }

        protected SoMaterial CreateMaterialNode(System.Drawing.Color col)
        {
            SoMaterial matn = new SoMaterial();

            // Channels are scaled from 0-255 to 0-1; for R=255, G=128, B=0 this gives red 1.0,
            // green about 0.502 and blue 0.
            float  red = ((float)col.R / 255.0f), 
                   green = ((float)col.G / 255.0f), 
                   blue = ((float)col.B / 255.0f);
            

            // Ambient takes 80% and diffuse 70% of the colour, so the example above gives ambient
            // (0.8, 0.4, 0) and diffuse (0.7, 0.35, 0); specular is a fixed mid grey whatever the
            // input, and alpha is not used here.
            matn.ambientColor.SetValue(new OIV.Inventor.SbVec3f(red * 0.8f, green * 0.8f, blue * 0.8f));
            matn.diffuseColor.SetValue(new OIV.Inventor.SbVec3f(red * 0.7f, green * 0.7f, blue * 0.7f));
            matn.specularColor.SetValue(new OIV.Inventor.SbVec3f(0.5f, 0.5f, 0.5f));
            matn.shininess.SetValue(0.6f);

            return matn;
        }

        protected SoShapeHints CreateShapeHintsNode()
        {
            SoShapeHints hintn = new SoShapeHints();

            hintn.vertexOrdering.Value = SoShapeHints.VertexOrderings.COUNTERCLOCKWISE;
            // A crease angle of pi radians covers every possible angle between faces, so edges
            // count as smooth wherever normals are generated.
            hintn.creaseAngle.Value = (float)Math.PI;
            hintn.shapeType.Value = SoShapeHints.ShapeTypes.UNKNOWN_SHAPE_TYPE;
            hintn.useVBO.Value = false;

            return hintn;
        }

        protected SoDrawStyle CreateDrawStyleNode()
        {
            SoDrawStyle dn = new SoDrawStyle();

            dn.lineWidth.Value = 2;
 
            return dn;
        }

        protected SoIndexedTriangleSet CreateIndexedTriangleSetNode()
        {
            SoIndexedTriangleSet its = new SoIndexedTriangleSet();

            SoVertexProperty vp = new SoVertexProperty();
                        
            //add vertices as a list 
            SbVec3f[] tris = window.WorldToWindow(trimesh.Points);
            vp.vertex.Count = tris.Length;
            vp.vertex.SetValues(0, tris);
                        
            //add indices as a list  
            int[] inds = new int[trimesh.Triangles.Length * 3];
            // Triangle i fills slots 3i to 3i+2, so triangle 2 writes its three vertex indices to
            // inds[6], inds[7] and inds[8]; the indices refer to positions in trimesh.Points.
            for (int i = 0; i < trimesh.Triangles.Length; i++)
            {
                inds[i * 3] = trimesh.Triangles[i].Vertex1;
                inds[i * 3 + 1] = trimesh.Triangles[i].Vertex2;
                inds[i * 3 + 2] = trimesh.Triangles[i].Vertex3;
            }
            its.coordIndex.SetValues(0, inds);
            
            //add texture st coordinates
            vp.texCoord.Count = trimesh.STs.Length;
            for (int i = 0; i < trimesh.STs.Length; i++)
                vp.texCoord.Set1Value(i, trimesh.STs[i].S, trimesh.STs[i].T);
                        
            //add normals as a list
            SbVec3f[] norms = new SbVec3f[trimesh.Normals.Length];
            // Normals are narrowed from double to float component by component, and their count
            // comes from Normals rather than from the vertex count.
            for (int i = 0; i < trimesh.Normals.Length; i++)
                norms[i] = new SbVec3f((float)trimesh.Normals[i].X, (float)trimesh.Normals[i].Y, (float)trimesh.Normals[i].Z);

            vp.normal.Count = trimesh.Normals.Length;
            vp.normal.SetValues(0, norms);

            //set vertex properties (vertices, indices, tex coordinates, normals etc...) of the indexed tris
            its.vertexProperty.Value = vp;

            return its;
        }

        protected SoLineSet CreateLineSetNode()
        {
            SoLineSet sln = new SoLineSet();

            SoVertexProperty vp = new SoVertexProperty();

            //add all the total vertices in this array making up the outline
            vp.vertex.Count = trimesh.Outline.Length + 1; //duplicate the first point to close outline
            // An outline of 4 points gives a 5-entry array whose last entry repeats point 0;
            // Outline must hold at least one point, because index 0 is read to close the loop.
            SbVec3f[] outl = new SbVec3f[vp.vertex.Count];
            for (int i = 0; i < trimesh.Outline.Length; i++)
                outl[i] = window.WorldToWindow(trimesh.Outline[i]);
            outl[outl.Length - 1] = window.WorldToWindow(trimesh.Outline[0]);  //duplicate the first point to close outline
            vp.vertex.SetValues(0, outl);

            //set colours
            vp.materialBinding.Value = SoVertexProperty.Bindings.OVERALL;
            // With OVERALL binding a single packed RGBA value colours the whole line, built from
            // the mesh colour by ColorToRgba with red in the high byte and alpha in the low byte.
            vp.orderedRGBA.Count = 1;
            vp.orderedRGBA[0] = ColorToRgba(trimesh.Color);
            
            //all points are part of just 1 connected polygon
            sln.numVertices.Count = 1;
            // One count equal to all vertices makes the set draw a single connected polyline,
            // which the repeated first point closes.
            sln.numVertices[0] = vp.vertex.Count;

            //add vertices and colours to the lineset
            sln.vertexProperty.Value = vp;

            return sln;
        }
    }
}
