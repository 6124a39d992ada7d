/*
 * Holds one seismic line's map geometry (an XY point and a shotpoint per trace) and its vertical
 * sampling (Z domain, samples per trace, first Z, Z step), built from a TT protocol stream or from
 * a Petrel 2D or 3D line. The stream constructor and Write use the same field order, the node
 * block first and then an optional Z block, so both sides must agree on the bool that includes Z.
 * Values pass through the XY and Z converters with argument 1 when read and 0 when written. The
 * CreatePetrelLine methods rebuild Petrel objects from the held fields inside their own
 * transactions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using TT.Protocol;

namespace TT.Util
{
	public class TTSeismicLine
	{
		public const string PLACEHOLDER_NAME = "No Seismic";

		/// <summary>
		/// Equals the length of xy and shots for lines built from Petrel objects; for stream-read
		/// lines it sizes xy, while shots keeps the length the stream sent.
		/// </summary>
		private int numNodes = 0;
		private Point2[] xy = null; // TT does not really do XYZ geometry; it only understands map (XY) geometry
		private float[] shots = null;
		private int numSampPerTrace = 0;
		/// <summary>
		/// firstZ and zInc stay 0 unless a Z block is read or the source line has samples.
		/// </summary>
		double firstZ = 0;
		double zInc = 0;
		Domain zDomain = null;

		public TTSeismicLine(DataReader reader, bool readZ)
		{
			TTXYConverter xyConv = new TTXYConverter(1);
			
			Diag.Msg(1, "REC: num nodes\n");
			numNodes = reader.ReadInt();
			Diag.Msg(1, "REC: got {0}\n", numNodes);

			Diag.Msg(1, "REC: first node id\n");
			// Both node id values are read only to keep the stream aligned; Write sends 0 and 1 in
			// their place.
			int dummy = reader.ReadInt();
			Diag.Msg(1, "REC: got {0}\n", dummy); // We ignore these two values

			Diag.Msg(1, "REC: node id step\n");
			dummy = reader.ReadInt();
			Diag.Msg(1, "REC: got {0}\n", dummy);

			Diag.Msg(1, "REC: node XY data\n");
			double[] xyData = reader.ReadDoubleArray();
			Diag.Msg(1, "REC: got {0} doubles\n", xyData);

			Diag.Msg(1, "REC: node shotpoint data\n");
			shots = reader.ReadFloatArray();
			Diag.Msg(1, "REC: got {0} floats\n", shots);

			// Each node needs two doubles, so numNodes 3 with 5 doubles fails (5 / 2 = 2 < 3); a
			// count of 0 passes even when no XY array arrived.
			if (numNodes < 0 || (numNodes > 0 && (xyData == null || numNodes > xyData.Length / 2)))
				throw new FormatException(String.Format("Node count {0} does not match the received XY data", numNodes));

			xy = new Point2[numNodes];
			// Pairs are interleaved, node i taking doubles 2i (X) and 2i+1 (Y).
			for (int i = 0; i < numNodes; i++)
				xy[i] = xyConv.Convert(new Point2(xyData[i * 2], xyData[i * 2 + 1]));

			if (readZ)
			{
				Diag.Msg(1, "REC: Z domain\n");
				// The Z block follows the shotpoints and is present only when the caller says so;
				// its order is domain, sample count, first Z, step.
				this.zDomain = TTUnits.GetDomainForTTZDomain(reader.ReadShort());
				Diag.Msg(1, "REC: got {0}\n", this.zDomain);

				Diag.Msg(1, "REC: num samples per trace\n");
				numSampPerTrace = reader.ReadInt();
				Diag.Msg(1, "REC: got {0}\n", numSampPerTrace);

				Diag.Msg(1, "REC: first Z\n");
				firstZ = reader.ReadFloat();
				Diag.Msg(1, "REC: got {0}\n", firstZ);

				Diag.Msg(1, "REC: Z inc\n");
				zInc = reader.ReadFloat();
				Diag.Msg(1, "REC: got {0}\n", zInc);
				TTZConverter zConv = new TTZConverter(zDomain, 1);
				// The domain read above selects the Z conversion, so it must be read before these
				// values are converted; results are narrowed to float, the width Write sends.
				firstZ = (float)zConv.Convert(firstZ);
				zInc = (float)zConv.Convert(zInc);
			}

		}

		public TTSeismicLine(SeismicLine2D line)
		{

			this.numNodes = line.TraceCount;
			xy = new Point2[line.TraceCount];
			shots = new float[line.TraceCount];

			for (int t = 0; t < line.TraceCount; t++)
			{
				xy[t] = line.TracePositionAtIndex(t);
				shots[t] = (float) line.GetShotPoint(t);
			}

			this.zDomain = line.SeismicLine2DCollection.Domain;
			// A line with no samples leaves the sample count, first Z and step at 0.
			if (line.NumSamplesJK.J > 0)
			{
				numSampPerTrace = line.NumSamplesJK.J;

				Point3 p = line.PositionAtIndex(new IndexDouble2(0, 0));
				firstZ = p.Z;

				// The step is the Z difference between samples 0 and 1, e.g. -1000 and -1004 give
				// -4; a single-sample line keeps a step of 0.
				if (line.NumSamplesJK.J > 1)
				{
					Point3 p2 = line.PositionAtIndex(new IndexDouble2(0, 1));
					zInc = p2.Z - p.Z;
				}
			}


		}

		public TTSeismicLine(SeismicLine3D line)
		{
			firstZ = line.SeismicCube.PositionAtIndex(new IndexDouble3(0,0,0)).Z;
			// Spacing is negated, so a cube spacing of 4 stores a step of -4.
			zInc = -line.SeismicCube.SampleSpacingIJK.Z;
			zDomain = line.SeismicCube.Domain;
			numSampPerTrace = line.SeismicCube.NumSamplesIJK.K;
			numNodes = line.TraceView.TraceCount;
			xy = new Point2[numNodes];
			shots = new float[numNodes];
			
			int i = 0;
			foreach (ITrace t in line.TraceView.Traces)
			{
				// XY comes from the cube position at sample 0 of each trace's I,J index.
				Point3 p = line.SeismicCube.PositionAtIndex(new IndexDouble3(t.I, t.J, 0));
				xy[i] = new Point2(p.X, p.Y);
				// Shotpoints are trace ordinals 0, 1, 2 and so on, not values from the cube.
				shots[i] = i;
				i++;
			}
		}

		public void Write(DataWriter writer, bool writeZ)
		{

			TTXYConverter xyConv = new TTXYConverter(0);

			Diag.Msg(1, "SEND: No. nodes {0}\n", numNodes);
			((BasicDataWriter)writer).Write(numNodes);

			Diag.Msg(1, "SEND: First node id 0\n");
			((BasicDataWriter)writer).Write(0);

			Diag.Msg(1, "SEND: Node id step 1\n");
			((BasicDataWriter)writer).Write(1);

			// Converted XY is packed in the same interleaved layout the stream constructor
			// expects.
			double[] xyData = new double[numNodes * 2];
			for (int i = 0; i < numNodes; i++)
			{
				Point2 p = xyConv.Convert(xy[i]);
				xyData[i * 2] = p.X;
				xyData[i * 2 + 1] = p.Y;
			}

			Diag.Msg(1, "SEND: {0} XY pairs\n", numNodes);
			((BasicDataWriter)writer).Write(xyData);

			Diag.Msg(1, "SEND: {0} shotpoints\n", numNodes);
			((BasicDataWriter)writer).Write(shots);

			// The node block is flushed on its own before any Z block is written.
			writer.Flush();

			if (writeZ)
			{
				TTZConverter zConv = new TTZConverter(zDomain, 0);
				short ttDomain = TTUnits.GetTTZDomainForDomain(zDomain);
				Diag.Msg(1, "SEND: Z domain {0}\n", ttDomain);
				((BasicDataWriter)writer).Write(ttDomain);

				Diag.Msg(1, "SEND: no. samples per trace {0}\n", numSampPerTrace);
				((BasicDataWriter)writer).Write(numSampPerTrace);

				float tmp = (float) zConv.Convert(firstZ);
				Diag.Msg(1, "SEND: first z {0}\n", tmp);
				((BasicDataWriter)writer).Write(tmp);

				tmp = (float) zConv.Convert(zInc);
				Diag.Msg(1, "SEND: z step {0}\n", tmp);
				((BasicDataWriter)writer).Write(tmp);
			}
		}

		public SeismicLine2D CreatePetrelLine2d(SeismicCollection coll, Type storageType, string collName, string lineName)
		{
			// Uses this line's own Z domain, sample count, step and first Z.
			return CreatePetrelLine2d(coll, storageType, collName, lineName, zDomain, numSampPerTrace, zInc, firstZ);
		}

		public SeismicLine3D CreatePetrelLine3d(SeismicCube cube, string lineName)
		{
			SeismicLine3D line = null;

			// Create temp polylines from XY nodes
			// Create intersection set from polylines
			ISeismicIntersectionFactory is3d = CoreSystem.GetService<ISeismicIntersectionFactory>();

			using (ITransaction t = DataManager.NewTransaction())
			{
				t.Lock(PetrelProject.PrimaryProject);
				t.Lock(cube);

				try
				{
					List<Point3> nodes = new List<Point3>();
					// Every node is placed at firstZ, giving one flat polyline that traces the
					// line's map path.
					foreach (Point2 p in xy)
						nodes.Add(new Point3(p.X, p.Y, firstZ));
					List<Polyline3> polys = new List<Polyline3>();
					polys.Add(new Polyline3(nodes));
					PolylineSet pset = PetrelProject.PrimaryProject.CreatePolylineSet("temp");
					pset.Polylines = polys;

					line = is3d.CreateIntersection(lineName, cube, pset);

					// The polyline set only feeds the intersection and is deleted right after it.
					pset.Delete();
				}
				finally
				{
					// Committing in finally ends the transaction and its locks even when the
					// intersection throws.
					t.Commit();
				}
			}

			return line;
		}

		public SeismicLine2D CreatePetrelLine2d(SeismicCollection coll, Type storageType, string collName,
			string lineName, Domain locZDomain,
			int locNumSampPerTrace, double locZInc, double locFirstZ)
		{
			SeismicLine2D res = null;

			// Trace attributes are zero-filled, one per node.
			float[] attrib = new float[numNodes];

			ITransaction t;

			// Create temp seismic line
			SeismicLine2DCollection tempLines = null;
			using (t = DataManager.NewTransaction())
			{
				t.Lock(coll);

				try
				{

					// Samples are stored as sbyte over -128 to 127, and Math.Abs turns a negative
					// step such as -4 into 4 before it is passed.
					tempLines = coll.CreateSeismicLine2DCollection(collName, new Polyline2(xy), shots, attrib, new Index2(numNodes, locNumSampPerTrace), locFirstZ,
							Math.Abs(locZInc),  typeof(sbyte), locZDomain, PetrelProject.WellKnownTemplates.SeismicColorGroup.SeismicDefault, new Range1<double>(-128, 127));

					// Only the first line of the new collection is locked, renamed and returned;
					// an empty collection returns null.
					foreach (SeismicLine2D line in tempLines)
					{
						t.Lock(line);
						line.Name = lineName;
						res = line;
						break;
					}

				}
				finally
				{
					t.Commit();
				}
			}

			return res;
		}



		public int NumNodes
		{
			get
			{
				return numNodes;
			}
		}

		public Point2[] XY
		{
			get
			{
				return xy;
			}
		}

		public float[] Shots
		{
			get
			{
				return shots;
			}
		}

		public int NumSampPerTrace
		{
			get
			{
				return numSampPerTrace;
			}
		}

		public double FirstZ
		{
			get
			{
				return firstZ;
			}
		}

		public double ZInc
		{
			get
			{
				return zInc;
			}
		}

		public Domain ZDomain
		{
			get
			{
				return zDomain;
			}
		}
	}
}
