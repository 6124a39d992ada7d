/*
 * Lets the user pick 3D seismic cubes for export, each with its own CubeSettings, and passes the
 * link box state to the cube control's Link flag. SetCubes syncs the combo box with a list of
 * cubes. The cube control shows only the selected cube, so each selection change first writes its
 * settings back to the entry for the cube it holds, then loads the new cube. GetCubes saves the
 * same way before returning every entry, or an empty dictionary when export is unchecked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.UI.Controls;

using TT.Plugins.Export.Util;
using TT.Util;

namespace TT.Plugins.Export.Controls
{
    public partial class Seismic3dExportControl : UserControl
    {
        /// <summary>
        /// Settings start as CubeSettings built from the cube and are replaced with the cube
        /// control's copy each time the entry is saved.
        /// </summary>
        private class SeismicComboData
        {
            public SeismicCube Cube { get; private set; }
            public CubeSettings Settings { get; set; }

            public SeismicComboData(SeismicCube cube)
            {
                this.Cube = cube;
                this.Settings = new CubeSettings(cube);
            }
        }

        public Seismic3dExportControl()
        {
            InitializeComponent();
            HighDpiHelper.AdjustControlImagesDpiScale(this);
        }

        /// <summary>
        /// Each assignment raises CheckedChanged only if it differs from the designer default (link
        /// unchecked, export checked); the link handler forwards the value to the cube control, and
        /// unchecking export disables the inputs.
        /// </summary>
        public Seismic3dExportControl(bool exportSeis, bool seisLink)
            : this()
        {
            this.linkCheck.Checked = seisLink;
            this.seisCheck.Checked = exportSeis;
        }

        public bool ExportSeismic
        {
            get
            {
                return this.seisCheck.Checked;
            }
            // Goes through the check box so its handler updates enabling and the tab title.
            set
            {
                this.seisCheck.Checked = value;
            }
        }

        public bool SeismicLink
        {
            get
            {
                return this.linkCheck.Checked;
            }
            // The link box's handler copies this to cubeControl.Link.
            set
            {
                this.linkCheck.Checked = value;
            }
        }

        /// <summary>
        /// Cubes already listed keep their settings; removal uses List.Contains. Example: items X,
        /// Y and cubes [Y, Z] leave Y untouched, add Z with fresh settings and drop X.
        /// </summary>
        public void SetCubes(List<SeismicCube> cubes)
        {
            // Add new cubes
            foreach (SeismicCube cube in cubes)
            {
                if (GetComboBoxItem(cube) == null)
                {
                    var data = new SeismicComboData( cube );
                    var item = new ComboBoxItem(data);
                    item.Text = cube.Name;
                    item.Image = HighDpiHelper.ScaleImage(this.seisCombo, DomUtils.GetDomainObjectImage(cube));
                    this.seisCombo.Items.Add(item);
                }
            }

            // Remove old ones not used anymore
            var toRemove = new List<ComboBoxItem>();
            foreach (ComboBoxItem item in this.seisCombo.Items)
            {
                var data = item.Value as SeismicComboData;
                if (!cubes.Contains(data.Cube))
                    toRemove.Add(item);
            }
            foreach (ComboBoxItem item in toRemove)
                this.seisCombo.Items.Remove(item);

            // Setting index 0 raises SelectedIndexChanged, which loads the first cube into the
            // cube control.
            if (this.seisCombo.Items.Count > 0 && this.seisCombo.SelectedIndex == -1)
                this.seisCombo.SelectedIndex = 0;

            this.UpdateTabText();
        }

        public Dictionary<SeismicCube, CubeSettings> GetCubes()
        {
            var cubes = new Dictionary<SeismicCube, CubeSettings>();
            if (this.seisCheck.Checked)
            {
                // Pulls edits of the cube on screen into its entry before the entries are read.
                this.SaveSettingsFromUI();
                foreach (ComboBoxItem item in this.seisCombo.Items)
                {
                    var data = item.Value as SeismicComboData;
                    cubes.Add(data.Cube, data.Settings);
                }
            }
            return cubes;
        }

        private ComboBoxItem GetComboBoxItem(SeismicCube cube)
        {
            ComboBoxItem item = null;
            foreach (ComboBoxItem i in this.seisCombo.Items)
            {
                var data = i.Value as SeismicComboData;
                if (data.Cube == cube)
                {
                    item = i;
                    break;
                }
            }
            return item;
        }

        private void UpdateTabText()
        {
            if (this.Parent != null)
                this.Parent.Text = "3D seismic [" + (this.seisCheck.Checked ? this.seisCombo.Items.Count : 0) + "]";
        }

        private void SaveSettingsFromUI()
        {
            // The cube control's own cube identifies the entry to update; nothing is saved if that
            // cube has left the combo.
            SeismicCube currCube = this.cubeControl.Cube;
            if (currCube != null)
            {
                ComboBoxItem item = this.GetComboBoxItem(currCube);
                if (item != null)
                {
                    var data = item.Value as SeismicComboData;
                    data.Settings = this.cubeControl.Settings;
                }
            }
        }

        private void seisCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Runs before SetCube below, while the cube control still holds the previous cube, so
            // its settings reach the right entry.
            this.SaveSettingsFromUI();
            ComboBoxItem item = this.seisCombo.SelectedItem as ComboBoxItem;
            if (item != null)
            {
                var data = item.Value as SeismicComboData;
                this.cubeControl.SetCube(data.Cube, data.Settings);
            }
        }

        private void linkCheck_CheckedChanged(object sender, EventArgs e)
        {
            this.cubeControl.Link = this.linkCheck.Checked;
        }

        private void seisCheck_CheckedChanged(object sender, EventArgs e)
        {
            this.seisLabel.Enabled = this.seisCheck.Checked;
            this.seisCombo.Enabled = this.seisCheck.Checked;
            this.seisTip.Enabled = this.seisCheck.Checked;
            this.linkCheck.Enabled = this.seisCheck.Checked;
            this.cubeControl.Enabled = this.seisCheck.Checked;
            this.UpdateTabText();
        }
    }
}
