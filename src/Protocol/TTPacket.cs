namespace TT.Protocol
{
    /// <summary>
    /// Packet codes shared with the peer: folder types and the create modes, which have the
    /// values of the import modes (Command.IMPORT_MODE_UPDATE_ALL and IMPORT_MODE_UPDATE_DATA).
    /// </summary>
    public class TTPacket
    {
        public enum FolderType : short
        {
            EV = 53
        }

        public const short CreateModeAlways = 0;
        public const short CreateModeAlwaysKeepSettings = 1;
    }
}
