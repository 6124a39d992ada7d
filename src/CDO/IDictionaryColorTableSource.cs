/*
 * Contract for objects that hold a DictionaryColorTable and expose an OnChanged call.
 */
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.DomainObject.ColorTables;

namespace TT.CDO
{
    public interface IDictionaryColorTableSource
    {
        DictionaryColorTable DictionaryColorTable { get; set; }
         void OnChanged();
    }
}
