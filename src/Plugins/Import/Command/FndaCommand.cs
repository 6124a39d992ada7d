/*
 * Reads one fracture-network property message: a header naming the network and attribute, an ack,
 * then one float per fracture and an optional colour table. It writes the values into a fracture
 * patch property, creating the property and, if needed, a unit template. Values equal to the
 * sender's null marker are written unchanged. Other values may be negated or unit-converted, and
 * only they set the value range. When the header passes, two acks are sent. Each change to the
 * project happens in its own transaction, and the colour table is applied after the last one.
 */
using System;
using System.Collections.Generic;
using System.Text;

using TT.CDO;
using TT.Protocol;
using TT.Util;

using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Internal;
using Slb.Ocean.Petrel.DomainObject.Represented;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.DomainObject.GridDomain;
using Slb.Ocean.Petrel.DomainObject.PillarGrid;
using Slb.Ocean.Petrel.DomainObject.Simulation;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.UI.Controls;
using Slb.Ocean.Petrel.UI.Visualization3D;
using Slb.Ocean.Units;
using Slb.Ocean.Geometry;
using Mercury = Slb.Ocean.Petrel.PetrelUnitSystem;

namespace TT.Plugins.Import.Command
{
  /// <summary>
  /// Handles an FNDA message and import data into a patch of fracture network
  /// </summary>
  public class FndaCommand : Command
  {
    /// <summary>
    /// Create a FNDA command and set import mode
    /// </summary>
    /// <param name="importMode"></param>
    public FndaCommand(short importMode) : base(importMode)
    {
        // The map is static, so the first constructed command fills it and later instances reuse
        // it.
        if (tempMap == null)
        {
            tempMap = new Dictionary<short, string>();
            tempMap.Add(TXM_AT_REF_R_FNW_DEPTH, "Elevation depth");
            tempMap.Add(TXM_AT_REF_R_FNW_STRIKE, "Strike");
            tempMap.Add(TXM_AT_REF_R_FNW_DIP, "Dip");
            tempMap.Add(TXM_AT_REF_R_FNW_SLIP, "Slip");
            tempMap.Add(TXM_AT_REF_R_FNW_DILA, "Dilation tendency");
            tempMap.Add(TXM_AT_REF_R_FNW_SSAZ, "Shear-stress azimuth");
            tempMap.Add(TXM_AT_REF_R_FNW_FST, "Fracture stability");
            tempMap.Add(TXM_AT_REF_R_FNW_SST, "Slip stability");
        }
    }

    // NOTE: Theses and TT's must be kept in sync...
    private const short TXM_AT_REF_R_FNW_DEPTH = 600;
    private const short TXM_AT_REF_R_FNW_STRIKE = 601;
    private const short TXM_AT_REF_R_FNW_DIP = 602;
    private const short TXM_AT_REF_R_FNW_SLIP = 603;
    private const short TXM_AT_REF_R_FNW_DILA = 604;
    private const short TXM_AT_REF_R_FNW_SSAZ = 605;
    private const short TXM_AT_REF_R_FNW_FST = 606;
    private const short TXM_AT_REF_R_FNW_SST = 607;
    static Dictionary<short, string> tempMap;

    /// <summary>
    /// Header order is fixed and must match the sender: guid, name, attribute name, original name,
    /// short ref, short unit domain, int count and a float array.
    /// </summary>
    public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
    {
      string resultMessage = "OK";

      TTXYConverter xyConverter = new TTXYConverter(Mercury.Meter);
      TTZConverter zConverter = new TTZConverter(Domain.ELEVATION_DEPTH, Mercury.Meter);

      Diag.Msg(Diag.MsgType.Receive, "REC: Fracture network guid\n");
      string fnGuid = reader.ReadString();
      Diag.Msg(Diag.MsgType.Receive, "REC: got {0}\n", fnGuid);

      Diag.Msg(Diag.MsgType.Receive, "REC: Fracture network name\n");
      string fnName = reader.ReadString();
      Diag.Msg(Diag.MsgType.Receive, "REC: got {0}\n", fnName);

      Diag.Msg(Diag.MsgType.Receive, "REC: Attribute name\n");
      string attrName = reader.ReadString();
      Diag.Msg(Diag.MsgType.Receive, "REC: got {0}\n", attrName);

      Diag.Msg(Diag.MsgType.Receive, "REC: Attribute orig name\n");
      string attrOrigName = reader.ReadString();
      Diag.Msg(Diag.MsgType.Receive, "REC: got {0}\n", attrOrigName);

      Diag.Msg(Diag.MsgType.Receive, "REC: Attribute ref\n");
      short attrRef = reader.ReadShort();
      Diag.Msg(Diag.MsgType.Receive, "REC: got {0}\n", attrRef);

      Diag.Msg(Diag.MsgType.Receive, "REC: Unit domain\n");
      short udomain = reader.ReadShort();
      Diag.Msg(Diag.MsgType.Receive, "REC: got {0}\n", udomain);

      Diag.Msg(Diag.MsgType.Receive, "REC: Num discrete fractures\n");
      int nolist = reader.ReadInt();
      Diag.Msg(Diag.MsgType.Receive, "REC: got {0}\n", nolist);

      Diag.Msg(Diag.MsgType.Receive, "REC: Min/max/null\n");
      // Holds at least three floats. Only index 2, the null marker, is used for processing; the
      // first two are only logged.
      float[] minmaxnull = reader.ReadFloatArray();
      Diag.Msg(Diag.MsgType.Receive, "REC: got min {0}, max {1}, null {2}\n", minmaxnull[0], minmaxnull[1], minmaxnull[2]);

      // The network is looked up by guid. If it is missing, the data block is not read.
      FractureNetwork fnw = (FractureNetwork)DroidMapper.Instance.GetFirstDomainObject(fnGuid, typeof(FractureNetwork));
      if (fnw == null)
        resultMessage = "ERR-W: Associated fracture network does not exist";

      if (resultMessage != "OK")
        Diag.Msg(Diag.MsgType.Error, "{0}\n", resultMessage);

      if (writer != null)
      {
        Diag.Msg(Diag.MsgType.Receive, "SEND: ack {0}\n", resultMessage);
        writer.Write(resultMessage);
        writer.Flush();
      }

      if (resultMessage == "OK")
      {
        Diag.Msg(Diag.MsgType.Receive, "REC: {0} floats\n", nolist);
        // Values are in fracture order; value i goes to property entry i.
        float[] vals = reader.ReadFloatArray();
        Diag.Msg(Diag.MsgType.Receive, "REC: got {0} floats\n", vals.Length);

        IUnitConverter conv = null;
        IUnitCatalog catalog = CoreSystem.GetService<IUnitService>().GetCatalog("OSDD");
        // Only unit domain 30 gets a converter, from catalog unit "D" to "m2". Domain 2 instead
        // negates values, and other domains pass values through.
        if (udomain == 30)
        {
          conv = PetrelUnitSystem.GetConverter(catalog.GetUnit("D"), catalog.GetUnit("m2"));
        }

        float min = float.MaxValue, max = float.MinValue;
        bool neg = udomain == 2;
        // Example: values {5, -999, 7} with null -999 and negation give {-5, -999, -7}, with min
        // -7 and max -5. If every value is the marker, min and max keep their starting extremes.
        for (int i = 0; i < vals.Length; i++)
        {
          if (vals[i] == minmaxnull[2])
            continue;
          if (neg)
            vals[i] = -vals[i];
          else if (conv != null)
            vals[i] = conv.Convert(vals[i]);
          min = System.Math.Min(min, vals[i]);
          max = System.Math.Max(max, vals[i]);
        }

        Diag.Msg(Diag.MsgType.Receive, "REC: color table num colours\n");
        int coltabNCol = reader.ReadInt();
        Diag.Msg(Diag.MsgType.Receive, "REC: got {0}\n", coltabNCol);
        // The colour table is read from the same stream, so it must follow the values. It gets the
        // computed range, the converter and the negate flag so its mapping matches the transformed
        // values.
        ContinuousColorMapping colTable = (coltabNCol > 0) ? ContinuousColorMapping.ReadColorMapping(reader, new SRange1<float>(min, max), conv, neg) : null;

        // The template is resolved in three steps: by name through tempMap, then by unit domain,
        // and finally by creating one for the unit domain.
        Template template = null;
        if (tempMap.ContainsKey(attrRef))
          template = PetrelSystem.TemplateService.FindTemplateByName(tempMap[attrRef]);

        // Create a new template to match the desired UNITS.
        if (template == null)
        {
          template = TT.Util.TTUnits.GetTemplateForUDomain(udomain, false);
          if (template == null)
          {
            using (ITransaction trans = DataManager.NewTransaction())
            {
              try
              {
                template = TT.Util.TTUnits.CreateTTTemplateForUDomain(trans, udomain, false);
                TT.Util.Diag.Msg(Diag.MsgType.Warn, "Created template {0}\n", template.Name);
              }
              catch (System.Exception ex)
              {
                TT.Util.Diag.Msg(Diag.MsgType.Error, "{0}\n{1}\n", ex.Message, ex.StackTrace);
                resultMessage = "ERR-W: " + ex.Message;
              }
              finally
              {
                // The commit runs in finally, so it happens even after an exception.
                trans.Commit();
              }
            }
          }
        }

        if (template != null)
        {
          // With a colour table, the names used for matching and for a new property both gain the
          // "T7 " prefix. Such a message therefore targets a different property than one without a
          // colour table.
          if (colTable != null)
          {
            if (attrName != "")
              attrName = "T7 " + attrName;
            attrOrigName = "T7 " + attrOrigName;
          }

          FracturePatchProperty prop = null;
          // A property matches by the attribute name when that name is not empty, or by the
          // original name; the first match is used.
          foreach (FracturePatchProperty patchProp in fnw.Properties)
          {
            if ((attrName != "" && patchProp.Name == attrName) || patchProp.Name == attrOrigName)
            {
              prop = patchProp;
              break;
            }
          }

          ITransaction trans = null;
          if (prop == null)
          {
            using (trans = DataManager.NewTransaction())
            {
               try
               {
                 trans.Lock(fnw);
                 prop = fnw.CreateProperty(template);
                 // An empty attribute name falls back to the original name.
                 prop.Name = (attrName != "") ? attrName : attrOrigName;
                 TT.Util.Diag.Msg(Diag.MsgType.Warn, "Created new property {0} using template {1} for fracture network {2}\n",
                     prop.Name, template.Name, fnw.Name);
               }
               catch (System.Exception ex)
               {
                 TT.Util.Diag.Msg(Diag.MsgType.Error, "{0}\n{1}\n", ex.Message, ex.StackTrace);
                 resultMessage = "ERR-W: " + ex.Message;
               }
               finally
               {
                 trans.Commit();
               }
            }
          }
          
          // Regardless of whether we were creating, or whether it already exists, get the prop to a non-null state...
          trans = null;
          // Runs for both new and existing properties and writes every value, null markers
          // included, by index.
          using (trans = DataManager.NewTransaction())
          {
            try
            {
              trans.Lock(prop);
              for (int i = 0; i < vals.Length; i++)
                prop[i].Value = vals[i];
            }
            catch (System.Exception ex)
            {
              TT.Util.Diag.Msg(Diag.MsgType.Error, "{0}\n{1}\n", ex.Message, ex.StackTrace);
              resultMessage = "ERR-W: " + ex.Message;
            }
            finally
            {
              trans.Commit();
            }
          }

          // Checked after the values are committed. The exception skips the colour table and the
          // second ack.
          if (progress.IsAborted)
            throw new UserAbortException();

          // This can't be done in the current transaction...so must now be outside it
          if (colTable != null)
            colTable.UpdateColortable(prop, new SRange1<float>(min, max), true);
        }

        if (resultMessage != "OK")
          Diag.Msg(Diag.MsgType.Error, "{0}\n", resultMessage);

        // The second ack reports any error from template creation, property creation or value
        // writing.
        if (writer != null)
        {
          Diag.Msg(Diag.MsgType.Receive, "SEND: ack {0}\n", resultMessage);
          writer.Write(resultMessage);
          writer.Flush();
        }
      }
    }
  }
}
