/*
 * Connects a dictionary (discrete) display-method object to Petrel's dictionary colour table
 * handling, reporting support for a shared table only.
 */
using Slb.Ocean.Petrel;
    using Slb.Ocean.Petrel.Basics;
    using Slb.Ocean.Petrel.DomainObject;
    using Slb.Ocean.Petrel.DomainObject.ColorTables;
    using Slb.Ocean.Petrel.Internal;
    using Slb.Ocean.Petrel.PropertyBinding;
    using Slb.Ocean.Petrel.UI;
    using Slb.Ocean.Petrel.UI.Controls;

namespace TT.CDO
{
    public class DictionaryDMColorTableInfo : DictionaryColorTableInfo
    {
        /// <summary>
        /// The object whose DictionaryColorTable this wrapper reads and replaces.
        /// </summary>
        DictionaryDMDomainObject dm;

        public DictionaryDMColorTableInfo(DictionaryDMDomainObject dm)
        {
            this.dm = dm;
        }

        #region ColorTableInfo Members

        public override DictionaryColorTableSupport ColorTableSupport
        {
            get
            {
                return DictionaryColorTableSupport.OnlySharedColorTable;
            }
        }

        public override DictionaryColorTable CurrentSharedDictionaryColorTable
        {
            get
            {
                return dm.DictionaryColorTable;
            }
            // Stores the table on the object, then calls its OnChanged before raising the colour
            // table change event, so the object's own change notification goes out first.
            set
            {
                dm.DictionaryColorTable = value;
                dm.OnChanged();
                OnCurrentSharedDictionaryColorTableChanged(dm);
            }
        }

        public override bool CanChangeCurrentSharedDictionaryColorTable
        {
            get { return true; }
        }

        public override bool CanHavePrivateDictionaryColorTable
        {
            get { return true; }
        }

        #endregion
    }
}
