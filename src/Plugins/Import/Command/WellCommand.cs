/*
 * Reads one well record from the protocol stream, creates or updates the matching Petrel borehole,
 * and replies with a single acknowledgement string. The fields arrive in a fixed order, and some
 * are present only for newer client protocol versions, so every read must stay in step with the
 * sender. The target borehole list is resolved first, then the well is looked up by its guid and
 * either created in that list, updated in place when importMode is 0, or left alone. The numeric
 * well symbol is turned into a Petrel symbol through WellSymbolNames before the transaction
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TT.Protocol;
using TT.Util;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.UI.Controls;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.UI.Visualization3D;
using System.Drawing;

namespace TT.Plugins.Import.Command
{
  public class WellCommand : Command
  {
    /// <summary>
    /// Protocol version of the connected client, which decides which optional fields the stream
    /// carries.
    /// </summary>
    private int clientProtoVer;

    public WellCommand(short importMode, int clientProtoVer) : base(importMode)
    {
      this.clientProtoVer = clientProtoVer;
    }

    public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
    {
      string ack = "OK";
      Diag.Msg(1, "REC: Well guid\n");
      string wellGuid = reader.ReadString();
      Diag.Msg(1, "REC: got {0}\n", wellGuid);
      Diag.Msg(1, "REC: Well name\n");
      string wellName = reader.ReadString();
      Diag.Msg(1, "REC: got {0}\n", wellName);
      Diag.Msg(1, "REC: Well symbol\n");
      short wellSymbol = reader.ReadShort();
      Diag.Msg(1, "REC: got {0}\n", wellSymbol);
      // Read only to move the stream past this field, which clients at version 9 or later send;
      // its value is not kept.
      if (clientProtoVer >= 9)
      {
        Diag.Msg(1, "REC: Well instance\n");
        short inst = reader.ReadShort();
        Diag.Msg(1, "REC: got {0}\n", inst);
      }
      // As above, this field exists only from version 11 and is consumed so that the colour read
      // next lines up.
      if (clientProtoVer >= 11)
      {
        Diag.Msg(1, "REC: Well pick location mode\n");
        short pickMode = reader.ReadShort();
        Diag.Msg(1, "REC: got {0}\n", pickMode);
      }
      Diag.Msg(1, "REC: Well colour\n");
      Color wellColor = reader.ReadColor();
      Diag.Msg(1, "REC: got {0}\n", wellColor.ToString());
      Diag.Msg(1, "REC: List guid\n");
      string listGuid = reader.ReadString();
      Diag.Msg(1, "REC: got {0}\n", listGuid);
      string listName = "";
      if (clientProtoVer >= 8)
      {
        Diag.Msg(1, "REC: List name\n");
        listName = reader.ReadString();
        Diag.Msg(1, "REC: got {0}\n", listName);
      }
      BoreholeCollection boreCol = null;
      // An empty list guid means the well goes into the shared all-wells list, which is created if
      // missing; a non-empty guid must name an existing collection or the command fails without
      // touching any well.
      if (listGuid != "")
      {
        boreCol = (BoreholeCollection) DroidMapper.Instance.GetFirstDomainObject(listGuid, typeof(BoreholeCollection));
        if (boreCol == null)
          ack = "ERR-W: Specified list does not exist";
      }
      else
      {
        boreCol = DomUtils.GetCreateAllList(DomUtils.ALL_WELL_LIST) as BoreholeCollection;
        if (boreCol == null)
          ack = "ERR-W: Failed to find or create borehole list";
      }
      if (ack == "OK" && boreCol != null)
      {
        // A null result means no borehole is mapped to this guid yet, which selects the create
        // branch below.
        Borehole well = (Borehole) DroidMapper.Instance.GetFirstDomainObject(wellGuid, typeof(Borehole));
        WellSymbolDescription wellSymbolDesc = GetSymbolDescriptionForTTSymbol(wellSymbol);
        Slb.Ocean.Core.ITransaction trans = null;
        using (trans = Slb.Ocean.Core.DataManager.NewTransaction())
        {
          try
          {
            // Three outcomes: a new well is created with name, colour and symbol; with importMode
            // 0 an existing well gets all three overwritten; in any other mode the existing well's
            // metadata is kept.
            if (well == null)
            {
              Diag.Msg(Diag.LEVEL_PROCESS, "Creating new well {0}\n", wellName);
              well = DomUtils.CreateBorehole(trans, boreCol, wellName, wellGuid, wellColor);

              if (wellSymbolDesc != null)
                DomUtils.SetWellSymbol(well, wellSymbolDesc);
            }
            else if (importMode == 0)
            {
              // The existing well has to be locked in the transaction before its name or colour is
              // changed.
              trans.Lock(well);
              Diag.Msg(Diag.LEVEL_PROCESS, "Updating existing well {0}\n", wellName);
              well.Name = wellName;
              DomUtils.SetDomainObjectColor(well, wellColor);
              if (wellSymbolDesc != null)
                DomUtils.SetWellSymbol(well, wellSymbolDesc);
            }
            else
            {
              Diag.Msg(Diag.LEVEL_PROCESS, "Skipping existing well {0} meta data\n", wellName);
            }
          }
          catch (Exception e)
          {
            Diag.Msg(Diag.LEVEL_PROCESS, "{0}\n{1}\n", e.Message, e.StackTrace);
            // The exception text becomes the reply, so the client sees why the well failed.
            ack = "ERR-W: " + e.Message;
          }
          finally
          {
            // The commit runs in finally, so whatever was done before an exception is still
            // committed.
            trans.Commit();
          }
        }
      }
      if (ack != "OK")
        Diag.Msg(Diag.LEVEL_PROCESS, "{0}\n", ack);
      // The reply is either "OK" or a message starting "ERR-W: "; with no writer nothing is sent
      // back.
      if (writer != null)
      {
        Diag.Msg(1, "SEND: ack {0}\n", ack);
        writer.Write(ack);
        writer.Flush();
      }
    }

    /// <summary>
    /// Indexed by the numeric well symbol received from the client, so the order of entries is part
    /// of the protocol; for example symbol 3 selects "OIL", which is then matched against Petrel
    /// symbol names.
    /// </summary>
    internal static readonly string[] WellSymbolNames =
    {
      "UNDEFINED",
      "PROPOSED",
      "DRY",
      "OIL",
      "MINOR_OIL",
      "GAS",
      "MINOR_GAS",
      "CONDENSATE",
      "PLATFORM",
      "AB_OIL_GAS",
      "AB_OIL_MINOR_GAS",
      "AB_OIL_CONDENSATE",
      "AB_GAS_RESID_OIL",
      "AB_GAS_CONDENSATE",
      "AB_MINOR_OIL_GAS",
      "INJ_WATER",
      "INJ_GAS",
      "SHALLOW_BOREHOLE",
      "DRILLING_WELL",
      "AB_DUE_TECH",
      "TEMP_AB",
      "P_AB_WELL",
      "UNOBSERVED",
      "RESID_OIL",
      "PROPOSED_PLATFORM",
      "SUBSEA_INST",
      "DRY_P_AB",
      "OIL_P_AB",
      "GAS_P_AB",
      "CONDENSATE_P_AB",
      "OIL_TEMP_AB",
      "GAS_TEMP_AB",
      "GAS_RESID_OIL",
      "MINOR_GAS_RESID_OIL",
      "DUAL_COMPLETION_OIL",
      "DUAL_COMPLETION_GAS",
      "DUAL_COMPLETION_OIL_GAS",
      "PLANNED_WATER_INJ",
      "PLANNED_GAS_INJ",
      "MINOR_OIL_P_AB",
      "MINOR_GAS_P_AB",
      "MINOR_OIL_GAS_P_AB",
      "GAS_CONDENSATE_P_AB",
      "GAS_CONDENSATE_TEMP_AB",
      "WELL_IMPACT",
      "CLOSED_OIL_PRODUCER",
      "OPEN_OIL_PRODUCER",
      "OPEN_WATER_INJECTOR",
      "CLOSED_WATER_INJECTOR",
      "SURFACE_LOCATION",
      "PERMITTED",
      "WATER_SOURCE",
      "OIL_MINOR_GAS",
      "OIL_MINOR_GAS_TEMP_AB",
      "OIL_GAS_TEMP_AB",
      "INJ_STEAM",
      "INJ_LPG",
      "INJ_PROD_WATER",
      "INJ_PROD_STEAM",
      "INJ_PROD_LPG"
    };

    /// <summary>
    /// Find the Petrel symbol that matches the TT well symbol.
    /// </summary>
    /// <param name="ttSymbol">The TT symbol, from WellSymbolNames.</param>
    /// <returns>A Petrel symbol, or null if no match was found.</returns>
    private WellSymbolDescription GetSymbolDescriptionForTTSymbol(short ttSymbol)
    {
      WellSymbolDescription wsd = null;
      // A negative or too-large code yields null, and the well is then created or updated without
      // setting a symbol.
      if (ttSymbol >= 0 && ttSymbol < WellSymbolNames.Length)
      {
        List<WellSymbolDescription> list = new List<WellSymbolDescription>(WellSymbolRegistry.WellSymbols);
        // The loop does not stop at the first match, so if several registry entries share the
        // name, the last one wins.
        foreach (WellSymbolDescription desc in list)
        {
          if (desc.Name.Equals(WellSymbolNames[ttSymbol]))
            wsd = desc;
        }
      }
      return wsd;
    }


  }
}
