/*
 * Finds servers by sending a "PING" datagram to each of ten consecutive UDP ports on every given
 * network address, then listening for replies without blocking. Each reply carries a port, a user
 * name, a project name and a short value, which are decoded and passed to the GUI callback on the
 * form's thread. After each reply the socket listens again, so one ping can collect several
 * replies. Call ping after construction and close when finished; close sets a flag that makes
 * later replies be dropped.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.IO;
using TT.Util;

namespace TT.Protocol
{
    public class UdpPing
    {
        private const int UDP_PORT_START = 49000;
        private const int UDP_PORT_END = 49009;

        /// <summary>
        /// Pairs one UdpClient with its target endpoint; the same client both sends the request and
        /// receives the replies.
        /// </summary>
        private class UdpState
        {
            public UdpClient client;
            public IPEndPoint ep;
            public IAsyncResult res;

            public UdpState(IPAddress network, int port)
            {
                client = new UdpClient();
                ep = new IPEndPoint(network, port);
            }
        }

        public delegate void UdpCallback(string host, int port, string user, string project, short timeProj);

        private Control form;
        private AsyncCallback asyncCallback;
        private UdpCallback guiCallback;
        private List<UdpState> udpStates;
        private bool closed;

        public UdpPing(Control form, UdpCallback callback, List<IPAddress> networks)
        {
            closed = false;
            this.form = form;
            guiCallback = callback;
            udpStates = new List<UdpState>();
            // With N networks this creates 10·N states, for example 20 separate clients for two
            // networks.
            foreach (IPAddress network in networks)
                for (int i = UDP_PORT_START; i <= UDP_PORT_END; i++)
                    udpStates.Add(new UdpState(network, i));
            asyncCallback = new AsyncCallback(udpCallback);
        }

        public void ping()
        {
            // Put the PING request in a byte buffer.
            MemoryStream outStream = new MemoryStream();
            DataWriter writer = new DataWriter(outStream);
            writer.Write("PING");

            // Broadcast the byte array.
            byte[] theBuf = outStream.GetBuffer();
            foreach (UdpState aState in udpStates)
            {
                // If Send or BeginReceive fails for one endpoint, that state is not listening, but
                // the loop still goes on to the rest.
                try
                {
                    Diag.Msg(2, "Sending PING to {0}:{1}\n", aState.ep.Address, aState.ep.Port);
                    aState.client.Send(theBuf, theBuf.Length, aState.ep);
                    aState.res = aState.client.BeginReceive(new AsyncCallback(udpCallback), aState);
                }
                catch (Exception)
                {
                } // Ignore this using this socket.
            }
        }

        private void udpCallback(IAsyncResult ar)
        {
            try
            {
                UdpState state = (UdpState)(ar.AsyncState);
                // A receive that completes after close is ignored and never reaches the GUI
                // callback.
                if (!closed)
                {
                    Diag.Msg(2, "Received reply from {0}:{1}\n", state.ep.Address, state.ep.Port);
                    IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = state.client.EndReceive(ar, ref sender);
                    MemoryStream inStream = new MemoryStream(data);
                    DataReader reader = new DataReader(inStream);

                    // EndReceive sets sender to the sender's address, so the host named is the
                    // replying server and not the broadcast address.
                    string rHostName;
                    // If the reverse DNS lookup throws SocketException, the address string is used
                    // instead.
                    try
                    {
                        rHostName = Dns.GetHostEntry(sender.Address).HostName;
                    }
                    catch (SocketException)
                    {
                        rHostName = sender.Address.ToString();
                    }
                    // Fields are read in the order the server writes them. A short or malformed
                    // reply throws, the outer catch swallows it, and this socket stops listening.
                    int rPort = reader.ReadInt();
                    string userName = reader.ReadString();
                    string projName = reader.ReadString();
                    short timeProj = reader.ReadShort();

                    // Control.Invoke runs the callback on the form's UI thread and waits for it to
                    // finish, because this method runs on a thread-pool thread.
                    form.Invoke(guiCallback, rHostName, rPort, userName, projName, timeProj);

                    state.client.BeginReceive(new AsyncCallback(udpCallback), state);
                }
            }
            catch (Exception)
            {
            } // Ignore errors as this normally arises when the socket is closed.
        }

        public void close()
        {
            // The flag is set before the clients are closed, so callbacks fired by closing them
            // exit at once.
            closed = true;
            foreach (UdpState state in udpStates)
            {
                try
                {
                    state.client.Close();
                }
                catch (Exception)
                {
                } // Ignore any errors, most likely closed socket making the next call fail.
            }
        }
    }
}
