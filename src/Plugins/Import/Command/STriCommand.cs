using System;
using System.Drawing;
using System.Collections.Generic;
using System.Threading;

using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.UI.Controls;
using Slb.Ocean.Petrel.Seismic;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Shapes;

using TT.Protocol;
using TT.CDO;
using TT.Util;

namespace TT.Plugins.Import.Command
{
	/// <summary>
	/// The STriCommand will, given appropriate data, create/update a trimesh droid
	/// in Petrel that represents a trimesh on the host. The trimesh could be/have:
	/// extents, fault surface, horizon surface or image, pillars, and streamlines.
	/// </summary>
	public class STriCommand : TriCommand
	{
		private string category;
		private Color hostColor;
		private string hostListGuid;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public STriCommand(short importMode, int clientProtoVer, string category, Color hostColor, string hostListGuid)
			: base(importMode, clientProtoVer)
		{
			this.category = category;
			this.hostColor = hostColor;
			this.hostListGuid = hostListGuid;
		}

		/// <summary>
		/// Handle the reading/writing of and process data for a Trimesh droid.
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
			string hostName = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", hostName);
			Diag.Msg(1, "REC: Host type\n");
			short hostType = reader.ReadShort();
			Diag.Msg(1, "REC: got {0}\n", hostType);
			// -1 means no surface type was sent (protocol below 18), so the guid is not suffixed.
			short surfType = -1;
			if(clientProtoVer >= 18) {
				Diag.Msg(1, "REC: Surface type\n");
				surfType = reader.ReadShort();
				Diag.Msg(1, "REC: got {0}\n", surfType);
				// These surface types replace the host name with a fixed label.
				if(surfType == 51) hostName = "Deformation surface";
				else if(surfType == 52) hostName = "Pre-deformation surface";
				else if(surfType == 49) hostName = "Surface";
			}
			
			// Make unique guid for TSurf since sigEventSurfaceInterpretationDeformabilityTypeChanged not defined for HSD
			string typeGuid = guid;
			// Adding the surface type to the guid keeps one trimesh per surface type for the same
			// host object. Example: guid "g" with type 51 maps as "g:51".
			if(surfType == 51 || surfType == 52 || surfType == 49 || surfType == 55)
				typeGuid = typeGuid + ":" + surfType;
			
			string listGuid;
			Color color;
			string listName;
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
			
			string scenarioName = "";
			// The scenario name arrives only from protocol 16 on and comes right before the data
			// mask.
			if(clientProtoVer >= 16) {

				Diag.Msg(1, "REC: Scenario name\n");
				scenarioName = reader.ReadString();
				Diag.Msg(1, "REC: got {0}\n", scenarioName);
			}
			
			Diag.Msg(1, "REC: Data mask\n");
			short dataMask = reader.ReadShort();
			Diag.Msg(1, "REC: got {0}\n", dataMask);
			Domain domain = (dataMask & 2) != 0 ? Domain.ELEVATION_DEPTH : Domain.ELEVATION_TIME;
			
			// Get the host collection
			object hostFolder = null;
			// The federated category looks for the host under an existing object mapped from the
			// host guid, not the list guid.
			if(category.Equals(CAT_FED)) {
				
				// If the cat by of a ed-run then we look for the host
				// under the ed-run
				hostFolder = DroidMapper.Instance.GetFirstDomainObject(guid, typeof(EdRunDomainObject));
				if(hostFolder == null)
					result = "ERR-W: Specified host object does not exist";
			}
			else {

				// A scenario takes priority over the list guid, and adds the scenario to the name
				// used for lookup and creation.
				if(scenarioName != "") {
					
					hostName += ": " + scenarioName;
					hostFolder = DomUtils.GetCreateScenarioCollection(scenarioName);
					if(hostFolder == null)
						result = "ERR-W: Unable to create scenario list";
				}
				else if(listGuid != "") {
					
					hostFolder = DroidMapper.Instance.GetFirstDomainObject(listGuid, typeof(Collection));
					if(hostFolder == null)
						result = "ERR-W: Specified list does not exist";
				}
				else {
					
					string listType;
					switch(hostType) {
						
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
					hostFolder = DomUtils.GetCreateAllList(listType) as Collection;
					if(hostFolder == null)
						result = "ERR-W: Failed to find or create list";
				}
			}
			
			// Try to find a droid in the mapper with a Guid of the host object
			TrimeshDomainObject trim = null;
			if(result == "OK" && hostFolder != null) {
				
				// Scenario trimeshes are matched by name within the scenario folder. All others
				// are matched through the mapper by the type-qualified guid.
				trim = scenarioName != "" ?
					TrimeshDomainObject.FindTrimeshByName(hostFolder, hostName) :
					DroidMapper.Instance.GetFirstDomainObject(typeGuid, typeof(TrimeshDomainObject), CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager)) as TrimeshDomainObject;
				using(ITransaction tr = DataManager.NewTransaction()) {
					
					try {
						
						// Create the dummy petrel droid wrapper
						if(trim == null) {
							
							Diag.Msg(0, "Creating new trimesh {0}\n", hostName);
							// Only Collection folders are locked; other folder kinds are passed on
							// unlocked.
							if(hostFolder is Collection)
								tr.Lock((Collection)hostFolder);
							trim = TrimeshDomainObject.CreateTrimesh(hostFolder, typeGuid, hostName, color, domain);
							// Scenario trimeshes are not added to the mapper, since they are found
							// again by name.
							if(scenarioName == "")
								DroidMapper.Instance.AddDroid(typeGuid, trim);
						}
						else if(importMode == 0) {
							
							Diag.Msg(0, "Updating existing trimesh {0}\n", hostName);
							trim.Name = hostName;
							trim.Color = color;
						}
						else
							result = "Skipping existing trimesh " + hostName;
					}
					finally {
						
						tr.Commit();
					}
				}
			}
			
			if(result != "OK")
				Diag.Msg(0, "{0}\n", result);
			if(writer != null) {
				
				Diag.Msg(1, "SEND: ack {0}\n", result);
				writer.Write(result);
				writer.Flush();
			}
			
			// Check trim not null before proceeding
			if(result == "OK") {
				
				// Vertices
				Diag.Msg(1, "REC: Num meshes\n");
				int numMeshes = reader.ReadInt();
				Diag.Msg(1, "REC: got {0}\n", numMeshes);
				XYZRange range = new XYZRange();
				// The reads must run in protocol order: vertices, normals, triangles, then from
				// protocol 14 STs and outline.
				Point3[] xyz = ReadVertices(reader, domain, ref range);
				// Normals from the stream are read only to advance past them; fresh normals are
				// generated below.
				ReadNormals(reader);
				IndexedTriangle[] tris = ReadTriangles(reader);
				ST[] sts = clientProtoVer >= 14 ? ReadSTs(reader) : new ST[0];
				Point3[] outline = clientProtoVer >= 14 ? ReadOutline(reader, domain) : new Point3[0];
				// An empty vertex or triangle array makes the second ack an error, and the stored
				// trimesh is left unchanged.
				if(xyz.Length != 0 && tris.Length != 0) {
					
					Direction3[] normals = GenerateNormals(tris, xyz);
					
					Diag.Msg(0, "Imported {0} vertices ({1} triangles) for trimesh {2}\n", xyz.Length, tris.Length, hostName);
					if (trim != null) {
						trim.Points = xyz;
						trim.Normals = normals;
						trim.Outline = outline;
						trim.Triangles = tris;
						trim.STs = sts;
						trim.Range = range;
						// Called after every property is set so viewers refresh once with the
						// complete mesh.
						trim.OnChanged();
					}
				}
				else
					result = "ERR-W: Trimesh has zero points/triangles";
				if(result != "OK")
					Diag.Msg(0, "{0}\n", result);
				if(writer != null) {
					
					Diag.Msg(1, "SEND: ack {0}\n", result);
					writer.Write(result);
					writer.Flush();
				}
			}
		}
		
		/// <summary>
		/// Returns null when the collection has no meshes or the guid has no mapped droid.
		/// </summary>
		private TriangleMesh FindTriangleMesh(Collection coll, string guid)
		{
			TriangleMesh tm = null;
			
			List<TriangleMesh> tms = new List<TriangleMesh>(coll.GetTriangleMeshes());
			if(tms.Count > 0) {
				
				// Get the data source from the droid of the first droid -
				// assume all trimeshes of interest to this function will have
				// the same datasource
				IDataSource datasource = DataManager.GetSource(tms[0].Droid.Source);
				
				// Find the droid matching the guid
				string droidStr = DroidMapper.Instance.GetFirstDroid(guid, typeof(TriangleMesh), datasource);
				
				// If droid found search for matching trimesh
				if(droidStr != null) {
					
					foreach(TriangleMesh tm0 in coll.GetTriangleMeshes()) {
						
						// Droids are compared as strings, since the mapper returns the droid in
						// text form.
						if(tm0.Droid.ToString().Equals(droidStr)) {
							
							tm = tm0;
							break;
						}
					}
				}
			}
			
			return tm;
		}
	}
}
