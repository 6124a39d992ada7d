/*
 * Reads an offset flag, a GUI flag and x and y offsets from the stream and replies with return
 * code 0 followed by "OK". The values read are only logged and are not applied to anything, so
 * every request is acknowledged the same way.
 */
using Slb.Ocean.Petrel.DomainObject;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command
{
    /// <summary>
    /// OffsetCommand 
    /// </summary>
    public class OffsetCommand : Command
    {
        public const int OFFSET_RET_OK = 0;
        public OffsetCommand(short importMode)
            : base(importMode) { }
        #region Command Members
        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
        {

            Diag.Msg(1, "REC: offset flag\n");
            // The two shorts and the two doubles must be read in this order to stay in step with
            // the sender.
            short offsetFlag = reader.ReadShort();
            Diag.Msg(1, "REC: got offset flag {0}\n", offsetFlag);

            Diag.Msg(1, "REC: GUI flag\n");
            short guiFlag = reader.ReadShort();
            Diag.Msg(1, "REC: got gui flag {0}\n", guiFlag);

            Diag.Msg(1, "REC: x offset\n");
            double xoffset = reader.ReadDouble();
            Diag.Msg(1, "REC: got {0}\n", xoffset);

            Diag.Msg(1, "REC: y offset\n");
            double yoffset = reader.ReadDouble();
            Diag.Msg(1, "REC: got {0}\n", yoffset);

            if (writer != null)
            {

                // The return code is written through a cast to BasicDataWriter, so a writer of any
                // other type throws InvalidCastException here.
                Diag.Msg(1, "SEND: Offset return code 0 (offset OK)\n");
                ((BasicDataWriter)writer).Write(OFFSET_RET_OK);   //OFFSET_RET_OK     (offset OK)
                Diag.Msg(1, "SEND: status OK\n");
                writer.Write("OK");
                writer.Flush();

            }


        }



        #endregion
    }



}
