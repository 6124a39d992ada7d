/*
 * Connects a continuous display-method object to Petrel's colour table handling, letting it use
 * either a shared or a private colour table and keeping the chosen shared table on that object.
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
    public class ContinuousDMColorTableInfo : ColorTableInfo
    {
        ContinuousDMDomainObject dm;

        public ContinuousDMColorTableInfo(ContinuousDMDomainObject dm)
        {
            this.dm = dm;
        }

        #region ColorTableInfo Members

        public override ColorTableSupport ColorTableSupport
        {
            get { return ColorTableSupport.SharedAndPrivateColorTable; }
        }

        public override ColorTable CurrentSharedColorTable
        {
            get
            {
                return dm.ColorTable;
            }
            // The table is stored on the object before the change event is raised, so listeners
            // that read CurrentSharedColorTable see the new table.
            set
            {
                dm.ColorTable = value;
                OnCurrentSharedColorTableChanged(dm);
            }
        }

        public override bool CanChangeCurrentSharedColorTable
        {
            get { return true; }
        }

        public override bool CanHavePrivateColorTable
        {
            get { return true; }
        }

        #endregion
    }
}
