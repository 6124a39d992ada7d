/*
 * Handles one import message for a FaultED scenario. It reads the scenario's guid, name and
 * colour, then a parent list guid and name. After that come many modelling settings and a counted
 * set of list entries, all of which must be consumed in order to keep the stream aligned. It then
 * resolves the parent collection: a named list must already exist, while an empty guid falls back
 * to a shared list that is created on demand. Inside a transaction the scenario is created under
 * that parent, updated, or skipped depending on importMode. The outcome is sent back as an ack
 * string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Slb.Ocean.Core;
using Slb.Ocean.Petrel.DomainObject;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command
{
    public class EdscCommand : TT.Plugins.Import.Command.Command
    {
        public EdscCommand(short importMode) : base(importMode)
        {
        }

        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
        {
            // ack stays "OK" unless a step below replaces it with an "ERR-W:" message; later steps
            // test it to decide whether to continue.
            string ack = "OK";

            #region Edsc Attributes
			// These reads follow the sender's field order exactly; each one advances the stream,
			// so the order and types here must match what is sent.
			Diag.Msg(1, "REC: Edsc guid\n");
			string edscGuid = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", edscGuid);
			Diag.Msg(1, "REC: Edsc name\n");
            string edscName = reader.ReadString();
			Diag.Msg(1, "REC: got {0}\n", edscName);
            Diag.Msg(1, "REC: Edsc colour\n");
            Color colour = reader.ReadColor();
            Diag.Msg(1, "REC: got {0}\n", colour.ToString());

            #endregion

            #region List attributes

            Diag.Msg(1, "REC: List guid\n");
            string listGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", listGuid);
            Diag.Msg(1, "REC: List name\n");
            string listName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", listName);

            #endregion

            #region Edsc Attributes

            Diag.Msg(1, "REC: panel dimension\n");
            // Array reads return whatever number of values the stream holds; only the length is
            // logged.
            float[] panelDimension = reader.ReadFloatArray();
            Diag.Msg(1, "REC: got {0} values\n", panelDimension.Length);
            Diag.Msg(1, "REC: panel projection\n");
            int panelProjection = reader.ReadInt();
            Diag.Msg(1, "REC: got {0}\n", panelProjection);
            Diag.Msg(1, "REC: modelling direction\n");
            int modellingDirection = reader.ReadInt();
            Diag.Msg(1, "REC: got {0}\n", modellingDirection);
            Diag.Msg(1, "REC: elastic space\n");
            int elasticSpace = reader.ReadInt();
            Diag.Msg(1, "REC: got {0}\n", elasticSpace);
            Diag.Msg(1, "REC: pre-model restore\n");
            short preModelRestore = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", preModelRestore);
            Diag.Msg(1, "REC: rock properties\n");
            float[] rockProperties = reader.ReadFloatArray();
            Diag.Msg(1, "REC: got {0} values\n", rockProperties.Length);
            Diag.Msg(1, "REC: element type\n");
            short elementType = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", elementType);
            Diag.Msg(1, "REC: slip type\n");
            short slipType = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", slipType);
            Diag.Msg(1, "REC: use displacement azimuth\n");
            short useDisplAz = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", useDisplAz);
            Diag.Msg(1, "REC: displacement azimuth\n");
            float displAz = reader.ReadFloat();
            Diag.Msg(1, "REC: got {0}\n", displAz);
            Diag.Msg(1, "REC: use slip components\n");
            short useSlipComponents = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", useSlipComponents);
            Diag.Msg(1, "REC: use constant slip\n");
            short useConstSlip = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", useConstSlip);
            Diag.Msg(1, "REC: slip value\n");
            float slipValue = reader.ReadFloat();
            Diag.Msg(1, "REC: got {0}\n", slipValue);
            Diag.Msg(1, "REC: displacement scale\n");
            float displScale = reader.ReadFloat();
            Diag.Msg(1, "REC: got {0}\n", displScale);
            Diag.Msg(1, "REC: blanking width\n");
            float blankingWidth = reader.ReadFloat();
            Diag.Msg(1, "REC: got {0}\n", blankingWidth);
            Diag.Msg(1, "REC: horizon mode\n");
            int horizonMode = reader.ReadInt();
            Diag.Msg(1, "REC: got {0}\n", horizonMode);
            Diag.Msg(1, "REC: horizon origin\n");
            double[] horizonOrigin = reader.ReadDoubleArray();
            Diag.Msg(1, "REC: got {0} values\n", horizonOrigin.Length);
            Diag.Msg(1, "REC: horizon I vector\n");
            float[] horizonIVector = reader.ReadFloatArray();
            Diag.Msg(1, "REC: got {0} values\n", horizonIVector.Length);
            Diag.Msg(1, "REC: horizon J vector\n");
            float[] horizonJVector = reader.ReadFloatArray();
            Diag.Msg(1, "REC: got {0} values\n", horizonJVector.Length);
            Diag.Msg(1, "REC: horizon counts\n");
            int[] horizonCounts = reader.ReadIntArray();
            Diag.Msg(1, "REC: got {0} values\n", horizonCounts.Length);
            Diag.Msg(1, "REC: horizon increments\n");
            float[] horizonIncrements = reader.ReadFloatArray();
            Diag.Msg(1, "REC: got {0} values\n", horizonIncrements.Length);
            Diag.Msg(1, "REC: well min/max Z\n");
            float[] wellMinMaxZ = reader.ReadFloatArray();
            Diag.Msg(1, "REC: got {0} values\n", wellMinMaxZ.Length);
            Diag.Msg(1, "REC: well sample interval\n");
            float sampleInterval = reader.ReadFloat();
            Diag.Msg(1, "REC: got {0}\n", sampleInterval);
            Diag.Msg(1, "REC: bg strain ip mode\n");
            short bgStrainIPMode = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", bgStrainIPMode);
            Diag.Msg(1, "REC: scale factor\n");
            float scaleFactor = reader.ReadFloat();
            Diag.Msg(1, "REC: got {0}\n", scaleFactor);
            Diag.Msg(1, "REC: use bg strain\n");
            short useBGStrain = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", useBGStrain);
            Diag.Msg(1, "REC: strain parameters\n");
            float[] strainParameters = reader.ReadFloatArray();
            Diag.Msg(1, "REC: got {0} values\n", strainParameters.Length);
            Diag.Msg(1, "REC: ambient stress mode \n");
            short ambientStressMode = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", ambientStressMode);
            Diag.Msg(1, "REC: panel run types\n");
            short[] panelRunTypes = reader.ReadShortArray();
            Diag.Msg(1, "REC: got {0} values\n", panelRunTypes.Length);
            Diag.Msg(1, "REC: status flags\n");
            int[] statusFlags = reader.ReadIntArray();
            Diag.Msg(1, "REC: got {0} values\n", statusFlags.Length);

            
            Diag.Msg(1, "REC: num lists\n");
            // numLists sets how many type, guid and name triples follow; at 0 the loop reads
            // nothing, and each pass overwrites the previous pass's values.
            int numLists = reader.ReadInt();
            Diag.Msg(1, "REC: got {0}\n", numLists);
            
            for (int i = 0; i < numLists; i++)
            {
                Diag.Msg(1, "REC: list type \n");
                short listType = reader.ReadShort();
                Diag.Msg(1, "REC: got {0}\n", listType);

                Diag.Msg(1, "REC: list guid\n");
                string listGuid2 = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", listGuid2);
                Diag.Msg(1, "REC: list name\n");
                string listName2 = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", listName2);

            }
            #endregion

            #region Get/check parent


            ModelCollection parentList = null;

            // A non-empty list guid must name an existing ModelCollection, which is never created
            // here; an empty guid selects the default list instead.
            if (listGuid != "")
            {
                // This lookup passes no data source, unlike the scenario lookup below, and the as
                // cast yields null when the guid maps to an object of another type.
                parentList = DroidMapper.Instance.GetFirstDomainObject(listGuid, typeof(ModelCollection)) as ModelCollection;

                if (parentList == null)
                {
                    ack = "ERR-W: Specified parent list does not exist";
                }
            }
            else
            {
                // Look for the 'All FaultED' list, and create it if required
                parentList = DomUtils.GetCreateAllList(DomUtils.ALL_EDSC_LIST) as ModelCollection;

                if (parentList == null)
                {
                    ack = "ERR-W: Failed to find or create parent list";
                }
            }

            #endregion

            // The scenario is only created or updated once a parent collection has been resolved
            // without error.
            if (ack == "OK" && parentList != null)
            {

                // A null scenario means the guid has not been registered before, which selects the
                // create branch.
                CDO.EdScenarioDomainObject scenario = DroidMapper.Instance.GetFirstDomainObject(edscGuid, typeof(CDO.EdScenarioDomainObject), CDO.CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager)) as CDO.EdScenarioDomainObject;

                using (ITransaction transaction = DataManager.NewTransaction())
                {
                    try
                    {
                        if (scenario == null)
                        {
                            Diag.Msg(0, "Creating new FaultED scenario {0}\n", edscName);
                            // The parent list is locked in the transaction before the new scenario
                            // is added to it.
                            transaction.Lock(parentList);
                            scenario = CDO.EdScenarioDomainObject.CreateScenario(parentList, edscGuid, edscName, colour);
                            // Registering the guid makes a repeat import of the same scenario take
                            // the update or skip path rather than creating a second one.
                            DroidMapper.Instance.SetDroid(edscGuid, scenario);
                        }
                        else if (importMode == 0)
                        {
                            Diag.Msg(0, "Updating folder {0}\n", edscName);
                            // With importMode 0 an existing scenario gets the incoming name and
                            // colour; any other mode leaves it unchanged.
                            scenario.Name = edscName;
                            scenario.Color = colour;
                        }
                        else
                        {
                            Diag.Msg(0, "Skipping existing FaultED scenario {0}\n", edscName);
                        }


                    }
                    catch (Exception e)
                    {
                        Diag.Msg(0, "{0}\n{1}\n", e.Message, e.StackTrace);
                        // A failure inside the transaction is turned into an error ack so the
                        // sender still gets a reply.
                        ack = "ERR-W: " + e.Message;
                    }
                    finally
                    {
                        // Commit is in finally and runs after both success and a caught exception.
                        transaction.Commit();
                    }
                }
            }
            if (ack != "OK")
                Diag.Msg(0, "{0}\n", ack);

            // With a null writer the ack is only logged, not sent.
            if (writer != null)
            {

                Diag.Msg(1, "SEND: ack {0}\n", ack);
                writer.Write(ack);
                writer.Flush();
            }
        }
    }
}
