/*
 * These tests drive the export window through its controls as a user would, then check what
 * reaches a file, the saved settings, or a test server. Open runs the export command and then
 * looks the window up by its title. ExportToFile and ExportToPeer choose a destination, fill its
 * fields and click Export. Messages swaps Console.Out for a buffer while an action runs, and the
 * tests read the host's message text ("Export completed", "Export failed:") from that buffer.
 * Peer.Server plays the receiving side, either listening on TCP or reading a written file.
 * Settings.Instance is shared by every test and is what carries choices from one window to the
 * next.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Slb.Ocean.Petrel.Contexts;
using TT.Plugins.Export;
using TT.Plugins.Export.Wizard;
using TT.Protocol;
using TT.Util;
using Xunit;

namespace TT.Tests
{
    /// <summary>
    /// Folder and Reopen come from the ProjectTest base.
    /// </summary>
    public class ExportWizardTests : ProjectTest
    {
        /// <summary>Opens the export window as the host's menu command does.</summary>
        internal static Form Open()
        {
            // The command does not return its window, so the window has to be found among the open
            // forms afterwards.
            new ExportCommand().Execute(new Context(new object[0], null));
            // Last picks the most recently opened window with this title, so a window left over
            // from an earlier step is not picked by mistake.
            return Application.OpenForms.Cast<Form>().Last(f => f.Text == "Export to T7");
        }


        /// <summary>Chooses the file destination, types the path and presses Export.</summary>
        internal string ExportToFile(Form window)
        {
            // The default target lies in the test's Folder, and the path is returned so the caller
            // can read the file back.
            return ExportToFile(window, Path.Combine(Folder, "export.t7"));
        }

        internal static string ExportToFile(Form window, string file)
        {
            // The file radio is clicked first because the fileText box only exists while the file
            // destination is chosen; the first test finds it null once the server radio is chosen.
            UiHelpers.Find<RadioButton>(window, "fileRadio").PerformClick();
            UiHelpers.Find<TextBox>(window, "fileText").Text = file;
            // Callers read the file as soon as this returns, so the click has to complete the
            // export before it comes back.
            UiHelpers.Find<Button>(window, "exportButt").PerformClick();
            return file;
        }

        /// <summary>
        /// Exports to the peer's server, typed as host and port, and returns what it printed;
        /// the export must complete.
        /// </summary>
        internal static string ExportToPeer(Form window)
        {
            // The server is started before any field is filled, so that its port is known; said
            // collects everything it prints.
            StringWriter said = new StringWriter();
            Peer.Server peer = new Peer.Server(said, "Peer project");
            peer.Start();
            try
            {
                UiHelpers.Find<RadioButton>(window, "serverRadio").PerformClick();
                UiHelpers.Find<TextBox>(window, "hostText").Text = "127.0.0.1";
                // The port is read from the running server, so any free port it was given will
                // work.
                UiHelpers.Find<TextBox>(window, "portText").Text = peer.TcpPort.ToString();
                // The assertion sits inside try so the server is still stopped when the export
                // does not complete.
                Assert.Contains("Export completed", Messages(() => UiHelpers.Find<Button>(window, "exportButt").PerformClick()));
            }
            finally
            {
                peer.Stop();
            }
            return said.ToString();
        }

        /// <summary>What the peer's server prints of an export to a file.</summary>
        internal static string ReadByPeer(string file)
        {
            StringWriter said = new StringWriter();
            // Read only parses the file's stream, so this server is never started and gets an
            // empty project name.
            using (FileStream read = File.OpenRead(file))
                new Peer.Server(said, "").Read(read);
            return said.ToString();
        }

        /// <summary>What the host's message boxes said while the action ran.</summary>
        internal static string Messages(Action action)
        {
            // The original writer is kept and restored in finally, so a throwing action does not
            // leave the console redirected for later tests.
            TextWriter console = Console.Out;
            StringWriter said = new StringWriter();
            Console.SetOut(said);
            try { action(); }
            finally { Console.SetOut(console); }
            return said.ToString();
        }

        [Fact]
        public void TheWindowShowsTheSavedChoicesAndKeepsWhatWasTypedForEachDestination()
        {
            // The settings are written before Open so that the window starts from them.
            Settings.Instance.GeneralWizPage_Dest = GeneralWizPage.DEST_FILE;
            Settings.Instance.GeneralWizPage_File = "saved.t7";
            Settings.Instance.GeneralWizPage_ErrorMode = GeneralWizPage.ERROR_EXPORT_ABORT;
            Settings.Instance.GeneralWizPage_ExportVersion = 18;
            Form window = Open();
            Assert.True(UiHelpers.Find<RadioButton>(window, "fileRadio").Checked);
            Assert.Equal("saved.t7", UiHelpers.Find<TextBox>(window, "fileText").Text);
            // ERROR_EXPORT_ABORT is shown as entry 1 of the error mode list.
            Assert.Equal(1, UiHelpers.Find<ComboBox>(window, "errorModeCombo").SelectedIndex);
            Assert.Equal("18", UiHelpers.Find<ComboBox>(window, "versionCombo").SelectedItem);

            UiHelpers.Find<RadioButton>(window, "serverRadio").PerformClick();
            // Choosing the server destination removes the file box from the window.
            Assert.Null(UiHelpers.Find<TextBox>(window, "fileText"));
            UiHelpers.Find<TextBox>(window, "hostText").Text = "localhost";
            // An empty port disables Export, and any port number enables it again.
            UiHelpers.Find<TextBox>(window, "portText").Text = "";
            Assert.False(UiHelpers.Find<Button>(window, "exportButt").Enabled);
            UiHelpers.Find<TextBox>(window, "portText").Text = "24990";
            Assert.True(UiHelpers.Find<Button>(window, "exportButt").Enabled);
            // Switching back to the file destination brings back its saved path, and switching to
            // the server again keeps the host that was typed.
            UiHelpers.Find<RadioButton>(window, "fileRadio").PerformClick();
            Assert.Equal("saved.t7", UiHelpers.Find<TextBox>(window, "fileText").Text);
            UiHelpers.Find<RadioButton>(window, "serverRadio").PerformClick();
            Assert.Equal("localhost", UiHelpers.Find<TextBox>(window, "hostText").Text);

            // ExportProcess builds its UI as an ExportWizard.
            Assert.IsType<ExportWizard>(new ExportProcess("Export to T7").CreateUI());
        }

        [Fact]
        public void AnExportToAFileWritesTheOpeningAndExit()
        {
            Form window = Open();
            string file = ExportToFile(window);
            // The whole file is loaded into memory, and every record is read back in the order it
            // was written.
            DataReader r = new DataReader(new MemoryStream(File.ReadAllBytes(file)));
            // Each command starts with a sentinel that has to be skipped before its name.
            r.SkipSentinel();
            // The values are compared as boxed objects, so the short casts matter: a boxed short 0
            // is not equal to a boxed int 0.
            Assert.Equal(new object[] { "LOGIN", 20, (short)0, (short)0, "TIME", "MODE", (short)0, (short)0 },
                new object[] { r.ReadString(), r.ReadInt(), r.ReadShort(), r.ReadShort(), r.ReadString(), r.ReadString(), r.ReadShort(), r.ReadShort() });
            r.SkipSentinel();
            Assert.Equal(new object[] { "CRS", (short)0, (short)1 }, new object[] { r.ReadString(), r.ReadShort(), r.ReadShort() });
            // The CRS record carries the name of the open project's coordinate reference system.
            Assert.Equal(Slb.Ocean.Petrel.PetrelProject.PrimaryProject.GetCoordinateReferenceSystem().Name, r.ReadString());
            r.SkipSentinel();
            Assert.Equal(new object[] { "OFFSET", (short)0, (short)1 }, new object[] { r.ReadString(), r.ReadShort(), r.ReadShort() });
            // For this project both OFFSET values are written as NaN.
            Assert.True(double.IsNaN(r.ReadDouble()) && double.IsNaN(r.ReadDouble()));
            r.SkipSentinel();
            Assert.Equal("EXIT", r.ReadString());
        }

        [Fact]
        public void TheChoicesAreSavedOnExportAndComeBackWhenTheProjectIsReopened()
        {
            Form window = Open();
            // Entry 1 is chosen here because that is what the saved error mode has to bring back
            // after reopening.
            UiHelpers.Find<ComboBox>(window, "errorModeCombo").SelectedIndex = 1;
            UiHelpers.Find<ComboBox>(window, "versionCombo").SelectedItem = "20";
            string file = ExportToFile(window);
            // Choosing "20" is saved as Int32.MaxValue rather than 20, yet it shows as "20" again
            // after reopening.
            Assert.Equal(Int32.MaxValue, Settings.Instance.GeneralWizPage_ExportVersion);

            // Reopening the project closes and disposes the open export window.
            Reopen();
            Assert.True(window.IsDisposed);
            window = Open();
            Assert.Equal(1, UiHelpers.Find<ComboBox>(window, "errorModeCombo").SelectedIndex);
            Assert.Equal("20", UiHelpers.Find<ComboBox>(window, "versionCombo").SelectedItem);
            // The path used for the last export comes back in the file box.
            Assert.Equal(file, UiHelpers.Find<TextBox>(window, "fileText").Text);
            UiHelpers.Find<ComboBox>(window, "versionCombo").SelectedItem = "18";
            // The restored path is used as it stands, and an explicit "18" is saved as the number
            // 18.
            UiHelpers.Find<Button>(window, "exportButt").PerformClick();
            Assert.Equal(18, Settings.Instance.GeneralWizPage_ExportVersion);
        }

        [Fact]
        public void AnExportToTheServerFoundByPingIsAcknowledged()
        {
            StringWriter peerSaid = new StringWriter();
            Peer.Server peer = new Peer.Server(peerSaid, "Peer project");
            // The server is started before the window opens so that its server list can find it.
            peer.Start();
            try
            {
                Form window = Open();
                UiHelpers.Find<RadioButton>(window, "serverRadio").PerformClick();
                ListView servers = UiHelpers.Find<ListView>(window, "serverList");
                // Entries reach the list asynchronously, so Pump runs the message loop until at
                // least one has arrived.
                UiHelpers.Pump(() => servers.Items.Count > 0);
                Assert.Equal("Peer project", servers.Items[0].SubItems[3].Text);
                // Selecting a row of the list fills in the port field from that server.
                servers.Items[0].Selected = true;
                Assert.Equal(peer.TcpPort.ToString(), UiHelpers.Find<TextBox>(window, "portText").Text);
                string said = Messages(() => UiHelpers.Find<Button>(window, "exportButt").PerformClick());
                Assert.Contains("Export completed", said);
            }
            finally
            {
                peer.Stop();
            }
            string[] lines = peerSaid.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            Assert.Equal("LOGIN protocol 20, export mode 0, error mode 0, DEPTH", lines[1]);
            Assert.Equal("MODE export mode 0, error mode 0", lines[2]);
            Assert.StartsWith("CRS op 0, gui 1:", lines[3]);
            Assert.StartsWith("OFFSET op 0, gui 1:", lines[4]);
            Assert.Equal("EXIT", lines[5]);
        }

        [Fact]
        public void AnErrorAckEndsTheExportWithItsMessage()
        {
            // Port 0 lets the system choose a free port, which is then read from LocalEndpoint.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // A hand-written server reads the LOGIN fields, accepts with version 20 and "OK",
            // reads the next command's name and two shorts, and answers that command with an error
            // acknowledgement instead of "OK".
            Thread refuse = new Thread(() =>
            {
                using (TcpClient client = server.AcceptTcpClient())
                {
                    DataReader r = new DataReader(client.GetStream());
                    DataWriter w = new DataWriter(client.GetStream());
                    r.SkipSentinel();
                    r.ReadString(); r.ReadInt(); r.ReadShort(); r.ReadShort(); r.ReadString();
                    w.Write(20); w.Write("OK"); w.Flush();
                    r.ReadString(); r.ReadShort(); r.ReadShort();
                    w.Write("ERR-W: The project is read-only"); w.Flush();
                    r.ReadString();
                }
            });
            refuse.Start();
            Form window = Open();
            UiHelpers.Find<RadioButton>(window, "serverRadio").PerformClick();
            UiHelpers.Find<TextBox>(window, "hostText").Text = "127.0.0.1";
            UiHelpers.Find<TextBox>(window, "portText").Text = ((IPEndPoint)server.LocalEndpoint).Port.ToString();
            string said = Messages(() => UiHelpers.Find<Button>(window, "exportButt").PerformClick());
            // Join waits until the server thread has finished its reads and closed the client
            // before the message is checked.
            refuse.Join();
            server.Stop();
            // The failure message is "Export failed:", a blank line, and then the text of the
            // acknowledgement exactly as the server sent it.
            Assert.Contains("Export failed:\n\nERR-W: The project is read-only", said);
        }
    }
}
