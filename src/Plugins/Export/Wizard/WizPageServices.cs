/*
 * Maps each wizard page type to one IWizPageServices object in a registry reached through the
 * lazily created Instance; callers register, look up and remove entries by type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TT.Plugins.Export.Wizard
{
    public class WizPageServices
    {
        private static WizPageServices instance = null;

        private Dictionary<Type, IWizPageServices> services;

        public WizPageServices()
        {
            services = new Dictionary<Type, IWizPageServices>();
        }

        public static WizPageServices Instance
        {
            get
            {
                if (instance == null) instance = new WizPageServices();
                return instance;
            }
        }

        public IWizPageServices GetServices(Type wizPageType)
        {
            // Returns null for a type never registered or already removed.
            return services.ContainsKey(wizPageType) ? services[wizPageType] : null;
        }

        public void RegisterServices(Type wizPageType, IWizPageServices wpServices)
        {
            // Registering the same type again replaces the earlier entry rather than throwing.
            services[wizPageType] = wpServices;
        }

        public void DeregisterServices(Type wizPageType)
        {
            if (services.ContainsKey(wizPageType)) services.Remove(wizPageType);
        }
    }
}
