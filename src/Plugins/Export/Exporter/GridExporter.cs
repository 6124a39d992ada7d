using System;
using System.Collections.Generic;

using Slb.Ocean.Petrel.DomainObject.PillarGrid;

using TT.Plugins.Export.Command;
using TT.Plugins.Export.Controls;
using TT.Plugins.Export.Util;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Exporter
{
    /// <summary>
    /// Sends the checked grids under the "Model" category: each grid's geometry (RCPG), its
    /// faults (RFLT) when they are sent as grid faults, then ATTRIBS for each mapped property,
    /// under its attributes' aliases or under its own name.
    /// </summary>
    public class GridExporter : Exporter
    {
        private List<Grid> grids;
        private Dictionary<object, string> gridNames;
        private Dictionary<Grid, List<PropAttribs>> propAttribs;
        private bool useAlias;
        private bool indexFrom1;
        private short faultHandling;

        public GridExporter(ExportData data, List<Grid> grids, Dictionary<object, string> gridNames, Dictionary<Grid, List<PropAttribs>> propAttribs,
            bool useAlias, bool indexFrom1, short faultHandling)
            : base(data)
        {
            this.grids = grids;
            this.gridNames = gridNames;
            this.propAttribs = propAttribs;
            this.useAlias = useAlias;
            this.indexFrom1 = indexFrom1;
            this.faultHandling = faultHandling;
        }

        /// <summary>A grid whose command fails is logged and the next goes on, unless errors abort.</summary>
        public override void Export(DataReader reader, DataWriter writer, ServerProgress progress)
        {
            try
            {
                progress.PushLevel(null, grids.Count, true);
                new CatCommand("Model").Invoke(reader, writer, progress);
                foreach (Grid grid in grids)
                    Send(progress, delegate
                    {
                        string name = GetObjectName(gridNames, grid);
                        new RcpgCommand(grid, name, faultHandling == GridExportControl.FAULTS_EXTRACT).Invoke(reader, writer, progress);
                        if (faultHandling == GridExportControl.FAULTS_EXPORT)
                            foreach (FaultCollection faults in DomUtils.GetAllFaultCollections(grid))
                                foreach (PillarFault fault in faults.PillarFaults)
                                    new RfltCommand(grid, name, fault, indexFrom1).Invoke(reader, writer, progress);
                        if (propAttribs.ContainsKey(grid))
                            foreach (PropAttribs mapped in propAttribs[grid])
                                new AttribsCommand(grid, name, mapped.Property, useAlias ? mapped.Attribs : new List<string> { mapped.Property.Name }).Invoke(reader, writer, progress);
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
