/*
 * Command that shows every same-named fracture property across all networks, via base(true).
 */
namespace TT.Plugins
{
    public class PropertySetAllCommand : PropertySetClearAllCommand
    {
        public static string ID = "TT.Plugins.PropertySetAllCommand";
        public PropertySetAllCommand() : base(true) { }
    }
}
