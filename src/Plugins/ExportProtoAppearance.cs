/*
 * Supplies the fixed description text, display name, icon resource name and web link that the
 * module appearance interface asks for; every getter returns a constant value.
 */
using Slb.Ocean.Core;
using System;

namespace TT.Plugins
{
    class ExportProtoAppearance : IModuleAppearance
    {
        public string Description
        {
            get
            {
                return
                "A module provided by Syledor Geoscience Limited\n" +
                "allowing the transfer of data between Petrel and T7";
            }
        }

        public string DisplayName
        {
            get
            {
                return "Syledor Link Module";
            }
        }

        public string ImageResourceName
        {
            get
            {
                return "teltanix.tt_icon";
            }
        }

        public Uri ModuleUri
        {
            // A new Uri object is built on each read of this property.
            get { return new Uri("http://www.teltanix.example"); } 
        }
    }
}
