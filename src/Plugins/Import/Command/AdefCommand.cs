/*
 * Reads one Adef record from the import stream and keeps only its name and unit domain, exposed
 * through Name and UDomain. The fields arrive in a fixed order: guid, name, colour, unit domain,
 * units, type and active flag, then a flag sent only by newer clients, then colour bar data. The
 * other values are read and only logged. When a writer is supplied, the command answers with an
 * ack string; file imports pass no writer and get no ack.
 */
using System.Drawing;

using TT.Util;
using TT.Protocol;

namespace TT.Plugins.Import.Command
{
/// <summary>
/// Process an Adef command.
/// </summary>
public class AdefCommand : Command
{
  private int clientProtoVer;

  private string name;
  private short udomain;


  public AdefCommand(short importMode, int clientProtoVer) : base(importMode)
    {
    this.clientProtoVer = clientProtoVer;
    }


  /// <summary>
  /// Read the Adef parameters.
  /// </summary>
  public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
    {
    string response = "OK";

    Diag.Msg(1, "REC: Adef guid\n");
    string guid = reader.ReadString();
    Diag.Msg(1, "REC: got {0}\n", guid);

    Diag.Msg(1, "REC: Adef name\n");
    name = reader.ReadString();
    Diag.Msg(1, "REC: got {0}\n", name);

    Diag.Msg(1, "REC: Adef colour\n");
    Color colour = reader.ReadColor();
    Diag.Msg(1, "REC: got {0}\n", colour.ToString());

    Diag.Msg(1, "REC: Adef unit domain\n");
    udomain = reader.ReadShort();
    Diag.Msg(1, "REC: got {0}\n", udomain);

    Diag.Msg(1, "REC: Adef units\n");
    string units = reader.ReadString();
    Diag.Msg(1, "REC: got {0}\n", units);

    Diag.Msg(1, "REC: Adef type\n");
    short type = reader.ReadShort();
    Diag.Msg(1, "REC: got {0}\n", type);

    Diag.Msg(1, "REC: Adef active flag\n");
    short activeInt = reader.ReadShort();
    Diag.Msg(1, "REC: got {0}\n", activeInt);

    // Clients below protocol 17 do not send this short, so reading it would shift every later
    // field. At 17 or above the value is consumed and discarded.
    if (clientProtoVer >= 17)
      {
      Diag.Msg(1, "REC: Adef UDA flag\n");
      short uda = reader.ReadShort();
      Diag.Msg(1, "REC: got {0}\n", uda);
      }

    ReadColourBarData(reader);

    if (response != "OK")
      Diag.Msg(0, "{0}\n", response);

    if (writer != null)
      {
      Diag.Msg(1, "SEND: ack {0}\n", response);
      writer.Write(response);
      writer.Flush();
      }
    }  // Handle


  public string Name
    {
    get { return name; }
    }


  public short UDomain
    {
    get { return udomain; }
    }
  }  // class AdefCommand
}
