using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace TT.Plugins.Export.Controls
{
    /// <summary>
    /// The wells' options: the interval the logs are resampled at, and what T7 makes of a well
    /// top whose surface is neither a horizon nor a fault (13 a horizon, 18 a fault).
    /// </summary>
    public class WellExportControl : UserControl
    {
        private const short SURFTYPE_HORIZON = 13;
        private const short SURFTYPE_FAULT = 18;

        private TextBox sampleText;
        private ComboBox interfaceCombo;

        public event EventHandler InterfaceComboChanged;

        public WellExportControl(double sampleInterval, short interfaceMap)
        {
            this.Text = "Wells";
            this.Size = new Size(327, 80);
            Controls.Add(new Label { Text = "Log sample interval:", Location = new Point(3, 6), Size = new Size(120, 20) });
            sampleText = new TextBox { Name = "sampleText", Text = sampleInterval.ToString(CultureInfo.CurrentCulture), Location = new Point(125, 3), Size = new Size(80, 20) };
            Controls.Add(new Label { Text = "Other well tops as:", Location = new Point(3, 33), Size = new Size(120, 20) });
            interfaceCombo = new ComboBox { Name = "interfaceCombo", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(125, 30), Size = new Size(120, 20) };
            interfaceCombo.Items.AddRange(new object[] { "Horizons", "Faults" });
            interfaceCombo.SelectedIndex = interfaceMap == SURFTYPE_FAULT ? 1 : 0;
            interfaceCombo.SelectedIndexChanged += delegate(object sender, EventArgs e)
            {
                if (InterfaceComboChanged != null)
                    InterfaceComboChanged(this, e);
            };
            Controls.Add(sampleText);
            Controls.Add(interfaceCombo);
        }

        public double SampleInterval
        {
            get { return Double.Parse(sampleText.Text, CultureInfo.CurrentCulture); }
        }

        public short InterfaceMap
        {
            get { return interfaceCombo.SelectedIndex == 1 ? SURFTYPE_FAULT : SURFTYPE_HORIZON; }
        }
    }
}
