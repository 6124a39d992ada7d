/*
 * Hosts the import panel, which has a message log that Diag writes to, a file picker for importing
 * from a saved stream, and static TCP and UDP servers that receive imports over the network. Setup
 * that needs the parent form runs on a one-shot timer after construction. That setup starts or
 * reattaches the servers and waits for the TCP port before starting UDP with that port number.
 * Each accepted connection or chosen file is wrapped in a DataReader and passed to Importer, and
 * only the network case gets a DataWriter for acks. Dispose stops both servers and clears the
 * statics, so the next form instance starts fresh.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Net.Sockets;
using System.Reflection;
using System.IO;
using System.Text;
using System.Threading;

using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.UI;

using TT.Plugins.Import;
using TT.Plugins.Import.Server;

using TT.Protocol;
using TT.Util;


namespace TT.Plugins.Import
{
/// <summary>
/// Import ProcessUI Control
/// </summary>
public class ImportForm : UserControl
{
  private static TCPServer tcpServer;
  private static UDPServer udpServer;
  private ToolTip tooltip;
  private ToolTip infoTip;
  private Label label1;
  private TextBox fileText;
  private Button browseButt;
  private Button helpButt;
  private Button closeButt;
  private Button importButt;
  private TextBox messText;
  private Button copyButt;
  private Button clearButt;
  private Button button2;
  private OpenFileDialog fileChooser;

  private System.ComponentModel.IContainer components = null;


  public ImportForm()
    {
    InitializeComponent();

    // Routes Diag output into the read-only log box; Dispose detaches it again.
    Diag.SetWidget(messText);

    tooltip.SetToolTip(copyButt, "Copy the messages text to the clipboard");
    tooltip.SetToolTip(clearButt, "Clear the messages text");

    clearButt.Image = PetrelImages.Cancel;
    copyButt.Image = PetrelImages.Copy;

    // Removed again in Dispose; removal matches by target and method, so a fresh delegate instance
    // there still unsubscribes this one.
    DataManager.WorkspaceEvents.Closing += new EventHandler<WorkspaceCancelEventArgs>(Petrel_WorkspaceClosing);

    // ParentForm is still null while the constructor runs, so form-level setup is deferred to the
    // first tick.
    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
    timer.Interval = 100;
    timer.Tick += new EventHandler(timer_Tick);
    timer.Start();
    }


  /// <summary>
  /// When the workspace is closed, close this form too.  Otherwise bad
  /// things happen when the user re-opens the workspace.
  /// </summary>
  private void Petrel_WorkspaceClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
    ParentForm.Close();
    }


  /// <summary>
  /// Start the TCP and UDP servers to listen for incoming connections from T7.
  /// The servers are static so that the user can close the form and then
  /// re-open it without the servers shutting down.
  /// </summary>
  private void timer_Tick(object sender, EventArgs e)
    {
    try
      {
      ((System.Windows.Forms.Timer)sender).Stop();
      ((System.Windows.Forms.Timer)sender).Dispose();

      // The timer is already stopped and disposed here, so if there is still no parent form, setup
      // is not retried.
      if (ParentForm != null)
        {
        // KeyPreview lets the form see key presses before the focused child control, so the debug
        // shortcut works anywhere on it.
        ParentForm.KeyUp += new KeyEventHandler(form_KeyHandler);
        ParentForm.KeyPreview = true;

        Version v = Assembly.GetExecutingAssembly().GetName().Version;
        string version = "v" + v.Major + "." + v.Minor + "." + v.Build;

        ParentForm.Text += " " + version;

        Diag.Msg(0, "Petrel/T7 Link {0} (protocol v{1})\n\n",
          version, 20);

        // A server that is still running keeps its port and thread; only its target control is
        // switched to this form, so invoked callbacks run against a live handle.
        if (tcpServer == null || !tcpServer.IsRunning)
          {
          // TCPServer's search loop stops before the end port, so it tries ports 24987 through
          // 24996.
          tcpServer = new TCPServer(this,
                        new TCPServer.TcpCallback(HandleTcpClient),
                        24987,
                        24997);
          tcpServer.Start();
          }
        else
          {
          Diag.Msg(0, "TCP server running on port {0}\n", tcpServer.Port);
          tcpServer.SetControl(this);
          }

        // IsRunning becomes true only after the server thread has stored its bound port. This loop
        // polls up to 20 times at one-second intervals, blocking the UI thread for as long as 20
        // seconds if the server never comes up.
        for (int i = 0; i < 20; i++)
          {
          if (tcpServer.IsRunning)
            break;
          System.Threading.Thread.Sleep(1000);
          }

        if (!tcpServer.IsRunning)
          Diag.Msg(0, "ERR-W: TCP server failed to start\n");

        // The UDP server needs the TCP port number, so it is created only once a TCP port is
        // known.
        if (tcpServer.IsRunning && (udpServer == null || !udpServer.IsRunning))
          {
          udpServer = new UDPServer(this,
                        tcpServer.Port,
                        49000,
                        49010);
          udpServer.Start();
          }
        else
          {
          udpServer.SetTcpPort(tcpServer.Port);
          udpServer.SetControl(this);
          Diag.Msg(0, "UDP server running on port {0}\n", udpServer.Port);
          }

        if (!udpServer.IsRunning)
          Diag.Msg(0, "ERR-W: UDP server failed to start\n");
        }
      }
    catch (Exception ex)
      {
      Diag.Msg(0, "ERR-W: " + ex.Message + "\n" +ex.StackTrace  + "\n");

      PetrelLogger.ErrorBox("An unexpected error occurred:\n\n" + ex.Message +
        "\n\nSee the message log for more details");
      }
    }


  /// <summary>
  /// Test for the debug level shortcut keys; cntl-shift-d cycles up, and we
  /// use cntl-shift-D (upper case d) to cycle down.
  /// </summary>
  private void form_KeyHandler(object sender, KeyEventArgs e)
    {
    if (e.KeyCode == Keys.D && (e.Modifiers & Keys.Shift) == Keys.Shift && (e.Modifiers & Keys.Control) == Keys.Control)
      {
      // Cycles 0, 1, 2, 3, then -1, -2, -3, then back to 0. For example, level 3 becomes -1 and -3
      // becomes 0.
      if (Diag.Level >= 0 && Diag.Level < 3)
        Diag.Level++;
      else if (Diag.Level == 3)
        Diag.Level = -1;
      else if (Diag.Level < 0 && Diag.Level > -3)
        Diag.Level--;
      else if (Diag.Level == -3)
        Diag.Level = 0;

      Diag.Msg(0,
        "Set debug level to {0}\n", Diag.Level);
      }
    }


  /// <summary>
  /// Handle the incoming TCP connection from T7, reading import instructions
  /// from the client and sending data back.
  /// </summary>
  private void HandleTcpClient(TcpClient client)
    {
    // Runs on the UI thread, because TCPServer calls this through Control.Invoke.
    try
      {
      DataReader reader = new DataReader(client.GetStream());
      DataWriter writer = new DataWriter(client.GetStream());

      Import(reader, writer);
      }
    catch (Exception ex)
      {
      Application.DoEvents();
      Diag.Msg(0, "ERR-W: " + ex.Message + "\n" + ex.StackTrace + "\n");

      PetrelLogger.ErrorBox("An unexpected error occurred:\n\n" + ex.Message +
        "\n\nSee the message log for more details");
      }
    finally
      {
      // The socket is closed whether the import succeeded or threw, which ends the client's
      // connection.
      client.Client.Close();
      }
    }


  /// <summary>
  /// Read import instructions from the reader and import the data into Petrel.
  /// Ack responses are sent back to T7.
  /// </summary>
  private void Import(TT.Protocol.DataReader reader, TT.Protocol.DataWriter writer)
    {
    Diag.Msg(0, "\nImport started at {0}\n\n", DateTime.Now);

    Importer importer = new Importer(reader, writer);

    int result = importer.Import();

    // Importer's result maps to text: 0 is completed, 1 is aborted, anything else is failed.
    Diag.Msg(0,
      "\nImport {0} at {1}\n", result == 0 ? "completed" : (result == 1 ? "aborted" : "failed"), DateTime.Now);
    }


  protected override void Dispose(bool disposing)
    {
    // The servers' threads log as they stop, so the log leaves this form first.
    Diag.SetWidget(null);

    try
      {
      // Each server is stopped only if it is running, and the static field is cleared so the next
      // form's timer builds a new one.
      if (udpServer != null && udpServer.IsRunning)
        {
        udpServer.Stop();
        udpServer = null;
        }

      if (tcpServer != null && tcpServer.IsRunning)
        {
        tcpServer.Stop();
        tcpServer = null;
        }
      }
    catch (Exception ex)
      {
      // Errors are written to Petrel's output window because the message log was detached above.
      PetrelLogger.InfoOutputWindow(ex.StackTrace);
      }

    DataManager.WorkspaceEvents.Closing -= new EventHandler<WorkspaceCancelEventArgs>(Petrel_WorkspaceClosing);

    if (disposing && (components != null))
      {
      components.Dispose();
      }

    base.Dispose(disposing);
    }


  private void helpButt_Click(object sender, EventArgs e)
    {
    try
      {
      // CodeBase is a file URI, so its path is unescaped to restore characters such as spaces
      // before looking for import.chm next to the assembly.
      string s = Assembly.GetExecutingAssembly().CodeBase;
      UriBuilder uri = new UriBuilder(s);
      string path = Uri.UnescapeDataString(uri.Path);

      CHMHelper.LaunchHelp(Path.GetDirectoryName(path) + @"\import.chm");
      }
    catch (Exception)
      {
      MessageBox.Show("Unable to show help", "Error", MessageBoxButtons.OK);
      }
    }

  private void closeButt_Click(object sender, EventArgs e)
    {
    ParentForm.Close();
    }

  private void clearButt_Click(object sender, EventArgs e)
    {
    messText.Text = "";
    }

  private void copyButt_Click(object sender, EventArgs e)
    {
    Clipboard.SetDataObject(messText.Text);
    }

  private void browseButt_Click(object sender, EventArgs e)
    {
    fileChooser.ShowDialog();
    }

  /// <summary>
  /// The dialog does not check that the file exists, so any typed name is accepted; a missing file
  /// fails later, when it is opened for import.
  /// </summary>
  private void fileChooser_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
    {
    fileText.Text = fileChooser.FileName;
    importButt.Enabled = fileText.Text.Length > 0;
    }

  private void fileText_TextChanged(object sender, EventArgs e)
    {
    importButt.Enabled = fileText.Text.Length > 0;
    }

  private void importButt_Click(object sender, EventArgs e)
    {
    FileStream fs = null;

    try
      {
      fs = new FileStream(fileText.Text, FileMode.Open);

      DataReader reader = new DataReader(fs);

      // No writer is passed, so commands such as AdefCommand skip their acks when reading from a
      // file.
      Import(reader, null);
      }
    catch (Exception ex)
      {
      Diag.Msg(0, "ERR-W: " + ex.Message + "\n" + ex.StackTrace + "\n");

      PetrelLogger.ErrorBox("An unexpected error occurred:\n\n" + ex.Message +
        "\n\nSee the message log for more details");
      }
    finally
      {
      // The file is closed even if opening the reader or the import throws.
      if (fs != null)
        fs.Close();
      }
    }

  #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
  private void InitializeComponent()
    {
    this.components = new System.ComponentModel.Container();
    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportForm));
    this.tooltip = new System.Windows.Forms.ToolTip(this.components);
    this.infoTip = new System.Windows.Forms.ToolTip(this.components);
    this.button2 = new System.Windows.Forms.Button();
    this.label1 = new System.Windows.Forms.Label();
    this.fileText = new System.Windows.Forms.TextBox();
    this.browseButt = new System.Windows.Forms.Button();
    this.helpButt = new System.Windows.Forms.Button();
    this.closeButt = new System.Windows.Forms.Button();
    this.importButt = new System.Windows.Forms.Button();
    this.messText = new System.Windows.Forms.TextBox();
    this.copyButt = new System.Windows.Forms.Button();
    this.clearButt = new System.Windows.Forms.Button();
    this.fileChooser = new System.Windows.Forms.OpenFileDialog();
    this.SuspendLayout();
    // 
    // tooltip
    // 
    this.tooltip.AutoPopDelay = 5000;
    this.tooltip.InitialDelay = 500;
    this.tooltip.ReshowDelay = 100;
    // 
    // infoTip
    // 
    this.infoTip.AutomaticDelay = 0;
    this.infoTip.AutoPopDelay = 30000;
    this.infoTip.InitialDelay = 0;
    this.infoTip.ReshowDelay = 100;
    this.infoTip.UseAnimation = false;
    this.infoTip.UseFading = false;
    // 
    // button2
    // 
    this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
    this.button2.FlatAppearance.BorderSize = 0;
    this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
    this.button2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
    this.button2.Image = ((System.Drawing.Image)(resources.GetObject("button2.Image")));
    this.button2.Location = new System.Drawing.Point(596, 10);
    this.button2.Name = "button2";
    this.button2.Size = new System.Drawing.Size(20, 20);
    this.button2.TabIndex = 49;
    this.infoTip.SetToolTip(this.button2, resources.GetString("button2.ToolTip"));
    this.button2.UseVisualStyleBackColor = true;
    // 
    // label1
    // 
    this.label1.AutoSize = true;
    this.label1.Location = new System.Drawing.Point(10, 15);
    this.label1.Name = "label1";
    this.label1.Size = new System.Drawing.Size(26, 13);
    this.label1.TabIndex = 0;
    this.label1.Text = "File:";
    // 
    // fileText
    // 
    this.fileText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
    this.fileText.Location = new System.Drawing.Point(42, 12);
    this.fileText.Name = "fileText";
    this.fileText.Size = new System.Drawing.Size(485, 20);
    this.fileText.TabIndex = 1;
    this.fileText.TextChanged += new System.EventHandler(this.fileText_TextChanged);
    // 
    // browseButt
    // 
    this.browseButt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
    this.browseButt.Location = new System.Drawing.Point(533, 9);
    this.browseButt.Name = "browseButt";
    this.browseButt.Size = new System.Drawing.Size(57, 23);
    this.browseButt.TabIndex = 2;
    this.browseButt.Text = "Browse";
    this.browseButt.UseVisualStyleBackColor = true;
    this.browseButt.Click += new System.EventHandler(this.browseButt_Click);
    // 
    // helpButt
    // 
    this.helpButt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
    this.helpButt.Location = new System.Drawing.Point(10, 475);
    this.helpButt.Name = "helpButt";
    this.helpButt.Size = new System.Drawing.Size(75, 25);
    this.helpButt.TabIndex = 41;
    this.helpButt.Text = "Help";
    this.helpButt.UseVisualStyleBackColor = true;
    this.helpButt.Click += new System.EventHandler(this.helpButt_Click);
    // 
    // closeButt
    // 
    this.closeButt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
    this.closeButt.DialogResult = System.Windows.Forms.DialogResult.Cancel;
    this.closeButt.Location = new System.Drawing.Point(460, 475);
    this.closeButt.Name = "closeButt";
    this.closeButt.Size = new System.Drawing.Size(75, 25);
    this.closeButt.TabIndex = 40;
    this.closeButt.Text = "Close";
    this.closeButt.UseVisualStyleBackColor = true;
    this.closeButt.Click += new System.EventHandler(this.closeButt_Click);
    // 
    // importButt
    // 
    this.importButt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
    this.importButt.Enabled = false;
    this.importButt.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
    this.importButt.Location = new System.Drawing.Point(541, 475);
    this.importButt.Name = "importButt";
    this.importButt.Size = new System.Drawing.Size(75, 25);
    this.importButt.TabIndex = 39;
    this.importButt.Text = "Import";
    this.importButt.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
    this.importButt.UseVisualStyleBackColor = true;
    this.importButt.Click += new System.EventHandler(this.importButt_Click);
    // 
    // messText
    // 
    this.messText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
    this.messText.BackColor = System.Drawing.Color.White;
    this.messText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
    this.messText.Cursor = System.Windows.Forms.Cursors.Arrow;
    this.messText.HideSelection = false;
    this.messText.Location = new System.Drawing.Point(10, 48);
    this.messText.Multiline = true;
    this.messText.Name = "messText";
    this.messText.ReadOnly = true;
    this.messText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
    this.messText.Size = new System.Drawing.Size(572, 421);
    this.messText.TabIndex = 42;
    // 
    // copyButt
    // 
    this.copyButt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
    this.copyButt.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
    this.copyButt.Location = new System.Drawing.Point(588, 82);
    this.copyButt.Name = "copyButt";
    this.copyButt.Size = new System.Drawing.Size(28, 28);
    this.copyButt.TabIndex = 44;
    this.copyButt.UseVisualStyleBackColor = true;
    this.copyButt.Click += new System.EventHandler(this.copyButt_Click);
    // 
    // clearButt
    // 
    this.clearButt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
    this.clearButt.Location = new System.Drawing.Point(588, 48);
    this.clearButt.Name = "clearButt";
    this.clearButt.Size = new System.Drawing.Size(28, 28);
    this.clearButt.TabIndex = 43;
    this.clearButt.UseVisualStyleBackColor = true;
    this.clearButt.Click += new System.EventHandler(this.clearButt_Click);
    // 
    // fileChooser
    // 
    this.fileChooser.CheckFileExists = false;
    this.fileChooser.FileOk += new System.ComponentModel.CancelEventHandler(this.fileChooser_FileOk);
    // 
    // ImportForm
    // 
    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.Controls.Add(this.button2);
    this.Controls.Add(this.copyButt);
    this.Controls.Add(this.clearButt);
    this.Controls.Add(this.messText);
    this.Controls.Add(this.helpButt);
    this.Controls.Add(this.closeButt);
    this.Controls.Add(this.importButt);
    this.Controls.Add(this.browseButt);
    this.Controls.Add(this.fileText);
    this.Controls.Add(this.label1);
    this.Name = "ImportForm";
    this.Size = new System.Drawing.Size(627, 511);
    this.ResumeLayout(false);
    this.PerformLayout();

    }
  #endregion
}
}
