using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TT.Plugins.Export.Controls
{
    /// <summary>The logs of the checked wells, by name; the checked ones are sent.</summary>
    public class LogExportControl : UserControl
    {
        private CheckedListBox logList;

        public LogExportControl()
        {
            this.Text = "Logs";
            this.Size = new Size(327, 200);
            logList = new CheckedListBox { Name = "logList", Dock = DockStyle.Fill, CheckOnClick = true };
            Controls.Add(logList);
        }

        public Dictionary<string, bool> Logs
        {
            get
            {
                Dictionary<string, bool> logs = new Dictionary<string, bool>();
                for (int i = 0; i < logList.Items.Count; i++)
                    logs[(string)logList.Items[i]] = logList.GetItemChecked(i);
                return logs;
            }
            set
            {
                logList.Items.Clear();
                foreach (string log in value.Keys)
                    logList.Items.Add(log, value[log]);
            }
        }
    }
}
