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
        private class Identified : IIdentifiable
        {
            public Droid Droid { get { return new Droid("Project/42"); } }
        }

        [Fact]
        public void MappingsAndSettingsSurviveReopeningTheProject()
        {
            string guid = DroidMapper.Instance.GetGuid(new Identified(), true);
            DroidMapper.Instance.Save();
            Settings.Instance.GeneralWizPage_File = "out.t7";
            Settings.Instance.WellWizPage_SampleInterval = 0.25;
            Settings.Instance.Save();

            Reopen();
            DroidMapper.Instance.Load();
            Settings.Instance.Load();
            Assert.Equal(guid, DroidMapper.Instance.GetGuid(new Identified(), false));
            Assert.Equal("out.t7", Settings.Instance.GeneralWizPage_File);
            Assert.Equal(0.25, Settings.Instance.WellWizPage_SampleInterval);

            PetrelProjectSwitch();
            Assert.Null(DroidMapper.Instance.GetGuid(new Identified(), false));
            Assert.Equal("", Settings.Instance.GeneralWizPage_File);
        }

        private void PetrelProjectSwitch()
        {
            Slb.Ocean.Petrel.PetrelProject.OpenProject(System.IO.Path.Combine(Folder, "other"));
            DroidMapper.Instance.Load();
            Settings.Instance.Load();
        }

        [Fact]
        public void TcpServerTakesTheFirstFreePortAndHandsOnTheConnection()
        {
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
                    new System.Threading.Thread(server.Stop).Start();
                    Application.DoEvents();
                }
            }
        }

        [Fact]
        public void ConvertersTurnProjectUnitsIntoThePeersAndBack()
        {
            Assert.Equal(1500.0, new TTZConverter(Domain.ELEVATION_TIME, 0).Convert(-1.5), 9);
            Assert.Equal(-1.5, new TTZConverter(Domain.ELEVATION_TIME, 1).Convert(1500.0), 9);
            Assert.Equal(250.0, new TTZConverter(Domain.ELEVATION_DEPTH, 0).Convert(-250.0));
            Assert.Equal(250.0, new TTZConverter(Domain.MD, 1).Convert(250.0));
            Point2 p = new Point2(1000.5, -20);
            Assert.Equal(p, new TTXYConverter(0).Convert(p));
            Assert.Equal(p, new TTXYConverter(1).Convert(p));
        }
    }
}
