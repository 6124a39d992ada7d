using System;
using System.Collections.Generic;

using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.FrameworkModeling;

using TT.Plugins.Export.Command;
using TT.Plugins.Export.Util;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Exporter
{
    /// <summary>
    /// Sends the checked fault and horizon models of structural frameworks under the "Model"
    /// category: the framework's LIST once for its faults (type 18) and once for its horizons
    /// (type 13), then each model as a fault (FPLN) or a horizon (HRZN) with its points and
    /// triangles, in the framework's domain.
    /// </summary>
    public class FrwkExporter : Exporter
    {
        private List<ModelRepresentation> models;
        private Dictionary<object, string> hrznNames;
        private Dictionary<object, string> faultNames;
        private Dictionary<object, string> frwkNames;

        public FrwkExporter(ExportData data, List<ModelRepresentation> models, Dictionary<object, string> hrznNames, Dictionary<object, string> faultNames,
            Dictionary<object, string> frwkNames)
            : base(data)
        {
            this.models = models;
            this.hrznNames = hrznNames;
            this.faultNames = faultNames;
            this.frwkNames = frwkNames;
        }

        /// <summary>A model whose command fails is logged and the next goes on, unless errors abort.</summary>
        public override void Export(DataReader reader, DataWriter writer, ServerProgress progress)
        {
            try
            {
                progress.PushLevel(null, models.Count, true);
                new CatCommand("Model").Invoke(reader, writer, progress);
                List<Tuple<StructuralFramework, short>> listed = new List<Tuple<StructuralFramework, short>>();
                foreach (ModelRepresentation model in models)
                    Send(progress, delegate
                    {
                        StructuralFramework framework = model.StructuralFramework;
                        bool isFault = model is FaultModel;
                        string frwkName = GetObjectName(frwkNames, framework);
                        Domain domain = framework.DomainInfo.CurrentDomain;
                        short listType = isFault ? CDAType.FPLN : CDAType.HRZN;
                        if (!listed.Contains(Tuple.Create(framework, listType)))
                        {
                            new ListCommand(framework, frwkName, listType).Invoke(reader, writer, progress);
                            listed.Add(Tuple.Create(framework, listType));
                        }
                        string name = GetObjectName(isFault ? faultNames : hrznNames, model);
                        if (isFault)
                            new FplnCommand((FaultModel)model, name, frwkName).Invoke(reader, writer, progress);
                        else
                            new HrznCommand((HorizonModel)model, name, frwkName).Invoke(reader, writer, progress);
                        new SPtsCommand(model, name, data.DCModel, domain, data.DataFormat).Invoke(reader, writer, progress);
                        new STriCommand(model, name, data.DCModel, domain, data.DataFormat).Invoke(reader, writer, progress);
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
