/*
 * Announces a polyline set to the receiver and then streams its polylines as segments, in the Z
 * domains the caller's format choice and the domain conversion model allow. Invoke first builds a
 * two-bit data mask and aborts if it is zero. It then writes the CSEGS header, waits for an
 * acknowledgement when a reader is present, and sends colour and line and point display settings.
 * Last, it wraps every polyline in a Segment and hands the list to the inherited WriteSegs.
 */
using System.Collections.Generic;

using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.DomainConversion;
using Slb.Ocean.Petrel.DomainObject.Shapes;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
   public class CSegsCommand : SegsCommand
   {
      public CSegsCommand(PolylineSet polySet, DomainConversionModel dcModel,
            short dataFormat) : base(dcModel, polySet.Domain)
      {
         this.polySet = polySet;
         this.dataFormat = dataFormat;
      }

      public override void Invoke(DataReader reader, DataWriter writer,
            UCProgress progress)
      {
         string s = "OK";

         TTXYConverter xyc = new TTXYConverter(0);
         TTDepthConverter zc = new TTDepthConverter(domain, this.dcModel);

         short format = 0;

         // Bit 1 requests time output and bit 2 requests depth output. A dataFormat of 1 blocks
         // time and a dataFormat of 0 blocks depth, so any other value, such as 2, yields mask 3
         // when both conversions are possible.
         if ((dataFormat != 1) && zc.CanConvertToTime(domain))
         {
            format = (short) (format | 1);
         }

         if ((dataFormat != 0) && zc.CanConvertToDepth(domain))
         {
            format = (short) (format | 2);
         }

         // The mask is zero when the requested domain cannot be reached, for example dataFormat 0
         // with no time conversion, and nothing has been written yet at that point.
         if (format == 0)
         {
            throw new ServerException(
                  "ERR-W: no valid data type to export for target Z domain");
         }

         Diag.Msg(1, "SEND: Sentinel\n");
         writer.WriteSentinel();

         // send request
         Diag.Msg(1, "SEND: CSEGS request\n");
         writer.Write("CSEGS");

         // The guid lookup is given true as its second argument, as in every command here, and the
         // receiver matches objects by this value.
         string polysetGuid = DroidMapper.Instance.GetGuid(polySet, true);
         Diag.Msg(1, "SEND: Polyline guid {0}\n", polysetGuid);
         writer.Write(polysetGuid);

         Diag.Msg(1, "SEND: Polyset name {0}\n", polySet.Name);
         writer.Write(polySet.Name);

         Diag.Msg(1, "SEND: Data mask {0}\n", format);
         writer.Write(format);

         // wait for request response before continuing
         if (reader != null)
         {
            writer.Flush();
            Diag.Msg(1, "REC: ack\n");
            s = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", s);
            checkAndThrow(s);
         }

         // send line color and style information
         System.Drawing.Color col = DomUtils.GetDomainObjectColor(polySet);
         Diag.Msg(1, "SEND: Color {0}\n", col.ToArgb());
         writer.Write(col);

         Slb.Ocean.Petrel.UI.Style.IPolylineSetStyle style = null;

         // A style can only be looked up for the active window, so with no active window the
         // defaults in the else branch are sent.
         if (PetrelProject.ToggleWindows.Active != null)
         {
            Slb.Ocean.Petrel.UI.Style.IStyleFactory styleFactory =
                  CoreSystem.GetService<Slb.Ocean.Petrel.UI.Style.
                  IStyleFactory>(polySet);
            style = (Slb.Ocean.Petrel.UI.Style.IPolylineSetStyle)
                  styleFactory.GetStyle(polySet,
                  PetrelProject.ToggleWindows.Active);
         }

         if (style != null)
         {
            Diag.Msg(1, "SEND: Show lines {0}\n", style.IsLinesVisible);
            writer.Write(style.IsLinesVisible ? (short) 1 : (short) 0);
            // Width and line style follow only when lines are visible, so the receiver has to read
            // the flag before it knows whether they come next.
            if (style.IsLinesVisible)
            {
               Diag.Msg(1, "SEND: Line width {0}\n",
                     style.LinesDepiction.LineWidth);
               writer.Write(style.LinesDepiction.LineWidth);

               string linestyle =
                     TTCulture.GetLineStyle(style.LinesDepiction.LineType);
               Diag.Msg(1, "SEND: Line style {0}\n", linestyle);
               writer.Write(linestyle);
            }

            // Points are shown only when they are visible and unfiltered. With any point filter
            // set, the flag is 0 and no size or symbol is sent.
            short pointsStyle =
                  style.IsPointsVisible &&
                  (style.PointsFilter.FilterType ==
                  Slb.Ocean.Petrel.UI.Style.FilterType.None)
                  ? (short) 1
                  : (short) 0;

            Diag.Msg(1, "SEND: Show points {0}\n", pointsStyle);
            writer.Write(pointsStyle); // Show points
            if (pointsStyle != 0)
            {
               Diag.Msg(1, "SEND: Point size {0}\n",
                     style.PointsDepiction.Size);
               writer.Write(style.PointsDepiction.Size); // Point size

               string pointstyle =
                     TTCulture.GetPointStyle(style.PointsDepiction.SymbolType);
               Diag.Msg(1, "SEND: Point style {0}\n", pointstyle);
               writer.Write(pointstyle); // Point style
            }
         }
         else
         {
            Diag.Msg(1, "SEND: Show lines 1\n");
            writer.Write((short) 1); // Show lines

            Diag.Msg(1, "SEND: Line width 1\n");
            writer.Write(1); // Line width

            Diag.Msg(1, "SEND: Line style Solid\n");
            writer.Write("Solid"); // Line style

            Diag.Msg(1, "SEND: Show points 0\n");
            writer.Write((short) 0); // Show points
         }

         // pack poly set in reusable segment objects.
         List<SegsCommand.Segment> segments =
               new List<SegsCommand.Segment>();
         foreach (Slb.Ocean.Geometry.Polyline3 poly in polySet.Polylines)
         {
            segments.Add(new Segment(poly, null, null));
         }

         // With no reader, s keeps its initial "OK", so segments are always written in that case.
         // Otherwise they are written only when the acknowledgement read above is exactly "OK".
         if (s == "OK")
         {
            WriteSegs(segments, false, format, reader, writer, progress);
         }
      } // end Invoke

      private PolylineSet polySet;
      private short dataFormat;
   } // end CSegsCommand
} // end namespace
