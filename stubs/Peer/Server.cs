// The peer program's stand-in (T7): its export server, which the plug-in's export wizard finds
// and sends to. It is not the peer: it answers discovery pings, reads what the plug-in sends in
// the plug-in's own protocol classes, prints a line for each command with what it carried, and
// replies what the plug-in reads back. It listens on this machine only.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TT.Protocol;

namespace Peer
{
    public class Server
    {
        private readonly TextWriter output;
        private readonly string project;
        private TcpListener listener;
        private UdpClient udp;
        private volatile bool running;

        public Server(TextWriter output, string project)
        {
            this.output = output;
            this.project = project;
        }

        public int TcpPort { get; private set; }

        /// <summary>Listens for connections, and for pings on the first free port of 49000-49009.</summary>
        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            TcpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            for (int port = 49000; port <= 49009 && udp == null; port++)
            {
                try { udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port)); }
                catch (SocketException) { }
            }
            running = true;
            new Thread(Accept) { IsBackground = true }.Start();
            if (udp != null)
                new Thread(Answer) { IsBackground = true }.Start();
            Print("Serving on port {0}", TcpPort);
        }

        public void Stop()
        {
            running = false;
            listener.Stop();
            if (udp != null)
                udp.Close();
        }

        private void Print(string format, params object[] args)
        {
            lock (output)
            {
                output.WriteLine(format, args);
                output.Flush();
            }
        }

        /// <summary>A PING gets the TCP port, the user, the project and whether it is in time.</summary>
        private void Answer()
        {
            try
            {
                while (running)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] request = udp.Receive(ref from);
                    if (new DataReader(new MemoryStream(request)).ReadString() != "PING")
                        continue;
                    MemoryStream reply = new MemoryStream();
                    DataWriter w = new DataWriter(reply);
                    w.Write(TcpPort);
                    w.Write(Environment.UserName);
                    w.Write(project);
                    w.Write((short)0);
                    w.Flush();
                    udp.Send(reply.ToArray(), (int)reply.Length, from);
                }
            }
            catch (Exception) when (!running) { }
        }

        private void Accept()
        {
            try
            {
                while (running)
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        try { Serve(new DataReader(client.GetStream()), new DataWriter(client.GetStream())); }
                        catch (Exception e) { Print("Connection ended: {0}", e.Message); }
                    }
            }
            catch (Exception) when (!running) { }
        }

        /// <summary>One export: the login, MODE, then sentinel-framed commands until EXIT.</summary>
        private void Serve(DataReader r, DataWriter w)
        {
            r.SkipSentinel();
            string login = r.ReadString();
            int version = r.ReadInt();
            Print("{0} protocol {1}, export mode {2}, error mode {3}, {4}", login, version, r.ReadShort(), r.ReadShort(), r.ReadString());
            w.Write(version);
            Ack(w);
            Print("{0} export mode {1}, error mode {2}", r.ReadString(), r.ReadShort(), r.ReadShort());
            Ack(w);
            while (true)
            {
                r.SkipSentinel();
                string command = r.ReadString();
                switch (command)
                {
                    case "CRS":
                        short crsOp = r.ReadShort(), crsGui = r.ReadShort();
                        string crs = r.ReadString();
                        Print("CRS op {0}, gui {1}: {2}", crsOp, crsGui, crs);
                        w.Write(crs);
                        Ack(w);
                        break;
                    case "OFFSET":
                        Print("OFFSET op {0}, gui {1}: {2}, {3}", r.ReadShort(), r.ReadShort(), r.ReadDouble(), r.ReadDouble());
                        w.Write(0);
                        Ack(w);
                        break;
                    case "CAT":
                        Print("CAT {0}", r.ReadString());
                        Ack(w);
                        break;
                    case "LIST":
                        Print("LIST {0} {1}, type {2}, {3}", r.ReadString(), r.ReadString(), r.ReadShort(), r.ReadColor());
                        Ack(w);
                        break;
                    case "PROG":
                        Print("PROG op {0} {1} {2}", r.ReadShort(), r.ReadString(), r.ReadInt());
                        Ack(w);
                        break;
                    case "EXIT":
                        Print("EXIT");
                        return;
                    default:
                        Print("{0}: not understood, connection closed", command);
                        return;
                }
            }
        }

        private static void Ack(DataWriter w)
        {
            w.Write("OK");
            w.Flush();
        }
    }
}
