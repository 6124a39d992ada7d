/*
 * Handles one import message for a FaultED element-run. It reads a fixed sequence of fields from
 * the stream: scenario guid and name, a second guid and name pair, run guid, name, colour and
 * element type. It then looks up the parent scenario and any existing run by guid through
 * DroidMapper, and makes sure the scenario has an EDPR folder. Inside a transaction it creates,
 * renames or skips the run. A single ack string is then written back: "OK" or an "ERR-W:" message.
 */
using System;
using System.Drawing;

using Slb.Ocean.Core;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command
{
    public class EdprCommand : TT.Plugins.Import.Command.Command
    {
        public EdprCommand(short importMode) : base(importMode)
        {
        }

        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
        {
            string ack = "OK";


            // Each Read call consumes the next value from the stream, so these reads must stay in
            // the sender's field order; reordering or dropping one shifts every later field.
            Diag.Msg(1, "REC: Edsc guid\n");
            string edscGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", edscGuid);
            Diag.Msg(1, "REC: Edsc name\n");
            string edscName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", edscName);

            Diag.Msg(1, "REC: Fpln guid\n");
            string fplnGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", fplnGuid);
            Diag.Msg(1, "REC: Fpln name\n");
            string fplnName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", fplnName);

            #region Edpr attributes
            Diag.Msg(1, "REC: Edpr guid\n");
            string edprGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", edprGuid);
            Diag.Msg(1, "REC: Edpr name\n");
            string edprName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", edprName);
            Diag.Msg(1, "REC: Edpr colour\n");
            System.Drawing.Color colour = reader.ReadColor();
            Diag.Msg(1, "REC: got {0}\n", colour.ToString());
            Diag.Msg(1, "REC: Edmr element type\n");
            short elementType = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", elementType);
            #endregion

            // Both lookups go by guid in the custom data source and give null when that guid was
            // never registered, so a null run means it is new.
            CDO.EdRunDomainObject edr = (CDO.EdRunDomainObject)DroidMapper.Instance.GetFirstDomainObject(edprGuid, typeof(CDO.EdRunDomainObject), CDO.CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager));
            TT.CDO.EdScenarioDomainObject scenario = (CDO.EdScenarioDomainObject)DroidMapper.Instance.GetFirstDomainObject(edscGuid, typeof(CDO.EdScenarioDomainObject), CDO.CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager));
            CDO.EdFolderDomainObject scenarioTypeFolder = null;

            if (scenario == null)
            {
                ack = "ERR-W: Failed to find parent scenario";
            }
            else
            {
                // The scenario's EDPR folder is fetched, or created when absent; a null result
                // from both leaves an error ack and stops any write below.
                scenarioTypeFolder = scenario.GetFolder(CDAType.EDPR, -1);

                if (scenarioTypeFolder == null)
                    scenarioTypeFolder = CDO.EdFolderDomainObject.CreateEDFolder(scenario, CDAType.EDPR, -1);

                if (scenarioTypeFolder == null)
                    ack = "ERR-W: Failed to create scenario type folder";
            }

            // When the scenario or folder step failed, nothing is changed in the project, but the
            // error ack is still logged and sent.
            if (ack == "OK")
            {

                using (ITransaction transaction = DataManager.NewTransaction())
                {
                    try
                    {
                        if (edr == null)
                        {
                            Diag.Msg(0, "Creating new FaultED element-run {0} for scenario {1}\n", fplnName, scenario.Name);
                            // The new run takes fplnName as its name and is placed in the
                            // scenario's EDPR folder.
                            edr = CDO.EdRunDomainObject.CreateModelRun(scenarioTypeFolder, edprGuid, fplnName, colour);
                            // Registering the guid lets a later import of the same run find it at
                            // the lookup above and take the update or skip path instead of
                            // creating a duplicate.
                            DroidMapper.Instance.SetDroid(edprGuid, edr);
                        }
                        else if (importMode == 0)
                        {
                            // With importMode 0 an existing run is renamed; any other mode leaves
                            // it untouched.
                            Diag.Msg(0, "Updating FaultED element-run {0} (scenario {1})\n", fplnName, scenario.Name);

                            edr.Name = fplnName;
                        }
                        else
                        {
                            Diag.Msg(0, "Skipping existing FaultED element-run {0} (scenario {1})\n", fplnName, scenario.Name);
                        }

                    }
                    catch (Exception e)
                    {
                        Diag.Msg(0, "{0}\n{1}\n", e.Message, e.StackTrace);
                        // An exception during create or update becomes an error ack rather than
                        // propagating, so the caller still receives a reply.
                        ack = "ERR-W: " + e.Message;
                    }
                    finally
                    {
                        // Commit runs in finally, so it happens whether or not the block above
                        // threw.
                        transaction.Commit();
                    }
                }
            }

            if (ack != "OK")
                Diag.Msg(0, "{0}\n", ack);

            // With no writer the result is only logged.
            if (writer != null)
            {

                Diag.Msg(1, "SEND: ack {0}\n", ack);
                writer.Write(ack);
                writer.Flush();
            }
        }
    }
}
