using System.Collections.Generic;
using System.Linq;

using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.DomainConversion;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
	/// <summary>
	/// A mesh to send: its vertices and triangles, and the depth and time of the vertices from
	/// properties, if any.
	/// </summary>
	public class TriMesh
	{
		public TriMesh(List<Point3> points, List<double> depth, List<double> time)
		{
			Points = points;
			Triangles = new IndexedTriangle[0];
			DepthProp = depth;
			TimeProp = time;
		}

		public TriMesh(IndexedTriangleMesh mesh)
			: this(mesh.Vertices.ToList(), null, null)
		{
			Triangles = mesh.Triangles;
		}

		public List<Point3> Points { get; private set; }
		public IndexedTriangle[] Triangles { get; private set; }
		public List<double> DepthProp { get; private set; }
		public List<double> TimeProp { get; private set; }
	}

	/// <summary>
	/// The base of the commands that send triangle meshes. WriteMeshes writes the layout the
	/// import side's mesh readers read: the count, then per mesh its vertices (XY pairs and
	/// (depth, time) pairs, NaN where the mask leaves one out), no normals, its triangles (from
	/// protocol 12 with no neighbours), and from protocol 14 no STs and no outline.
	/// </summary>
	public abstract class TriCommand : PropCommand
	{
		protected DomainConversionModel dcModel;
		protected Domain domain;
		protected short dataFormat;
		protected List<TriMesh> meshes = new List<TriMesh>();

		protected TriCommand(DomainConversionModel dcModel, Domain domain, short dataFormat)
		{
			this.dcModel = dcModel;
			this.domain = domain;
			this.dataFormat = dataFormat;
		}

		protected void WriteMeshes(List<TriMesh> meshes, short mask, DataReader reader, DataWriter writer, UCProgress progress)
		{
			TTDepthConverter tdConv = new TTDepthConverter(domain, dcModel);
			Diag.Msg(1, "SEND: {0} meshes\n", meshes.Count);
			writer.Write(meshes.Count);
			foreach (TriMesh mesh in meshes)
			{
				Point3[] pts = mesh.Points.ToArray();
				double[] depth = GetVertexTimeDepthArray(pts, mesh.DepthProp, tdConv, new TTZConverter(Domain.ELEVATION_DEPTH, 0), (short)(mask & DATA_MASK_DEPTH));
				double[] time = GetVertexTimeDepthArray(pts, mesh.TimeProp, tdConv, new TTZConverter(Domain.ELEVATION_TIME, 0), (short)(mask & DATA_MASK_TIME));
				writer.Write(pts.Length);
				WriteXyTd(writer, pts, depth, time);
				writer.Write(0);
				writer.Write(mesh.Triangles.Length);
				if (mesh.Triangles.Length > 0)
				{
					writer.Write(mesh.Triangles.SelectMany(t => new[] { t.Vertex1, t.Vertex2, t.Vertex3 }).ToArray());
					if (ExportVersion >= 12)
						writer.Write(Enumerable.Repeat(-1, mesh.Triangles.Length * 3).ToArray());
				}
				if (ExportVersion >= 14)
				{
					writer.Write(0);
					writer.Write(0);
				}
				if (progress != null && progress.IsAborted)
					throw new UserAbortException();
			}
		}
	}
}
