/*
 * Base Open Inventor group node for drawing a triangulated mesh in a Petrel 3D window, holding the
 * mesh object and the window it was built for. Subclasses call its factory methods to build
 * material, shape hint, draw style, triangle set and outline nodes and add them as children. Mesh
 * points and outline points are converted with the window's WorldToWindow before use, so all
 * geometry is placed in window coordinates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using OIV.Inventor;
using OIV.Inventor.Nodes;
using OIV.Inventor.Details;

using Slb.Ocean.Geometry;

using Slb.Ocean.Petrel;
    using Slb.Ocean.Petrel.Commands;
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
    public abstract class AbstractTrimeshRenderer : SoSeparator
    {
        protected TrimeshDomainObject trimesh;
        protected Window3D window;
        protected Dictionary<string, string> dict;

        public AbstractTrimeshRenderer(TrimeshDomainObject trimesh, Window3D window)
            : base()
        {
            this.trimesh = trimesh;
            this.window = window;

            dict = new Dictionary<string, string>();
        }

        /// <summary>
        /// Scales the 0–255 channels to 0–1 and uses 80% of that for ambient and 70% for diffuse;
        /// for Color.White that gives 0.8 and 0.7 grey, with a fixed mid-grey specular highlight.
        /// </summary>
        protected SoMaterial CreateMaterialNode(Color col)
        {
            SoMaterial res = new SoMaterial();

            float r = col.R / 255.0f;
            float g = col.G / 255.0f;
            float b = col.B / 255.0f;

            res.ambientColor.SetValue(new SbVec3f(r * 0.8f, g * 0.8f, b * 0.8f));
            res.diffuseColor.SetValue(new SbVec3f(r * 0.7f, g * 0.7f, b * 0.7f));
            res.specularColor.SetValue(new SbVec3f(0.5f, 0.5f, 0.5f));
            res.shininess.SetValue(0.6f);

            return res;
        }

        /// <summary>
        /// Counterclockwise ordering with an unknown shape type means the surface is not treated as
        /// a closed solid, and a crease angle of pi lets every edge be smooth-shaded.
        /// </summary>
        protected SoShapeHints CreateShapeHintsNode()
        {
            SoShapeHints res = new SoShapeHints();

            res.vertexOrdering.Value = SoShapeHints.VertexOrderings.COUNTERCLOCKWISE;
            res.creaseAngle.Value = (float)Math.PI;
            res.shapeType.Value = SoShapeHints.ShapeTypes.UNKNOWN_SHAPE_TYPE;
            res.useVBO.Value = true;

            return res;
        }

        protected SoDrawStyle CreateDrawStyleNode()
        {
            SoDrawStyle res = new SoDrawStyle();

            res.lineWidth.Value = 2;

            return res;
        }

        /// <summary>
        /// Flattens each triangle into three consecutive coordinate indices, so two triangles give
        /// six entries. Texture coordinates and normals are copied in the order of Points, which
        /// lets the same indices address them; the picking code in DisplayMethodRenderer reads STs
        /// with a coordinate index for the same reason.
        /// </summary>
        protected SoIndexedTriangleSet CreateIndexedTriangleSetNode()
        {
            SoIndexedTriangleSet res = new SoIndexedTriangleSet();

            SoVertexProperty vertexProperty = new SoVertexProperty();

            SbVec3f[] vertexes = window.WorldToWindow(trimesh.Points);

            vertexProperty.vertex.Count = vertexes.Length;
            vertexProperty.vertex.SetValues(0, vertexes);


            int[] coordIndexes = new int[trimesh.Triangles.Length * 3];

            for (int i = 0; i < trimesh.Triangles.Length; i++)
            {
                coordIndexes[i * 3 + 0] = trimesh.Triangles[i].Vertex1;
                coordIndexes[i * 3 + 1] = trimesh.Triangles[i].Vertex2;
                coordIndexes[i * 3 + 2] = trimesh.Triangles[i].Vertex3;
            }
            res.coordIndex.SetValues(0, coordIndexes);

            vertexProperty.texCoord.Count = trimesh.STs.Length;
            for (int i = 0; i < trimesh.STs.Length; i++)
                vertexProperty.texCoord.Set1Value(i, trimesh.STs[i].S, trimesh.STs[i].T);

            SbVec3f[] normals = new SbVec3f[trimesh.Normals.Length];
            for (int i = 0; i < trimesh.Normals.Length; i++)
            {
                normals[i] = new SbVec3f((float)trimesh.Normals[i].X, (float)trimesh.Normals[i].Y, (float)trimesh.Normals[i].Z);
            }
            vertexProperty.normal.Count = trimesh.Normals.Length;
            vertexProperty.normal.SetValues(0, normals);

            res.vertexProperty.Value = vertexProperty;

            return res;
        }

        protected SoLineSet CreateLineSetNode()
        {
            SoLineSet res = new SoLineSet();

            SoVertexProperty vertexProperty = new SoVertexProperty();

            // One extra slot closes the loop: an outline of four points becomes a five-vertex
            // polyline ending where it started. Outline must not be empty, since Outline[0] is
            // read.
            vertexProperty.vertex.Count = trimesh.Outline.Length + 1;
            SbVec3f[] vertexes = new SbVec3f[vertexProperty.vertex.Count];

            for (int i = 0; i < trimesh.Outline.Length; i++)
                vertexes[i] = window.WorldToWindow(trimesh.Outline[i]);
            vertexes[vertexes.Length - 1] = window.WorldToWindow(trimesh.Outline[0]);

            vertexProperty.vertex.SetValues(0, vertexes);

            // A single RGBA value bound overall colours the whole outline with the mesh colour.
            vertexProperty.materialBinding.Value = SoVertexProperty.Bindings.OVERALL;
            vertexProperty.orderedRGBA.Count = 1;
            vertexProperty.orderedRGBA[0] = ColorToRgba(trimesh.Color);


            res.numVertices.Count = 1;
            res.numVertices[0] = vertexProperty.vertex.Count;

            res.vertexProperty.Value = vertexProperty;

            return res;
        }

        /// <summary>
        /// Packs the channels as 0xRRGGBBAA, the order Open Inventor's orderedRGBA expects; opaque
        /// red (255,0,0,255) gives 0xFF0000FF.
        /// </summary>
        protected static uint ColorToRgba(Color col)
        {

            return (uint)((col.R << 24) | (col.G << 16) | (col.B << 8) | col.A);
        }
    }
}
