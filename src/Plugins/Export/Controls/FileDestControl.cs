using System;
using System.Drawing;
using System.Windows.Forms;

namespace TT.Plugins.Export.Controls
{
    /// <summary>
    /// The file destination: the file T7 imports, and whether interpretation is written in time,
    /// depth or both.
    /// </summary>
    public class FileDestControl : UserControl
    {
        public delegate void FileChangedHandler(object sender, EventArgs e);

        public event FileChangedHandler FileChanged;

        private TextBox fileText;
        private Button browseButt;
        private ComboBox formatCombo;

        public FileDestControl(string filePath, short interpFormat)
        {
            this.Size = new Size(284, 169);
            fileText = new TextBox { Name = "fileText", Text = filePath ?? "", Location = new Point(35, 3), Size = new Size(184, 20), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            browseButt = new Button { Name = "browseButt", Text = "Browse", Location = new Point(224, 1), Size = new Size(60, 23), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            // In the order of the values: time only, depth only, time and depth.
            formatCombo = new ComboBox { Name = "formatCombo", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(90, 32), Size = new Size(130, 20) };
            formatCombo.Items.AddRange(new object[] { "Time only", "Depth only", "Time and depth" });
            formatCombo.SelectedIndex = interpFormat;
            fileText.TextChanged += new EventHandler(file_Changed);
            formatCombo.SelectedIndexChanged += new EventHandler(file_Changed);
            browseButt.Click += new EventHandler(browseButt_Click);
            Controls.Add(new Label { Text = "File:", Location = new Point(0, 6), Size = new Size(35, 20) });
            Controls.Add(fileText);
            Controls.Add(browseButt);
            Controls.Add(new Label { Text = "Interpretation:", Location = new Point(0, 35), Size = new Size(90, 20) });
            Controls.Add(formatCombo);
        }

        public string FilePath { get { return fileText.Text; } }

        public short InterpFormat { get { return (short)formatCombo.SelectedIndex; } }

        private void browseButt_Click(object sender, EventArgs e)
        {
            SaveFileDialog chooser = new SaveFileDialog();
            chooser.FileName = fileText.Text;
            if (chooser.ShowDialog() == DialogResult.OK)
                fileText.Text = chooser.FileName;
        }

        private void file_Changed(object sender, EventArgs e)
        {
            if (FileChanged != null)
                FileChanged(this, e);
        }
    }
}
