/*
 * Sends one well-pick record to the connected peer in two phases over a shared DataWriter and
 * DataReader. The first phase writes a header: a sentinel, the "WPCK" tag, well guid and name,
 * surface type, mapping type, surface name, colour, and the derivation surface's guid and name.
 * The second phase writes the pick's guid and measured depth. When a reader is present, each phase
 * waits for a status string that checkAndThrow inspects before going on.
 */
using Slb.Ocean.Petrel.DomainObject;
using TT.Protocol;
using TT.Util;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using System.Drawing;
using Slb.Ocean.Core;
using TT.Plugins.Export.Util;

namespace TT.Plugins.Export.Command {
    public class WpckCommand : ExportCommand {
        /// <summary>
        /// Sent as the surface type only when the pick's surface is exactly a Horizon or a Fault;
        /// any other surface sends the interfaceMap value given to the constructor.
        /// </summary>
        private const short SURFTYPE_HORIZON = 13;
        private const short SURFTYPE_FAULT = 18;

        private Marker pick;
        private string boreName;
        private PickMapping mapping;
        private short interfaceMap;

        public WpckCommand(Marker pick, string boreName, PickMapping mapping,
                short interfaceMap) {
            this.pick = pick;
            this.boreName = boreName;
            this.mapping = mapping;
            this.interfaceMap = interfaceMap;
        }

        public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress) {
            // Starting at "OK" means that with a null reader no replies are read, and both phases
            // are written back to back.
            string status = "OK";
            TTZConverter converter = new TTZConverter(Domain.ELEVATION_DEPTH, 0);
            Slb.Ocean.Units.IUnitConverter mdConv = TTUnits.GetConverter(
                    Domain.MD.UnitMeasurement, 
                    (short) 0);

            Diag.Msg(1, "SEND: Sentinel\n");
            writer.WriteSentinel();
            Diag.Msg(1, "SEND: WPCK request\n");
            writer.Write("WPCK");

            // Send well guid
            string boreGuid = DroidMapper.Instance.GetGuid(pick.Borehole, true);
            Diag.Msg(1, "SEND: Well guid {0}\n", boreGuid);
            writer.Write(boreGuid);

            // Send well name
            Diag.Msg(1, "SEND: Well name {0}\n", boreName);
            writer.Write(boreName);

            short surfaceType = GetPickSurfaceType(pick);
            Diag.Msg(1, "SEND: Surface type {0}\n", surfaceType);
            writer.Write(surfaceType);

            Diag.Msg(1, "SEND: Surface mapping op {0}\n", mapping.MapType);
            writer.Write(mapping.MapType);

            Diag.Msg(1, "SEND: Surface name {0}\n", pick.Surface.Name);
            writer.Write(pick.Surface.Name);

            Color surfaceColor = DomUtils.GetDomainObjectColor(pick.Surface);

            Diag.Msg(1, "SEND: Color {0}\n", surfaceColor.ToArgb());
            writer.Write(surfaceColor);

            string derivationGuid;
            string derivationName;
            // With map type 1 the derivation surface is the mapping's own object. If its runtime
            // type is not exactly HorizonInterpretation, it is read as a FaultInterpretation.
            if (mapping.MapType == 1) {
                // Map the derivation surface through guid map first
                bool interpretation = 
                    mapping.MapObject.GetType() == typeof(HorizonInterpretation);
                derivationGuid = DroidMapper.Instance.GetGuid(
                    (IIdentifiable)mapping.MapObject, true);
                derivationName = interpretation
                    ? ((HorizonInterpretation) mapping.MapObject).Name
                    : ((FaultInterpretation) mapping.MapObject).Name;
            }
            else {
                // For other map types an empty guid is sent, and the pick's own surface name is
                // repeated as the derivation name.
                derivationGuid = "";
                derivationName = pick.Surface.Name;
             }

            Diag.Msg(1, "SEND: Host guid {0}\n", derivationGuid);
            writer.Write(derivationGuid);

            Diag.Msg(1, "SEND: Host name {0}\n", derivationName);
            writer.Write(derivationName);
            writer.Flush();

            if (reader != null) {
                Diag.Msg(1, "REC: acknowledgement\n");
                status = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", status);

                checkAndThrow(status);
            }

            // The pick itself is only sent after the header's reply is "OK", or when there is no
            // reader.
            if (status == "OK") {
                // The boreGuid variable is reused here to hold the pick's guid, not the well's.
                boreGuid = DroidMapper.Instance.GetGuid(pick, true);

                Diag.Msg(1, "SEND: Pick guid {0}\n", boreGuid);
                writer.Write(boreGuid);

                // With no unit converter, the MD is sent in its stored unit. Either way, the value
                // is narrowed to float on the wire.
                double converted = (mdConv == null) ? pick.MD : mdConv.Convert(pick.MD);

                Diag.Msg(1, "SEND: Downhole pos: {0}\n", (float) converted);
                writer.Write((float)converted);

                writer.Flush();

                if (reader != null) {
                    Diag.Msg(1, "REC: ack\n");
                    status = reader.ReadString();
                    Diag.Msg(1, "REC: got {0}\n", status);

                    checkAndThrow(status);
                }
            }
        }

        private short GetPickSurfaceType(Marker pick) {
            // The comparison is on exact runtime type, so subclasses of Horizon or Fault fall
            // through to interfaceMap.
            if (pick.Surface.GetType() == typeof(Horizon))
                return SURFTYPE_HORIZON;
            else if (pick.Surface.GetType() == typeof(Fault))
                return SURFTYPE_FAULT;
            else
                return interfaceMap;
        } 
    }
}
