/*
 * Reads one vector-field attribute message, checks it against a parent run and per-attribute style
 * settings, and acknowledges the header. It then reads point positions and five floats per point,
 * and creates or updates the matching vector field domain object. When the header passes, Handle
 * sends two acks: one after the header and one after the data step. When the header fails, only
 * the first ack is sent and no point data is read. HandleStrainEdvf later merges three existing
 * fields of each run into one three-set field, using the same import modes to choose between
 * create, full update, data-only update or skip. Domain objects are found and registered through
 * DroidMapper by composite string ids.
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
  /// Handles an EDVF message and import data into Edvf
  /// </summary>
  public class EdvfCommand : Command
  {
    /// <summary>
    /// Actual EDVF imported, provided once handle is complete.
    /// </summary>
    public EdVectorFieldDomainObject Edvf { get; private set; }

    /// <summary>
    /// Create a EDVF command and set import mode
    /// </summary>
    /// <param name="importMode"></param>
    public EdvfCommand(short importMode, EdvfStyleSettings styleSettings) : base(importMode)
    {
        this.styleSettings = styleSettings;
    }

    /// <summary>
    /// Can be null; Handle then rejects every attribute message. HandleStrainEdvf takes the style
    /// for the merged field from SeAttr.
    /// </summary>
    private EdvfStyleSettings styleSettings;
    /// <summary>
    /// Display name of the merged field. HandleStrainEdvf finds an existing merged field by refIdx
    /// -1, not by this name.
    /// </summary>
    private const string STRAIN_NAME = "E1,E2,E3 Strain Ellipsoids";

    /// <summary>
    /// The header is read in a fixed order: parent guid, parent name, short CDA type, attribute
    /// name, int style index and short unit domain. The sender must write the same order, or every
    /// later read is misaligned.
    /// </summary>
    public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
    {
      string resultMessage = "OK";
      // Get the string identifying the parent
      Diag.Msg(Diag.MsgType.Receive, "REC: Parent guid\n");
      string parentGuid = reader.ReadString();
      Diag.Msg(Diag.MsgType.Receive, "REC: got {0}\n", parentGuid);
      // Get the string following the guid
      Diag.Msg(Diag.MsgType.Receive, "REC: Parent name\n");
      string parentOrigName = reader.ReadString();
      Diag.Msg(Diag.MsgType.Receive, "REC: got {0}\n", parentOrigName);
      // Get int indicating CDA type
      Diag.Msg(Diag.MsgType.Receive, "REC: CDA type\n");
      short cdaType = reader.ReadShort();
      Diag.Msg(Diag.MsgType.Receive, "REC: got {0}\n", cdaType);
      // attribute name
      Diag.Msg(Diag.MsgType.Receive, "REC: Name\n");
      string attrName = reader.ReadString();
      Diag.Msg(Diag.MsgType.Receive, "REC: got {0}\n", attrName);
      // attribute ref
      Diag.Msg(Diag.MsgType.Receive, "REC: Ref index\n");
      int attrRef = reader.ReadInt();
      Diag.Msg(Diag.MsgType.Receive, "REC: got {0}\n", attrRef);
      // attribute unit domain
      Diag.Msg(Diag.MsgType.Receive, "REC: Unit domain\n");
      short udomain = reader.ReadShort();
      Diag.Msg(Diag.MsgType.Receive, "REC: got {0}\n", udomain);

      // A missing parent only records an error. The rest of the header has already been consumed,
      // so the stream stays aligned for the ack.
      EdRunDomainObject parent = (EdRunDomainObject)DroidMapper.Instance.GetFirstDomainObject(
          parentGuid, typeof(EdRunDomainObject), CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager));
      if (parent == null)
          resultMessage = "ERR-W: Failed to find parent EDMR/EDPR";
      // Composite key of parent, CDA type and style index. For example, guid "g", type 1 and index
      // 4 give "g:1:4". A new field is registered under this key, so a repeated message with the
      // same triple takes the update branch.
      string edvfId = parentGuid + ":" + cdaType + ":" + attrRef;
      Edvf = (EdVectorFieldDomainObject)DroidMapper.Instance.GetFirstDomainObject(
          edvfId, typeof(EdVectorFieldDomainObject), CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager));
      // The checks run one after another and each overwrites resultMessage, so only the last
      // failing check is reported.
      if (styleSettings == null)
          resultMessage = "ERR-W: No style information available for vector attribute '" + attrName + "', skipping...";
      if (attrRef < 0 || attrRef >= (int)EdvfAttrStyle.MAX_ATTRS)
          resultMessage = "ERR-W: Style reference index out of range";

      EdvfAttrStyle attrStyle = null;
      // A style is picked only when the index lies in [0, MAX_ATTRS). The MR CDA type uses MrAttr
      // and any other type uses PrAttr.
      if (styleSettings != null && attrRef >= 0 && attrRef < (int)EdvfAttrStyle.MAX_ATTRS)
        attrStyle = (cdaType == (short)EdRunDomainObject.CDAType.MR) ? styleSettings.MrAttr[attrRef] : styleSettings.PrAttr[attrRef];

      if (resultMessage != "OK")
        Diag.Msg(Diag.MsgType.Error, "{0}\n", resultMessage);

      // Without a writer no ack is sent, but processing continues on the same outcome.
      if (writer != null)
      {
        Diag.Msg(Diag.MsgType.Receive, "SEND: ack {0}\n", resultMessage);
        writer.Write(resultMessage);
        writer.Flush();
      }

      // On any header error the method returns here without reading the point block.
      if (resultMessage == "OK")
      {
        // Positions become meters, and Z is read as elevation depth in meters.
        TTXYConverter xyConverter = new TTXYConverter(Mercury.Meter);
        TTZConverter zConverter = new TTZConverter(Domain.ELEVATION_DEPTH, Mercury.Meter);

        Diag.Msg(Diag.MsgType.Receive, "REC: Num points\n");
        int numPts = reader.ReadInt();
        Diag.Msg(Diag.MsgType.Receive, "REC: got {0}\n", numPts);
        double[] positions = null;
        float[] vectors = null;
        if (numPts > 0)
        {
          Diag.Msg(Diag.MsgType.Receive, "REC: {0} XY doubles\n", 2L * numPts);
          // Interleaved X,Y pairs, two doubles per point.
          positions = reader.ReadDoubleArray();
          Diag.Msg(Diag.MsgType.Receive, "REC: got {0} floats\n", positions == null ? 0 : positions.Length);

          Diag.Msg(Diag.MsgType.Receive, "REC: {0} data floats\n", 5L * numPts);
          // Five floats per point: Z, the vector's x, y and z components, and the magnitude, as
          // the loop below unpacks them.
          vectors = reader.ReadFloatArray();
          Diag.Msg(Diag.MsgType.Receive, "REC: got {0} floats\n", vectors == null ? 0 : vectors.Length);

          // Longer arrays are accepted and their extra values ignored. For example, numPts 3 needs
          // at least 6 doubles and 15 floats.
          if (positions == null || vectors == null || positions.Length / 2 < numPts || vectors.Length / 5 < numPts)
          {
            resultMessage = "ERR-W: Received point data does not match the number of points";
            Diag.Msg(Diag.MsgType.Error, "{0}\n", resultMessage);
          }
        }
        // With zero or negative numPts nothing is created or changed, yet the second ack still
        // reports "OK".
        if (numPts > 0 && resultMessage == "OK")
        {
          // The spatial bounding box and the magnitude range are accumulated from the converted
          // points.
          double minx = float.MaxValue, maxx = float.MinValue;
          double miny = float.MaxValue, maxy = float.MinValue;
          double minz = float.MaxValue, maxz = float.MinValue;
          float mindata = float.MaxValue, maxdata = float.MinValue;
          List<VectorFieldPoint> vPts = new List<VectorFieldPoint>();
          for (int i = 0; i < numPts; ++i)
          {
            // Point i takes X and Y from positions[2i] and positions[2i+1] and Z from vectors[5i].
            // For i = 2 these are positions[4], positions[5] and vectors[10..14].
            Point2 pt = xyConverter.Convert(new Point2(positions[i * 2], positions[i * 2 + 1]));
            double z = zConverter.Convert(vectors[i * 5]);
            Point3 upt = new Point3(pt.X, pt.Y, z);
            minx = System.Math.Min(upt.X, minx); maxx = System.Math.Max(upt.X, maxx);
            miny = System.Math.Min(upt.Y, miny); maxy = System.Math.Max(upt.Y, maxy);
            minz = System.Math.Min(upt.Z, minz); maxz = System.Math.Max(upt.Z, maxz);
            Vector3 vdat = new Vector3(vectors[i * 5 + 1], vectors[i * 5 + 2], vectors[i * 5 + 3]);
            float mag = vectors[i * 5 + 4];
            mindata = System.Math.Min(mag, mindata); maxdata = System.Math.Max(mag, maxdata);
            vPts.Add(new VectorFieldPoint(upt, vdat, mag));
          }
          // These extents are stored on the field as its spatial range and its magnitude range.
          XYZRange range = new XYZRange();
          range.X = new SRange1<double>(minx, maxx); range.Y = new SRange1<double>(miny, maxy); range.Z = new SRange1<double>(minz, maxz);
          SRange1<float> magRange = new SRange1<float>(mindata, maxdata);

          // The stored style is a copy with BarColor cleared. The bar colour from the shared style
          // is applied separately through UpdateColortable.
          EdvfAttrStyle newAttrStyle = attrStyle.Clone() as EdvfAttrStyle;
          newAttrStyle.BarColor = null;

          // Any exception while creating or updating is turned into an "ERR-W:" message for the
          // second ack.
          try
          {
            if (this.Edvf == null)
            {
              Diag.Msg(Diag.MsgType.Warn, "Creating new FaultED vector field {0} for {1}\n", attrName, parent.Name);

              // One folder per parent guid, so every vector field of a run goes into the same
              // folder. It is created once and then registered so later messages reuse it.
              string edvfFolderId = parentGuid + "EDVFFolder";
              EdFolderDomainObject folder = (EdFolderDomainObject)DroidMapper.Instance.GetFirstDomainObject(
                  edvfFolderId, typeof(EdFolderDomainObject), CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager));
              if (folder == null)
                folder = EdFolderDomainObject.CreateEDFolder(parent, (short)TT.Protocol.TTPacket.FolderType.EV, -1);
              if (folder == null)
                throw new System.Exception("Failed to create parent folder");
              DroidMapper.Instance.SetDroid(edvfFolderId, folder);

              // The default template is General. For MR, the style index range within AttrTypes
              // selects Strain, StressPrincipal or ThicknessDepth, so these checks depend on the
              // enum's member order. PR always uses the elevation depth template.
              Template template = PetrelProject.WellKnownTemplates.MiscellaneousGroup.General;
              if (cdaType == (short)EdRunDomainObject.CDAType.MR)
              {
                if ((attrRef >= (int)EdvfAttrStyle.AttrTypes.a1Magnitude && attrRef <= (int)EdvfAttrStyle.AttrTypes.a3Ratio) ||
                    (attrRef >= (int)EdvfAttrStyle.AttrTypes.sr1Magnitude && attrRef <= (int)EdvfAttrStyle.AttrTypes.sr3Ratio))
                  template = PetrelProject.WellKnownTemplates.GeomechanicGroup.Strain;
                else if ((attrRef >= (int)EdvfAttrStyle.AttrTypes.s1Magnitude && attrRef <= (int)EdvfAttrStyle.AttrTypes.s3Ratio) ||
                         (attrRef >= (int)EdvfAttrStyle.AttrTypes.p1Magnitude && attrRef <= (int)EdvfAttrStyle.AttrTypes.p3Direction))
                  template = PetrelProject.WellKnownTemplates.GeomechanicGroup.StressPrincipal;
                else if (attrRef >= (int)EdvfAttrStyle.AttrTypes.bsMagnitude && attrRef <= (int)EdvfAttrStyle.AttrTypes.bePerp)
                  template = PetrelProject.WellKnownTemplates.SpatialGroup.ThicknessDepth;
              }
              else if (cdaType == (short)EdRunDomainObject.CDAType.PR)
              {
                template = Domain.ELEVATION_DEPTH.Template;
              }
              this.Edvf = EdVectorFieldDomainObject.CreateVectorField(folder, attrName, template, vPts, null, null, magRange, range, attrRef, newAttrStyle);

              // Registering under the composite key lets the next message for the same attribute
              // find this field.
              DroidMapper.Instance.SetDroid(edvfId, this.Edvf);
              this.Edvf.UpdateColortable(attrStyle.BarColor);
            }
            else
            {
              // Either we aren't recreating so just update, or we are and it already exists, so update...
              if (base.importMode == TTPacket.CreateModeAlways)
              {
                // CreateModeAlways replaces everything: name, colour, points, style, ranges and
                // colour table.
                Diag.Msg(Diag.MsgType.Warn, "Updating FaultED vector field {0} for {1}\n", attrName, parent.Name);
                // Style settings...
                Edvf.Name = attrName;
                Edvf.Color = attrStyle.FixedColor;
                Edvf.VPoints = vPts;
                Edvf.SetStyle(newAttrStyle, null);
                Edvf.Range = range;
                Edvf.magRange = magRange;
                Edvf.UpdateColortable(attrStyle.BarColor);
                Edvf.OnChanged();
              }
              else if (base.importMode == TTPacket.CreateModeAlwaysKeepSettings)
              {
                // This mode replaces only points and ranges, keeping the name, colour and style
                // already on the field.
                Diag.Msg(Diag.MsgType.Warn, "Updating FaultED vector field {0} for {1} (preserving settings)\n", attrName, parent.Name);
                Edvf.VPoints = vPts;
                Edvf.Range = range;
                Edvf.magRange = magRange;
                Edvf.OnChanged();
              }
              else
              {
                // In any other mode an existing field is left unchanged, although its point data
                // has been read.
                Diag.Msg(Diag.MsgType.Warn, "Skipping existing FaultED vector field {0} for {1}\n", attrName, parent.Name);
              }
            }
          }
          catch (System.Exception ex)
          {
            Diag.Msg(Diag.MsgType.Error, "{0}\n{1}\n", ex.Message, ex.StackTrace);
            resultMessage = "ERR-W: " + ex.Message;
          }
        }
        // The second ack reports the outcome of the data step.
        if (writer != null)
        {
          Diag.Msg(Diag.MsgType.Receive, "SEND: ack {0}\n");
          writer.Write(resultMessage);
          writer.Flush();
        }
      }
    }

    /// <summary>
    /// For each run it needs all three source fields (refIdx a1Magnitude, a2Magnitude, a3Ratio).
    /// Runs missing any of them are skipped without a message.
    /// </summary>
    public void HandleStrainEdvf(List<EdRunDomainObject> edmrs)
    {
        foreach (EdRunDomainObject run in edmrs)
        {
            EdVectorFieldDomainObject e1 = null, e2 = null, e3 = null, strain = null;

            List<IIdentifiable> edObjects = new List<IIdentifiable>();
            // The verify delegate only captures fields by refIdx into the locals and returns false
            // for every object. If two fields share a refIdx, the last one visited wins.
            run.GetEdObjects(edObjects, new EdObjectVerify(delegate(IIdentifiable check)
            {
                EdVectorFieldDomainObject vf = check as EdVectorFieldDomainObject;
                if (vf != null)
                {
                    if (vf.refIdx == (int)EdvfAttrStyle.AttrTypes.a1Magnitude)
                        e1 = vf;
                    else if (vf.refIdx == (int)EdvfAttrStyle.AttrTypes.a2Magnitude)
                        e2 = vf;
                    else if (vf.refIdx == (int)EdvfAttrStyle.AttrTypes.a3Ratio)
                        e3 = vf;
                    else if (vf.refIdx == -1)
                        strain = vf;
                }
             return false;
            }));
            /* use E1/E2/E3 to create a new vector field... and add it to the MR folder */
            if (e1 != null && e2 != null && e3 != null)
            {
                // The merged field gets its own copies, so it shares no point objects with the
                // source fields.
                List<VectorFieldPoint> vPoints1 = ClonePoints(e1.VPoints);
                List<VectorFieldPoint> vPoints2 = ClonePoints(e2.VPoints);
                List<VectorFieldPoint> vPoints3 = ClonePoints(e3.VPoints);

                List<VectorFieldPoint> all = new List<VectorFieldPoint>();
                all.AddRange(vPoints1); all.AddRange(vPoints2); all.AddRange(vPoints3);

                // The magnitude range spans all three sets. For example, ranges 1..4, 2..6 and
                // 0.5..3 give 0.5..6.
                float minVal = float.MaxValue, maxVal = float.MinValue;
                foreach (VectorFieldPoint vp in all)
                {
                    minVal = System.Math.Min(vp.Magnitude, minVal);
                    maxVal = System.Math.Max(vp.Magnitude, maxVal);
                }
                SRange1<float> magRange = new SRange1<float>(minVal, maxVal);

                // The spatial range is copied from the first field only.
                XYZRange range = e1.Range.Clone() as XYZRange;

                EdvfAttrStyle newAttrStyle = styleSettings.SeAttr.Clone() as EdvfAttrStyle;

                if (strain == null)
                {
                    Diag.Msg(Diag.MsgType.Warn, "Creating new FaultED vector field {0} for {1}\n",  STRAIN_NAME, run.Name);
                    // The merged field is created in the first field's folder with refIdx -1,
                    // which is how the scan above finds it on the next call.
                    strain = EdVectorFieldDomainObject.CreateVectorField(
                       e1.Parent,
                       STRAIN_NAME,
                       PetrelProject.WellKnownTemplates.GeomechanicGroup.Strain,
                       vPoints1, vPoints2, vPoints3,
                       magRange, range, -1, newAttrStyle);
                }
                else if (importMode == TTPacket.CreateModeAlways)
                {
                    Diag.Msg(Diag.MsgType.Warn, "Updating FaultED vector field {0} for {1}\n", STRAIN_NAME, run.Name);
                    strain.Color = newAttrStyle.FixedColor;
                    strain.VPoints = vPoints1;
                    strain.VPoints2 = vPoints2;
                    strain.VPoints3 = vPoints3;
                    strain.SetStyle(newAttrStyle, null);
                    strain.Range = range;
                    strain.magRange = magRange;
                    strain.OnChanged();
                }
                else if (importMode == TTPacket.CreateModeAlwaysKeepSettings)
                {
                    Diag.Msg(Diag.MsgType.Warn, "Updating FaultED vector field {0} for {1} (preserving settings)\n", STRAIN_NAME, run.Name);
                    strain.VPoints = vPoints1;
                    strain.VPoints2 = vPoints2;
                    strain.VPoints3 = vPoints3;
                    strain.Range = range;
                    strain.magRange = magRange;
                    strain.OnChanged();
                }
                else
                {
                    Diag.Msg(Diag.MsgType.Warn, "Skipping existing FaultED vector field {0} for {1}\n", STRAIN_NAME, run.Name);
                }
            }
        }
    }

    /// <summary>
    /// Returns a new list holding a Clone of each point, in the same order.
    /// </summary>
    List<VectorFieldPoint> ClonePoints(List<VectorFieldPoint> inPts)
    {
        List<VectorFieldPoint> newPts = new List<VectorFieldPoint>();
        foreach (VectorFieldPoint p in inPts)
            newPts.Add(p.Clone() as VectorFieldPoint);
        return newPts;
    }
  }
}
