/*
 * Registers a fracture network with the receiver as an FNWK request. It carries the network's
 * guid, display name, colour and its parent model collection's guid and name, then waits for a
 * single acknowledgement. It sends no geometry; FnsfCommand sends the patches.
 */
using System.Collections.Generic;

using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.Shapes;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
   public class FnwkCommand : ExportCommand
   {
      public FnwkCommand(FractureNetwork fracNet,
            string name, string listName)
      {
         this.fracNet = fracNet;
         this.name = name;
         this.listName = listName;
      }

      public override void Invoke(DataReader reader, DataWriter writer,
            UCProgress progress)
      {
         Diag.Msg(1, "SEND: Sentinel\n");
         writer.WriteSentinel();

         // send request
         Diag.Msg(1, "SEND: FNWK request\n");
         writer.Write("FNWK");

         string guid = TT.Util.DroidMapper.Instance.GetGuid(fracNet, true);
         Diag.Msg(1, "SEND: Guid {0}\n", guid);
         writer.Write(guid);

         Diag.Msg(1, "SEND: Name {0}\n", name);
         writer.Write(name);

         System.Drawing.Color col = DomUtils.GetDomainObjectColor(fracNet);
         Diag.Msg(1, "SEND: Color {0}\n", col.ToArgb());
         writer.Write(col);

         // Check for valid list collection
         string listGuid = fracNet.ParentModelCollection != null ?
               TT.Util.DroidMapper.Instance.GetGuid(
               fracNet.ParentModelCollection, true) : "";

         Diag.Msg(1, "SEND: List guid {0}\n", listGuid);
         writer.Write(listGuid);

         Diag.Msg(1, "SEND: List name {0}\n", listName);
         writer.Write(listName);
         // The request is flushed before the read so that the receiver has the whole request
         // before this side blocks waiting for its reply.
         writer.Flush();

         // wait for response before continuing
         if (reader != null)
         {
            Diag.Msg(1, "REC: ack\n");
            string s = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", s);
            checkAndThrow(s);
         }
      } // end Invoke

      private FractureNetwork fracNet;
      private string name;
      private string listName;
   } // end FnwkCommand
} // end namespace
