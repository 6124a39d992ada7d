/*
 * Streams fault interpretations and fault patch sets to the server through command objects that
 * all share one reader, writer and progress. Export opens one progress level for both lists, sends
 * the category, then hands each object's commands to the base Send as a delegate, so each fault or
 * patch set is one unit. Fault interpretations get their collection's list through the base List
 * helper and one shared listed list. Patch sets send a list named after the set itself. The
 * progress level is closed with success, or with the exception, which is then rethrown.
 */
using System;
using System.Collections.Generic;

using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Plugins.Export.Command;
using TT.Plugins.Export.Util;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Exporter
{
    /// <summary>
    /// Sends the checked faults under the "Interpretation" category: each fault interpretation's
    /// list, its FPLN and its sticks as segments (FSEGS); each fault patch set as a list, a PATCH,
    /// and per patch its FPLN and triangles (CTRI).
    /// </summary>
    public class FaultExporter : Exporter
    {
        private List<FaultInterpretation> faults;
        private List<FaultPatchSet> patchSets;
        private Dictionary<object, string> faultNames;
        private Dictionary<object, string> collNames;
        private short assignAbfg;
        private bool clearExisting;
        private string timeAttribute;
        private string depthAttribute;

        public FaultExporter(ExportData data, List<FaultInterpretation> faults, List<FaultPatchSet> patchSets, Dictionary<object, string> faultNames,
            Dictionary<object, string> collNames, short assignAbfg, bool clearExisting, string timeAttribute, string depthAttribute)
            : base(data)
        {
            this.faults = faults;
            this.patchSets = patchSets;
            this.faultNames = faultNames;
            this.collNames = collNames;
            this.assignAbfg = assignAbfg;
            this.clearExisting = clearExisting;
            this.timeAttribute = timeAttribute;
            this.depthAttribute = depthAttribute;
        }

        /// <summary>A fault whose command fails is logged and the next goes on, unless errors abort.</summary>
        public override void Export(DataReader reader, DataWriter writer, ServerProgress progress)
        {
            try
            {
                // One step per object across both lists. For example, 3 fault interpretations and
                // 2 patch sets give a level of 5.
                progress.PushLevel(null, faults.Count + patchSets.Count, true);
                // The category goes out once, before any object, so that every list and fault that
                // follows is filed under it.
                new CatCommand("Interpretation").Invoke(reader, writer, progress);
                // This list is created once and passed to every List call, so the helper sees
                // collections handled for earlier faults.
                List<InterpretationCollection> listed = new List<InterpretationCollection>();
                foreach (FaultInterpretation fault in faults)
                    Send(progress, delegate
                    {
                        // The returned list name is the one that this fault's FPLN is filed under.
                        string listName = List(fault.InterpretationCollection, collNames, CDAType.FPLN, listed, reader, writer, progress);
                        string name = GetObjectName(faultNames, fault);
                        // The FPLN is sent before FSEGS, which carries the same fault name for the
                        // sticks.
                        new FplnCommand(fault, name, listName).Invoke(reader, writer, progress);
                        new FsegsCommand(fault, name, data.DCModel, assignAbfg, clearExisting, data.DataFormat, timeAttribute, depthAttribute).Invoke(reader, writer, progress);
                    });
                foreach (FaultPatchSet set in patchSets)
                    Send(progress, delegate
                    {
                        string name = GetObjectName(faultNames, set);
                        // A patch set is its own list: LIST and PATCH use the set's name. Then
                        // each patch's FPLN passes that name as both object and list name, so
                        // every patch of one set goes out under a single name.
                        new ListCommand(set, name).Invoke(reader, writer, progress);
                        new PatchCommand(set, name).Invoke(reader, writer, progress);
                        foreach (FaultPatch patch in set.FaultPatches)
                        {
                            new FplnCommand(patch, name, name).Invoke(reader, writer, progress);
                            new CTriCommand(patch, name, data.DCModel, data.DataFormat).Invoke(reader, writer, progress);
                        }
                    });
                progress.PopLevel(true);
            }
            catch (Exception e)
            {
                // Popping with the exception keeps push and pop balanced on failure. The bare
                // throw rethrows the original exception with its stack trace.
                progress.PopLevel(e);
                throw;
            }
        }
    }
}
