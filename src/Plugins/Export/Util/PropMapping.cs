namespace TT.Plugins.Export.Util
{
    /// <summary>
    /// What fills a grid attribute in T7: nothing (Skip), or a grid property of the grid, as
    /// MapObject.
    /// </summary>
    public class PropMapping
    {
        public static readonly PropMapping Skip = new PropMapping(null);

        public PropMapping(object mapObject)
        {
            MapObject = mapObject;
        }

        public object MapObject { get; private set; }
    }
}
