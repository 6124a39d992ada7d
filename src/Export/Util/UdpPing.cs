using System;
using System.Collections.Generic;
using System.Net;

using System.Net.Sockets;
using System.Windows.Forms;
using System.IO;
using TT.Util;
using TT.Protocol;

namespace TT.Export.Util {
    /// <summary>
    /// Discovers servers by sending a PING to every port in a fixed range on each given address and
    /// reporting each reply whose signature matches.
    /// </summary>
    public class UdpPing {
        /// <summary>
        /// The range is inclusive at both ends, so each address gets ten sockets, ports 49000 to
        /// 49009.
        /// </summary>
        private const int UDP_PORT_START = 49000;
        private const int UDP_PORT_END = 49009;
        private Control form;
        private System.AsyncCallback asyncCallback;

        private UdpCallback guiCallback;
        private List<UdpState> udpStates;
        private bool closed = false;

        public delegate void UdpCallback(string host, int port, string user, string project, string type);

        /// <summary>
        /// Creates an instance of a UdpPing class.
        /// 
        /// The GUI caller should create an instance of this class,
        /// which will send a ping using ping() and call the callback
        /// method with information about any servers found.
        /// The GUI caller must call close() to shut down UDP listening
        /// after a reasonable amount of time.
        /// </summary>
        /// <param name="form">The parent Windows form to use invoke with which to call back</param>
        /// <param name="callback">Method to callback on each found server.
        ///                        Method must be a control invokable function (tunneled from another thread)
        /// </param>
        /// <param name="networks">Network interfaces to search on</param>
        public UdpPing(Control form, UdpCallback callback, List<IPAddress> networks) {
            this.form = form;
            this.guiCallback = callback;

            udpStates = new List<UdpState>();
            foreach (IPAddress address in networks) {
                // The count of sockets grows with the address list: three addresses give thirty
                // sockets.
                for (int i = UDP_PORT_START; i <= UDP_PORT_END; i++) {
                    udpStates.Add(new UdpState(address, i));
                }
            }
            
            asyncCallback = new AsyncCallback(udpCallback);            
        }

        public void ping() {
            MemoryStream stream = new MemoryStream();
            DataWriter writer = new DataWriter(stream);
            writer.Write("PING");
            // GetBuffer returns the whole underlying array, which can be longer than the bytes
            // written, so trailing zero bytes may go out with the PING.
            byte[] buffer = stream.GetBuffer();

            foreach (UdpState state in udpStates) {
                // A send failure on one endpoint is swallowed so the remaining endpoints are still
                // pinged.
                try {
                    Diag.Msg(2, "Sending PING to {0}:{1}\n", state.ep.Address, state.ep.Port);
                    state.client.Send(buffer, buffer.Length, state.ep);
                    // Receiving starts only after the send, and a socket whose send threw never
                    // listens for a reply.
                    state.res = state.client.BeginReceive(new AsyncCallback(udpCallback), state);
                }
                catch (Exception) {                
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Runs on a thread-pool thread, so the GUI callback must be marshalled through the form.
        /// </summary>
        private void udpCallback(IAsyncResult ar) {
            // Imagine this to be our main runloop...
            try {

                UdpState state = (UdpState)ar.AsyncState;

                // After close() the sockets are closed and EndReceive would throw, so pending
                // callbacks skip all work.
                if (!closed) {
                    Diag.Msg(2, "Received reply from {0}:{1}\n", state.ep.Address, state.ep.Port);
                    // EndReceive sets sender to the sender's endpoint, which the DNS lookup then
                    // uses; state.ep keeps the address that the next ping goes to.
                    IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    byte[] buffer = state.client.EndReceive(ar, ref sender);

                    MemoryStream stream = new MemoryStream(buffer);
                    DataReader reader = new DataReader(stream);

                    // Lookup machine's external name via DNS
                    string hostName = sender.Address.ToString();
                    try {
                        hostName = Dns.GetHostEntry(sender.Address).HostName;
                    } catch (SocketException) {
                    }

                    // Fields must be read in the order the reply was written: signature, port,
                    // user, project, type.
                    string signature = reader.ReadString();
                    int port = reader.ReadInt();
                    string user = reader.ReadString();
                    string project = reader.ReadString();
                    string type = reader.ReadString();
            
                    // Only a real integration plugin pings us
                    if (signature == "Petrel") {
                        // Invoke blocks this thread until the GUI has handled the server.
                        form.Invoke(guiCallback,
                            new object[] {
                                hostName,
                                port,
                                user,
                                project,
                                type
                            });
                    }

                    // Keep on listening for new replies (note that this could
                    // generate double entries which the GUI needs to filter out).
                    state.client.BeginReceive(new AsyncCallback(udpCallback), state);
                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Closes all the sockets currently being listened to.
        /// </summary>
        public void close() {
            // Set before the sockets close so callbacks fired by the close see it and return
            // early.
            closed = true;
            foreach (UdpState state in udpStates) {
                try {
                    state.client.Close();
                } catch (Exception) {
                }
            }
        }

        #endregion

        private class UdpState {
            public UdpClient client;
            public IPEndPoint ep;
            public IAsyncResult res;

            public UdpState(IPAddress network, int port) {
                client = new UdpClient();
                ep = new System.Net.IPEndPoint(network, port);
            }
        }        
    }
}
