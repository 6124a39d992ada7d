using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TT.Plugins.Export.Controls
{
    /// <summary>
    /// The interpretation's options: the ABFG value given to fault segments that belong to no
    /// polyline, whether T7 clears a fault's segments first, and the fault and horizon properties
    /// sent as time and as depth (none: the geometry, converted).
    /// </summary>
    public class InterpExportControl : UserControl
    {
        internal const string NONE = "(geometry)";

        private NumericUpDown abfgNumber;
        private CheckBox clearCheck;
        private ComboBox timeCombo;
        private ComboBox depthCombo;

        public InterpExportControl(short assignAbfg, bool clearExisting)
        {
            this.Text = "Interpretation";
            this.Size = new Size(327, 120);
            Controls.Add(new Label { Text = "ABFG of orphaned segments:", Location = new Point(3, 6), Size = new Size(160, 20) });
            abfgNumber = new NumericUpDown { Name = "abfgNumber", Location = new Point(165, 3), Size = new Size(60, 20), Minimum = short.MinValue, Maximum = short.MaxValue, Value = assignAbfg };
            clearCheck = new CheckBox { Name = "clearCheck", Text = "Clear existing segments", Checked = clearExisting, Location = new Point(3, 30), Size = new Size(200, 20) };
            timeCombo = AddCombo(this, "timeCombo", "Time from:", 58);
            depthCombo = AddCombo(this, "depthCombo", "Depth from:", 86);
            Controls.AddRange(new Control[] { abfgNumber, clearCheck });
            TimeAttributes = new List<string>();
            DepthAttributes = new List<string>();
        }

        /// <summary>A labelled list to choose from, in the parent.</summary>
        internal static ComboBox AddCombo(Control parent, string name, string label, int y)
        {
            parent.Controls.Add(new Label { Text = label, Location = new Point(3, y + 3), Size = new Size(80, 20) });
            ComboBox combo = new ComboBox { Name = name, DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(85, y), Size = new Size(200, 20) };
            parent.Controls.Add(combo);
            return combo;
        }

        public short AssignAbfg { get { return (short)abfgNumber.Value; } }

        public bool ClearExisting { get { return clearCheck.Checked; } }

        /// <summary>The chosen time property, or null for the geometry.</summary>
        public string SelectedTimeAttribute { get { return Selected(timeCombo); } }

        public string SelectedDepthAttribute { get { return Selected(depthCombo); } }

        public List<string> TimeAttributes { set { Fill(timeCombo, value); } }

        public List<string> DepthAttributes { set { Fill(depthCombo, value); } }

        /// <summary>The chosen name, or null for none.</summary>
        internal static string Selected(ComboBox combo)
        {
            return combo.SelectedIndex > 0 ? (string)combo.SelectedItem : null;
        }

        /// <summary>Lists the names after "none", keeping the choice while it is still listed.</summary>
        internal static void Fill(ComboBox combo, List<string> names)
        {
            object chosen = combo.SelectedItem;
            combo.Items.Clear();
            combo.Items.Add(NONE);
            foreach (string name in names)
                combo.Items.Add(name);
            combo.SelectedIndex = chosen == null ? 0 : Math.Max(0, combo.Items.IndexOf(chosen));
        }
    }
}
