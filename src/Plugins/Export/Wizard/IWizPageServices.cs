/*
 * Service through which a wizard page gets checked objects of type T, filtered by a DomTreeView
 * validity delegate.
 */
using System.Collections.Generic;

using Slb.Ocean.Petrel.Contexts;

using TT.Plugins.Export.Tree;
using TT.CDO;

namespace TT.Plugins.Export.Wizard
{
    public interface IWizPageServices
    {
		List<T> GetCheckedObjects<T>(DomTreeView.ValidObjDelegate<T> valid);
    }
}
