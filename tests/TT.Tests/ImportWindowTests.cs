/*
 * Drives the import window as a user or a peer would. It opens the window through the host
 * command, then imports a stream either from a file chosen in the window or over TCP after finding
 * the window by UDP ping. It reads the outcome from the window's message log and from the created
 * domain objects. Streams are built with PeerStream, start with a login whose error mode decides
 * whether a failing command ends the import, and end with EXIT. Other tests cover the log's copy,
 * clear and debug-level keys, an abort on a coordinate system question, and a second window
 * reusing the running servers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Slb.Ocean.Petrel.Contexts;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Well;
using TT.CDO;
using TT.Plugins.Import;
using TT.Plugins.Import.Command;
using TT.Protocol;
using TT.Util;
using Xunit;

namespace TT.Tests
{
    public class ImportWindowTests : ProjectTest
    {
        /// <summary>Opens the import window as the host's menu command does.</summary>
        private static Form Open()
        {
            // Runs the command with an empty context. When an import window is already open,
            // AnotherImportWindowReusesTheRunningServers shows that the same form is found again.
            new ImportCommand().Execute(new Context(new object[0], null));
            return Application.OpenForms.Cast<Form>().Last(f => f.Text.StartsWith("Import from T7"));
        }


        /// <summary>The window's log once its servers have started.</summary>
        private static TextBox Log(Form window)
        {
            TextBox log = UiHelpers.Find<TextBox>(window, "messText");
            // Pumps the window's messages until the log mentions the UDP server, so later reads of
            // the log include the startup lines.
            UiHelpers.Pump(() => log.Text.Contains("UDP server"));
            return log;
        }

        private static PeerStream Login(short errorMode)
        {
            PeerStream p = new PeerStream();
            // The error mode is written into the login; with mode 1 a failing command ends the
            // import.
            LoginCommand.Write(p.W, LoginCommand.PROTOCOL_VERSION, 0, errorMode, "DEPTH");
            return p;
        }

        private static void ShapeFolder(PeerStream p)
        {
            // Category "Shape", then a LIST record creating collection "l1" named "Peer shapes",
            // which the tests look up to tell whether the import got that far.
            p.Cmd("CAT").Write("Shape");
            p.Cmd("LIST");
            p.Strings("l1", "Peer shapes"); p.W.Write((short)0); p.W.Write(Color.Red);
        }

        private string Import(Form window, PeerStream p)
        {
            // EXIT ends the stream. The file is written into the test's own folder, which Dispose
            // deletes.
            p.Cmd("EXIT");
            string file = Path.Combine(Folder, "stream.t7");
            File.WriteAllBytes(file, p.Data.ToArray());
            UiHelpers.Find<TextBox>(window, "fileText").Text = file;
            // The log is read straight after the click, so the test relies on the click finishing
            // the import before it returns.
            UiHelpers.Find<Button>(window, "importButt").PerformClick();
            return UiHelpers.Find<TextBox>(window, "messText").Text;
        }

        [Fact]
        public void AFileChosenInTheWindowIsImported()
        {
            Form window = Open();
            // The import button stays disabled until a file is named.
            Assert.False(UiHelpers.Find<Button>(window, "importButt").Enabled);
            PeerStream p = Login(0);
            ShapeFolder(p);
            string log = Import(window, p);
            Assert.Contains("Import completed", log);
            Assert.Equal("Peer shapes", ((Collection)DroidMapper.Instance.GetFirstDomainObject("l1", typeof(Collection))).Name);
        }

        [Fact]
        public void APeerThatFindsTheWindowByPingImportsOverTcp()
        {
            Form window = Open();
            Log(window);
            PeerStream p = Login(0);
            p.Cmd("CAT").Write("Shape");
            // An unknown command, which is answered with an ERR-W acknowledgement and passed over,
            // so the LIST after it still lands.
            p.Cmd("NOPE");
            p.Cmd("LIST");
            p.Strings("l1", "Peer shapes"); p.W.Write((short)0); p.W.Write(Color.Red);
            p.Cmd("EXIT");

            int port = 0;
            // The ping's callback records the TCP port the window reports; only loopback is
            // searched.
            TT.Export.Util.UdpPing ping = new TT.Export.Util.UdpPing(window, (host, tcpPort, user, project, type) => port = tcpPort, new List<IPAddress> { IPAddress.Loopback });
            ping.ping();
            UiHelpers.Pump(() => port != 0);
            ping.close();
            List<object> replies = new List<object>();
            // The peer runs on another task, so this thread stays free to pump the window's
            // messages while the window serves the connection.
            Task peer = Task.Run(() =>
            {
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    client.GetStream().Write(p.Data.ToArray(), 0, (int)p.Data.Length);
                    DataReader r = new DataReader(client.GetStream());
                    // The reply is one int followed by four acknowledgement strings; the third is
                    // the error for NOPE.
                    replies.Add(r.ReadInt());
                    for (int i = 0; i < 4; i++)
                        replies.Add(r.ReadString());
                }
            });
            UiHelpers.Pump(() => peer.IsCompleted);
            Assert.Null(peer.Exception);
            Assert.Equal(new object[] { 20, "OK", "OK", "ERR-W: Command not supported", "OK" }, replies);
            Assert.NotNull(DroidMapper.Instance.GetFirstDomainObject("l1", typeof(Collection)));
        }

        [Fact]
        public void TheMessageLogIsCopiedClearedAndItsLevelCycled()
        {
            Form window = Open();
            TextBox log = Log(window);
            UiHelpers.Find<Button>(window, "copyButt").PerformClick();
            Assert.Equal(log.Text, Clipboard.GetText());
            UiHelpers.Find<Button>(window, "clearButt").PerformClick();
            Assert.Equal("", log.Text);

            // Xvfb has no window manager to make the window active for typed keys, so the key-up
            // that the window previews is raised on it directly.
            System.Reflection.MethodInfo keyUp = typeof(Control).GetMethod("OnKeyUp", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            for (int i = 0; i < 7; i++)
                keyUp.Invoke(window, new object[] { new KeyEventArgs(Keys.D | Keys.Control | Keys.Shift) });
            // Seven presses step the level through 1, 2 and 3, then -1, -2 and -3, and back to 0.
            // Substring(19) strips the prefix "Set debug level to ", which is 19 characters long.
            Assert.Equal(new[] { "1", "2", "3", "-1", "-2", "-3", "0" },
                log.Lines.Where(l => l.StartsWith("Set debug level to ")).Select(l => l.Substring(19)));
        }

        [Fact]
        public void AnAbortEndsTheImportAfterWhichThePassesAfterTheLoopStillRun()
        {
            Form window = Open();
            PeerStream p = Login(0);
            ImportWellModelTests.CheckShotWell(p);
            // Records that come before the CRS record and land before the abort: a check-shot well
            // and the strain run.
            ImportStrainTests.StrainRun(p);
            p.Cmd("CRS");
            // A CRS record whose system raises the mismatch question, which is answered No below.
            p.W.Write((short)1); p.W.Write((short)1); p.W.Write("ED50 / UTM 31N");
            ShapeFolder(p);
            Func<bool> asked = UiHelpers.Answer("Coordinate system mismatch", DialogResult.No);
            string log = Import(window, p);
            Assert.True(asked());
            Assert.Contains("Import aborted", log);
            // The shapes after the CRS record never land. The well's check shot and the combined
            // strain field with reference index -1 do, since the strain pass still runs after an
            // abort.
            Assert.Null(DroidMapper.Instance.GetFirstDomainObject("l1", typeof(Collection)));
            Assert.NotNull(((Borehole)DroidMapper.Instance.GetFirstDomainObject("w1", typeof(Borehole))).ActiveCheckShot);
            List<Slb.Ocean.Core.IIdentifiable> inRun = new List<Slb.Ocean.Core.IIdentifiable>();
            ((EdRunDomainObject)DroidMapper.Instance.GetFirstDomainObject("mr1", typeof(EdRunDomainObject), CustomDataSourceFactory.Instance.Get(Slb.Ocean.Core.DataManager.DataSourceManager))).GetEdObjects(inRun, null);
            Assert.Contains(inRun.OfType<EdVectorFieldDomainObject>(), f => f.refIdx == -1);
        }

        [Fact]
        public void InErrorModeOneAFailingCommandEndsTheImport()
        {
            Form window = Open();
            PeerStream p = Login(1);
            // RFLT with no data after it fails; under error mode 1 that ends the import, so the
            // shapes collection written after it is never created.
            p.Cmd("RFLT");
            ShapeFolder(p);
            Assert.Contains("Import failed", Import(window, p));
            Assert.Null(DroidMapper.Instance.GetFirstDomainObject("l1", typeof(Collection)));
        }

        [Fact]
        public void AnotherImportWindowReusesTheRunningServers()
        {
            Form first = Open();
            string started = Log(first).Text;
            Form second = new Form();
            // A second, plain form hosting the process UI. Its log says the servers are running
            // rather than started, and opening the import window again still returns the first
            // form.
            second.Controls.Add(new ImportProcess("Import from T7").CreateUI());
            second.Show();
            string reused = Log(second).Text;
            Assert.Contains("TCP server started on port 24987", started);
            Assert.Contains("TCP server running on port 24987", reused);
            Assert.Contains("UDP server running on port 49000", reused);
            Assert.Same(first, Open());
            second.Dispose();
        }
    }
}
