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

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command
{
	/// <summary>
	/// The SrvyCommand will, given appropriate data, create/update a seismic
	/// collection in Petrel that represents a survey on the host.
	/// </summary>
	public class SrvyCommand : Command
	{
		/// <summary>
		/// Survey type is read from the stream but only these constants are declared for it.
		/// </summary>
		private const short SRVY_TYPE_2D = 2;
		private const short SRVY_TYPE_3D = 3;
		private SeismicCollection coll;
		private int clientProtoVer;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public SrvyCommand(short importMode, int clientProtoVer)
			: base(importMode)
		{
			this.clientProtoVer = clientProtoVer;
		}

		/// <summary>
		/// Handle the reading/writing of and process data for a Surveys droid.
		/// </summary>
		/// <param name="reader">DataReader to read data from.</param>
		/// <param name="writer">DataWriter to write acknowledgements to (null for no write).</param>
		/// <param name="progress">UCProgress to update with progress during command handling (null for no update).</param>
		public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
		{
			// By default we acknowledge OK
			string result = "OK";
			
			Diag.Msg(1, "REC: Survey guid\n");
			string guid = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", guid);
			Diag.Msg(1, "REC: Survey name\n");
			string name = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", name);
			Diag.Msg(1, "REC: Survey type\n");
			short surveyType = reader.ReadShort();
			Diag.Msg(1, "REC: got {0}\n", surveyType);
			Diag.Msg(1, "REC: Survey colour\n");
			Color color = reader.ReadColor();
			Diag.Msg(1, "REC: got {0}\n", color.ToString());
			
			string listGuid = "";
			string listName = "";
			// List guid and name were added in protocol 13; older clients get the default survey
			// list.
			if(clientProtoVer >= 13) {

				Diag.Msg(1, "REC: List guid\n");
				listGuid = reader.ReadString();
				Diag.Msg(1, "REC: got {0}\n", listGuid);
				Diag.Msg(1, "REC: List name\n");
				listName = reader.ReadString();
				Diag.Msg(1, "REC: got {0}\n", listName);
			}
			
			// Get the collection
			coll = (SeismicCollection)DroidMapper.Instance.GetFirstDomainObject(guid, typeof(SeismicCollection));
			Diag.Msg(1, "Got collection {0} for guid {1}\n", coll, guid);
			
			SurveyCollection list = null;
			// A list is only needed when creating, so an existing survey skips the lookup and its
			// errors.
			if(coll == null) {
				
				if(listGuid != "") {
					
					list = DroidMapper.Instance.GetFirstDomainObject(listGuid, typeof(SurveyCollection)) as SurveyCollection;
					if(list == null)
						result = "ERR-W: Specified list does not exist";
				}
				else {

					list = DomUtils.GetCreateAllList(DomUtils.ALL_SRVY_LIST) as SurveyCollection;
					if(list == null)
						result = "ERR-W: Failed to find or create survey list";
				}
			}
			
			// Get the seismic collection
			if(result == "OK") {
				
				// With import mode 2, an existing survey is left as it is, but the ack is still
				// "OK".
				if(coll == null || importMode != 2) {
					
					using(ITransaction tr = DataManager.NewTransaction()) {
					
						try {
							
							// Create or update the named survey
							if(coll == null && list != null) {
								
								Diag.Msg(0, "Creating new survey {0}\n", name);
								
								tr.Lock(list);
								
								coll = list.CreateSeismicCollection(name);
								DomUtils.SetDomainObjectColor(coll, color);
								// SetDroid is used here, while the other commands use AddDroid.
								DroidMapper.Instance.SetDroid(guid, coll);
							}
							else if(importMode == 0) {
								
								Diag.Msg(0, "Updating existing survey {0}\n", name);
								tr.Lock(coll);
								coll.Name = name;
								DomUtils.SetDomainObjectColor(coll, color);
							}
						}
						catch(TransactionLockException) {
							result = "Failed to lock survey for create/update";
						}
						finally {
							
							tr.Commit();
						}
					}
				}
				else
					Diag.Msg(0, "Skipping existing survey {0} meta data\n", name);
			}
	
			// Return ack
			if(result != "OK")
				Diag.Msg(0, "{0}\n", result);
			if(writer != null) {
				
				Diag.Msg(1, "SEND: ack {0}\n", result);
				writer.Write(result);
				writer.Flush();
			}
		}

		/// <summary>
		/// The survey created or found by the last Handle call. It is null before Handle and when
		/// the list lookup failed.
		/// </summary>
		public SeismicCollection SeismicCollection {
			
			get { return coll; }
		}
	}
}
