using System;
using System.Drawing;
using System.Windows.Forms;

using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.DomainConversion;

using TT.Util;

namespace TT.Plugins.Export.Controls
{
    /// <summary>
    /// The General page's options: what to do with objects T7 already has, how to match them,
    /// what to do on an error, how to name the objects sent, the domain conversion model, the log
    /// file and the protocol version written.
    /// </summary>
    public class GeneralExportControl : UserControl
    {
        private ComboBox exportModeCombo;
        private ComboBox matchModeCombo;
        private ComboBox errorModeCombo;
        private ComboBox nameGenCombo;
        private ComboBox dcModelCombo;
        private CheckBox logToFileCheck;
        private TextBox logFileText;
        private ComboBox versionCombo;
        private int row = 0;

        public GeneralExportControl(short exportMode, short matchMode, short errorMode, short nameGen, string dcModelGuid, bool logToFile, string logFile, int exportVersion)
        {
            this.Text = "Options";
            this.Size = new Size(290, 260);

            exportModeCombo = AddCombo("exportModeCombo", "Existing objects:", "Update all", "Update data only", "Skip");
            exportModeCombo.SelectedIndex = exportMode;
            matchModeCombo = AddCombo("matchModeCombo", "Match objects by:", "Unique ID", "Name");
            matchModeCombo.SelectedIndex = matchMode;
            errorModeCombo = AddCombo("errorModeCombo", "On error:", "Continue", "Abort");
            errorModeCombo.SelectedIndex = errorMode;
            nameGenCombo = AddCombo("nameGenCombo", "Names:", "Automatic", "Object name", "Tree path");
            nameGenCombo.SelectedIndex = nameGen;

            // The domain conversion models of the project's model folders, after "None".
            dcModelCombo = AddCombo("dcModelCombo", "Domain conversion:", "None");
            object dcModel = dcModelGuid != null ? DroidMapper.Instance.GetFirstDomainObject(dcModelGuid, typeof(DomainConversionModel)) : null;
            dcModelCombo.SelectedIndex = 0;
            if (PetrelProject.IsPrimaryProjectOpen)
                foreach (ModelCollection coll in PetrelProject.PrimaryProject.ModelCollections)
                    foreach (DomainConversionModel model in coll.DomainConversionModels)
                    {
                        dcModelCombo.Items.Add(new ModelItem(model));
                        if (model == dcModel)
                            dcModelCombo.SelectedIndex = dcModelCombo.Items.Count - 1;
                    }

            versionCombo = AddCombo("versionCombo", "Protocol version:", "20", "18");
            versionCombo.SelectedItem = exportVersion.ToString();
            if (versionCombo.SelectedIndex < 0)
                versionCombo.SelectedIndex = 0;

            logToFileCheck = new CheckBox { Name = "logToFileCheck", Text = "Log to file:", Checked = logToFile, Location = new Point(10, 12 + 28 * row), Size = new Size(110, 20) };
            logFileText = new TextBox { Name = "logFileText", Text = logFile, Location = new Point(125, 12 + 28 * row), Size = new Size(150, 20), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            Controls.Add(logToFileCheck);
            Controls.Add(logFileText);
        }

        private ComboBox AddCombo(string name, string label, params string[] items)
        {
            Controls.Add(new Label { Text = label, Location = new Point(10, 15 + 28 * row), Size = new Size(110, 20) });
            ComboBox combo = new ComboBox { Name = name, DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(125, 12 + 28 * row), Size = new Size(150, 20), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            combo.Items.AddRange(items);
            Controls.Add(combo);
            row++;
            return combo;
        }

        private class ModelItem
        {
            public DomainConversionModel Model;
            public ModelItem(DomainConversionModel model) { Model = model; }
            public override string ToString() { return Model.Name; }
        }

        public short ExportMode { get { return (short)exportModeCombo.SelectedIndex; } }

        public short MatchMode { get { return (short)matchModeCombo.SelectedIndex; } }

        public short ErrorMode { get { return (short)errorModeCombo.SelectedIndex; } }

        public short NameGen { get { return (short)nameGenCombo.SelectedIndex; } }

        public bool LogToFile { get { return logToFileCheck.Checked; } }

        public string LogFile { get { return logFileText.Text; } }

        public int ExportVersion { get { return Int32.Parse((string)versionCombo.SelectedItem); } }

        /// <summary>The chosen model, or null for none.</summary>
        public DomainConversionModel DCModel
        {
            get
            {
                ModelItem item = dcModelCombo.SelectedItem as ModelItem;
                return item != null ? item.Model : null;
            }
        }
    }
}
