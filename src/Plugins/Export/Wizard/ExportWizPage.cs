using System.Windows.Forms;

namespace TT.Plugins.Export.Wizard
{
    /// <summary>
    /// One page of the export wizard: the page's own controls on the left and its settings tabs on
    /// the right. A settings control sets its tab's caption, as the page sets its own.
    /// </summary>
    public class ExportWizPage : UserControl
    {
        protected TabControl optionsTab;

        public ExportWizPage()
        {
            this.optionsTab = new TabControl();
            this.SuspendLayout();
            this.optionsTab.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this.optionsTab.Location = new System.Drawing.Point(310, 10);
            this.optionsTab.Name = "optionsTab";
            this.optionsTab.Size = new System.Drawing.Size(300, 400);
            this.Controls.Add(this.optionsTab);
            this.Size = new System.Drawing.Size(620, 420);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Shows the control in a tab of its own; the caption, when given, is the tab's text until
        /// the control sets it.
        /// </summary>
        protected TabPage AddSettingTab(Control c, string caption = null)
        {
            TabPage tab = new TabPage(caption ?? c.Text);
            c.Dock = DockStyle.Fill;
            tab.Controls.Add(c);
            optionsTab.TabPages.Add(tab);
            return tab;
        }

        /// <summary>The tab that shows the control, or null while it is not shown.</summary>
        protected TabPage FindSettingTab(Control c)
        {
            foreach (TabPage tab in optionsTab.TabPages)
                if (tab.Controls.Contains(c))
                    return tab;
            return null;
        }

        /// <summary>Takes the control's tab away; the control itself is kept, not disposed.</summary>
        protected void RemoveSettingTab(Control c)
        {
            TabPage tab = FindSettingTab(c);
            if (tab == null)
                return;
            tab.Controls.Remove(c);
            optionsTab.TabPages.Remove(tab);
            tab.Dispose();
        }

        /// <summary>Keeps the page's choices in Settings.</summary>
        public virtual void SaveSettings()
        {
        }
    }
}
