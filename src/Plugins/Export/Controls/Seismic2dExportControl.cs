/*
 * Lets the user pick 2D seismic collections for export and keep separate volume settings for each.
 * SetSeismicCollections syncs the combo box with the given collections, and each entry carries its
 * line collections and its own VolSettings. The volume control shows only the selected entry, so
 * each selection change first writes the shown settings back to the entry named by currColl, then
 * loads the new one. GetSeismicCollections saves the same way before reading every entry, and
 * returns an empty dictionary while the export box is unchecked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.UI.Controls;

using TT.Plugins.Export.Util;
using TT.Util;

namespace TT.Plugins.Export.Controls
{
    public partial class Seismic2dExportControl : UserControl
    {
        private class SeismicComboData
        {
            public SeismicCollection SeismicCollection { get; private set; }
            public List<SeismicLine2DCollection> Lines { get; private set; }
            public VolSettings Settings { get; set; }

            public SeismicComboData(SeismicCollection coll, List<SeismicLine2DCollection> lines)
            {
                this.SeismicCollection = coll;
                this.Lines = lines;
                this.Settings = new VolSettings();
            }
        }

        /// <summary>
        /// Collection whose settings the volume control shows; null before the first selection, and
        /// if it has since left the combo, saving finds no item and does nothing.
        /// </summary>
        private SeismicCollection currColl;

        public Seismic2dExportControl()
        {
            InitializeComponent();
            HighDpiHelper.AdjustControlImagesDpiScale(this);
        }

        /// <summary>
        /// Checked raises CheckedChanged only when it differs from the designer default of true, so
        /// passing false disables the inputs.
        /// </summary>
        public Seismic2dExportControl(bool exportSeis)
            : this()
        {
            this.seisCheck.Checked = exportSeis;
        }

        public bool ExportSeismic
        {
            get
            {
                return this.seisCheck.Checked;
            }
        }

        /// <summary>
        /// Entries already present, matched with == on the collection, keep the lines and settings
        /// they were created with; only new keys get entries, and entries whose collection is not a
        /// key are dropped. Example: items A, B and keys B, C leave B with its edits, add C and
        /// drop A.
        /// </summary>
        public void SetSeismicCollections(Dictionary<SeismicCollection, List<SeismicLine2DCollection>> colls)
        {
            // Add new collections
            foreach (SeismicCollection coll in colls.Keys)
            {
                if( GetComboBoxItem(coll) == null )
                {
                    var data = new SeismicComboData(coll, colls[coll]);
                    var item = new ComboBoxItem(data);
                    item.Text = coll.Name;
                    item.Image = HighDpiHelper.ScaleImage(this.seisCombo, DomUtils.GetDomainObjectImage(coll));
                    this.seisCombo.Items.Add(item);
                }
            }

            // Remove old ones not used anymore
            var toRemove = new List<ComboBoxItem>();
            foreach (ComboBoxItem item in this.seisCombo.Items)
            {
                var data = item.Value as SeismicComboData;
                if (!colls.ContainsKey(data.SeismicCollection))
                    toRemove.Add(item);
            }
            foreach (ComboBoxItem item in toRemove)
                this.seisCombo.Items.Remove(item);

            // Selecting index 0 raises SelectedIndexChanged, which loads that entry into the
            // volume control; an existing selection is left alone.
            if (this.seisCombo.Items.Count > 0 && this.seisCombo.SelectedIndex == -1)
                this.seisCombo.SelectedIndex = 0;

            this.UpdateTabText();
        }

        public Dictionary<SeismicCollection, VolSettings> GetSeismicCollections()
        {
            Dictionary<SeismicCollection,VolSettings> colls = new Dictionary<SeismicCollection,VolSettings>();
            if(this.seisCheck.Checked)
            {
                // Saves first so edits to the entry on screen are included; keys cannot collide
                // because at most one item exists per collection.
                this.SaveSettingsFromUI();
                foreach( ComboBoxItem item in this.seisCombo.Items)
                {
                    var data = item.Value as SeismicComboData;
                    colls.Add(data.SeismicCollection, data.Settings);
                }
            }
            return colls;
        }

        private void SaveSettingsFromUI()
        {
            if (this.currColl != null)
            {
                var item = this.GetComboBoxItem(this.currColl);
                if (item != null)
                {
                    var data = item.Value as SeismicComboData;
                    data.Settings = this.volControl.Settings;
                }
            }
        }

        /// <summary>
        /// Linear search that returns null when no item holds coll; every item's Value is expected
        /// to be a SeismicComboData.
        /// </summary>
        private ComboBoxItem GetComboBoxItem(SeismicCollection coll)
        {
            ComboBoxItem item = null;
            foreach (ComboBoxItem i in this.seisCombo.Items)
            {
                var data = i.Value as SeismicComboData;
                if (data.SeismicCollection == coll)
                {
                    item = i;
                    break;
                }
            }
            return item;
        }

        private void seisCheck_CheckedChanged(object sender, EventArgs e)
        {
            this.seisLabel.Enabled = this.seisCheck.Checked;
            this.seisCombo.Enabled = this.seisCheck.Checked;
            this.seisTip.Enabled = this.seisCheck.Checked;
            this.volControl.Enabled = this.seisCheck.Checked;
            this.UpdateTabText();
        }

        private void seisCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Must run before currColl is reassigned below, so the shown settings go to the entry
            // being left.
            this.SaveSettingsFromUI();
            ComboBoxItem item = this.seisCombo.SelectedItem as ComboBoxItem;
            if (item != null)
            {
                var data = item.Value as SeismicComboData;
                this.volControl.Update(data.Lines, data.Settings, this.seisCheck.Checked);
                this.currColl = data.SeismicCollection;
            }
        }

        private void UpdateTabText()
        {
            // Skipped until the control sits in a container; an unchecked box shows a count of 0.
            if (this.Parent != null)
                this.Parent.Text = "2D seismic [" + (this.seisCheck.Checked ? this.seisCombo.Items.Count : 0) + "]";
        }
    }
}
