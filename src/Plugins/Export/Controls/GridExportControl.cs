using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Slb.Ocean.Petrel.DomainObject.PillarGrid;

namespace TT.Plugins.Export.Controls
{
    /// <summary>
    /// The grids' options: attributes sent under their T7 (Eclipse keyword) aliases or under the
    /// properties' own names, fault faces numbered natively (from 1) or from 0, and what becomes
    /// of the grid's faults. Enabled while a grid is to be exported.
    /// </summary>
    public class GridExportControl : UserControl
    {
        public const short FAULTS_NONE = 0;
        public const short FAULTS_EXPORT = 1;
        public const short FAULTS_EXTRACT = 2;

        private CheckBox aliasCheck;
        private CheckBox nativeCheck;
        private ComboBox faultCombo;

        public GridExportControl(bool indexFrom1, bool useAlias, short faultHandling)
        {
            this.Text = "Grids";
            this.Size = new Size(327, 90);
            aliasCheck = new CheckBox { Name = "aliasCheck", Text = "Send attributes under their aliases", Checked = useAlias, Location = new Point(3, 3), Size = new Size(250, 20) };
            nativeCheck = new CheckBox { Name = "nativeCheck", Text = "Native indexing (from 1)", Checked = indexFrom1, Location = new Point(3, 27), Size = new Size(250, 20) };
            faultCombo = InterpExportControl.AddCombo(this, "faultCombo", "Faults:", 54);
            faultCombo.Items.AddRange(new object[] { "Not sent", "Sent as grid faults", "Extracted by T7" });
            faultCombo.SelectedIndex = faultHandling;
            Controls.AddRange(new Control[] { aliasCheck, nativeCheck });
            Enabled = false;
        }

        public bool UseAlias { get { return aliasCheck.Checked; } }

        public bool NativeIndexing { get { return nativeCheck.Checked; } }

        public short FaultHandling { get { return (short)faultCombo.SelectedIndex; } }

        public List<Grid> Grids { set { Enabled = value.Count > 0; } }
    }
}
