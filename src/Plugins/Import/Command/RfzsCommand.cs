/*
 * Handles an RFZS exchange in two stages: it reads the parent grid's guid and name, then an
 * attribute model's guid and name, and replies OK; it then reads a scenario's guid, name and
 * colour and replies OK again. The same two locals hold each guid and name pair in turn, and each
 * value goes to the Diag log. With a null writer both replies are skipped, but every read still
 * runs in the same order.
 */
using System.Drawing;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command
{
    public class RfzsCommand : Command
    {
        public RfzsCommand(short importMode) : base(importMode)
        {        
        }

        /// <summary>
        /// The reads must follow exactly the order in which the client writes the fields, because
        /// the stream has no field tags; reading one field too few or too many shifts every later
        /// value.
        /// </summary>
        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
        {
            /* Read parent grid info */
            Diag.Msg(1,"REC: Grid guid\n");
            string gridGuid = reader.ReadString();
            Diag.Msg(1,"REC: got {0}\n", gridGuid);
            Diag.Msg(1,"REC: Grid name\n");
            string gridName = reader.ReadString();
            Diag.Msg(1,"REC: got {0}\n", gridName);

            /* Read attribute info */
            Diag.Msg(1,"REC: Attribute model guid\n");
            gridGuid = reader.ReadString();
            Diag.Msg(1,"REC: got {0}\n", gridGuid);
            Diag.Msg(1,"REC: Grid name\n");
            gridName = reader.ReadString();
            Diag.Msg(1,"REC: got {0}\n", gridName);

            /* Acknowledge the client */
            if (writer != null)
            {
                Diag.Msg(1,"SEND: OK\n");
                writer.Write("OK");
                writer.Flush();
            }

            Diag.Msg(1,"REC: Scenario guid\n");
            gridGuid = reader.ReadString();
            Diag.Msg(1,"REC: got {0}\n", gridGuid);
            Diag.Msg(1,"REC: Scenario name\n");
            gridName = reader.ReadString();
            Diag.Msg(1,"REC: got {0}\n", gridName);
            Diag.Msg(1,"REC: Scenario color\n");
            // ReadColor decodes the scenario colour straight from the stream; like the names
            // before it, it is only logged here.
            Color modelColor = reader.ReadColor();
            Diag.Msg(1,"REC: got {0}\n", modelColor);

            /* Acknowledge the client */
            if (writer != null)
            {
                Diag.Msg(1,"SEND: OK\n");
                writer.Write("OK");
                writer.Flush();
            }
        }
    }
}
