/*
 * Builds an FPLN request that registers a fault-like or shape object with the receiver under a
 * guid, a name, a colour and the guid and name of the list it belongs to. Each constructor handles
 * one source type and works out those values. Most of the work is in choosing which parent object
 * supplies the list guid. Invoke then writes the fields in a fixed order, flushes and waits for
 * one acknowledgement. No geometry is sent; commands such as CTriCommand carry it.
 */
using System.Drawing;

using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.FrameworkModeling;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.DomainObject.StructuralGeology;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
   public class FplnCommand : ExportCommand
   {
      // various types of domain object handlers

      public FplnCommand(FinalFault fault, string name, string listName)
      {
         this.name = name;
         this.listName = listName;

         guid = DroidMapper.Instance.GetGuid(fault, true);
         this.color = DomUtils.GetDomainObjectColor(fault);
         // For final faults, initial faults and fault models, the list is the parent model or
         // framework, and the parent is read without a null check.
         listGuid = DroidMapper.Instance.GetGuid(fault.StructuralModel, true);
      }

      public FplnCommand(InitialFault fault, string name, string listName)
      {
         this.name = name;
         this.listName = listName;

         guid = DroidMapper.Instance.GetGuid(fault, true);
         this.color = DomUtils.GetDomainObjectColor(fault);
         listGuid = DroidMapper.Instance.GetGuid(fault.FaultFramework, true);
      }
      
      public FplnCommand(FaultModel faultModel, string name, string listName)
      {
         this.name = name;
         this.listName = listName;

         guid = DroidMapper.Instance.GetGuid(faultModel, true);
         this.color = DomUtils.GetDomainObjectColor(faultModel);
         listGuid = DroidMapper.Instance.GetGuid(
               (faultModel.StructuralFramework), true);
      }

      public FplnCommand(FaultPatch patch, string name, string listName)
      {
         this.listName = listName;

         // The patch guid is the set guid plus "#" and the index. For index 2 that gives the set's
         // guid followed by "#2", which matches the guid CTriCommand sends for the same patch so
         // the two requests refer to one object.
         guid = DroidMapper.Instance.GetGuid(patch.FaultPatchSet, true)
               + "#" + patch.Index;
         this.name = name + " #" + patch.Index;
         this.color = DomUtils.GetDomainObjectColor(patch.FaultPatchSet);
         // The patch set itself serves as the list, so all patches of one set are grouped under
         // the set's guid.
         listGuid = DroidMapper.Instance.GetGuid(patch.FaultPatchSet, true);
      }

      public FplnCommand(FaultInterpretation fault, string name,
            string listName)
      {
         this.name = name;
         this.listName = listName;

         guid = DroidMapper.Instance.GetGuid(fault, true);
         this.color = DomUtils.GetDomainObjectColor(fault);
         // An interpretation collection for which DomUtils.IsCollectionAllList returns true is
         // sent as an empty list guid, not as its own guid.
         listGuid = !DomUtils.IsCollectionAllList(fault.InterpretationCollection)
               ? DroidMapper.Instance.GetGuid(fault.InterpretationCollection,
               true) : "";
      }

      public FplnCommand(Surface surface, string name, string listName)
      {
         this.name = name;
         this.listName = listName;

         guid = DroidMapper.Instance.GetGuid(surface, true);
         this.color = DomUtils.GetDomainObjectColor(surface);
         // A surface with no collection gets an empty list guid. The mesh, point set and polyline
         // set constructors below also send an empty guid when IsCollectionAllList returns true.
         listGuid = surface.Collection != null ?
               DroidMapper.Instance.GetGuid(surface.Collection, true) : "";
      }

      public FplnCommand(TriangleMesh mesh, string name, string listName)
      {
         this.name = name;
         this.listName = listName;

         guid = DroidMapper.Instance.GetGuid(mesh, true);
         this.color = DomUtils.GetDomainObjectColor(mesh);
         listGuid = mesh.ParentCollection != null
               && !DomUtils.IsCollectionAllList(mesh.ParentCollection) ?
               DroidMapper.Instance.GetGuid(mesh.ParentCollection, true) : "";
      }

      public FplnCommand(PointSet pointset, string name, string listName)
      {
         this.name = name;
         this.listName = listName;

         guid = DroidMapper.Instance.GetGuid(pointset, true);
         this.color = DomUtils.GetDomainObjectColor(pointset);
         listGuid = pointset.ParentCollection != null
               && !DomUtils.IsCollectionAllList(pointset.ParentCollection) ?
               DroidMapper.Instance.GetGuid(pointset.ParentCollection, true)
               : "";
      }

      public FplnCommand(PolylineSet poly, string name, string listName)
      {
         this.name = name;
         this.listName = listName;

         guid = DroidMapper.Instance.GetGuid(poly, true);
         this.color = DomUtils.GetDomainObjectColor(poly);
         listGuid = poly.ParentCollection != null
               && !DomUtils.IsCollectionAllList(poly.ParentCollection) ?
               DroidMapper.Instance.GetGuid(poly.ParentCollection, true) : "";
      }
      // end domain object type constructors

      public override void Invoke(DataReader reader, DataWriter writer,
            UCProgress progress)
      {
         Diag.Msg(1, "SEND: Sentinel\n");
         writer.WriteSentinel();

         // send request
         Diag.Msg(1, "SEND: FPLN request\n");
         writer.Write("FPLN");

         Diag.Msg(1, "SEND: Guid {0}\n", guid);
         writer.Write(guid);

         Diag.Msg(1, "SEND: Name {0}\n", name);
         writer.Write(name);

         Diag.Msg(1, "SEND: Color {0}\n", color.ToArgb());
         writer.Write(color);

         // A short of -1 fills the framework-usage field, so the receiver always gets that field
         // in this position.
         Diag.Msg(1, "SEND: Use for framework -1 (not supported)\n");
         writer.Write((short)-1);

         Diag.Msg(1, "SEND: List guid {0}\n", listGuid);
         // The list guid can be an empty string, but it is always written so the field order stays
         // fixed.
         writer.Write(listGuid);

         Diag.Msg(1, "SEND: List name {0}\n", listName);
         writer.Write(listName);
         // Everything is flushed before the acknowledgement is read. Without a reader the command
         // returns without any reply check.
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

      private string guid;
      private string listGuid;
      private string name;
      private Color color;
      private string listName;
   } // end FplnCommand
} // end namespace
