/*
 * Sends the patches of a fracture network as triangle meshes under a single FNSF request. Invoke
 * computes the time and depth mask the same way CSegsCommand does, from the network's own domain,
 * and writes the header. It flushes and waits for an acknowledgement, then sends the patch count
 * followed by one WriteMeshes call per patch. A final acknowledgement closes the exchange, and
 * progress is reported once for every hundred patches.
 */
using System.Collections.Generic;

using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.DomainConversion;
using Slb.Ocean.Petrel.DomainObject.Shapes;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
   public class FnsfCommand : TriCommand
   {
      public FnsfCommand(FractureNetwork network, string fracName,
            DomainConversionModel dcModel, short dataFormat) :
            base(dcModel, network.Domain, dataFormat)
      {
         this.network = network;
         this.fracName = fracName;
      }

      public override void Invoke(DataReader reader, DataWriter writer,
            UCProgress progress)
      {
         string s = "OK";

         TTXYConverter xyc = new TTXYConverter(0);
         // The network's domain is read directly here rather than through the inherited domain
         // field.
         TTDepthConverter zc = new TTDepthConverter(network.Domain, dcModel);

         short format = 0;

         if (dataFormat != 1 && zc.CanConvertToTime(network.Domain))
         {
            format = (short) (format | 1);
         }

         if (dataFormat != 0 && zc.CanConvertToDepth(network.Domain))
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
         Diag.Msg(1, "SEND: FNSF request\n");
         writer.Write("FNSF");

         string networkGuid = DroidMapper.Instance.GetGuid(network, true);
         Diag.Msg(1, "SEND: Fracture network guid {0}\n", networkGuid);
         writer.Write(networkGuid);

         Diag.Msg(1, "SEND: Fracture network name {0}\n", fracName);
         writer.Write(fracName);

         Diag.Msg(1, "SEND: Data mask {0}\n", format);
         writer.Write(format);
         writer.Flush();

         // wait for request response before continuing
         if (reader != null)
         {
            Diag.Msg(1, "REC: ack\n");
            s = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", s);
            checkAndThrow(s);
         }

         if (s == "OK")
         {
            // send number of patches to follow
            Diag.Msg(1, "SEND: Num patches {0}\n", network.FracturePatchCount);
            // The count is sent even when it is zero, and then no patch data follows before the
            // closing acknowledgement. The receiver relies on this count to know how many meshes
            // to read.
            writer.Write(network.FracturePatchCount);

            if (network.FracturePatchCount > 0)
            {
               try
               {
                  if (progress != null)
                  {
                     // One progress step is reserved per hundred patches, plus one. For 250
                     // patches that is 250/100+1 = 3 steps, used at patch 0, 100 and 200.
                     progress.PushLevel(null, network.FracturePatchCount / 100 + 1);
                  }
                  int progress_count = 0;
                  foreach (FracturePatch fracPatch in network.FracturePatches)
                  {
                     // Each patch goes out as its own one-mesh list, so the receiver gets
                     // FracturePatchCount separate mesh blocks.
                     List<TriMesh> meshes = new List<TriMesh>();
                     meshes.Add(new TriMesh(fracPatch.IndexedTriangleMesh));

                     // A null progress is passed so that the outer loop alone drives the progress
                     // bar.
                     WriteMeshes(meshes, format, reader, writer, null);

                     // Abort is checked only on these same hundredth patches, so up to 99 more
                     // patches can be written before a cancel takes effect.
                     if (progress != null && progress_count % 100 == 0)
                     {
                        if (progress.IsAborted)
                        {
                           throw new UserAbortException();
                        }

                        progress.Increment(1);
                     }
                     progress_count++;
                  }
               }
               finally
               {
                  // The level pushed above is popped even when an abort or a write error leaves
                  // the loop.
                  if (progress != null)
                  {
                     progress.PopLevel();
                  }
               }
            }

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

      private FractureNetwork network;
      private string fracName;
   } // end FnsfCommand
} // end namespace
