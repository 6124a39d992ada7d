// The peer program's stand-in (T7). It is not the peer: it only drives the plug-in as the peer
// does, with the plug-in's own protocol classes.
//   send FILE        finds the import window with TT.Export.Util.UdpPing on this machine, connects
//                    to the TCP port it reports, streams FILE (a command stream, as the peer
//                    writes it) and prints the plug-in's replies.
//   serve [PROJECT]  runs the export server (Server.cs) until Enter is pressed.
//   read FILE        prints what an export to a file holds, as the server prints an export.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TT.Export.Util;

namespace Peer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "send")
                return Send(args[1]);
            if (args.Length == 2 && args[0] == "read")
            {
                using (FileStream file = File.OpenRead(args[1]))
                    new Server(Console.Out, "").Read(file);
                return 0;
            }
            if (args.Length >= 1 && args[0] == "serve")
            {
                Server server = new Server(Console.Out, args.Length > 1 ? args[1] : "Peer project");
                server.Start();
                Console.ReadLine();
                server.Stop();
                return 0;
            }
            Console.Error.WriteLine("usage: Peer send FILE | Peer serve [PROJECT] | Peer read FILE");
            return 2;
        }

        private static int Send(string file)
        {
            string host = null;
            int port = 0;
            Control control = new Control();
            control.CreateControl();
            IntPtr handle = control.Handle;
            // Discovery looks on this machine only.
            UdpPing ping = new UdpPing(control, delegate(string h, int p, string user, string project, string type)
            {
                if (host == null)
                {
                    Console.WriteLine("Found {0} on {1}:{2} (user {3}, project {4})", type, h, p, user, project);
                    host = h;
                    port = p;
                }
            }, new List<IPAddress> { IPAddress.Loopback });
            ping.ping();
            DateTime end = DateTime.Now.AddSeconds(10);
            while (host == null && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            ping.close();
            if (host == null)
            {
                Console.Error.WriteLine("No import window answered");
                return 1;
            }

            using (TcpClient client = new TcpClient(host, port))
            {
                NetworkStream stream = client.GetStream();
                MemoryStream replies = new MemoryStream();
                Thread reading = new Thread(() => stream.CopyTo(replies));
                reading.Start();
                byte[] data = File.ReadAllBytes(file);
                stream.Write(data, 0, data.Length);
                client.Client.Shutdown(SocketShutdown.Send);
                reading.Join();
                Print(replies.ToArray());
            }
            return 0;
        }

        /// <summary>
        /// Prints the replies: a length that printable text follows is a string, any other four
        /// bytes a number.
        /// </summary>
        private static void Print(byte[] b)
        {
            int i = 0;
            while (i + 4 <= b.Length)
            {
                int n = (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
                i += 4;
                if (n >= 0 && n <= b.Length - i && Array.TrueForAll(Sub(b, i, n), c => c >= 32 || c == '\n'))
                {
                    Console.WriteLine(Encoding.UTF8.GetString(b, i, n));
                    i += n;
                }
                else
                    Console.WriteLine(n);
            }
        }

        private static byte[] Sub(byte[] b, int start, int count)
        {
            byte[] s = new byte[count];
            Array.Copy(b, start, s, 0, count);
            return s;
        }
    }
}
