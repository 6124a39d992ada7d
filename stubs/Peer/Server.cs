// The peer program's stand-in (T7): its export server, which the plug-in's export wizard finds
// and sends to. It is not the peer: it answers discovery pings, reads what the plug-in sends in
// the plug-in's own protocol classes, prints a line for each command with what it carried, and
// replies what the plug-in reads back. It listens on this machine only.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Drawing;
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
        private int version;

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

        /// <summary>Prints what an export to a file holds; the replies go nowhere.</summary>
        public void Read(Stream file)
        {
            Serve(new DataReader(file), new DataWriter(Stream.Null));
        }

        /// <summary>One export: the login, MODE, then sentinel-framed commands until EXIT.</summary>
        private void Serve(DataReader r, DataWriter w)
        {
            r.SkipSentinel();
            string login = r.ReadString();
            version = r.ReadInt();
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
                    case "SRVY":
                        Print("SRVY {0} {1}, type {2}, {3}{4}", r.ReadString(), r.ReadString(), r.ReadShort(), r.ReadColor(), version >= 13 ? ", list " + r.ReadString() + " " + r.ReadString() : "");
                        Ack(w);
                        break;
                    case "GNAV":
                        string survey = r.ReadString() + " " + r.ReadString();
                        Ack(w);
                        TT.Util.TTSeismicCube lattice = new TT.Util.TTSeismicCube(r);
                        Print("GNAV {0}: {1} x {2} x {3}", survey, lattice.NumRows, lattice.NumCols, lattice.NumZ);
                        Ack(w);
                        break;
                    case "SEIS3D":
                    case "SEIS2D":
                        Traces(command, r, w);
                        break;
                    case "SEISZGY":
                        Print("SEISZGY {0} {1} {2}: {3}, origin {4} {5} {6}, steps {7} {8} {9}, amplitudes {10} {11}", r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(),
                            r.ReadDouble(), r.ReadDouble(), r.ReadFloat(), r.ReadFloat(), r.ReadFloat(), r.ReadFloat(), r.ReadFloat(), r.ReadFloat());
                        Ack(w);
                        break;
                    case "CBAR":
                        string host = r.ReadString() + " " + r.ReadString() + ", type " + r.ReadShort() + (version < 20 ? ", volume " + r.ReadString() : "");
                        Ack(w);
                        Print("CBAR {0}: {1}, scale {2}, domain {3}, {4} -> {5}, {6} labels, {7} colour bytes, {8} markers", host, r.ReadString(), r.ReadInt(), r.ReadShort(),
                            r.ReadFloat(), r.ReadFloat(), r.ReadInt(), r.ReadByteArray().Length, r.ReadByteArray().Length);
                        Ack(w);
                        break;
                    case "LINE":
                        string lineSurvey = r.ReadString() + " " + r.ReadString();
                        Ack(w);
                        Print("LINE {0}: {1} {2}, type {3}", lineSurvey, r.ReadString(), r.ReadString(), r.ReadShort());
                        Ack(w);
                        break;
                    case "LNAV":
                        string nav = r.ReadString() + " " + r.ReadString() + ": " + r.ReadString() + " " + r.ReadString();
                        Ack(w);
                        Print("LNAV {0}, {1} traces", nav, new TT.Util.TTSeismicLine(r, false).NumNodes);
                        Ack(w);
                        break;
                    case "WELL":
                        Print("WELL {0} {1}, symbol {2}{3}{4}, {5}, list {6} {7}", r.ReadString(), r.ReadString(), r.ReadShort(), version >= 9 ? ", instance " + r.ReadShort() : "",
                            version >= 11 ? ", pick mode " + r.ReadShort() : "", r.ReadColor(), r.ReadString(), version >= 8 ? r.ReadString() : "");
                        Ack(w);
                        break;
                    case "WTRJ":
                        string well = r.ReadString() + " " + r.ReadString();
                        Ack(w);
                        int points = r.ReadInt();
                        if (points > 0)
                        {
                            Print("WTRJ {0}: {1} points from MD {2} every {3}, XY {4}, MD/Z {5}", well, points, r.ReadFloat(), r.ReadFloat(),
                                string.Join(" ", r.ReadDoubleArray()), string.Join(" ", r.ReadFloatArray()));
                            if (r.ReadInt() > 0)
                                Print("  check shots {0}{1}: {2}", r.ReadString(), version >= 13 ? ", depth mode " + r.ReadShort() : "", string.Join(" ", r.ReadFloatArray()));
                        }
                        Ack(w);
                        break;
                    case "ADEF":
                        Print("ADEF {0} {1}, {2}, unit domain {3}, {4}, type {5}, active {6}{7}", r.ReadString(), r.ReadString(), r.ReadColor(), r.ReadShort(), r.ReadString(), r.ReadShort(),
                            r.ReadShort(), version >= 17 ? ", UDA " + r.ReadShort() : "");
                        ColourBar(r);
                        Ack(w);
                        break;
                    case "WATT":
                        string log = r.ReadString() + " " + r.ReadString() + ": " + r.ReadString() + " " + r.ReadString() + ", log " + r.ReadString() + " " + r.ReadString() + ", form " + r.ReadShort();
                        Ack(w);
                        Color logColor = r.ReadColor();
                        int run = r.ReadInt(), logVersion = r.ReadInt(), samples = r.ReadInt();
                        Print("WATT {0}, {1}, run {2}, version {3}, MD/value {4}", log, logColor, run, logVersion, samples > 0 ? string.Join(" ", r.ReadFloatArray()) : "");
                        Ack(w);
                        break;
                    case "WPCK":
                        string pick = r.ReadString() + " " + r.ReadString() + ", surface type " + r.ReadShort() + ", mapping " + r.ReadShort() + ", " + r.ReadString() + ", " + r.ReadColor() +
                            ", from " + r.ReadString() + " " + r.ReadString();
                        Ack(w);
                        Print("WPCK {0}: {1} at MD {2}", pick, r.ReadString(), r.ReadFloat());
                        Ack(w);
                        break;
                    case "HRZN":
                        Print("HRZN {0} {1}, type {2}, {3}, {4} {5} {6} {7} {8} {9}, list {10} {11}", r.ReadString(), r.ReadString(), r.ReadShort(), r.ReadColor(), r.ReadShort(), r.ReadShort(),
                            r.ReadShort(), r.ReadShort(), r.ReadInt(), r.ReadShort(), r.ReadString(), r.ReadString());
                        Ack(w);
                        break;
                    case "HADF":
                        Print("HADF {0} {1}, {2}, type {3}, fixed {4}, unit domain {5}", r.ReadString(), r.ReadString(), r.ReadColor(), r.ReadShort(), r.ReadShort(), r.ReadShort());
                        Ack(w);
                        break;
                    case "HZAZ3D":
                    case "HZAZ2D":
                        string horizon = r.ReadString() + " " + r.ReadString() + ", " + r.ReadString() + " " + r.ReadString() + ", datum " + r.ReadString() + r.ReadString() + ", mask " + r.ReadShort();
                        string on = command == "HZAZ3D"
                            ? string.Format("survey {0} {1}, corners {2}, spacing {3} {4}", r.ReadString(), r.ReadString(), string.Join(" ", r.ReadDoubleArray()), r.ReadFloat(), r.ReadFloat())
                            : string.Format("line {0} {1}, {2} traces from {3} {4} to {5} {6}", r.ReadString(), r.ReadString(), r.ReadInt(), r.ReadDouble(), r.ReadDouble(), r.ReadDouble(), r.ReadDouble());
                        Ack(w);
                        int values = r.ReadInt();
                        Print("{0} {1}: {2}, values {3}", command, horizon, on, values > 0 || command == "HZAZ2D" ? string.Join(" ", r.ReadFloatArray()) : "");
                        Ack(w);
                        break;
                    case "FPLN":
                        Print("FPLN {0} {1}, {2}, framework {3}, list {4} {5}", r.ReadString(), r.ReadString(), r.ReadColor(), r.ReadShort(), r.ReadString(), r.ReadString());
                        Ack(w);
                        break;
                    case "FSEGS":
                        string fault = r.ReadString() + " " + r.ReadString() + ", mask " + r.ReadShort() + ", ABFG " + r.ReadShort() + ", clear " + r.ReadShort();
                        Ack(w);
                        Print("FSEGS {0}:", fault);
                        Segments(r, true);
                        Ack(w);
                        break;
                    case "ABFG":
                        Print("ABFG {0} {1}, {2}", r.ReadString(), r.ReadString(), r.ReadColor());
                        Ack(w);
                        break;
                    case "PATCH":
                        Print("PATCH {0} {1}", r.ReadString(), r.ReadString());
                        Ack(w);
                        break;
                    case "CTRI":
                    case "CPTS":
                    case "CSEGS":
                        string shape = r.ReadString() + " " + r.ReadString() + ", mask " + r.ReadShort();
                        Ack(w);
                        string style = r.ReadColor().ToString();
                        if (command == "CPTS")
                            style += ", points " + r.ReadInt() + " " + r.ReadString();
                        else
                        {
                            if (r.ReadShort() != 0)
                                style += ", lines " + r.ReadInt() + " " + r.ReadString();
                            if (command == "CSEGS" && r.ReadShort() != 0)
                                style += ", points " + r.ReadInt() + " " + r.ReadString();
                        }
                        Print("{0} {1}: {2}", command, shape, style);
                        if (command == "CTRI")
                            Meshes(r);
                        else if (command == "CSEGS")
                            Segments(r, false);
                        else
                            Points(r);
                        Ack(w);
                        break;
                    case "RCPG":
                        string grid = r.ReadString() + " " + r.ReadString();
                        int ni = r.ReadInt(), nj = r.ReadInt(), nk = r.ReadInt();
                        Print("RCPG {0}: {1} x {2} x {3}, flipped {4} {5}, extents {6}, extract faults {7}", grid, ni, nj, nk, r.ReadShort(), r.ReadShort(), string.Join(" ", r.ReadDoubleArray()), r.ReadShort());
                        Ack(w);
                        Print("  pillars {0}", string.Join(" ", r.ReadDoubleArray()));
                        for (int k = 0; k < nk; k++)
                            Print("  layer {0}: active {1}, {2} cells, corners {3}", k, string.Join("", r.ReadByteArray()), r.ReadInt(), string.Join(" ", r.ReadDoubleArray()));
                        for (int layers = r.ReadInt(); layers > 0; layers--)
                            Print("  named layer {0} {1}, {2}", r.ReadInt(), r.ReadString(), r.ReadColor());
                        Ack(w);
                        break;
                    case "RFLT":
                        Print("RFLT {0} {1}: {2} {3}, type {4}, {5}", r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadShort(), r.ReadColor());
                        Ack(w);
                        int faces = r.ReadInt();
                        Print("  {0} faces {1}", faces, string.Join(" ", r.ReadIntArray()));
                        Ack(w);
                        break;
                    case "ATTRIBS":
                        string attributes = r.ReadString() + " " + r.ReadString() + ":";
                        for (int n = r.ReadInt(); n > 0; n--)
                            attributes += " " + r.ReadString();
                        Ack(w);
                        Print("ATTRIBS {0}, {1} values {2}", attributes, r.ReadInt(), string.Join(" ", r.ReadFloatArray()));
                        Ack(w);
                        break;
                    case "FNWK":
                        Print("FNWK {0} {1}, {2}, list {3} {4}", r.ReadString(), r.ReadString(), r.ReadColor(), r.ReadString(), r.ReadString());
                        Ack(w);
                        break;
                    case "FNSF":
                        Print("FNSF {0} {1}, mask {2}", r.ReadString(), r.ReadString(), r.ReadShort());
                        Ack(w);
                        for (int patches = r.ReadInt(); patches > 0; patches--)
                            Meshes(r);
                        Ack(w);
                        break;
                    case "SPTS":
                    case "STRI":
                        string surface = r.ReadString() + " " + r.ReadString() + ", type " + r.ReadShort() + (command == "STRI" && version >= 18 ? ", surface type " + r.ReadShort() : "")
                            + (version >= 12 ? ", " + r.ReadColor() + ", list " + r.ReadString() + " " + r.ReadString() : "") + (command == "STRI" && version >= 16 ? ", scenario " + r.ReadString() : "");
                        Print("{0} {1}, mask {2}", command, surface, r.ReadShort());
                        Ack(w);
                        if (command == "STRI")
                            Meshes(r);
                        else
                            Points(r);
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

        /// <summary>
        /// SEIS3D or SEIS2D: the header, the geometry, the blocks of traces (3D: whole rows; 2D:
        /// traces, acknowledged from protocol 7), then the amplitude range and colour bar.
        /// </summary>
        private void Traces(string command, DataReader r, DataWriter w)
        {
            string header = r.ReadString() + " " + r.ReadString() + (command == "SEIS2D" ? ", line " + r.ReadString() + " " + r.ReadString() : "");
            short format = r.ReadShort();
            r.ReadShort();
            double gain = r.ReadDouble(), offset = r.ReadDouble();
            int blockSize = r.ReadInt();
            string volume = r.ReadString();
            Ack(w);
            int blocks, perBlock, total;
            if (command == "SEIS3D")
            {
                TT.Util.TTSeismicCube cube = new TT.Util.TTSeismicCube(r);
                blocks = (cube.NumRows + blockSize - 1) / blockSize;
                perBlock = cube.NumCols * cube.NumZ;
                total = cube.NumRows * perBlock;
            }
            else
            {
                TT.Util.TTSeismicLine line = new TT.Util.TTSeismicLine(r, true);
                blocks = (line.NumNodes + blockSize - 1) / blockSize;
                perBlock = line.NumSampPerTrace;
                total = line.NumNodes * perBlock;
            }
            Ack(w);
            float first = float.NaN;
            for (int b = 0; b < blocks; b++)
            {
                float[] values = format == 1 ? Array.ConvertAll(r.ReadByteArray(), v => (float)unchecked((sbyte)v))
                    : format == 2 ? Array.ConvertAll(r.ReadShortArray(), v => (float)v) : r.ReadFloatArray();
                if (b == 0 && values.Length > 0)
                    first = values[0];
                if (command == "SEIS3D" || version >= 7)
                    Ack(w);
            }
            float min = r.ReadFloat(), max = r.ReadFloat();
            r.ReadFloat();
            ColourBar(r);
            Print("{0} {1} {2}: {3} samples in format {4} (gain {5}, offset {6}), first {7}, range {8} -> {9}", command, header, volume, total, format, gain, offset, first, min, max);
            Ack(w);
        }

        /// <summary>Segments as SegsCommand writes them, a line for each.</summary>
        private void Segments(DataReader r, bool withContext)
        {
            int count = r.ReadInt();
            for (int i = 0; i < count; i++)
            {
                int points = r.ReadInt();
                if (points < 2)
                    continue;
                r.ReadShort();
                string context = withContext ? ", on " + r.ReadString() + " type " + r.ReadShort() + (version >= 8 ? " " + r.ReadString() : "") : "";
                Print("  segment of {0} points{1}, XY {2}, depth/time {3}, {4} flags", points, context, string.Join(" ", r.ReadDoubleArray()), string.Join(" ", r.ReadFloatArray()), r.ReadByteArray().Length);
            }
        }

        /// <summary>Points as PtsCommand writes them, in one line.</summary>
        private void Points(DataReader r)
        {
            Print("  {0} points, XY {1}, depth/time {2}", r.ReadInt(), string.Join(" ", r.ReadDoubleArray()), string.Join(" ", r.ReadFloatArray()));
        }

        /// <summary>Meshes as TriCommand writes them, a line for each.</summary>
        private void Meshes(DataReader r)
        {
            int count = r.ReadInt();
            for (int i = 0; i < count; i++)
            {
                int vertices = r.ReadInt();
                string xy = string.Join(" ", r.ReadDoubleArray()), td = string.Join(" ", r.ReadFloatArray());
                if (r.ReadInt() > 0)
                    r.ReadFloatArray();
                int triangles = r.ReadInt();
                string corners = "";
                if (triangles > 0)
                {
                    corners = string.Join(" ", r.ReadIntArray());
                    if (version >= 12)
                        r.ReadIntArray();
                }
                if (version >= 14)
                {
                    if (r.ReadInt() > 0)
                        r.ReadFloatArray();
                    if (r.ReadInt() > 0)
                    {
                        r.ReadDoubleArray();
                        r.ReadFloatArray();
                    }
                }
                Print("  mesh of {0} vertices, XY {1}, depth/time {2}, {3} triangles {4}", vertices, xy, td, triangles, corners);
            }
        }

        /// <summary>A colour bar block (from protocol 12; before, a count of colours).</summary>
        private void ColourBar(DataReader r)
        {
            if (version < 12)
                r.ReadInt();
            else if (r.ReadShort() != 0)
                Print("  colour bar {0}, scale {1}, domain {2}, {3} -> {4}, {5} labels, {6} pixel bytes, {7} markers", r.ReadString(), r.ReadInt(), r.ReadShort(),
                    r.ReadFloat(), r.ReadFloat(), r.ReadInt(), r.ReadByteArray().Length, r.ReadByteArray().Length);
        }

        private static void Ack(DataWriter w)
        {
            w.Write("OK");
            w.Flush();
        }
    }
}
