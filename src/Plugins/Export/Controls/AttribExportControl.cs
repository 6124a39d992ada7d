using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Slb.Ocean.Petrel.DomainObject.PillarGrid;

using TT.Plugins.Export.Util;

namespace TT.Plugins.Export.Controls
{
    /// <summary>
    /// A grid's T7 attributes, each filled by one of the grid's checked properties or skipped. An
    /// empty attribute takes the first newly checked property of its template; a choice is kept
    /// while its property stays checked.
    /// </summary>
    public class AttribExportControl : UserControl
    {
        private const string SKIP = "(skip)";

        /// <summary>T7's grid attributes and the template that fills each by default.</summary>
        private static readonly string[,] ATTRIBUTES =
        {
            { "PORO", "Porosity" }, { "PERMX", "Permeability" }, { "PERMY", "Permeability" }, { "PERMZ", "Permeability" }, { "NTG", "Net/Gross" }
        };

        private GridAttribs attribs = new GridAttribs();
        private List<Property> properties = new List<Property>();
        private Dictionary<string, ComboBox> combos = new Dictionary<string, ComboBox>();
        private bool filling;

        public AttribExportControl(Grid grid)
        {
            Grid = grid;
            this.Text = grid.Name;
            this.Size = new Size(327, 30 + 28 * ATTRIBUTES.GetLength(0));
            for (int a = 0; a < ATTRIBUTES.GetLength(0); a++)
            {
                string attrib = ATTRIBUTES[a, 0];
                ComboBox combo = InterpExportControl.AddCombo(this, attrib, attrib + ":", 3 + 28 * a);
                combo.SelectedIndexChanged += delegate
                {
                    if (!filling)
                        attribs.Map[attrib] = combo.SelectedIndex > 0 ? new PropMapping(properties[combo.SelectedIndex - 1]) : PropMapping.Skip;
                };
                combos.Add(attrib, combo);
            }
        }

        public Grid Grid { get; private set; }

        public void SetProperties(List<Property> props)
        {
            List<Property> added = props.Except(properties).ToList();
            properties = new List<Property>(props);
            Dictionary<string, List<Property>> candidates = new Dictionary<string, List<Property>>();
            foreach (string attrib in combos.Keys)
                candidates.Add(attrib, new List<Property>(props));
            attribs.Properties = candidates;
            filling = true;
            for (int a = 0; a < ATTRIBUTES.GetLength(0); a++)
            {
                string attrib = ATTRIBUTES[a, 0];
                PropMapping mapping;
                if (!attribs.Map.TryGetValue(attrib, out mapping) || mapping.MapObject == null)
                {
                    Property byTemplate = added.FirstOrDefault(p => p.Template.Name == ATTRIBUTES[a, 1]);
                    attribs.Map[attrib] = byTemplate != null ? new PropMapping(byTemplate) : PropMapping.Skip;
                }
                ComboBox combo = combos[attrib];
                combo.Items.Clear();
                combo.Items.Add(SKIP);
                combo.Items.AddRange(props.Select(p => (object)p.Name).ToArray());
                combo.SelectedIndex = props.IndexOf((Property)attribs.Map[attrib].MapObject) + 1;
            }
            filling = false;
        }

        /// <summary>The mapped properties, each with the attributes it fills, in attribute order.</summary>
        public List<PropAttribs> GetPropAttribsWithMappings()
        {
            List<PropAttribs> mapped = new List<PropAttribs>();
            for (int a = 0; a < ATTRIBUTES.GetLength(0); a++)
            {
                Property prop = (Property)attribs.Map[ATTRIBUTES[a, 0]].MapObject;
                if (prop == null)
                    continue;
                PropAttribs propAttribs = mapped.Find(m => m.Property == prop);
                if (propAttribs == null)
                    mapped.Add(propAttribs = new PropAttribs(prop));
                propAttribs.Attribs.Add(ATTRIBUTES[a, 0]);
            }
            return mapped;
        }
    }
}
