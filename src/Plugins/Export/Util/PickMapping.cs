namespace TT.Plugins.Export.Util
{
    /// <summary>
    /// What a well top's surface becomes in T7: skipped (its picks are not sent), a surface of
    /// its own name (map type 0), or a horizon or fault interpretation that T7 already has (map
    /// type 1, with the interpretation as MapObject).
    /// </summary>
    public class PickMapping
    {
        public const short MAP_SKIP = -1;
        public const short MAP_BY_NAME = 0;
        public const short MAP_TO_INTERPRETATION = 1;

        public static readonly PickMapping Skip = new PickMapping(MAP_SKIP, null);
        public static readonly PickMapping ByName = new PickMapping(MAP_BY_NAME, null);

        public PickMapping(short mapType, object mapObject)
        {
            MapType = mapType;
            MapObject = mapObject;
        }

        public short MapType { get; private set; }

        public object MapObject { get; private set; }
    }
}
