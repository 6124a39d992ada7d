using System;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Util
{
    /// <summary>
    /// The export's progress window. A level or step marked to send is also sent to the server as
    /// a PROG command, so that T7 shows the same progress as Petrel.
    /// </summary>
    public class ServerProgress : UCProgress
    {
        private const short PROG_PUSH = 0;
        private const short PROG_POP = 1;
        private const short PROG_INC = 2;

        private DataReader reader;
        private DataWriter writer;

        public ServerProgress(string title, DataReader reader, DataWriter writer)
            : base(title)
        {
            this.reader = reader;
            this.writer = writer;
        }

        public void PushLevel(string name, int steps, bool send)
        {
            PushLevel(name, steps);
            if (send)
                Send(PROG_PUSH, name, steps);
        }

        public void Increment(int steps, bool send)
        {
            Increment(steps);
            if (send)
                Send(PROG_INC, "", steps);
        }

        public void PopLevel(bool send)
        {
            PopLevel();
            if (send)
                Send(PROG_POP, "", 0);
        }

        /// <summary>
        /// Leaves a level on an error, which is logged; the server is not told, as the export
        /// ends.
        /// </summary>
        public void PopLevel(Exception e)
        {
            Diag.Msg(0, "ERR-W: {0}\n", e.Message);
            PopLevel();
        }

        private void Send(short operation, string name, int increment)
        {
            Diag.Msg(1, "SEND: PROG {0} {1} {2}\n", operation, name, increment);
            writer.WriteSentinel();
            writer.Write("PROG");
            writer.Write(operation);
            writer.Write(name);
            writer.Write(increment);
            writer.Flush();
            if (reader != null)
            {
                string ack = reader.ReadString();
                Diag.Msg(1, "REC: got ack {0}\n", ack);
            }
        }
    }
}
