using System;
using System.Collections.Generic;

using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.Well;

using TT.Plugins.Export.Command;
using TT.Plugins.Export.Util;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Exporter
{
    /// <summary>
    /// Sends the checked wells under the "Well" category: their lists, the definitions of the
    /// chosen logs (ADEF), then per well the well, its trajectory, its chosen logs resampled at
    /// the interval, and its well tops whose surfaces are not skipped (WPCK).
    /// </summary>
    public class BoreExporter : Exporter
    {
        private List<Borehole> bores;
        private Dictionary<object, string> boreNames;
        private Dictionary<object, string> listNames;
        private List<string> logNames;
        private double interval;
        private Dictionary<Surface, PickMapping> map;
        private short interfaceMap;

        public BoreExporter(ExportData data, List<Borehole> bores, Dictionary<object, string> boreNames, Dictionary<object, string> listNames,
            List<string> logNames, double interval, Dictionary<Surface, PickMapping> map, short interfaceMap)
            : base(data)
        {
            this.bores = bores;
            this.boreNames = boreNames;
            this.listNames = listNames;
            this.logNames = logNames;
            this.interval = interval;
            this.map = map;
            this.interfaceMap = interfaceMap;
        }

        /// <summary>A well whose command fails is logged and the next goes on, unless errors abort.</summary>
        public override void Export(DataReader reader, DataWriter writer, ServerProgress progress)
        {
            try
            {
                progress.PushLevel(null, bores.Count, true);
                new CatCommand("Well").Invoke(reader, writer, progress);
                List<BoreholeCollection> lists = new List<BoreholeCollection>();
                List<WellLogVersion> versions = new List<WellLogVersion>();
                foreach (Borehole bore in bores)
                {
                    if (bore.BoreholeCollection != null && !lists.Contains(bore.BoreholeCollection))
                    {
                        new ListCommand(bore.BoreholeCollection, GetObjectName(listNames, bore.BoreholeCollection)).Invoke(reader, writer, progress);
                        lists.Add(bore.BoreholeCollection);
                    }
                    foreach (WellLog log in bore.Logs.WellLogs)
                        if (logNames.Contains(log.WellLogVersion.Name) && !versions.Contains(log.WellLogVersion))
                        {
                            new AdefCommand(log.WellLogVersion).Invoke(reader, writer, progress);
                            versions.Add(log.WellLogVersion);
                        }
                }

                foreach (Borehole bore in bores)
                    Send(progress, delegate
                    {
                        string name = GetObjectName(boreNames, bore);
                        new WellCommand(bore, name, bore.BoreholeCollection != null ? GetObjectName(listNames, bore.BoreholeCollection) : null).Invoke(reader, writer, progress);
                        new WtrjCommand(bore, name, interval).Invoke(reader, writer, progress);
                        foreach (WellLog log in bore.Logs.WellLogs)
                            if (logNames.Contains(log.WellLogVersion.Name))
                                new WattCommand(log, name, interval).Invoke(reader, writer, progress);
                        foreach (MarkerCollection markers in WellRoot.Get(PetrelProject.PrimaryProject).MarkerCollections)
                            foreach (Marker pick in bore.GetMarkers(markers))
                                if (map.ContainsKey(pick.Surface) && map[pick.Surface].MapType != PickMapping.MAP_SKIP)
                                    new WpckCommand(pick, name, map[pick.Surface], interfaceMap).Invoke(reader, writer, progress);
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
