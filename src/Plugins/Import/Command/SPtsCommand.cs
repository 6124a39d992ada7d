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
	/// The SPtsCommand will, given appropriate data, create/update a point set
	/// in Petrel that represents points on the host.
	/// </summary>
	public class SPtsCommand : Command
	{
		/// <summary>
		/// Fallbacks used only when the client protocol is older than 12 and the colour and list
		/// guid are not on the wire.
		/// </summary>
		private Color hostColor;
		private string hostListGuid;
		private int clientProtoVer;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public SPtsCommand(short importMode, int clientProtoVer, Color hostColor, string hostListGuid)
			: base(importMode)
		{
			this.clientProtoVer = clientProtoVer;
			this.hostColor = hostColor;
			this.hostListGuid = hostListGuid;
		}

		/// <summary>
		/// Handle the reading/writing of and process data for a Points droid.
		/// </summary>
		/// <param name="reader">DataReader to read data from.</param>
		/// <param name="writer">DataWriter to write acknowledgements to (null for no write).</param>
		/// <param name="progress">UCProgress to update with progress during command handling (null for no update).</param>
		public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
		{
			// By default we acknowledge OK
			string result = "OK";
			
			Diag.Msg(1, "REC: Host guid\n");
			string guid = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", guid);
			Diag.Msg(1, "REC: Host name\n");
			string name = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", name);
			Diag.Msg(1, "REC: Host type\n");
			short hostType = reader.ReadShort();
			Diag.Msg(1, "REC: got {0}\n", hostType);
			
			string listGuid;
			Color color;
			string listName;
			// Protocol 12 added colour, list guid and list name to the stream; reading them for
			// older clients would shift every later field.
			if(clientProtoVer >= 12) {
				
				Diag.Msg(1, "REC: Colour\n");
				color = reader.ReadColor();
				Diag.Msg(1, "REC: got {0}\n", color.ToString());
				Diag.Msg(1, "REC: List guid\n");
				listGuid = reader.ReadString();
				Diag.Msg(1, "REC: got {0}\n", listGuid);
				Diag.Msg(1, "REC: List name\n");
				listName = reader.ReadString();
				Diag.Msg(1, "REC: got {0}\n", listName);
			}
			else {
				
				listGuid = hostListGuid;
				color = hostColor;
				listName = "";
			}
			
			Diag.Msg(1, "REC: Data mask\n");
			short dataMask = reader.ReadShort();
			Diag.Msg(1, "REC: got {0}\n", dataMask);
			
			// Get the host collection
			Collection list = null;
			// An empty list guid means no folder was named, so a shared default list is found or
			// created from the host type.
			if(listGuid != "") {
				
				list = DroidMapper.Instance.GetFirstDomainObject(listGuid, typeof(Collection)) as Collection;
				if(list == null)
					result = "ERR-W: Specified list does not exist";
			}
			else {
				
				string listType;
				switch(hostType) {
					
					// Host types 13 and 18 go to their own default lists; every other type goes to
					// the general shape list.
					case 13:
						listType = DomUtils.ALL_HRZN_SHAPE_LIST;
						break;
					case 18:
						listType = DomUtils.ALL_FPLN_SHAPE_LIST;
						break;
					default:
						listType = DomUtils.ALL_SHAPE_LIST;
						break;
				}
				list = DomUtils.GetCreateAllList(listType) as Collection;
				if(list == null)
					result = "ERR-W: Failed to find or create list";
			}
			
			// Try to find a droid in the mapper with a Guid of the host object
			PointSet pset = (PointSet)DroidMapper.Instance.GetFirstDomainObject(guid, typeof(PointSet));

			// Get the pointset
			if(result == "OK") {
				
				using(ITransaction tr = DataManager.NewTransaction()) {
					
					try {
				
						// Create or update the named pointset
						if(pset == null) {
							
							Diag.Msg(0, "Creating new pointset {0}\n", name);
							tr.Lock(list);
							pset = list.CreatePointSet(name);
							// Bit 2 of the data mask selects depth; with it clear the new point
							// set is in time. This is fixed at creation and never changed on
							// update.
							pset.Domain = (dataMask & 2) != 0 ? Domain.ELEVATION_DEPTH : Domain.ELEVATION_TIME;
							DomUtils.SetDomainObjectColor(pset, color);
							DroidMapper.Instance.AddDroid(guid, pset);
						}
						else if(importMode != 2) {
							
							Diag.Msg(0, "Updating existing pointset {0}\n", name);
							tr.Lock(pset);
							pset.Name = name;
							DomUtils.SetDomainObjectColor(pset, color);
						}
						else
							result = "Skipping existing pointset " + name;
					}
					finally {
						
						// Commit runs in finally, so whatever was done before an exception is
						// still committed.
						tr.Commit();
					}
				}
			}
			
			if(result != "OK")
				Diag.Msg(0, "{0}\n", result);
			// The first ack tells the client whether to send point data. When it is not "OK" the
			// client sends none, so nothing more is read.
			if(writer != null) {
				
				Diag.Msg(1, "SEND: ack {0}\n", result);
				writer.Write(result);
				writer.Flush();
			}
			
			if(result == "OK") {
				
				// Read the points
				Domain domain = pset.Domain;
				
				Diag.Msg(1, "REC: Num points\n");
				int numPoints = reader.ReadInt();
				Diag.Msg(1, "REC: got {0}\n", numPoints);
				Diag.Msg(0, "Importing {0} points for pointset {1}\n", numPoints, name);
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
				// xy has 2 doubles per point and td 2 floats per point, so the shortest source
				// wins. Example: numPoints 10, 18 xy values, 20 td values gives 9 points.
				int count = Math.Min(numPoints, Math.Min(xy.Length / 2, td.Length / 2));
				for(int i = 0 ; i < count ; i++) {
					
					Point2 xyc = xyConv.Convert(new Point2(xy[i * 2], xy[i * 2 + 1]));
					// Each td pair holds depth first, then time; the value taken follows the point
					// set's domain.
					double zc = zConv.Convert(domain == Domain.ELEVATION_DEPTH ? td[i * 2] : td[i * 2 + 1]);
					points.Add(new Point3(xyc.X, xyc.Y, zc));
				}

				// Save the points
				if(pset != null) {
					using(ITransaction tr = DataManager.NewTransaction()) {
						
						try {
							
							tr.Lock(pset);
							// The whole point list is replaced, not merged.
							pset.Points = new Point3Set(points);
						}
						finally {
							
							tr.Commit();
						}
					}
				}
				
				// Return result
				if(result != "OK")
					Diag.Msg(0, "{0}\n", result);
				// The second ack confirms the point data was stored.
				if(writer != null) {
					
					Diag.Msg(1, "SEND: ack {0}\n", result);
					writer.Write(result);
					writer.Flush();
				}
			}
		}
	}
}
