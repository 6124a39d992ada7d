/*
 * Tests TCPServer and the unit converters. The server must skip an occupied port and hand the
 * accepted connection to its callback. Known values are traced through both converters in each
 * direction.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject;
using TT.Plugins.Import.Server;
using TT.Util;
using Xunit;

namespace TT.Tests
{
    public class UtilTests : ProjectTest
    {
        [Fact]
        public void TcpServerTakesTheFirstFreePortAndHandsOnTheConnection()
        {
            // Holding 24990 makes the server, given the range 24990 to 24997, settle on 24991.
            TcpListener taken = new TcpListener(IPAddress.Any, 24990);
            taken.Start();
            using (Form form = new Form())
            {
                form.Show();
                TcpClient handed = null;
                TCPServer server = new TCPServer(form, c => handed = c, 24990, 24997);
                server.Start();
                try
                {
                    // One ten-second deadline covers both waits, and messages are pumped while
                    // polling.
                    DateTime until = DateTime.Now.AddSeconds(10);
                    while (!server.IsRunning && DateTime.Now < until)
                        Application.DoEvents();
                    Assert.Equal(24991, server.Port);

                    using (TcpClient client = new TcpClient("127.0.0.1", server.Port))
                    {
                        while (handed == null && DateTime.Now < until)
                            Application.DoEvents();
                        Assert.NotNull(handed);
                        handed.Close();
                    }
                }
                finally
                {
                    taken.Stop();
                    // Stop runs on its own thread, and this thread does not wait for it to finish.
                    new System.Threading.Thread(server.Stop).Start();
                    Application.DoEvents();
                }
            }
        }

        [Fact]
        public void ConvertersTurnProjectUnitsIntoThePeersAndBack()
        {
            // Elevation time: direction 0 turns -1.5 into 1500.0 and direction 1 turns it back,
            // compared to nine decimal places.
            Assert.Equal(1500.0, new TTZConverter(Domain.ELEVATION_TIME, 0).Convert(-1.5), 9);
            Assert.Equal(-1.5, new TTZConverter(Domain.ELEVATION_TIME, 1).Convert(1500.0), 9);
            // Elevation depth only flips the sign, and MD leaves 250.0 unchanged.
            Assert.Equal(250.0, new TTZConverter(Domain.ELEVATION_DEPTH, 0).Convert(-250.0));
            Assert.Equal(250.0, new TTZConverter(Domain.MD, 1).Convert(250.0));
            Point2 p = new Point2(1000.5, -20);
            Assert.Equal(p, new TTXYConverter(0).Convert(p));
            Assert.Equal(p, new TTXYConverter(1).Convert(p));
        }
    }
}
