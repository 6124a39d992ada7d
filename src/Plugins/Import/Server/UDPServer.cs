using System;
using System.IO;

using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Windows.Forms;

using Slb.Ocean.Petrel;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Server
{
/// <summary>
/// The UDPServer class binds the first free port in the range startPort ..
/// endPort and starts a thread that answers the PING of T7 looking for
/// Petrel: the reply holds the port of the TCP server, the user and the
/// project, so that T7 can connect to the import.
/// </summary>
public class UDPServer
{
  private Control control;
  private Thread thread;

  private UdpClient udpClient;
  private int udpPort = 0;
  private int tcpPort;

  private int udpStartPort;
  private int udpEndPort;

  private bool shouldRun = false;


  public UDPServer(Control control, int tcpPort,
                   int udpStartPort, int udpEndPort)
    {
    this.control = control;
    this.tcpPort = tcpPort;
    this.udpStartPort = udpStartPort;
    this.udpEndPort = udpEndPort;
    }


  /// <summary>
  /// Find a free port and start answering on it.
  /// </summary>
  public void Start()
    {
    for (int i = udpStartPort; i < udpEndPort; i++)
      {
      try
        {
        udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, i));
        }
      catch (SocketException)
        {
        udpClient = null;
        continue;
        }

      break;
      }

    if (udpClient != null)
      {
      udpPort = ((IPEndPoint)udpClient.Client.LocalEndPoint).Port;
      shouldRun = true;

      thread = new Thread(ServerThread);
      thread.IsBackground = true;
      thread.Start();
      }
    }


  /// <summary>
  /// Close the socket (to break the server out of its receive).  Then wait
  /// for the server thread to stop.
  /// </summary>
  public void Stop()
    {
    try
      {
      shouldRun = false;

      udpClient.Close();

      //wait for close
      thread.Join(5000);
      }
    catch (Exception ex)
      {
      Diag.Msg(0, "ERR-W: Failed to stop UDP server\n");
      Diag.Exception(ex);
      }
    }


  /// <summary>
  /// Has the server started?
  /// </summary>
  public bool IsRunning
    {
    get
      {
      return (thread != null && thread.IsAlive && udpPort != 0);
      }
    }


  /// <summary>
  /// The port that the server is listening on.
  /// </summary>
  public int Port
    {
    get
      {
      return udpPort;
      }
    }


  /// <summary>
  /// Set the TCP port to send in the replies.
  /// </summary>
  public void SetTcpPort(int tcpPort)
    {
    this.tcpPort = tcpPort;
    }


  /// <summary>
  /// Set the control to use to read the project in the UI thread.
  /// </summary>
  public void SetControl(Control control)
    {
    this.control = control;
    }


  /// <summary>
  /// Answer each PING.  The project's name is read in the UI thread, as
  /// Petrel wants.
  /// </summary>
  private void ServerThread()
    {
    try
      {
      Diag.Msg(0, "UDP server started on port {0}\n", udpPort);

      while (shouldRun)
        {
        IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
        byte[] request = udpClient.Receive(ref remote);

        try
          {
          if (new DataReader(new MemoryStream(request)).ReadString() != "PING")
            continue;

          Diag.Msg(1, "UDPServer: got PING from {0}\n", remote);

          string project = "";
          if (control.IsHandleCreated)
            project = (string)control.Invoke(new Func<string>(ProjectName));

          MemoryStream stream = new MemoryStream();
          DataWriter writer = new DataWriter(stream);
          writer.Write("Petrel");
          writer.Write(tcpPort);
          writer.Write(Environment.UserName);
          writer.Write(project);
          writer.Write("Import");
          writer.Flush();

          udpClient.Send(stream.ToArray(), (int)stream.Length, remote);
          }
        catch (Exception)
          {
          // not a PING, or the control was closed while we answered
          }
        }

      Diag.Msg(0, "UDP server exiting normally\n");
      }
    catch (Exception ex)
      {
      if (shouldRun)
        {
        Diag.Msg(0, "ERR-W: UDP server exiting on error\n");
        Diag.Exception(ex);
        }
      }
    }


  private string ProjectName()
    {
    return PetrelProject.IsPrimaryProjectOpen ? PetrelProject.PrimaryProject.Name : "";
    }
  }
}
