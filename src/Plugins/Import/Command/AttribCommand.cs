/*
 * Receives one grid attribute's cell values and writes them into a Petrel property inside a
 * transaction. Handle reads the header and answers with a first ack, which is either "OK" or a
 * warning. Only after "OK" does it read the cell count and the values and check them against the
 * grid's cell count. It then writes the values and answers with a second ack.
 */
using System;
using System.Collections.Generic;
using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.PillarGrid;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command
{
    /// <summary>
    /// Cell values of a grid attribute, in the layout the export side's ATTRIBS writes: the grid
    /// guid and name, the attribute's names, then after an ack the cell count and the values in
    /// K, J, I order (NaN undefined). They land in a property named after the first name, in the
    /// attribute model that RATM made under the grid (the grid's own properties without one).
    /// </summary>
    public class AttribCommand : Command
    {
        private int clientProtoVer;

        public AttribCommand(short importMode, int clientProtoVer)
            : base(importMode)
        {
            this.clientProtoVer = clientProtoVer;
        }

        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
        {
            // Any failed check below replaces this value, and each later step runs only while it
            // is still "OK".
            string ack = "OK";
            string gridGuid = reader.ReadString();
            string gridName = reader.ReadString();
            int numNames = reader.ReadInt();
            string[] names = new string[numNames];
            for (int i = 0; i < numNames; i++)
                names[i] = reader.ReadString();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: grid {0}, attribute {1}\n", gridName, numNames > 0 ? names[0] : "");

            // The grid is found by the guid the sender gave; the grid name is used only in
            // messages.
            Grid grid = (Grid)DroidMapper.Instance.GetFirstDomainObject(gridGuid, typeof(Grid));
            if (grid == null)
                ack = "ERR-W: Unable to find grid " + gridName;
            else if (numNames == 0)
                ack = "ERR-W: No attribute name for grid " + gridName;

            // The loop leaves model at the last sub-collection; for example, with sub-collections
            // A then B, the values go into B, and with none they go into the grid's own
            // properties.
            PropertyCollection model = null;
            Property prop = null;
            if (ack == "OK")
            {
                model = grid.PropertyCollection;
                foreach (PropertyCollection pc in grid.PropertyCollection.PropertyCollections)
                    model = pc;
                // When several properties share the name, the last matching one is used.
                foreach (Property p in model.Properties)
                    if (p.Name == names[0])
                        prop = p;
                // In skip mode an existing property ends the command after the first ack, so no
                // values are read.
                if (prop != null && importMode == IMPORT_MODE_SKIP)
                    ack = "Skipping existing attribute " + names[0];
            }

            // Without a writer no ack is sent, but reading still goes on.
            if (writer != null)
            {
                writer.Write(ack);
                writer.Flush();
            }
            if (ack != "OK")
                return;

            int numCells = reader.ReadInt();
            float[] values = reader.ReadFloatArray();
            Index3 size = grid.NumCellsIJK;
            // A 10 by 20 by 5 grid needs numCells to be 1000 and at least 1000 values; any extra
            // values are ignored.
            if (values == null || numCells != size.I * size.J * size.K || values.Length < numCells)
                ack = "ERR-W: Received values do not match grid " + gridName;
            else
            {
                using (ITransaction trans = DataManager.NewTransaction())
                {
                    try
                    {
                        if (prop == null)
                        {
                            trans.Lock(model);
                            // A missing property is created in model with the general template and
                            // named after the first name.
                            prop = model.CreateProperty(PetrelProject.WellKnownTemplates.MiscellaneousGroup.General);
                            prop.Name = names[0];
                        }
                        trans.Lock(prop);
                        int n = 0;
                        for (int k = 0; k < size.K; k++)
                            for (int j = 0; j < size.J; j++)
                                for (int i = 0; i < size.I; i++)
                                    prop[new Index3(i, j, k)] = values[n++];
                    }
                    catch (Exception ex)
                    {
                        ack = "ERR-W: " + ex.Message;
                    }
                    finally
                    {
                        // The transaction is committed even after an exception, so cells written
                        // before the exception stay set.
                        trans.Commit();
                    }
                }
            }

            // This second ack reports the outcome of the check and the write.
            if (writer != null)
            {
                writer.Write(ack);
                writer.Flush();
            }
        }
    }
}
