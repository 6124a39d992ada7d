/*
 * Creates or updates a fracture network's name, colour and owning list from the client stream. No
 * patch data is read here. The target list is either the one whose guid the client sends, or the
 * shared fracture network list that DomUtils finds or creates. A network that is not mapped yet is
 * created in that list with the client's domain. An existing one is renamed and recoloured only in
 * import mode 0. One ack ends the exchange.
 */
using Slb.Ocean.Core;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using TT.Protocol;
using TT.Util;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.DomainObject.Well;

namespace TT.Plugins.Import.Command
{
  public class FnwkCommand : TT.Plugins.Import.Command.Command
  {
    /// <summary>
    /// The client domain decides the domain of a newly created network: depth for DOM_DEPTH, time
    /// for any other value.
    /// </summary>
    private string clientDomain = null;
    private int clientProtoVer;

    public FnwkCommand(short importMode, string clientDomain, int clientProtoVer) : base(importMode) { 
      this.clientDomain = clientDomain;
      this.clientProtoVer = clientProtoVer;
    }

    public override void Handle(DataReader reader, DataWriter writer, UCProgress progress) {
      string ack = "OK";

      Diag.Msg(1, "REC: Fnwk guid\n");
      string fnwkGuid = reader.ReadString();
      Diag.Msg(1, "REC: got {0}\n", fnwkGuid);

      Diag.Msg(1, "REC: Fnwk name\n");
      string fnwkName = reader.ReadString();
      Diag.Msg(1, "REC: got {0}\n", fnwkName);

      Diag.Msg(1, "REC: Fnwk colour\n");
      System.Drawing.Color fnwkColor = reader.ReadColor();
      Diag.Msg(1, "REC: got {0}\n", fnwkColor.ToString());

      Diag.Msg(1, "REC: List guid\n");
      string listGuid = reader.ReadString();
      Diag.Msg(1, "REC: got {0}\n", listGuid);
      string listName = "";
      // The list name comes only from protocol 8 and later and is read so the stream stays in
      // step.
      if (clientProtoVer >= 8) {
        Diag.Msg(1, "REC: List name\n");
        listName = reader.ReadString();
        Diag.Msg(1, "REC: got {0}\n", listName);
      }

      ModelCollection list = null;
      // An empty list guid selects the shared list. A non-empty guid that maps to nothing is an
      // error, not a fallback.
      if (listGuid != "") {
        list = DroidMapper.Instance.GetFirstDomainObject(listGuid, typeof(ModelCollection)) as ModelCollection;
        if (list == null)
          ack = "ERR-W: Specified list does not exist";
      }
      else {
        list = DomUtils.GetCreateAllList(DomUtils.ALL_FNWK_LIST) as ModelCollection;
        if (list == null)
          ack = "ERR-W: Failed to find or create model list";
      }

      if (ack == "OK") {
        ITransaction tranFnwk = null;
        using (tranFnwk = DataManager.NewTransaction()) {
          try {
            // The network is looked up inside the transaction, so a new network is created and
            // registered under the client's guid in the same commit.
            FractureNetwork fnet = DroidMapper.Instance.GetFirstDomainObject(fnwkGuid, typeof(FractureNetwork)) as FractureNetwork;
            if (fnet == null) {
              Diag.Msg(Diag.L_0, "Creating new fracture network {0}...\n", fnwkName);
              DomUtils.CreateFractureNetwork(tranFnwk, list, fnwkName, fnwkGuid, fnwkColor,
                clientDomain == DomUtils.DOM_DEPTH ? Domain.ELEVATION_DEPTH : Domain.ELEVATION_TIME);
            }
            else {
              // Import mode 0 overwrites the name and colour. Any other mode leaves an existing
              // network unchanged.
              if (importMode == 0) {
                Diag.Msg(Diag.L_0, "Updating existing fracture network {0}...\n", fnwkName);
                tranFnwk.Lock(fnet);
                fnet.Name = fnwkName;
                DomUtils.SetDomainObjectColor(fnet, fnwkColor);
              }
              else {
                Diag.Msg(Diag.L_0, "Skipping existing fracture network {0} meta data...\n", fnwkName);
              }
            }
          }
          catch (Exception ex) {
            Diag.Msg(Diag.L_0, "{0}\n{1}\n", ex.Message, ex.StackTrace);
            ack = "ERR-W: " + ex.Message;
          }
          finally {
            // Commit runs in finally, including after an exception whose message becomes the ack.
            tranFnwk.Commit();
          }
        }
      }
      if (ack != "OK")
        Diag.Msg(Diag.L_0, "{0}\n", ack);
      // There is exactly one ack, whether it reports success or failure.
      if (writer != null) {
        Diag.Msg(1, "SEND: ack {0}\n", ack);
        writer.Write(ack);
        writer.Flush();
      }

    }
  }
}
