/*
 * Reads a fault's metadata from the client stream and, for the interpretation category, creates or
 * updates a fault interpretation. The header is guid, name and colour, a framework flag from
 * IS_FRAMEWORK on, then the list guid and, from protocol 8, the list name. Only CAT_INTERP
 * resolves a list and touches the project. Other categories just consume the header and ack "OK".
 * The colour and list guid stay in fields, so the Color and ListGuid properties return what the
 * latest Handle read.
 */
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using TT.Protocol;
using TT.Util;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.Seismic;
using Slb.Ocean.Petrel.UI.Controls;

namespace TT.Plugins.Import.Command
{
  public class FplnCommand : TT.Plugins.Import.Command.Command
  {
    /// <summary>
    /// Set at construction. Only CAT_INTERP leads to project changes.
    /// </summary>
    private string category = null;
    private System.Drawing.Color color;
    private string listGuid;
    private string clientDomain = null;
    private int clientProtoVer;

    public FplnCommand(short importMode, string category, string clientDomain, int clientProtoVer) : base(importMode) { 
      this.category = category;
      this.clientDomain = clientDomain;
      this.clientProtoVer = clientProtoVer;
    }

    public override void Handle(DataReader reader, DataWriter writer, UCProgress progress) {
      string ack = "OK";

      Diag.Msg(1, "REC: Fpln guid\n");
      string fplnGuid = reader.ReadString();
      Diag.Msg(1, "REC: got {0}\n", fplnGuid);

      Diag.Msg(1, "REC: Fpln name\n");
      string fplnName = reader.ReadString();
      Diag.Msg(1, "REC: got {0}\n", fplnName);

      Diag.Msg(1, "REC: Fpln colour\n");
      color = reader.ReadColor();
      Diag.Msg(1, "REC: got {0}\n", color.ToString());

      // Client v7 and higher passes handling as framework or interpretation
      if (clientProtoVer >= ProtoVersions.IS_FRAMEWORK) {
        Diag.Msg(1, "REC: Use as framework?\n");
        short isFramework = reader.ReadShort();
        Diag.Msg(1, "REC: got {0}\n", isFramework);
      }

      Diag.Msg(1, "REC: List guid\n");
      listGuid = reader.ReadString();
      Diag.Msg(1, "REC: got {0}\n", listGuid);
      string listName = "";
      // Protocol 8 and later add a list name after the list guid.
      if (clientProtoVer >= 8) {
        Diag.Msg(1, "REC: List name\n");
        listName = reader.ReadString();
        Diag.Msg(1, "REC: got {0}\n", listName);
      }

      if (category == CAT_INTERP) {
        InterpretationCollection list = null;
        // An empty guid falls back to the shared interpretation list. A non-empty guid that is not
        // mapped produces an error ack.
        if (listGuid != "") {
          list = DroidMapper.Instance.GetFirstDomainObject(listGuid, typeof(InterpretationCollection))
            as InterpretationCollection;
          if (list == null)
            ack = "ERR-W: Specified list does not exist";
        }
        else {
          list = DomUtils.GetCreateAllList(DomUtils.ALL_FPLN_INTERP_LIST) as InterpretationCollection;
          if (list == null)
            ack = "ERR-W: Failed to find or create interpretation list";
        }

        if (ack == "OK" && list != null) {
          ITransaction tranFpln = null;
          using (tranFpln = DataManager.NewTransaction()) {
            try {
              FaultInterpretation intp = 
                DroidMapper.Instance.GetFirstDomainObject(fplnGuid, typeof(FaultInterpretation)) as FaultInterpretation;
              if (intp == null) {
                Diag.Msg(Diag.L_0, "Create new fault interpretation {0}...\n", fplnName);
                // A new interpretation takes the client's domain: depth for DOM_DEPTH, time
                // otherwise.
                DomUtils.CreateFaultInterpretation(tranFpln, list, fplnName, fplnGuid, color,
                  clientDomain == DomUtils.DOM_DEPTH ? Domain.ELEVATION_DEPTH : Domain.ELEVATION_TIME);
              }
              else {
                // Only import mode 0 changes an existing interpretation's name and colour.
                if (importMode == 0) {
                  Diag.Msg(Diag.L_0, "Updating existing fault interpretation {0}...\n", fplnName);
                  tranFpln.Lock(intp);
                  intp.Name = fplnName;
                  DomUtils.SetDomainObjectColor(intp, color);
                }
                else {
                  Diag.Msg(Diag.L_0, "Skipping existing fault interpretation {0} meta data...\n", fplnName);
                }
              }
            }
            catch (Exception ex) {
              Diag.Msg(Diag.L_0, "{0}\n{1}\n", ex.Message, ex.StackTrace);
              ack = "ERR-W: " + ex.Message;
            }
            finally {
              // Commit runs in finally, even after an exception whose message becomes the ack.
              tranFpln.Commit();
            }
          }
        }
      }

      if (ack != "OK")
        Diag.Msg(Diag.L_0, "{0}\n", ack);
      if (writer != null) {
        Diag.Msg(1, "SEND: ack {0}\n", ack);
        writer.Write(ack);
        writer.Flush();
      }

    }

    /// <summary>
    /// Holds the default colour until Handle has run.
    /// </summary>
    public System.Drawing.Color Color {
      get {
        return this.color;
      }
    }

    /// <summary>
    /// The raw guid from the stream, which may be empty when the shared list was used.
    /// </summary>
    public string ListGuid {
      get {
        return this.listGuid;
      }
    }
  }
}
