using System;
using System.Collections.Generic;

using OIV;
using OIV.Inventor;

using Slb.Ocean.Core;
using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Internal;
using Slb.Ocean.Petrel.DomainObject.PillarGrid;

using Slb.Ocean.Petrel.UI.Visualization3D;

using TT.Util;
using TT.Protocol;
using TT.CDO;

namespace TT.Plugins.Import.Command {
    // ---------------------------------------------------------------
    // Defines the TriCommand abstract base class, which is used
    // to derive server-side commands dealing with adding meshes
    // or triangles to Petrel.
    // ---------------------------------------------------------------
    public abstract class TriCommand : Command {
        /// <summary>
        /// Protocol version reported by the client. ReadTriangles uses it to decide whether an
        /// adjacency array follows the triangle indices.
        /// </summary>
        protected int clientProtoVer;

        //
        // Construction
        //
        public TriCommand(short importMode, int clientProtoVer) : base(importMode) {
            this.clientProtoVer = clientProtoVer;
        }

        //
        // Protected methods
        //

        //
        // Placeholder for reading a list of meshes; it reads nothing.
        //
        protected void ReadMeshes(short dataMask, DataReader reader, DataWriter writer, UCProgress progress) {
        }

        //
        // This generates normals that are normal to the plane given by the vertices of a triangle 
        // with the normal corresponding to one of the vertices also given with the
        // order of the normals correspoding to the order of the points that is being
        // passed in!
        //
        protected Direction3[] GenerateNormals(IndexedTriangle[] tris, Point3[] pts) {
            // The result has one normal per point, in the same order as pts. Every triangle index
            // must lie within pts.
            Direction3[] norms = new Direction3[pts.Length];
            Vector3[] avgNormals = new Vector3[pts.Length];

            // Initialize
            for(int i = 0; i < avgNormals.Length; i++) avgNormals[i] = new Vector3(0, 0, 0);

            // Accumulate for each triangle into the normals
            foreach(IndexedTriangle tri in tris) {
                Point3 v0 = pts[tri.Vertex1], v1 = pts[tri.Vertex2], v2 = pts[tri.Vertex3];
                Vector3 e1 = new Vector3(v1.X - v0.X, v1.Y - v0.Y, v1.Z - v0.Z);
                Vector3 e2 = new Vector3(v2.X - v0.X, v2.Y - v0.Y, v2.Z - v0.Z);
                // Half the cross product has a length equal to the triangle's area, so larger
                // triangles weigh more in each vertex average. Example: (0,0,0),(1,0,0),(0,1,0)
                // gives e1=(1,0,0), e2=(0,1,0) and 0.5*(0,0,1) = (0,0,0.5), area 0.5. The
                // direction follows the winding Vertex1, Vertex2, Vertex3.
                Vector3 avgNormal = 0.5 * Vector3.Cross(e1, e2);
                // Degenerate triangles, with collinear or repeated vertices, add nothing and are
                // skipped.
                if(avgNormal.Norm < double.Epsilon)
                {
                    continue;
                }
                avgNormals[tri.Vertex1] += avgNormal;
                avgNormals[tri.Vertex2] += avgNormal;
                avgNormals[tri.Vertex3] += avgNormal;
            }

            // Convert to normals
            for(int i = 0; i < avgNormals.Length; i++) {
                // Normalizing removes the area weighting and leaves only the averaged direction.
                Vector3 v = avgNormals[i].ToNormalized();
                norms[i] = new Direction3(v.X, v.Y, v.Z);
            }

            return norms;
        }

        //
        // This reads a mesh from the wire with automatic version handling
        // as the format of the wire stream varies with mesh format (versions).
        // The return value is a list of (vertex) indices that make up triangles.
        //
        protected IndexedTriangle [] ReadTriangles(DataReader reader) {
            Diag.Msg(1, "REC: Num triangles\n");
            int numTris = reader.ReadInt();
            Diag.Msg(1, "REC: got {0}\n", numTris);
            List<IndexedTriangle> ret = new List<IndexedTriangle>();

            // A zero or negative count reads no arrays, so the client must send none, and the
            // result is empty.
            if(numTris > 0) {
                Diag.Msg(1, "REC: {0} triangle int values\n", numTris * 3);
                int [] trisOnly = reader.ReadIntArray();
                Diag.Msg(1, "REC: got {0} ints\n", trisOnly.Length);

                // From protocol 12 on, an adjacency array follows the indices. It must be consumed
                // so that the next read starts at the right field.
                if(clientProtoVer >= 12) {
                    Diag.Msg(1, "REC: {0} adjacent int values\n", numTris * 3);
                    int [] adjacentOnly = reader.ReadIntArray();
                    Diag.Msg(1, "REC: got {0} ints\n", adjacentOnly.Length);
                }
                // The triangle count comes from the array length at three indices per triangle,
                // not from numTris.
                for(int i = 0; i < trisOnly.Length; i+= 3) 
                    ret.Add(new IndexedTriangle(trisOnly[i], trisOnly[i+1], trisOnly[i+2]));
            }
            return ret.ToArray();
        }

        //
        // This reads normal from the stream
        // with automatic version handling
        //
        protected Direction3 [] ReadNormals(DataReader reader) {
            Diag.Msg(1, "REC: Num normals\n");
            int numNorms = reader.ReadInt();
            Diag.Msg(1, "REC: got {0}\n", numNorms);
            List<Direction3> ret = new List<Direction3>();

            if(numNorms > 0) {
                Diag.Msg(1, "REC: {0} float values\n", numNorms * 3);
                float [] flts = reader.ReadFloatArray();
                Diag.Msg(1, "REC: got {0} floats\n", flts.Length);
                // Three floats per normal. The count comes from the array length, not from
                // numNorms.
                for(int i = 0; i < flts.Length; i+= 3) 
                    ret.Add(new Direction3(flts[i], flts[i+1], flts[i+2]));
            }
            return ret.ToArray();
        }

        //
        // This reads STs from the stream
        // with automatic version handling
        //
        protected ST [] ReadSTs(DataReader reader) {
            Diag.Msg(1, "REC: Num STs\n");
            int numSTs = reader.ReadInt();
            Diag.Msg(1, "REC: got {0}\n", numSTs);
            List<ST> ret = new List<ST>();

            if(numSTs > 0) {
                Diag.Msg(1, "REC: {0} ST values\n", numSTs * 2);
                float [] flts = reader.ReadFloatArray();
                Diag.Msg(1, "REC: got {0} floats\n", flts.Length);
                // Two floats per ST pair. The count comes from the array length, not from numSTs.
                for(int i = 0; i < flts.Length; i+= 2) 
                    ret.Add(new ST(flts[i], flts[i+1]));
            }
            return ret.ToArray();
		}

        //
        // This gets a single perimeter of vertices coordinates
        // from the wire and transforms into Petrel coordinates. 
        // The resulting 3D points are returned as a single perimeter.
        //
        // This procedure is similar to ReadVertices but does not
        // include an XYZRange parameter in its signature.
        //
        protected Point3[] ReadOutline(DataReader reader, Domain domain) {

            // Built with the same arguments as in ReadVertices, so an outline and a mesh read in
            // the same domain are converted alike.
            TTXYConverter xyConverter = new TTXYConverter(1);
            TTZConverter zConverter = new TTZConverter(domain, 1);
                        
            Diag.Msg(1, "REC: Num vertices\n");
            int numVerts = reader.ReadInt();
            Diag.Msg(1, "REC: got {0}\n", numVerts);
            List<Point3> verts = new List<Point3>();

            if(numVerts > 0) {
                Diag.Msg(1, "REC: {0} XY values\n", numVerts * 2);
                double [] xys = reader.ReadDoubleArray(); 
                Diag.Msg(1, "REC: got {0} doubles\n", xys.Length);

                Diag.Msg(1, "REC: {0} TD values\n", numVerts * 2);
                // tds holds two floats per vertex. The loop below chooses which of the pair to use
                // from the domain.
                float [] tds = reader.ReadFloatArray();
                Diag.Msg(1, "REC: got {0} floats\n", tds.Length);

                // The loop bound is numVerts, so xys must hold 2*numVerts doubles and tds
                // 2*numVerts floats. Example: vertex 3 reads xys[6] and xys[7], then tds[6] in
                // ELEVATION_DEPTH and tds[7] otherwise.
                for(int i = 0; i < numVerts; i++) {
                    Point2 p2 = xyConverter.Convert(new Point2(xys[i * 2], xys[i * 2 + 1]));
                    double z =  zConverter.Convert(domain == Domain.ELEVATION_DEPTH ? tds[i * 2] : tds[i * 2 + 1]);
                    verts.Add(new Point3(p2.X, p2.Y, z));
                }
            }

            return verts.ToArray();
        }

        //
        // This gets a range of vertices coordinates
        // from the wire and transforms into Petrel coordinates. 
        // The resulting 3D points are returned as an array.
        // The XYZ extents of the points are stored in the given range
        // which is passed by reference.
        //
        protected Point3 [] ReadVertices(DataReader reader, Domain domain, ref XYZRange range) {

            TTXYConverter xyConverter = new TTXYConverter(1);
            TTZConverter zConverter = new TTZConverter(domain, 1);
                        
            Diag.Msg(1, "REC: Num vertices\n");
            int numVerts = reader.ReadInt();
            Diag.Msg(1, "REC: got {0}\n", numVerts);
            List<Point3> verts = new List<Point3>();

            if(numVerts > 0) {
                Diag.Msg(1, "REC: {0} XY values\n", numVerts * 2);
                double [] xys = reader.ReadDoubleArray(); 
                Diag.Msg(1, "REC: got {0} doubles\n", xys.Length);

                Diag.Msg(1, "REC: {0} TD values\n", numVerts * 2);
                float [] tds = reader.ReadFloatArray();
                Diag.Msg(1, "REC: got {0} floats\n", tds.Length);

                // Seeded so that the first vertex sets both bounds of each axis.
                double xMin = Single.MaxValue, xMax = Single.MinValue;
                double yMin = Single.MaxValue, yMax = Single.MinValue;                
                double zMin = Single.MaxValue, zMax = Single.MinValue;

                for(int i = 0; i < numVerts; i++) {
                    Point2 p2 = xyConverter.Convert(new Point2(xys[i * 2], xys[i * 2 + 1]));
                    double z =  zConverter.Convert(domain == Domain.ELEVATION_DEPTH ? tds[i * 2] : tds[i * 2 + 1]);
                    xMin = Math.Min(p2.X, xMin); xMax = Math.Max(p2.X, xMax);
                    yMin = Math.Min(p2.Y, yMin); yMax = Math.Max(p2.Y, yMax);
                    zMin = Math.Min(z, zMin); zMax = Math.Max(z, zMax);
                    verts.Add(new Point3(p2.X, p2.Y, z));
                }
                // range is written only when vertices were read. With zero vertices the caller's
                // range is left as passed in.
                range.X = new SRange1<double>(xMin, xMax);
                range.Y = new SRange1<double>(yMin, yMax);
                range.Z = new SRange1<double>(zMin, zMax);
            }

            return verts.ToArray();
        }
    }
}
