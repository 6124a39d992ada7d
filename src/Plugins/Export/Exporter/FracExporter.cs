/*
 * Streams fracture networks under the model category, sending each parent model folder's list
 * before the first network in it. Each network's list, FNWK and FNSF run inside one delegate given
 * to the base Send. One listed list lives across the loop. The progress level is sized to the
 * network count, closed on success, or closed with the exception before rethrowing.
 */
using System;
using System.Collections.Generic;

using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Shapes;

using TT.Plugins.Export.Command;
using TT.Plugins.Export.Util;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Exporter
{
    /// <summary>
    /// Sends the checked fracture networks under the "Model" category, each after its model
    /// folder's LIST: the network (FNWK), then its patches as triangle meshes (FNSF).
    /// </summary>
    public class FracExporter : Exporter
    {
        private List<FractureNetwork> networks;
        private Dictionary<object, string> fracNames;
        private Dictionary<object, string> folderNames;

        public FracExporter(ExportData data, List<FractureNetwork> networks, Dictionary<object, string> fracNames, Dictionary<object, string> folderNames)
            : base(data)
        {
            this.networks = networks;
            this.fracNames = fracNames;
            this.folderNames = folderNames;
        }

        /// <summary>A network whose command fails is logged and the next goes on, unless errors abort.</summary>
        public override void Export(DataReader reader, DataWriter writer, ServerProgress progress)
        {
            try
            {
                // One progress step per network.
                progress.PushLevel(null, networks.Count, true);
                new CatCommand("Model").Invoke(reader, writer, progress);
                // This list is shared by every network's delegate, so it records which folders
                // have already had their LIST sent during this export.
                List<ModelCollection> listed = new List<ModelCollection>();
                foreach (FractureNetwork network in networks)
                    Send(progress, delegate
                    {
                        ModelCollection folder = network.ParentModelCollection;
                        // A network with no parent folder gets an empty list name and no LIST
                        // command.
                        string listName = folder != null ? GetObjectName(folderNames, folder) : "";
                        // A folder is added only after its LIST has gone through. A failed LIST is
                        // therefore tried again for the next network in that folder. For example,
                        // two networks in one folder give one LIST, then FNWK and FNSF twice.
                        if (folder != null && !listed.Contains(folder))
                        {
                            new ListCommand(folder, listName).Invoke(reader, writer, progress);
                            listed.Add(folder);
                        }
                        string name = GetObjectName(fracNames, network);
                        // FNWK is sent before FNSF. Both use the same network name, and FNWK also
                        // carries the folder's list name.
                        new FnwkCommand(network, name, listName).Invoke(reader, writer, progress);
                        new FnsfCommand(network, name, data.DCModel, data.DataFormat).Invoke(reader, writer, progress);
                    });
                progress.PopLevel(true);
            }
            catch (Exception e)
            {
                progress.PopLevel(e);
                throw;
            }
        }
    }
}
