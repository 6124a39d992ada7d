/*
 * Contract for objects that hold a ColorTable and expose an OnChanged call.
 */
using Slb.Ocean.Petrel.DomainObject.ColorTables;
using Slb.Ocean.Petrel.UI;


namespace TT.CDO
{
    public interface IColorTableSource
    {
		ColorTable ColorTable { get; set; }
         void OnChanged();
    }
}
