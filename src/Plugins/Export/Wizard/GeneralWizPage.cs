/*
 * Builds the general page of the export wizard, where two push-button radios choose between a
 * server and a file destination and the matching destination control is shown inside destPanel.
 * The constructor restores earlier choices from Settings.Instance and from static fields, then
 * adds the general settings control as a settings tab. SaveSettings writes the current choices
 * back, and the read-only properties forward to whichever child control holds each value. Changes
 * from the radios or from either destination control are re-raised as one DestinationChanged
 * event.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Design;

using TT.Util;

using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Well;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.UI.Controls;
using Slb.Ocean.Basics;

namespace TT.Plugins.Export.Wizard
{
    public partial class GeneralWizPage : ExportWizPage
    {
        #region Constants

        /// <summary>
        /// Destination codes returned by Destination and kept in Settings; any stored value other
        /// than DEST_SERVER is treated as a file destination.
        /// </summary>
        public const int DEST_SERVER = 0;
        public const int DEST_FILE = 1;

        public const short EXPORT_EXISTING_UPDATE_ALL = 0;
        public const short EXPORT_EXISTING_UPDATE_DATA = 1;
        public const short EXPORT_EXISTING_SKIP = 2;

        public const short ERROR_EXPORT_CONTINUE = 0;
        public const short ERROR_EXPORT_ABORT = 1;

        /// <summary>
        /// The values are not in the order time, depth, both: time only is 0, depth only 1 and both
        /// 2.
        /// </summary>
        public const short EXPORT_INTERP_TIMEANDDEPTH = 2;
        public const short EXPORT_INTERP_TIMEONLY = 0;
        public const short EXPORT_INTERP_DEPTHONLY = 1;

        public const short NAME_GEN_AUTO = 0;
        public const short NAME_GEN_OBJECT = 1;
        public const short NAME_GEN_TREE = 2;

        public const short MATCH_BY_UID = 0;
        public const short MATCH_BY_NAME = 1;


        #endregion

        #region Members

        /// <summary>
        /// Both destination controls live as long as the page, so switching destination back and
        /// forth keeps what the user entered in each.
        /// </summary>
        private TT.Plugins.Export.Controls.GeneralExportControl genSettings = null;
        private TT.Plugins.Export.Controls.ServerDestControl serverPanel;
        private TT.Plugins.Export.Controls.FileDestControl filePanel;

        /// <summary>
        /// Static, so host, port and conversion model carry over from one page instance to the next
        /// within the process but are never written to Settings; -1 and null mean nothing has been
        /// saved yet.
        /// </summary>
        private static string host = null;
        private static int port = -1;

        private static string dcModelGuid = null;

        #endregion

        public GeneralWizPage()
        {
            this.InitializeComponent();

            this.SuspendLayout();

            // Built from the host and port kept by the last SaveSettings call.
            serverPanel = new TT.Plugins.Export.Controls.ServerDestControl(host, port);
            serverPanel.ServerChanged += new TT.Plugins.Export.Controls.ServerDestControl.ServerChangedHandler(destPanel_ServerChanged);
            string filePath = Settings.Instance.GeneralWizPage_File;
            short interpFormat = Settings.Instance.GeneralWizPage_InterpFormat;
            filePanel = new TT.Plugins.Export.Controls.FileDestControl(filePath, interpFormat);
            filePanel.FileChanged += new TT.Plugins.Export.Controls.FileDestControl.FileChangedHandler(destPanel_FileChanged);

            int destination = Settings.Instance.GeneralWizPage_Dest;
            // Exactly one radio ends up checked, e.g. a stored 1, or any other non-zero value,
            // checks File.
            serverRadio.Checked = (destination == DEST_SERVER);
            fileRadio.Checked = (destination != DEST_SERVER);

            // Only the chosen control is put in destPanel; the other waits until
            // destRadio_CheckedChanged swaps it in.
            Control c = (destination != DEST_SERVER ? (Control)filePanel : serverPanel);
            c.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.destPanel.Controls.Add(c);

            short exportMode = Settings.Instance.GeneralWizPage_ExportMode;
            short matchMode = Settings.Instance.GeneralWizPage_MatchMode;
            short errorMode = Settings.Instance.GeneralWizPage_ErrorMode;
            short nameGen = Settings.Instance.GeneralWizPage_NameGen;

            bool logToFile = Settings.Instance.GeneralWizPage_LogToFile;
            string logFile = Settings.Instance.GeneralWizPage_LogFile;

            int exportVersion = Settings.Instance.GeneralWizPage_ExportVersion;
            // Int32.MaxValue read from Settings becomes 20 here, and SaveSettings turns 20 back
            // into Int32.MaxValue, so the two mappings must stay in step.
            if (exportVersion == Int32.MaxValue) exportVersion = 20;

            this.genSettings = new TT.Plugins.Export.Controls.GeneralExportControl(exportMode, matchMode, errorMode, nameGen, dcModelGuid, logToFile, logFile, exportVersion);
            AddSettingTab(this.genSettings, null);

            this.ResumeLayout();

            this.PerformLayout();
        }

        #region Implement ExporterWizPage

        /// <summary>
        /// Must run for the page's choices to outlive it; until then Settings and the static fields
        /// still hold the previous values.
        /// </summary>
        public override void SaveSettings()
        {
            Settings.Instance.GeneralWizPage_Dest = (serverRadio.Checked ? DEST_SERVER : DEST_FILE);
            Settings.Instance.GeneralWizPage_ErrorMode = this.genSettings.ErrorMode;
            Settings.Instance.GeneralWizPage_ExportMode = this.genSettings.ExportMode;
            Settings.Instance.GeneralWizPage_MatchMode = this.genSettings.MatchMode;
            Settings.Instance.GeneralWizPage_NameGen = this.genSettings.NameGen;

            Settings.Instance.GeneralWizPage_File = this.filePanel.FilePath;
            Settings.Instance.GeneralWizPage_InterpFormat = this.filePanel.InterpFormat;

            Settings.Instance.GeneralWizPage_LogToFile = this.genSettings.LogToFile;
            Settings.Instance.GeneralWizPage_LogFile = this.genSettings.LogFile;

            // E.g. a version of 20 is stored as Int32.MaxValue, while 18 is stored as 18.
            Settings.Instance.GeneralWizPage_ExportVersion = (this.genSettings.ExportVersion == 20 ? Int32.MaxValue : this.genSettings.ExportVersion);

            host = this.serverPanel.Host;
            port = this.serverPanel.Port;

            // The model is kept as a GUID string from DroidMapper rather than as the object; with
            // no model selected null is stored.
            dcModelGuid = (this.genSettings.DCModel != null ? DroidMapper.Instance.GetGuid(this.genSettings.DCModel, true) : null);
        }

        /// <summary>
        /// Read from the radios each time, so it can differ from the stored setting until
        /// SaveSettings runs.
        /// </summary>
        public int Destination
        {
            get
            {
                return serverRadio.Checked ? DEST_SERVER : DEST_FILE;
            }
        }

        public string FilePath
        {
            get
            {
                return this.filePanel.FilePath;
            }
        }

        public short InterpFormat
        {
            get
            {
                return this.filePanel.InterpFormat;
            }
        }

        public string ServerHost
        {
            get
            {
                return this.serverPanel.Host;
            }
        }

        public int ServerPort
        {
            get
            {
                return this.serverPanel.Port;
            }
        }

        public int ServerVersion
        {
            get
            {
                return this.serverPanel.Version;
            }
        }

        public short ExportMode
        {
            get
            {
                return this.genSettings.ExportMode;
            }
        }

        public short MatchMode
        {
            get
            {
                return this.genSettings.MatchMode;
            }
        }

        public short ErrorMode
        {
            get
            {
                return this.genSettings.ErrorMode;
            }
        }

        public short NameGen
        {
            get
            {
                return this.genSettings.NameGen;
            }
        }

        public int ExportVersion
        {
            get
            {
                return this.genSettings.ExportVersion;
            }
        }

        public Slb.Ocean.Petrel.DomainObject.DomainConversion.DomainConversionModel DCModel
        {
            get
            {
                return this.genSettings.DCModel;
            }
        }

        public bool LogToFile
        {
            get
            {
                return this.genSettings.LogToFile;
            }
        }

        public string LogFile
        {
            get
            {
                return this.genSettings.LogFile;
            }
        }

        /// <summary>
        /// Raised with this page as sender and empty arguments when the server details, the file
        /// details or the destination radio change.
        /// </summary>
        public event DestinationChangedHandler DestinationChanged;

        public delegate void DestinationChangedHandler(object sender, EventArgs ev);

        #endregion

        #region Event Handlers

        /// <summary>
        /// Re-raises child changes so listeners only have to subscribe to the page.
        /// </summary>
        private void destPanel_ServerChanged(object sender, EventArgs e)
        {
            if (DestinationChanged != null) DestinationChanged(this, new EventArgs());
        }

        private void destPanel_FileChanged(object sender, EventArgs e)
        {
            if (DestinationChanged != null) DestinationChanged(this, new EventArgs());
        }

        /// <summary>
        /// Wired to Click on both radios. The cleared panel is refilled with the chosen control,
        /// sized to destPanel's current size and anchored on all sides so it follows later resizes;
        /// without the explicit size it would keep the size it had when last removed.
        /// DestinationChanged fires even when the already checked radio is clicked again.
        /// </summary>
        private void destRadio_CheckedChanged(object sender, EventArgs e)
        {
            int destination = (serverRadio.Checked ? DEST_SERVER : DEST_FILE);
            Control pToDock1 = (destination != DEST_SERVER ? (Control)filePanel : serverPanel);

            destPanel.Controls.Clear();
            destPanel.Controls.Add(pToDock1);
            destPanel.Controls[0].Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pToDock1.Size = new Size(this.destPanel.Size.Width, this.destPanel.Size.Height);
            pToDock1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            if (DestinationChanged != null) DestinationChanged(this, new EventArgs());
        }

        #endregion

        private void GeneralWizPage_ParentChanged(object sender, EventArgs e)
        {
            // Names the hosting container "General" each time the page is attached; on removal the
            // parent is null and nothing is done.
            if (this.Parent != null) this.Parent.Text = "General";
        }
    }
}
