namespace TT.Plugins.Export.Util {
    using System.Collections.Generic;
    using Slb.Ocean.Petrel.DomainObject.PillarGrid;

    /// <summary>
    /// Represents grid attributes in a serializable AA type form that
    /// can be used to map onto eclipse attributes, sometimes...
    /// </summary>
    public class GridAttribs {
        /// <summary>
        /// Keys are attribute names; each should also exist in properties, because the lookups
        /// below index it without checking.
        /// </summary>
        private Dictionary<string, PropMapping> map;
        private Dictionary<string, List<Property>> properties;

        /// <summary>
        /// Initializes a new instance of the GridAttribs class.
        /// </summary>
        public GridAttribs() {
            this.map = new Dictionary<string, PropMapping>();
            this.properties = new Dictionary<string, List<Property>>();
        }

        /// <summary>
        /// Gets or sets the map of prop mappings.
        /// </summary>
        public Dictionary<string, PropMapping> Map {
            get {
                return this.map;
            }

            set {
                this.map = value;
            }
        }

        /// <summary>
        /// Gets or sets the properties list.
        /// </summary>
        public Dictionary<string, List<Property>> Properties {
            get {
                return this.properties;
            }

            // Replacing the property lists can leave mappings pointing at properties that are
            // gone. Those attributes are changed to Skip, not removed, so every attribute keeps a
            // key.
            set {
                this.properties = value;
                // Check whether any of the properties in the map
                // are missing, if so we
                // have a stale map, clear any properties which don't
                // have any reference.
                List<string> removals = new List<string>();
                foreach (string attrib in map.Keys) {
                    // Throws KeyNotFoundException if the new dictionary lacks an attribute that
                    // the map has.
                    List<Property> props = properties[attrib];
                    PropMapping mapping = map[attrib];
                    if (mapping.MapObject != null &&
                        !props.Contains((Property)mapping.MapObject)) {
                        removals.Add(attrib);
                    }
                }

                // Marked in a second pass because assigning to a dictionary while enumerating its
                // Keys would invalidate the enumerator.
                foreach (string attrib in removals) {
                    this.map[attrib] = PropMapping.Skip;
                }
            }
        }

        /// <summary>
        /// Check for property in mapping and remove it if
        /// it is found.
        /// </summary>
        /// <param name="prop">Property to remove.</param>
        public void RemoveProperty(Property prop) {
            // Clears prop both from every attribute's candidate list and from any mapping that
            // points at it. Those mappings become Skip rather than being deleted.
            List<string> removals = new List<string>();
            foreach (string attrib in this.map.Keys) {
                List<Property> props = this.properties[attrib];
                PropMapping mapping = this.map[attrib];
                if ((Property)mapping.MapObject == prop) {
                    removals.Add(attrib);
                }

                if (props.Contains(prop)) {
                    props.Remove(prop);
                }
            }

            // Deferred for the same reason as the setter: map is being enumerated above.
            foreach (string attrib in removals) {
                this.map[attrib] = PropMapping.Skip;
            }
        }
    }
}
