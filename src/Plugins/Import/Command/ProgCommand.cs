/*
 * Reads an operation code, a name and an increment, and applies them to the progress tracker by
 * pushing a named level, popping a level or incrementing. All three fields are read whatever the
 * operation. Unknown codes are ignored, and every request is answered with "OK".
 */
using Slb.Ocean.Petrel.DomainObject;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command
{
    /// <summary>
    /// ProgCommand
    /// </summary>

    public class ProgCommand : Command
    {
        /// <summary>
        /// Operation codes expected in the stream; the name and increment are used only by the
        /// operations that need them.
        /// </summary>
        const short PROG_PUSH = 0;
        const short PROG_POP = 1;
        const short PROG_INC = 2;

        public ProgCommand(short importMode)
            : base(importMode)
        {
        }
        #region Command Members
        public override void Handle(DataReader reader, DataWriter writer, UCProgress prog)
        {

            Diag.Msg(1, "REC: Operation\n");
            short operation = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", operation);

            Diag.Msg(1, "REC: Name\n");
            string name = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", name);

            Diag.Msg(1, "REC: Increment\n");
            int incr = reader.ReadInt();
            Diag.Msg(1, "REC: got {0}\n", incr);

            // prog is dereferenced for each known code, so it must be non-null whenever one of
            // them arrives.
            switch (operation)
            {
                case PROG_PUSH:
                    prog.PushLevel(name, incr);
                    break;
                case PROG_POP:
                    prog.PopLevel();
                    break;
                case PROG_INC:
                    prog.Increment(incr);
                    break;
            }

            if (writer != null)
            {
                Diag.Msg(1, "SEND: OK\n");
                writer.Write("OK");
                writer.Flush();
            }
        }
        #endregion
    }


}
