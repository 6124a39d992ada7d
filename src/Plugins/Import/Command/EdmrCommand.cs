/*
 * Imports a model-run under a scenario in one request/reply round. It reads the scenario, host and
 * run identifiers plus a colour and a type. It then finds the scenario and the folder for that
 * type, creating the folder if needed. Inside a transaction it creates the run, renames it, or
 * leaves it alone, depending on whether the run exists and on the import mode. The outcome goes
 * back as "OK" or as an "ERR-W: " message.
 */
using System;
using System.Windows.Forms;
using Slb.Ocean.Core;
using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Petrel.DomainObject.GenericEnvironment;
using Slb.Ocean.Petrel.DomainObject.PillarGridding;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.Well;
using Slb.Ocean.Data;
using System.Drawing;

using TT.Util;
using TT.Protocol;
using TT.CDO;

namespace TT.Plugins.Import.Command {
    public class EdmrCommand : Command {
        public EdmrCommand(short importMode) : base(importMode) {
        }

        //REQ:
        //  Edsc guid         str
        //  Edsc name         str
        //  Host guid         str
        //  Host name         str
        //  Edmr guid         str
        //  Edmr name         str
        //  Edmr colour       clr.
        //  Edmr type         short.
        //REP:
        //  OK            str.
        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress) {
            string ack = "OK";

            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Edsc guid\n");
            string edscGuid = reader.ReadString();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", edscGuid);

            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Edsc name\n");
            string edscName = reader.ReadString();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", edscName);
            
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Host guid\n");
            string hostGuid = reader.ReadString();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", hostGuid);

            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Host name\n");
            string hostName = reader.ReadString();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", hostName);

            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Edmr guid\n");
            string edmrGuid = reader.ReadString();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", edmrGuid);

            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Edmr name\n");
            string edmrName = reader.ReadString();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", edmrName);

            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Edmr colour\n");
            // The colour is read with the reader's colour method and is applied only when the run
            // is created.
            Color edmrColour = reader.ReadColor();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", edmrColour.ToString());

            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Edmr type\n");
            short edmrType = reader.ReadShort();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", edmrType);

            // Both objects are looked up by guid through the shared mapping; a missing run is
            // created later, but a missing scenario is an error.
            EdRunDomainObject edmr = (EdRunDomainObject)DroidMapper.Instance.GetFirstDomainObject(edmrGuid, typeof(EdRunDomainObject), CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager));
            EdScenarioDomainObject edsc = (EdScenarioDomainObject)DroidMapper.Instance.GetFirstDomainObject(edscGuid, typeof(EdScenarioDomainObject), CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager));
            EdFolderDomainObject edmrFLD = null;
            if(edsc == null)
                ack = "ERR-W: Failed to find parent scenario";
            else {
                // The folder is keyed by the fixed value 50 and the run type. When the lookup
                // returns null a folder is created, and a second null fails the import.
                edmrFLD = edsc.GetFolder(50, edmrType);
                if(edmrFLD == null)
                    edmrFLD = EdFolderDomainObject.CreateEDFolder(edsc, 50, edmrType);
                if(edmrFLD == null)
                    ack = "ERR-W: Failed to create scenario type folder";
            }

            if(ack == "OK") {
                // The commit sits in finally, so it runs even after an exception has turned the
                // ack into an error.
                using(ITransaction tx = DataManager.NewTransaction()) {
                    try {
                        if(edmr == null) {
                            // The new run takes its name from the host name field, while the run
                            // name field is only logged; its guid is recorded so a later import
                            // finds it.
                            Diag.Msg(0, "Creating new FaultED model-run {0} for scenario {1}\n", hostName, edsc.Name);
                            edmr = EdRunDomainObject.CreateModelRun(edmrFLD, edmrGuid, hostName, edmrColour);
                            DroidMapper.Instance.SetDroid(edmrGuid, edmr);
                        }
                        else if(importMode == IMPORT_MODE_UPDATE_ALL) {
                            Diag.Msg(0, "Updating FaultED model-run {0} (scenario {1})\n", hostName, edsc.Name);
                            // Update mode only renames the run; the colour of an existing run is
                            // left as it was.
                            edmr.Name = hostName;
                        }
                        else {
                            Diag.Msg(0, "Skipping existing FaultED model-run {0} (scenario {1})\n", hostName, edsc.Name);
                        }
                    }
                    catch(Exception e) {
                        Diag.Msg(0, "{0}\n{1}\n", e.Message, e.StackTrace);
                        ack = "ERR-W: " + e.Message;
                    }
                    finally {
                        tx.Commit();
                    }
                }
            }

            // Errors are logged at the default level before the ack is sent.
            if(ack != "OK")
                Diag.Msg(0, "{0}\n", ack);

            if(writer != null) {
                Diag.Msg(Diag.MSG_CE_DEBUG, "SEND: ack {0}\n", ack);
                writer.Write(ack);
                writer.Flush();
            }
        }
    }
}
