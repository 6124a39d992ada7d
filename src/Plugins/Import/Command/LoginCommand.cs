using System;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command {
    /// <summary>
    /// The opening of every import: a sentinel, "LOGIN", the client's protocol version, the import
    /// mode, the error mode and the client's project domain ("DEPTH" or "TIME"). With a writer it
    /// replies the plug-in's protocol version and "OK". Write sends the same opening, so what the
    /// export wizard sends is what this reads.
    /// </summary>
    public class LoginCommand : Command {
        public const string NAME = "LOGIN";
        public const int PROTOCOL_VERSION = 20;

        public short ImportMode { get; private set; }
        public short ErrorMode { get; private set; }
        public string ProjectDomain { get; private set; }
        public int ClientProtoVer { get; private set; }

        public LoginCommand() : base(IMPORT_MODE_UPDATE_ALL) {
        }

        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress) {
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Waiting for login\n");
            reader.SkipSentinel();
            string name = reader.ReadString();
            if (name != NAME)
                throw new ServerException("ERR-W: Expected " + NAME + " but got " + name);
            ClientProtoVer = reader.ReadInt();
            ImportMode = reader.ReadShort();
            ErrorMode = reader.ReadShort();
            ProjectDomain = reader.ReadString();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: login protocol v{0}, import mode {1}, error mode {2}, domain {3}\n",
                ClientProtoVer, ImportMode, ErrorMode, ProjectDomain);

            if (writer != null) {
                Diag.Msg(Diag.MSG_CE_DEBUG, "SEND: protocol v{0}\n", PROTOCOL_VERSION);
                writer.Write(PROTOCOL_VERSION);
                writer.Write("OK");
                writer.Flush();
            }
        }

        public static void Write(DataWriter writer, int protoVer, short mode, short errorMode, string projectDomain) {
            writer.WriteSentinel();
            writer.Write(NAME);
            writer.Write(protoVer);
            writer.Write(mode);
            writer.Write(errorMode);
            writer.Write(projectDomain);
            writer.Flush();
        }
    }
}
