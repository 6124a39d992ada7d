using System;

using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Windows.Forms;

using TT.Util;

namespace TT.Plugins.Import.Server
{
/// <summary>
/// The TCPServer class looks for a free port in the range startPort ..
/// endPort and creates a TcpListener bound to that port.  Then it starts a
/// thread to handle incoming connections.
/// 
/// For incoming connections, it calls the callback supplied in the constructor.
/// </summary>
public class TCPServer
{
  public delegate void TcpCallback(TcpClient tcpClient);

  private Control control;
  private Thread thread;

  private TcpCallback callback;

  private TcpListener listener;
  private int tcpPort = 0;

  private int tcpStartPort;
  private int tcpEndPort;

  private bool shouldRun = false;


  public TCPServer(Control control, TcpCallback callback,
                   int tcpStartPort, int tcpEndPort)
    {
    this.control = control;
    this.callback = callback;
    this.tcpStartPort = tcpStartPort;
    this.tcpEndPort = tcpEndPort;
    }


  /// <summary>
  /// Find a free port and start listening on it.
  /// </summary>
  public void Start()
    {
    // The end port is exclusive, so 24987..24997 tries 10 ports. If all of them fail, listener
    // stays null, no thread starts and IsRunning stays false.
    for (int i = tcpStartPort; i < tcpEndPort; i++)
      {
      try
        {
        // open a socket
        IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, i);

        listener = new TcpListener(localEndPoint);
         
        listener.Start();
        }
      catch (SocketException)
        {
        // This is reset so that a failure on the last port leaves no half-made listener.
        listener = null;
        continue;
        }

      break;
      }

    if (listener != null)
      {
      shouldRun = true;

      thread = new Thread(ServerThread);
      thread.IsBackground = true;
      thread.Start();
      }
    }


  /// <summary>
  /// Try to connect to the local port (to cause the server to see an incoming
  /// connection).  Then wait for the server thread to stop.
  /// </summary>
  public void Stop()
    {
    TcpClient tcpClient = new TcpClient();

    try
      {
      // The flag is cleared before the self-connect, so the woken accept loop exits instead of
      // serving the connection.
      shouldRun = false;

      //connect to ourselves so that we break out of
      //the accept method
      IPEndPoint tmpEndPoint = new IPEndPoint(IPAddress.Loopback, tcpPort);

      // If the server never recorded a port, tcpPort is 0 and this connect throws into the catch
      // below.
      tcpClient.Connect(tmpEndPoint);

      //wait for close
      thread.Join(5000);
      }
    catch (Exception ex)
      {
      Diag.Msg(0, "ERR-W: Failed to stop TCP server\n");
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
      // tcpPort is set by the server thread rather than by Start. IsRunning therefore stays false
      // for a short time after Start returns.
      return (thread != null && thread.IsAlive && tcpPort != 0);
      }
    }


  /// <summary>
  /// The port that the server is listening on.
  /// </summary>
  public int Port
    {
    get
      {
      return tcpPort;
      }
    }


  /// <summary>
  /// Set the control to use to send messages.
  /// </summary>
  public void SetControl(Control control)
    {
    this.control = control;
    }


  /// <summary>
  /// Handle incoming connections.  We MUST use invoke to call the
  /// callback, becuase we want the import to execute in the UI thread,
  /// so that we can acquire a lock.
  /// </summary>
  private void ServerThread()
    {
    try
      {
      tcpPort = ((IPEndPoint)listener.LocalEndpoint).Port;

      Diag.Msg(0, "TCP server started on port {0}\n", tcpPort);

      while (true)
        {
        TcpClient client = listener.AcceptTcpClient();
        
        if (!shouldRun)
          break;
          
        Diag.Msg(1, "TCPServer: got connection {0}\n",
          client.Client.RemoteEndPoint);

        try
          {
          // Invoke runs the import on the UI thread and blocks this loop until it returns, so
          // connections are served one at a time.
          if (control.IsHandleCreated)
            control.Invoke(callback, client);
          }
        catch (Exception)
          {
          // we might get this if the control was closed while an import was running
          }
        }

      // The listener is stopped only on a normal exit through shouldRun.
      listener.Stop();

      Diag.Msg(0, "TCP server exiting normally\n");
      }
    catch (Exception ex)
      {
      Diag.Msg(0, "ERR-W: TCP server exiting on error\n");
      Diag.Exception(ex);
      }
    }
  }
}
