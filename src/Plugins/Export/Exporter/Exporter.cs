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
    /// Sends one kind of checked data to the server, with the names the wizard generated.
    /// </summary>
    public abstract class Exporter
    {
        protected ExportData data;

        public Exporter(ExportData data)
        {
            this.data = data;
        }

        public abstract void Export(DataReader reader, DataWriter writer, ServerProgress progress);

        /// <summary>The generated name of the object, or its own name when none was generated.</summary>
        protected string GetObjectName(Dictionary<object, string> names, object obj)
        {
            return names.ContainsKey(obj) ? names[obj] : DomUtils.GetDomainObjectName(obj);
        }

        /// <summary>Runs one object's commands and counts it.</summary>
        protected void Send(ServerProgress progress, Action commands)
        {
            try
            {
                commands();
            }
            catch (ServerException e)
            {
                Diag.Msg(0, e.Message + "\n");
                if (data.AbortOnError)
                    throw;
            }
            if (progress.IsAborted)
                throw new UserAbortException();
            progress.Increment(1, true);
        }

        /// <summary>
        /// Sends an interpretation folder's LIST once, unless it is a folder of unlisted objects;
        /// its name, or "" for none.
        /// </summary>
        protected string List(InterpretationCollection coll, Dictionary<object, string> collNames, short listType, List<InterpretationCollection> listed,
            DataReader reader, DataWriter writer, ServerProgress progress)
        {
            if (coll == null || DomUtils.IsCollectionAllList(coll))
                return "";
            string name = GetObjectName(collNames, coll);
            if (!listed.Contains(coll))
            {
                new ListCommand(coll, name, listType).Invoke(reader, writer, progress);
                listed.Add(coll);
            }
            return name;
        }
    }
}
