/*
 * Sends a triangulated surface, a triangle mesh or a single fault patch to the receiver as a CTRI
 * request followed by mesh data. Each public constructor gathers a guid, a colour and a list of
 * TriMesh objects from its source, and the protected constructor sets the display defaults first.
 * The surface constructor can also attach per-point depth and time attribute values and replace
 * the defaults with the active window's line style. Invoke derives the data mask, writes the
 * header and waits for an acknowledgement. It then sends colour and line settings, streams the
 * meshes through the inherited WriteMeshes, and waits for a second acknowledgement.
 */
using System.Collections.Generic;
using System.Drawing;

using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.DomainConversion;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Shapes;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
   public class CTriCommand : TriCommand
   {
      public CTriCommand(Surface surface, string name,
            DomainConversionModel dcModel, short dataFormat,
            string timeAttrib, string depthAttrib) :
            this(name, dcModel, surface.Domain, dataFormat)
      {
         guid = DroidMapper.Instance.GetGuid(surface, true);
         color = DomUtils.GetDomainObjectColor(surface);

         // We have a single mesh
         List<Point3> points = new List<Point3>(surface.Points);
         // Each attribute list is built only when an attribute name is given. Otherwise it stays
         // null, and the null later tells Invoke that this domain has no direct values.
         List<double> depth = depthAttrib != null
               ? GetSurfaceDomainPropertyPoints(surface,
                  Domain.ELEVATION_DEPTH, depthAttrib, points.Count) : null;
         List<double> time = timeAttrib != null
               ? GetSurfaceDomainPropertyPoints(surface,
               Domain.ELEVATION_TIME, timeAttrib, points.Count) : null;

         // A surface always becomes exactly one mesh, whereas a TriangleMesh can contribute
         // several.
         meshes.Add(new TriMesh(points, depth, time));

         if (PetrelProject.ToggleWindows.Active != null)
         {
            Slb.Ocean.Petrel.UI.Style.IStyleFactory styleFactory =
                  CoreSystem.GetService<Slb.Ocean.Petrel.UI.Style.
                  IStyleFactory>(surface);
            Slb.Ocean.Petrel.UI.Style.ISurfaceStyle style =
                  (Slb.Ocean.Petrel.UI.Style.ISurfaceStyle)
                  styleFactory.GetStyle(surface,
                  PetrelProject.ToggleWindows.Active);

            // Line settings change only when a style is found. If it isn't, the defaults set by
            // the protected constructor remain.
            if (style != null)
            {
               lineVisible = style.IsLinesVisible ? (short) 1 : (short) 0;
               // When lines are hidden, only the flag changes. The default width and style stay in
               // place but are never sent, because Invoke writes them only for a flag of 1.
               if (style.IsLinesVisible)
               {
                  lineWidth = style.LinesDepiction.LineWidth;
                  lineStyle = TTCulture.GetLineStyle(style.LinesDepiction.
                     LineType);
               }
            }
         }
      }

      public CTriCommand(TriangleMesh mesh, string name,
            DomainConversionModel dcModel, short dataFormat) :
            this(name, dcModel, mesh.Domain, dataFormat)
      {
         guid = DroidMapper.Instance.GetGuid(mesh, true);
         color = DomUtils.GetDomainObjectColor(mesh);

         // One TriMesh is added for each indexed sub-mesh, in enumeration order.
         foreach (IndexedTriangleMesh itm in mesh.IndexedTriangleMeshes)
         {
            meshes.Add(new TriMesh(itm));
         }
      }

      /// <summary>
      /// A fault patch's triangles, under the guid and name its FPLN gives it.
      /// </summary>
      public CTriCommand(FaultPatch patch, string name,
            DomainConversionModel dcModel, short dataFormat) :
            this(name + " #" + patch.Index, dcModel, patch.FaultPatchSet.Domain, dataFormat)
      {
         // For patch index 3 of a set, the guid is the set's guid followed by "#3" and the name
         // ends in " #3". These are the same values FplnCommand builds for that patch.
         guid = DroidMapper.Instance.GetGuid(patch.FaultPatchSet, true) + "#" + patch.Index;
         color = DomUtils.GetDomainObjectColor(patch.FaultPatchSet);
         meshes.Add(new TriMesh(patch.IndexedTriangleMesh));
      }

      // Used by other constructors
      protected CTriCommand(string name, DomainConversionModel dcModel,
            Domain domain, short dataFormat) : base(dcModel, domain,
            dataFormat)
      {
         this.name = name;
         // These defaults cover the mesh and fault patch sources, which never read a style.
         lineVisible = 1;
         lineWidth = 1;
         lineStyle = "Solid";
      }

      public override void Invoke(DataReader reader, DataWriter writer,
            UCProgress progress)
      {
         string s = "OK";

         TTXYConverter xyc = new TTXYConverter(0);
         TTDepthConverter zc = new TTDepthConverter(domain, this.dcModel);

         short format = 0;

         // A time attribute on the first mesh allows time output even when the model cannot
         // convert, and a depth attribute likewise allows depth; only meshes[0] is checked.
         if ((dataFormat != 1) && (zc.CanConvertToTime(domain) ||
               (meshes[0].TimeProp != null)))
         {
            format = (short) (format | 1);
         }

         if ((dataFormat != 0) && (zc.CanConvertToDepth(domain) ||
               (meshes[0].DepthProp != null)))
         {
            format = (short) (format | 2);
         }

         if (format == 0)
         {
            throw new ServerException(
                  "ERR-W: no valid data type to export for target Z domain");
         }

         Diag.Msg(1, "SEND: Sentinel\n");
         writer.WriteSentinel();

         // send request
         Diag.Msg(1, "SEND: CTRI request\n");
         writer.Write("CTRI");

         Diag.Msg(1, "SEND: Guid {0}\n", guid);
         writer.Write(guid);

         Diag.Msg(1, "SEND: Name {0}\n", name);
         writer.Write(name);

         Diag.Msg(1, "SEND: Data mask {0}\n", format);
         writer.Write(format);
         // Here the header is flushed whether or not a reader is present, unlike the CSEGS
         // request.
         writer.Flush();

         // wait for request response before continuing
         if (reader != null)
         {
            Diag.Msg(1, "REC: ack\n");
            s = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", s);
            checkAndThrow(s);
         }

         // send line color and style information
         Diag.Msg(1, "SEND: Color {0}\n", color.ToArgb());
         writer.Write(color);

         Diag.Msg(1, "SEND: Show lines 1\n");
         writer.Write(lineVisible);
         // The width and style are sent only for a flag of exactly 1, which mirrors how the
         // surface constructor sets them.
         if (lineVisible == (short) 1)
         {
            Diag.Msg(1, "SEND: Line width 1\n");
            writer.Write(lineWidth);

            Diag.Msg(1, "SEND: Line style Solid\n");
            writer.Write(lineStyle);
         }

         // With no reader, s stays "OK", so the meshes are always sent in that case.
         if (s == "OK")
         {
            WriteMeshes(meshes, format, reader, writer, progress);
            // A second acknowledgement follows the mesh data, so each CTRI exchange expects two
            // replies when a reader is present.
            writer.Flush();

            // wait for response before continuing
            if (reader != null)
            {
               Diag.Msg(1, "REC: ack\n");
               s = reader.ReadString();
               Diag.Msg(1, "REC: got {0}\n", s);
               checkAndThrow(s);
            }
         }
      } // end Invoke

      private string guid;
      private string name;
      private Color color;
      private short lineVisible;
      private int lineWidth;
      private string lineStyle;
   } // end CTriCommand
} // end namespace
