/*
 * Loads fracture patches from the client stream into a fracture network that already exists.
 * Handle reads the header, finds the network by guid, sends an ack, and then reads the patch
 * count. Older protocol versions send one planar patch per fracture as fixed-size records, handled
 * by the private Handle overload. Newer ones send triangle meshes, handled by HandleV18 with the
 * read helpers inherited from TriCommand. Both paths empty the network inside a transaction before
 * creating patches, and a second ack carries the outcome.
 */
using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.UI;
using System;
using System.Text;
using System.Windows.Forms;
using TT.Protocol;
using TT.Util;
using TT.CDO;
using Slb.Ocean.Petrel.DomainObject.Well;
using System.Diagnostics;
using Slb.Ocean.Petrel.DomainObject.Seismic;

namespace TT.Plugins.Import.Command
{
  /// <summary>
  /// The protocol version goes to the base class, which stores it as clientProtoVer for the version
  /// check in Handle.
  /// </summary>
  public class FnsfCommand : TriCommand
  {
    public FnsfCommand(short importMode, int clientProtoVer) : base(importMode, clientProtoVer) {}


    public override void Handle(DataReader reader, DataWriter writer, UCProgress progress) {
      string ack = "OK";

      Diag.Msg(1, "REC: Fracture network guid\n");
      string fnetGuid = reader.ReadString();
      Diag.Msg(1, "REC: got {0}\n", fnetGuid);

      Diag.Msg(1, "REC: Fracture network name\n");
      string fnetName = reader.ReadString();
      Diag.Msg(1, "REC: got {0}\n", fnetName);

      Diag.Msg(1, "REC: Data mask\n");
      short dataMask = reader.ReadShort();
      Diag.Msg(1, "REC: got {0}\n", dataMask);

      // If no network is mapped to the guid, only the warning ack is sent.
      FractureNetwork fnet = DroidMapper.Instance.GetFirstDomainObject(fnetGuid, typeof(FractureNetwork)) as FractureNetwork;
      if (fnet == null)
        ack = "ERR-W: Associated fracture network does not exist";

      if (ack != "OK")
        Diag.Msg(Diag.L_0, "{0}\n", ack);
      if (writer != null) {
        Diag.Msg(1, "SEND: ack {0}\n", ack);
        writer.Write(ack);
        writer.Flush();
      }

      if (ack == "OK") {
        Diag.Msg(1, "REC: Num patches\n");
        int numPatches = reader.ReadInt();
        Diag.Msg(1, "REC: got {0}\n", numPatches);
        // With a patch count of zero, the network is left untouched and the second ack is "OK".
        if (numPatches > 0) {
          Diag.Msg(Diag.L_0, "Importing {0} patches for fracture network {1}...\n",
            numPatches, fnet.Name);
          // Clients older than IS_TRIANGLE_NORMALS_DATA send planar patch records, and newer ones
          // send meshes.
          ack = clientProtoVer < Protocol.ProtoVersions.IS_TRIANGLE_NORMALS_DATA ? 
            Handle(reader, writer, progress, fnet, numPatches) : 
            HandleV18(reader, writer, progress, fnet, numPatches); ;
            
        }
        if (ack != "OK")
          Diag.Msg(Diag.L_0, "{0}\n", ack);
        if (writer != null) {
          Diag.Msg(1, "SEND: ack {0}\n", ack);
          writer.Write(ack);
          writer.Flush();
        }
      }

    }

    /// <summary>
    /// Each patch arrives as a mesh count, vertices, normals, triangles, ST values and an outline,
    /// read in that order. The normals sent are read and discarded, and normals are generated again
    /// from the triangles. A patch with no vertices or no triangles is still read but creates
    /// nothing.
    /// </summary>
    private string HandleV18(DataReader reader, DataWriter writer, 
      UCProgress progress, FractureNetwork fnet, int numPatches) {
      string returnVal = "OK";
      TTZConverter zConv = new TTZConverter(fnet.Domain, 1);
      TTXYConverter xyConv = new TTXYConverter(1);
      ITransaction tranFnet = null;

      using (tranFnet = DataManager.NewTransaction()) {
        try {
          // One progress step per 100 patches, plus one. Example: 250 patches gives 3 steps,
          // incremented at n = 0, 100 and 200.
          progress.PushLevel(null, numPatches / 100 + 1);
          tranFnet.Lock(fnet);

          // Patches are removed from the end until the count reaches zero.
          while (fnet.FracturePatchCount > 0)
            fnet.RemovePatchAt(fnet.FracturePatchCount - 1);

          // Remove them twice to be sure window is refreshed
          while (fnet.FracturePatchCount > 0) 
            fnet.RemovePatchAt(fnet.FracturePatchCount - 1);

          for (int n = 0; n < numPatches; n++) {
            Diag.Msg(1, "REC: Num meshes\n");
            int numMeshes = reader.ReadInt();
            Diag.Msg(1, "REC: got {0}\n", numMeshes);

            XYZRange minMax = new XYZRange();
            Point3[] vertices = ReadVertices(reader, fnet.Domain, ref minMax);
            ReadNormals(reader);

            IndexedTriangle[] tris = ReadTriangles(reader);
            ST[] stArray = ReadSTs(reader);
            Point3[] outlineArray = ReadOutline(reader, fnet.Domain);

            if (vertices.Length != 0 && tris.Length != 0) {
              Direction3[] norms = GenerateNormals(tris, vertices);

              IndexedTriangleMesh m = new IndexedTriangleMesh(tris, vertices, norms);
              IFracturePatch fp = fnet.CreateFracturePatch(m);
            }

            if (n % 100 == 0) {
              progress.Increment(1);
              // An abort throws, and the catch turns it into an ERR-W ack. Commit still runs in
              // finally, so the patches created so far are kept.
              if (progress.IsAborted)
                throw new UserAbortException();
            }
          }
        }
        catch (Exception ex) {
          Diag.Msg(Diag.L_0, "{0}\n{1}\n", ex.Message, ex.StackTrace);
          returnVal = "ERR-W: " + ex.Message;
        }
        finally {
          tranFnet.Commit();
          // Pairs with PushLevel above, whatever the outcome.
          progress.PopLevel();
        }
      }

      return returnVal;
    }

    /// <summary>
    /// Each patch is a point and a planar disc. There are two doubles per patch in xyArray and six
    /// floats per patch: depth, time, two angles, height, width. Example: patch 2 uses
    /// xyArray[4..5] and floats 12 to 17.
    /// </summary>
    private string Handle(DataReader reader, DataWriter writer,
      UCProgress progress, FractureNetwork fnet, int numPatches) {
      string returnVal = "OK";

      TTZConverter zConv = new TTZConverter(fnet.Domain, 1);
      TTXYConverter xyConv = new TTXYConverter(1);

      // Optimise to 2 reads to increase speed
      Diag.Msg(1, "REC: {0} XY doubles\n", numPatches * 2);
      // Both arrays are read before the transaction, so the stream is fully consumed even if
      // creating the patches fails.
      double[] xyArray = reader.ReadDoubleArray();
      Diag.Msg(1, "REC: got {0} double\n", xyArray.Length);
      Diag.Msg(1, "REC: {0} floats\n", numPatches * 6);
      float[] depthTimeAzimDipRadLen = reader.ReadFloatArray();
      Diag.Msg(1, "REC: got {0} floats\n", depthTimeAzimDipRadLen.Length);

      ITransaction tranFnet = null;
      using (tranFnet = DataManager.NewTransaction()) {
        try {
          tranFnet.Lock(fnet);

          while (fnet.FracturePatchCount > 0)
            fnet.RemovePatchAt(fnet.FracturePatchCount - 1);

          for (int fi = 0; fi < numPatches; fi++) {
            Point2 pt = xyConv.Convert(new Point2(xyArray[fi * 2], xyArray[fi * 2 + 1]));
            // Offset 0 (depth) is used for depth networks, and offset 1 (time) otherwise.
            double depthTime = 
              zConv.Convert(fnet.Domain == Domain.ELEVATION_DEPTH ? 
              depthTimeAzimDipRadLen[fi * 6] : 
              depthTimeAzimDipRadLen[fi * 6 + 1]);
            // The width and height go through the X and Y unit converters when those exist.
            // Otherwise the raw values are used.
            float w = xyConv.XConverter != null ?
              xyConv.XConverter.Convert(depthTimeAzimDipRadLen[fi * 6 + 5]) :
              depthTimeAzimDipRadLen[fi * 6 + 5];
            float h = xyConv.YConverter != null ?
              xyConv.YConverter.Convert(depthTimeAzimDipRadLen[fi * 6 + 4]) :
              depthTimeAzimDipRadLen[fi * 6 + 4];
            float aspect = w / h;
            // The two angle floats are passed to Angle as they arrive, with no conversion.
            IFracturePatch fp = fnet.CreateFracturePatch(
              new Point3(pt.X, pt.Y, depthTime),
              new Angle(depthTimeAzimDipRadLen[fi * 6 + 2]),
              new Angle(depthTimeAzimDipRadLen[fi * 6 + 3]),
              aspect,
              w,
              4);
          }
        }
        catch (Exception ex) {
          Diag.Msg(Diag.L_0, "{0}\n{1}\n", ex.Message, ex.StackTrace);
          returnVal = "ERR-W: " + ex.Message;
        }
        finally {
          tranFnet.Commit();
        }
      }

      return returnVal;

    }
  }
}
