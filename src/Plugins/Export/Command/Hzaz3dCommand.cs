/*
 * Exports one 3D horizon interpretation as an HZAZ3D request on the protocol stream. Invoke first
 * works out which Z kinds (time, depth or both) can be sent and counts the samples. It then writes
 * a header of guids, names, the data mask, the survey identity, the four lattice corners and the
 * I/J spacing, and waits for an acknowledgement. After that it packs four floats per sample (row
 * id, column id, depth, time) and sends them as one array. The values come from one of two
 * helpers: one reads a single custom property, the other reads the interpretation's Z or the named
 * time and depth properties and converts them.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.DomainConversion;
using Slb.Ocean.Petrel.DomainObject.FrameworkModeling;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slborg = Slb.Ocean.Petrel.Organizer;
using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;

using TT.Protocol;

using BL = TT.Util;
using Diag = TT.Util.Diag;


namespace TT.Plugins.Export.Command
{
	public class Hzaz3dCommand : ExportCommand
	{
		/// <summary>
		/// Source horizon; its samples, its properties and its seismic collection's lattice supply
		/// everything sent.
		/// </summary>
		private HorizonInterpretation3D hor3d;
		/// <summary>
		/// Domain conversion model handed to TTDepthConverter, so interpretation Z can be turned
		/// into time or depth.
		/// </summary>
		private DomainConversionModel dcModel;
		/// <summary>
		/// Limits the Z kinds sent: 1 blocks the time bit and 0 blocks the depth bit in Invoke's
		/// mask, and any other value allows both.
		/// </summary>
		private short dataFormat;
		private string horizName;

		/// <summary>
		/// Set by the time/depth constructor, and null when no name was given or no property
		/// matched; a null entry falls back to converting the interpretation's Z.
		/// </summary>
		private HorizonProperty3D timeProp = null;
		private HorizonProperty3D depthProp = null;
		/// <summary>
		/// When set, this property replaces the time/depth path entirely and its values fill both Z
		/// slots.
		/// </summary>
		private HorizonProperty3D customProp = null;

		private Hzaz3dCommand(HorizonInterpretation3D hor3d, string horizName, DomainConversionModel dcModel, short dataFormat)
		{
			this.hor3d = hor3d;
			this.horizName = horizName;
			this.dcModel = dcModel;
			this.dataFormat = dataFormat;
		}

		public Hzaz3dCommand(HorizonInterpretation3D hor3d, string horizName, DomainConversionModel dcModel, short dataFormat,
                             string timeAttrib, string depthAttrib)
			: this(hor3d, horizName, dcModel, dataFormat)
		{
			// A null name skips the lookup; a name that matches nothing also leaves the field
			// null.
			timeProp = (timeAttrib == null) ? null : FindDomainProperty(Domain.ELEVATION_TIME, timeAttrib);
			depthProp = (depthAttrib == null) ? null : FindDomainProperty(Domain.ELEVATION_DEPTH, depthAttrib);
		}

		public Hzaz3dCommand(HorizonInterpretation3D hor3d, string horizName, DomainConversionModel dcModel, short dataFormat,
                             HorizonProperty3D customProp)
			: this(hor3d, horizName, dcModel, dataFormat)
		{
			// With a custom property, Invoke forces the data mask to 3 and ignores dataFormat.
			this.customProp = customProp;
		}

		public override void Invoke(DataReader reader, DataWriter writer, BL.UCProgress progress)
		{
			string ack = "OK";

			HorizonInterpretation hint = hor3d.HorizonInterpretation;

			BL.TTXYConverter xyCvtr = new BL.TTXYConverter(0);
            BL.TTDepthConverter depthCvtr = new BL.TTDepthConverter(hor3d.HorizonInterpretation.Domain, dcModel);

			// Bit 1 means a time value is sent and bit 2 means a depth value is sent. Example:
			// dataFormat 0 with a convertible domain and no depth property gives dmask 1, because
			// the depth test needs dataFormat != 0.
			short dmask = 0;

			if (customProp == null)
			{
				if (dataFormat != 1 && (depthCvtr.CanConvertToTime(hor3d.HorizonInterpretation.Domain) || timeProp != null))
					dmask |= 1; // z/twt -> time

				if (dataFormat != 0 && (depthCvtr.CanConvertToDepth(hor3d.HorizonInterpretation.Domain) || depthProp != null))
					dmask |= 2; // z/twt -> depth
			}
			else
			{
				// Both bits are set because the helper writes the same values into the time and
				// depth slots.
				dmask = 3;
			}

			if (dmask == 0)
				throw new ServerException("ERR-W: no valid data type to export for target Z domain");

			// The count sizes every array later on, so the helpers must enumerate the same
			// sequence and yield the same number of items.
			int sampCount = 0;
			if (customProp != null)
			{
				foreach (HorizonProperty3DSample samp in customProp.AllSamples)
					sampCount++;
			}
			else
			{
				foreach (HorizonInterpretation3DSample samp in hor3d.Samples)
					sampCount++;
			}

			if (sampCount == 0)
				throw new ServerException("ERR-W: no data to export");

			// The writes below make up the request layout, and the receiver reads them in exactly
			// this order.
			BL.Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();

			BL.Diag.Msg(1, "SEND: HZAZ3D request\n");
			writer.Write("HZAZ3D");

            string guid = BL.DroidMapper.Instance.GetGuid(hor3d, true);
            BL.Diag.Msg(1, "SEND: Hzaz Guid {0}\n", guid);
            writer.Write(guid);

			string name = horizName + "+" + hor3d.SeismicCollection.Name;
            BL.Diag.Msg(1, "SEND: Hzaz Name {0}\n", name);
            writer.Write(name);

            guid = BL.DroidMapper.Instance.GetGuid(hint, true);
            BL.Diag.Msg(1, "SEND: Horizon Guid {0}\n", guid);
            writer.Write(guid);

			BL.Diag.Msg(1, "SEND: Horizon Name {0}\n", horizName);
            writer.Write(horizName);

			BL.Diag.Msg(1, "SEND: Hadf Guid {0}\n", "");
			writer.Write("");

			// The datum name slot carries the custom property's name, or an empty string on the
			// time/depth path.
			string datumName = (customProp != null) ? customProp.Name : "";
			BL.Diag.Msg(1, "SEND: Hadf Name {0}\n", datumName);
			writer.Write(datumName);

			BL.Diag.Msg(1, "SEND: Data mask {0}\n", dmask);
			writer.Write(dmask);

			guid = BL.DroidMapper.Instance.GetGuid(hor3d.SeismicCollection, true);
			BL.Diag.Msg(1, "SEND: Survey guid {0}\n", (guid != null) ? guid : "");
			writer.Write((guid != null) ? guid : "");

			BL.Diag.Msg(1, "SEND: Survey guid {0}\n", (hor3d.SeismicCollection != null) ? hor3d.SeismicCollection.Name : "");
            writer.Write((hor3d.SeismicCollection != null) ? hor3d.SeismicCollection.Name : "");

			// Send corner points here
			LatticeInfo lattInfo = hor3d.SeismicCollection.SpatialLattice.OriginalLattice;

            // Each output slot i reads lattice corner idmap[i], so the corners go out in the order
            // of the dbg labels; for example slot 1 (I0Jn) reads corner 3.
            int[] idmap = new int[] { 0, 3, 1, 2 };

            string[] dbg = new string[] { "I0J0", "I0Jn", "InJ0", "InJn" };

            // X and Y are interleaved: corner i fills elements 2i and 2i+1 after the XY
            // conversion.
            double[] corners = new double[8];
			for (int i = 0; i < 4; i++)
			{
				Point2 pt = lattInfo.Corners.World(idmap[i]);
                pt = xyCvtr.Convert(pt);
				corners[i * 2] = pt.X;
				corners[i * 2 + 1] = pt.Y;

				Diag.Msg(1, "Corner {0}: {1},{2}\n", dbg[i], pt.X, pt.Y);
			}

			BL.Diag.Msg(1, "SEND: corner points\n");
			writer.Write(corners);

			// Send spacing here
            float spc = (xyCvtr.XConverter != null) ? 
                    (float) xyCvtr.XConverter.Convert(lattInfo.Single.SpacingI) : (float) lattInfo.Single.SpacingI;
			BL.Diag.Msg(1, "SEND: Row spacing {0}\n", spc);
			writer.Write(spc);

			spc = (xyCvtr.YConverter != null) ? 
                    (float) xyCvtr.YConverter.Convert(lattInfo.Single.SpacingJ) : (float) lattInfo.Single.SpacingJ;
			BL.Diag.Msg(1, "SEND: Col spacing {0}\n", spc);
			writer.Write(spc);

			writer.Flush();

            // With no reader, ack stays "OK" and the sample data is sent without waiting for a
            // reply.
            if (reader != null)
			{
				BL.Diag.Msg(1, "REC: ack\n");
				ack = reader.ReadString();
				BL.Diag.Msg(1, "REC: got {0}\n", ack);

				checkAndThrow(ack);
			}

			if (ack == "OK")
			{
				try
				{
					// Three outer steps: values gathered, floats packed, and data sent.
					progress.PushLevel(null, 3);

					Index2[] sampIndices;
					float[] timeVals, depthVals;
					if (customProp != null)
					{
						sampIndices = GetCustomAttribValues(customProp, sampCount,
															out timeVals, out depthVals);
					}
					else
					{
						sampIndices = GetTimeDepthAttribValues(timeProp, depthProp, dmask, sampCount,
															   out timeVals, out depthVals);
					}

					if (progress.IsAborted) throw new UserAbortException();

					progress.Increment(1);

					// Maps lattice indices to line ids. Example: I=10, RowIdStep 2 and FirstRowId
					// 100 give row id 120.
					BL.TTSeismicCube seisCube = new BL.TTSeismicCube(hor3d.SeismicCollection);

					// Each sample takes four consecutive floats: row id, column id, depth, time.
					float[] fdata = new float[sampCount * 4];
					int validCount = 0;

					try
					{
						// The inner progress level is sized from the float count; the loop below
						// increments it once every 10000 samples.
						progress.PushLevel(null, fdata.Length / 10000 + 1);

						// validCount indexes both fdata and the value arrays, which the helpers
						// fill in the same order as sampIndices.
						foreach (Index2 idx in sampIndices)
						{
							fdata[validCount * 4] = (float)(idx.I * seisCube.RowIdStep) + (float)seisCube.FirstRowId;
							fdata[validCount * 4 + 1] = (float)(idx.J * seisCube.ColIdStep) + (float)seisCube.FirstColId;

							fdata[validCount * 4 + 2] = depthVals[validCount];
							fdata[validCount * 4 + 3] = timeVals[validCount];

							validCount++;

							if ((validCount % 10000) == 0)
							{
								if (progress.IsAborted) throw new UserAbortException();
								progress.Increment(1);
							}
						}

						// A count mismatch resets validCount to 0, so a zero count is sent and no
						// point array follows.
						if (validCount != sampCount)
						{
							BL.Diag.Msg(0, "ERR-W: obtained an unexpected number of points ({0}/{1})\n", validCount, sampCount);
							validCount = 0;
						}
					}
					finally
					{
						progress.PopLevel();
					}

					progress.Increment(1);

					if (progress.IsAborted)
						throw new UserAbortException();

					BL.Diag.Msg(1, "SEND: Num floats {0}\n", validCount);
					// The count is in floats, not points: 1000 samples are announced as 4000.
					writer.Write(validCount*4);

					if (validCount > 0)
					{
						BL.Diag.Msg(1, "SEND: {0} floats\n", validCount);
						// The whole fdata array is written; it holds exactly validCount*4 floats
						// because validCount equals sampCount here.
						writer.Write(fdata);
					}

					writer.Flush();

					progress.Increment(1);

					if (progress.IsAborted) throw new UserAbortException();

					if (reader != null)
					{
						BL.Diag.Msg(1, "REC: ack\n");
						ack = reader.ReadString();
						BL.Diag.Msg(1, "REC: got {0}\n", ack);

						checkAndThrow(ack);
					}
				}
				finally
				{
					// Pops the level pushed at the start of the try block, even when an abort or a
					// server error is thrown.
					progress.PopLevel();
				}
			}
		}

		/// <summary>
		/// Get a z value for each sample in a horizon interpretation, converting properly to
		/// get the sought after twt and depth values.
		/// </summary>
		/// <param name="timeProp">Supplied by user, could be null</param>
		/// <param name="depthProp">Supplied by user, could be null</param>
		/// <param name="sampCount">Number of samples in the horizon interpretation</param>
		private Index2[] GetTimeDepthAttribValues(HorizonProperty3D timeProp, HorizonProperty3D depthProp,
                                                    short dataMask, int sampCount,
                                                    out float[] timeVals, out float[] depthVals)
		{
            // Converts the interpretation's own Z into time or depth through the model; the two Z
            // converters below only rescale property values that are already in their domain.
            BL.TTDepthConverter tdConv = new BL.TTDepthConverter(hor3d.HorizonInterpretation.Domain, dcModel);
            BL.TTZConverter zConvDepth = new BL.TTZConverter(Domain.ELEVATION_DEPTH, 0);
			BL.TTZConverter zConvTime = new BL.TTZConverter(Domain.ELEVATION_TIME, 0);

			Point3[] interpXYZ = new Point3[sampCount];
			// Property arrays exist only when the property was found and its mask bit is set;
			// otherwise that Z kind comes from tdConv or is left out.
			Point3[] dpthXYZ = ((depthProp != null) && ((dataMask & 2) != 0)) ? new Point3[sampCount] : null;
			Point3[] tmeXYZ = ((timeProp != null) && ((dataMask & 1) != 0)) ? new Point3[sampCount] : null;
            Index2[] idxArr = new Index2[sampCount];
            
            int sampPtr = 0;

			// Writes at sampPtr, so this enumeration must yield no more items than the sampCount
			// counted in Invoke.
			foreach (HorizonInterpretation3DSample samp in hor3d.Samples)
			{
                idxArr[sampPtr] = new Index2(samp.I, samp.J);
				// XY comes from the lattice position of the sample's I/J, so all three point
				// arrays share the same coordinates.
				Point2 pt2 = hor3d.PositionAtIndex(new IndexDouble2(samp.I, samp.J));
				interpXYZ[sampPtr] = new Point3(pt2.X, pt2.Y, samp.Value);

				if (tmeXYZ != null)
					tmeXYZ[sampPtr] = new Point3(pt2.X, pt2.Y, timeProp[samp.I, samp.J]);
				if (dpthXYZ != null)
					dpthXYZ[sampPtr] = new Point3(pt2.X, pt2.Y, depthProp[samp.I, samp.J]);

				sampPtr++;
			}

			// Convert depth and time values here.
			if (dpthXYZ == null && ((dataMask & 2) != 0))
				dpthXYZ = tdConv.ConvertToDepth(interpXYZ);
			else if (dpthXYZ != null)
				dpthXYZ = zConvDepth.Convert(dpthXYZ);

			// Depth comes from conversion of the interpretation Z when no property was given and
			// bit 2 is set, and from the rescaled property otherwise. When bit 2 is clear, every
			// depth is NaN.
			depthVals = (dpthXYZ != null) ? GetZValues(dpthXYZ) :
										System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Repeat<float>(float.NaN, sampCount));

			// Time follows the same rules as depth, using bit 1, tdConv.ConvertToTime and
			// zConvTime.
			if (tmeXYZ == null && ((dataMask & 1) != 0))
				tmeXYZ = tdConv.ConvertToTime(interpXYZ);
			else if (tmeXYZ != null)
				tmeXYZ = zConvTime.Convert(tmeXYZ);

			timeVals = (tmeXYZ != null) ? GetZValues(tmeXYZ) :
										System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Repeat<float>(float.NaN, sampCount));

			return idxArr;
		}

        /// <summary>
        /// The property's template picks the converter: the depth template or the time template
        /// gets a Z converter, and any other template gets a unit converter for its measurement.
        /// Both out parameters return the same array.
        /// </summary>
        private Index2[] GetCustomAttribValues(HorizonProperty3D customProp, int sampCount,
                                                    out float[] timeVals, out float[] depthVals)
        {
            BL.TTZConverter convZ = null;
            Slb.Ocean.Units.IUnitConverter convG = null;

            if (customProp.Template.Equals(Domain.ELEVATION_DEPTH.Template))
                convZ = new BL.TTZConverter(Domain.ELEVATION_DEPTH, 0);
            else if (customProp.Template.Equals(Domain.ELEVATION_TIME.Template))
                convZ = new BL.TTZConverter(Domain.ELEVATION_TIME, 0);
            else
                convG = BL.TTUnits.GetConverter(customProp.Template.UnitMeasurement, 0);

            float[] vals = new float[sampCount];
            Index2[] idxArr = new Index2[sampCount];

            int sampPtr = 0;

            // Indices and values are read in AllSamples order, which Invoke also used to count
            // sampCount.
            foreach (HorizonProperty3DSample samp in customProp.AllSamples)
            {
                idxArr[sampPtr] = new Index2(samp.I, samp.J);
                vals[sampPtr] = (float)customProp[samp.I, samp.J];
                sampPtr++;
            }

            if (convZ != null)
                vals = convZ.Convert(vals);
            else if (convG != null)
				vals = convG.Convert(vals);

            // Both outputs reference one array, so each packed sample carries the same value in
            // its depth and time slots.
            timeVals = vals;
            depthVals = vals;

            return idxArr;
        }
	
		/// <summary>
		/// Copies each point's Z, narrowed from double to float, keeping the order of the input.
		/// </summary>
		private float[] GetZValues(Point3[] pts)
		{
			float[] res = new float[pts.Length];
			for (int i = 0; i < pts.Length; i++)
				res[i] = (float) pts[i].Z;

			return res;
		}

		/// <summary>
		/// Recurses depth-first and appends each cube after all of its descendants.
		/// </summary>
		private void GetCubesForSeismicCube(SeismicCube cube, List<SeismicCube> cubes)
		{
			foreach (SeismicCube child in cube.SeismicCubes)
				GetCubesForSeismicCube(child, cubes);

			cubes.Add(cube);
		}

		/// <summary>
		/// Returns the first property whose template equals the domain's template and whose name
		/// equals the given name exactly, or null when none matches.
		/// </summary>
		private HorizonProperty3D FindDomainProperty(Domain domain, string name)
		{
			HorizonProperty3D res = null;

			foreach (HorizonProperty3D hprop in hor3d.HorizonProperty3Ds)
			{
				if (hprop.Template.Equals(domain.Template) && hprop.Name.Equals(name))
				{
					res = hprop;
					break;
				}
			}

			Diag.Msg(1, "Got property {0} for name {1}\n", (res != null) ? res.Name : "<null>", name);

			return res;
		}

	}
}
