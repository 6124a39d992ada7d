/*
 * Command that hides every same-named fracture property across all fracture networks, by passing
 * false to its base.
 */
using Slb.Ocean.Petrel.Commands;
using Slb.Ocean.Petrel.Contexts;

namespace TT.Plugins
{
    public class PropertyClearAllCommand : PropertySetClearAllCommand
    {
        public static string ID = "TT.Plugins.PropertyClearAllCommand";
        public PropertyClearAllCommand() : base(false) { }
    }
}
