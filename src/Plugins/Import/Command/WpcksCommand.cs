/*
 * Reads the well picks for one surface from the protocol stream and stores them as Petrel markers
 * in the TT marker collection. A header names the well and the surface; if the surface is not
 * mapped yet, a horizon or fault is created and its guid is mapped to it. Each new horizon is
 * inserted by stratigraphic position using horPos, a position-to-horizon dictionary supplied by
 * the caller and updated here, so one instance of it can order horizons across several commands.
 * An acknowledgement is sent after the header; only if it is "OK" are the pick count and picks
 * read, each creating or updating a marker, followed by a second acknowledgement.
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
  public class WpcksCommand : Command
  {
    /// <summary>
    /// Surface operation codes sent by the client; here they only select the text logged for the
    /// received code.
    /// </summary>
    public const short SURFOP_SKIP = 0;
    public const short SURFOP_MAPEXISTING = 1;
    public const short SURFOP_CREATEMARKER = 2;
    public const short SURFOP_CREATEPRIMARY = 3;
    public const short SURFOP_CREATEFAULT = 4;

    /// <summary>
    /// Maps a stratigraphic position to the horizon created for it; GetPrevHorizon uses it to
    /// decide where a new horizon goes, and HorizonPositions exposes it.
    /// </summary>
    private Dictionary<int, Horizon> horPos;
    private int clientProtoVer;

    public WpcksCommand(short importMode, int clientProtoVer, Dictionary<int, Horizon> horPos) : base(importMode)
    {
      this.horPos = horPos;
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
      Diag.Msg(1, "REC: Surface guid\n");
      string surfGuid = reader.ReadString();
      Diag.Msg(1, "REC: got {0}\n", surfGuid);
      Diag.Msg(1, "REC: Surface name\n");
      string surfName = reader.ReadString();
      Diag.Msg(1, "REC: got {0}\n", surfName);
      Diag.Msg(1, "REC: Surface type\n");
      short surfType = reader.ReadShort();
      // Type 13 means a horizon; every other value is handled as a fault.
      Diag.Msg(1, "REC: got {0} ({1})\n", surfType, surfType == 13 ? "Horizon" : "Fault");
      Diag.Msg(1, "REC: Surface op\n");
      short surfOp = reader.ReadShort();
      Diag.Msg(1, "REC: got {0} ({1})\n", surfOp, GetSurfaceOpName(surfOp));
      Diag.Msg(1, "REC: Surface colour\n");
      Color surfCol = reader.ReadColor();
      Diag.Msg(1, "REC: got {0}\n", surfCol.ToString());
      Diag.Msg(1, "REC: Surface strat. pos\n");
      int surfPos = reader.ReadInt();
      Diag.Msg(1, "REC: got {0}\n", surfPos);

      Borehole well = (Borehole) DroidMapper.Instance.GetFirstDomainObject(wellGuid, typeof(Borehole));
      // These checks can each overwrite ack, so only the last failure found is reported.
      if (well == null)
        ack = "ERR-W: Well " + wellName + " does not exist in Petrel";
      MarkerCollection markerCol = DomUtils.GetCreateAllList(DomUtils.TT_MARKER_COL) as MarkerCollection;
      if (markerCol == null)
        ack = "ERR-W: Failed to find or create marker collection";
      Surface surface = (Surface) DroidMapper.Instance.GetFirstDomainObject(surfGuid, surfType == 13 ? typeof(Horizon) : typeof(Fault));
      Zone cz = null;
      // The surface is created only when the guid is not mapped yet; an existing surface is reused
      // as is.
      if (ack == "OK" && markerCol != null && surface == null)
      {
        using (Slb.Ocean.Core.ITransaction trans = Slb.Ocean.Core.DataManager.NewTransaction())
        {
          try
          {
            Diag.Msg(Diag.LEVEL_PROCESS, "Creating {0} '{1}'\n", surfType == 13 ? "Horizon": "Fault", surfName);
            trans.Lock(markerCol);
            if (surfType == 13)
            {
              // The first horizon needs no neighbour; later ones are placed relative to one
              // already present.
              if (markerCol.AllHorizonCount == 0)
              {
                Diag.Msg(Diag.LEVEL_PROCESS + 1, "Adding horizon {0} with pos {1} as first horizon\n", surfName, surfPos);
                surface = markerCol.CreateFirstHorizon();
              }
              else
              {
                // Example: with horPos keys 10, 20 and 30 and surfPos 25, horizon 20 is returned
                // and the new horizon goes below it; with surfPos 5 nothing lower exists, so the
                // else branch puts the new horizon above the collection's first horizon.
                Horizon hz = GetPrevHorizon(surfPos);
                if (hz != null)
                {
                  Diag.Msg(Diag.LEVEL_PROCESS + 1, "Adding horizon {0} with pos {1} below existing horizon {2}\n", surfName, surfPos, hz.Name);
                  // The out parameter reuses hz, which now refers to the newly created horizon
                  // rather than the anchor.
                  markerCol.CreateZoneAndHorizonBelow(hz, out cz, out hz);
                  surface = hz;
                }
                else
                {
                  hz = GetFirstHorizon(markerCol);
                  Diag.Msg(Diag.LEVEL_PROCESS + 1, "Adding horizon {0} with pos {1} above top horizon {2}\n", surfName, surfPos, hz.Name);
                  markerCol.CreateZoneAndHorizonAbove(hz, out cz, out hz);
                  surface = hz;
                }
              }
            }
            else
            {
              surface = markerCol.CreateFault();
            }
            DomUtils.SetDomainObjectName(surface, surfName);
            DomUtils.SetDomainObjectColor(surface, surfCol);
            DroidMapper.Instance.SetDroid(surfGuid, surface);
            // Only horizons are recorded; if a position is already taken, the earlier horizon
            // keeps it.
            if (surface.GetType() == typeof(Horizon) && !horPos.ContainsKey(surfPos))
              horPos.Add(surfPos, (Horizon)surface);
          }
          catch (Exception e)
          {
            Diag.Msg(Diag.LEVEL_PROCESS, "{0}\n{1}\n", e.Message, e.StackTrace);
            ack = "ERR-W: " + e.Message;
          }
          finally
          {
            trans.Commit();
          }
        }
      }
      if (ack != "OK")
        Diag.Msg(Diag.LEVEL_PROCESS, "{0}\n", ack);
      if (writer != null)
      {
        Diag.Msg(1, "SEND: ack {0}\n", ack);
        writer.Write(ack);
        writer.Flush();
      }
      // The picks follow only after an "OK"; after an error the client is expected to send nothing
      // more for this command.
      if (ack == "OK")
      {
        Diag.Msg(1, "REC: Num picks\n");
        int numPicks = reader.ReadInt();
        Diag.Msg(1, "REC: got {0}\n", numPicks);
        int mkrsNew = 0;
        int mkrsExist = 0;
        for (int i = 0; i < numPicks; i++)
        {
          Diag.Msg(1, "REC: Pick guid\n");
          string pickGuid = reader.ReadString();
          Diag.Msg(1, "REC: got {0}\n", pickGuid);
          // The pick name is present only from version 10 and is read just to keep the stream
          // aligned.
          if (clientProtoVer >= 10)
          {
            Diag.Msg(1, "REC: Pick name\n");
            string pickName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", pickName);
          }
          Diag.Msg(1, "REC: Pick Md\n");
          float pickMd = reader.ReadFloat();
          Diag.Msg(1, "REC: got {0}\n", pickMd);
          // Once one pick fails, the remaining picks are still read to drain the stream but are no
          // longer applied.
          if (ack == "OK")
          {
            Marker mkr = (Marker) DroidMapper.Instance.GetFirstDomainObject(pickGuid, typeof(Marker));
            using (Slb.Ocean.Core.ITransaction trans = Slb.Ocean.Core.DataManager.NewTransaction())
            {
              try
              {
                // A pick guid not yet mapped creates a new marker and records the mapping; a known
                // one is moved to this surface and depth.
                if (mkr == null)
                {
                  mkrsNew++;
                  trans.Lock(markerCol);
                  mkr = markerCol.CreateMarker(well, surface, pickMd);
                  DroidMapper.Instance.SetDroid(pickGuid, mkr);
                }
                else
                {
                  mkrsExist++;
                  trans.Lock(mkr);
                  mkr.Surface = surface;
                  mkr.MD = pickMd;
                }
              }
              catch (Exception e)
              {
                Diag.Msg(Diag.LEVEL_PROCESS, "{0}\n{1}\n", e.Message, e.StackTrace);
                ack = "ERR-W: " + e.Message;
              }
              finally
              {
                // Committed in finally, so a failed pick does not roll back earlier picks.
                trans.Commit();
              }
            }
          }
        }
        // The counts cover only picks processed before any failure.
        if (mkrsNew > 0)
          Diag.Msg(Diag.LEVEL_PROCESS, "Created {0} new {1} for well {2} and surface {3}\n", mkrsNew, mkrsNew > 1 ? "markers" : "marker", well.Name, surface.Name);
        if (mkrsExist > 0)
          Diag.Msg(Diag.LEVEL_PROCESS, "Updated {0} existing {1} for well {2} and surface {3}\n", mkrsExist, mkrsExist > 1 ? "markers" : "marker", well.Name, surface.Name);
        if (ack != "OK")
          Diag.Msg(Diag.LEVEL_PROCESS, "{0}\n", ack);
        // This second reply reports the outcome of the picks, separate from the header reply
        // above.
        if (writer != null)
        {
          Diag.Msg(1, "SEND: ack {0}\n", ack);
          writer.Write(ack);
          writer.Flush();
        }
      }
    }

    /// <summary>
    /// Returns the same dictionary given to the constructor, including horizons added by this
    /// command.
    /// </summary>
    public Dictionary<int, Horizon> HorizonPositions
    {
      get { return horPos; }
    }

    /// <summary>
    /// Find the first horizon in the marker collection.
    /// </summary>
    /// <param name="coll">An existing marker collection.</param>
    /// <returns>The first horizon in the collection.</returns>
    private Horizon GetFirstHorizon(MarkerCollection coll)
    {
      Horizon w_hor = null;
      // Returns whatever AllHorizons enumerates first, or null when the collection has no
      // horizons.
      foreach (Horizon hor in coll.AllHorizons)
      {
        w_hor = hor;
        break;
      }
      return w_hor;
    }

    /// <summary>
    /// Find the horizon just above the given position.
    /// </summary>
    /// <param name="pos">The stratigraphic position.</param>
    /// <returns>The horizon that comes just above the given position, or null if none was found.</returns>
    private Horizon GetPrevHorizon(int pos)
    {
      Horizon w_hor = null;
      // Keys are sorted in descending order, so the first key strictly below pos is the nearest
      // one; a horizon at exactly pos is not returned.
      List<int> keys = new List<int>(horPos.Keys);
      keys.Sort();
      keys.Reverse();
      foreach (int p in keys)
      {
        if (p < pos)
        {
          w_hor = horPos[p];
          break;
        }
      }
      return w_hor;
    }

    private string GetSurfaceOpName(short surfOp)
    {
      // Any code outside the five constants is logged as "*ERROR*".
      string opName = "*ERROR*";
      switch (surfOp)
      {
        case SURFOP_SKIP: opName = "Skip"; break;
        case SURFOP_MAPEXISTING: opName = "Map existing"; break;
        case SURFOP_CREATEMARKER: opName = "Create marker horizon"; break;
        case SURFOP_CREATEPRIMARY: opName = "Create primary horizon"; break;
        case SURFOP_CREATEFAULT: opName = "Create fault"; break;
      }
      return opName;
    }


  }
}
