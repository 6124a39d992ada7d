using System.Collections.Generic;

using Slb.Ocean.Petrel.DomainObject.PillarGrid;

namespace TT.Plugins.Export.Util
{
    /// <summary>
    /// A grid property and the T7 attributes that it fills, as ATTRIBS sends them.
    /// </summary>
    public class PropAttribs
    {
        public PropAttribs(Property property)
        {
            Property = property;
            Attribs = new List<string>();
        }

        public Property Property { get; private set; }

        public List<string> Attribs { get; private set; }
    }
}
