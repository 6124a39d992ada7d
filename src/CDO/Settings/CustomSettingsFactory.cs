/*
 * Supplies one "Style" dialog page for vector-field and well-path domain objects, choosing the
 * settings control by object type and, for vector fields, by refIdx. Each page's lambda returns
 * the control built up front. The control's ApplyCallback is hooked to the page's Apply event, so
 * the dialog's Apply/OK reaches it.
 */
using System;

using Slb.Ocean.Petrel.UI;

namespace TT.CDO.Settings {
	public class CustomSettingsFactory : IDialogPageFactory {
		public bool IsMatch(Object domainObject) {
			return domainObject is EdVectorFieldDomainObject || domainObject is EdWellPathDomainObject;
		}

		public void CreatePages(Object domainObject, DialogPageCollection settingsPages) {
			if (domainObject is EdVectorFieldDomainObject) {
				EdVectorFieldDomainObject eddp = domainObject as EdVectorFieldDomainObject;
				if (eddp == null) return;
				DialogPage dp;
				// A refIdx of -1 gets the strain control. Any other value gets the vector-field
				// style control.
				if (eddp.refIdx != -1) {
					EdvfStyleSettingsControl ssc = new EdvfStyleSettingsControl(eddp);
					dp = new DialogPage("Style", (a, e) => { return ssc; });
					dp.Apply += ssc.ApplyCallback;
				}
				else {
					StrainStyleSettingsControl ssc = new StrainStyleSettingsControl(eddp);
					dp = new DialogPage("Style", (a, e) => { return ssc; });
					dp.Apply += ssc.ApplyCallback;
				}
				// The page is tied to the object it edits before it is added to the collection.
				dp.DomainObject = domainObject;
				settingsPages.Add(dp);
			}
			else if (domainObject is EdWellPathDomainObject) {
				EdWellPathDomainObject eddw = domainObject as EdWellPathDomainObject;
				if (eddw == null) return;

				EddwStyleSettingsControl ssc = new EddwStyleSettingsControl(eddw);
				DialogPage dp = new DialogPage("Style", (a, e) => { return ssc; });
				dp.DomainObject = domainObject;
				dp.Apply += ssc.ApplyCallback;
				settingsPages.Add(dp);
			}
		}
	}
}
