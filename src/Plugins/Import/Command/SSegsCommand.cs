using System;
using System.Drawing;
using System.Collections.Generic;
using System.Threading;

using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.UI.Controls;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Shapes;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command
{
	/// <summary>
	/// The SSegsCommand will, given appropriate data, create/update a polyline
	/// set in Petrel that represents lines or polygons on the host.
	/// </summary>
	public class SSegsCommand : Command
	{
		/// <summary>
		/// Types 2 and 4 build closed polylines, types 1 and 3 open ones.
		/// </summary>
		public const short TYPE_LINE = 1;
		public const short TYPE_POLY = 2;
		public const short TYPE_LINESET = 3;
		public const short TYPE_POLYSET = 4;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public SSegsCommand(short importMode)
			: base(importMode)
		{
		}

		/// <summary>
		/// Handle the reading/writing of and process data for a Segments droid.
		/// </summary>
		/// <param name="reader">DataReader to read data from.</param>
		/// <param name="writer">DataWriter to write acknowledgements to (null for no write).</param>
		/// <param name="progress">UCProgress to update with progress during command handling (null for no update).</param>
		public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
		{
			// By default we acknowledge OK
			string result = "OK";
			
			Diag.Msg(1, "REC: Shape guid\n");
			string guid = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", guid);
			Diag.Msg(1, "REC: Shape name\n");
			string name = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", name);
			Diag.Msg(1, "REC: Shape type\n");
			short shapeType = reader.ReadShort();
			Diag.Msg(1, "REC: got {0}\n", shapeType);
			Diag.Msg(1, "REC: Colour\n");
			Color color = reader.ReadColor();
			Diag.Msg(1, "REC: got {0}\n", color.ToString());
			Diag.Msg(1, "REC: List guid\n");
			// Unlike points and trimeshes, colour and list fields are always read here, with no
			// protocol version check.
			string listGuid = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", listGuid);
			Diag.Msg(1, "REC: List name\n");
			string listName = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", listName);
			Diag.Msg(1, "REC: Data mask\n");
			short dataMask = reader.ReadShort();
			Diag.Msg(1, "REC: got {0}\n", dataMask);
			
			// Get the host collection
			Collection list = null;
			if(listGuid != "") {
				
				list = DroidMapper.Instance.GetFirstDomainObject(listGuid, typeof(Collection)) as Collection;
				if(list == null)
					result = "ERR-W: Specified list does not exist";
			}
			else {
				
				// With no list guid, every polyline set goes to the general shape list, whatever
				// its type.
				list = DomUtils.GetCreateAllList(DomUtils.ALL_SHAPE_LIST) as Collection;
				if(list == null)
					result = "ERR-W: Failed to find or create list";
			}
			
			// Try to find a droid in the mapper with a Guid of the host object
			PolylineSet pset = (PolylineSet)DroidMapper.Instance.GetFirstDomainObject(guid, typeof(PolylineSet));

			// Get the polylineset
			if(result == "OK") {
				
				using(ITransaction tr = DataManager.NewTransaction()) {
					
					try {
				
						// Create or update the named polylineset
						if(pset == null) {
							
							Diag.Msg(0, "Creating new polylineset {0}\n", name);
							tr.Lock(list);
							pset = list.CreatePolylineSet(name);
							// Bit 2 of the data mask picks depth over time, and only on creation.
							// Later imports keep the domain that was stored first.
							pset.Domain = (dataMask & 2) != 0 ? Domain.ELEVATION_DEPTH : Domain.ELEVATION_TIME;
							DomUtils.SetDomainObjectColor(pset, color);
							DroidMapper.Instance.AddDroid(guid, pset);
						}
						else if(importMode != 2) {
							
							Diag.Msg(0, "Updating existing polylineset {0}\n", name);
							tr.Lock(pset);
							pset.Name = name;
							DomUtils.SetDomainObjectColor(pset, color);
						}
						else
							result = "Skipping existing polylineset " + name;
					}
					finally {
						
						tr.Commit();
					}
				}
			}
			
			if(result != "OK")
				Diag.Msg(0, "{0}\n", result);
			// This ack controls whether the client streams the polylines that follow.
			if(writer != null) {
				
				Diag.Msg(1, "SEND: ack {0}\n", result);
				writer.Write(result);
				writer.Flush();
			}
			
			if(result == "OK") {
				
				// Read the polylines
				Domain domain = pset.Domain;
				
				Diag.Msg(1, "REC: Num polylines\n");
				int numPolys = reader.ReadInt();
				Diag.Msg(1, "REC: got {0}\n", numPolys);
				Diag.Msg(0, "Importing {0} polylines for polylineset {1}\n", numPolys, name);
				
				// Read polylines
				List<Polyline3> polys = new List<Polyline3>();
				// Each polyline arrives as its own point count, then xy doubles, then td floats,
				// in that order.
				for(int i = 0 ; i < numPolys ; i++) {
					
					Diag.Msg(1, "REC: Num points\n");
					int numPoints = reader.ReadInt();
					Diag.Msg(1, "REC: got {0}\n", numPoints);
					Diag.Msg(1, "REC: XY doubles\n");
					double[] xy = reader.ReadDoubleArray();
					Diag.Msg(1, "REC: got {0} doubles\n", xy.Length);
					Diag.Msg(1, "REC: TD floats\n");
					float[] td = reader.ReadFloatArray();
					Diag.Msg(1, "REC: got {0} floats\n", td.Length);

					// Converters
					TTXYConverter xyConv = new TTXYConverter(1);
					TTZConverter zConv = new TTZConverter(domain, 1);

					// Convert points
					List<Point3> points = new List<Point3>();
					// Count is capped by both arrays at 2 values per point. Example: numPoints 5,
					// xy length 10, td length 6 gives 3 points.
					int count = Math.Min(numPoints, Math.Min(xy.Length / 2, td.Length / 2));
					for(int j = 0 ; j < count ; j++) {
						
						Point2 xyc = xyConv.Convert(new Point2(xy[j * 2], xy[j * 2 + 1]));
						// td pairs hold depth first, then time; the value taken follows the set's
						// domain.
						double zc = zConv.Convert(domain == Domain.ELEVATION_DEPTH ? td[j * 2] : td[j * 2 + 1]);

						points.Add(new Point3(xyc.X, xyc.Y, zc));
					}
					// Every polyline in one message shares the same closed flag.
					polys.Add(new Polyline3(points, shapeType == TYPE_POLY || shapeType == TYPE_POLYSET));
				}

				// Save the polyline
				if(pset != null) {
					using(ITransaction tr = DataManager.NewTransaction()) {
						
						try {
							
							tr.Lock(pset);
							// Assigning the list replaces all existing polylines in the set.
							pset.Polylines = polys;
						}
						finally {
							
							tr.Commit();
						}
					}
				}
				
				// Return result
				if(result != "OK")
					Diag.Msg(0, "{0}\n", result);
				if(writer != null) {
					
					Diag.Msg(1, "SEND: ack {0}\n", result);
					writer.Write(result);
					writer.Flush();
				}
			}
		}
	}
}
