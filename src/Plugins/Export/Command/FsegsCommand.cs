using System;
using System.Collections.Generic;
using System.Linq;

using Slb.Ocean.Geometry;
using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.DomainConversion;
using Slb.Ocean.Petrel.DomainObject.Shapes;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
    /// <summary>
    /// Class for populating and sending a FSEGS export command to Tetra Tools
    /// </summary>
    public class FsegsCommand : SegsCommand
    {
        private string faultGuid_;
        private string faultName_;
        private short assignAbfg_;
        private bool clearExisting_;
        private short dataFormat_;         // 0=time, 1=depth
        private List<PointPropertyRecord> timePpr_;
        private List<PointPropertyRecord> depthPpr_;

        private List<Segment> segs_;

        /// <summary>
        /// Constructs a new FsegsCommand object from the supplied arguments, using segments in the supplied fault interpretation.
        /// </summary>
        /// <param name="fault">The fault whose segments are to be exported</param>
        /// <param name="name">The name to use for the fault object in TT</param>
        /// <param name="dcModel">The depth conversion model to use if z-values are depth, and 'depth is time' otherwise</param>
        /// <param name="assignAbfg">The value of the ABFG attr to assign to any orphaned (i.e. not belonging to (a) polyline) segs</param>
        /// <param name="clearExisting">Whether to clear out existing segs in the target </param>
        /// <param name="dataFormat">The format to export time/depth in</param>
        /// <param name="timePropName">The name of the time property to use, null to use default</param>
        /// <param name="depthPropName">The name of the depth property to use, null to use default</param>
        public FsegsCommand(FaultInterpretation fault, string name, DomainConversionModel dcModel, 
            short assignAbfg, bool clearExisting, short dataFormat, string timePropName, string depthPropName) 
            : base(dcModel, fault.Domain)
        {
            faultName_ = name;
            faultGuid_ = DroidMapper.Instance.GetGuid(fault, true);

            segs_ = new List<Segment>();

            // look for time properties
            timePpr_ = (timePropName != null) ? GetDomainPropertyRecordList(fault, Domain.ELEVATION_TIME, timePropName) : null;
            // look for depth properties
            depthPpr_ = (depthPropName != null) ? GetDomainPropertyRecordList(fault, Domain.ELEVATION_DEPTH, depthPropName) : null;

            Slb.Ocean.Data.Hosting.IDomainObject lastCtx = null;
            string ctxGuid = null;
            short ctxType = 0;
            string ctxName = null;

            int polyAttr = 0;
            int polyIdx = 0;
            List<Point3> propVals;
            List<Point3> propDepVals;
            foreach (FaultInterpretationPolyline fip in fault.GetPolylines())
            {
                Segment seg = null;

                // Property rows are matched to this polyline by position: polyAttr counts the
                // points of all earlier polylines, so with polylines of 3 and 4 points the second
                // one reads records 3 to 6.
                propVals = (timePpr_ != null) ? GetDomainPropertyValues(fip, timePpr_, polyAttr) : null;
                propDepVals = (depthPpr_ != null) ? GetDomainPropertyValues(fip, depthPpr_, polyAttr) : null;
                // The offset must advance for every polyline, including ones without context, or
                // later polylines would read another polyline's property rows.
                polyAttr += fip.Count;

                // the seismic context of a FIP polyline is constant across segments, so only look it up if it's
                // not the same as the previous one
                if (fip.Count > 0 && fip[0].HasContext)
                {
                    // Context objects are compared by reference, so the details are only looked up
                    // again when a polyline's first point refers to a different object than the
                    // previous polyline's.
                    if (lastCtx == null || lastCtx != OceanCompat.GetFICPContext(fip[0]))
                    {
                        lastCtx = OceanCompat.GetFICPContext(fip[0]);
                        GetContextDetails(lastCtx, ref ctxGuid, ref ctxType, ref ctxName);
                    }
                    // ctxGuid, ctxType and ctxName keep their last values when GetContextDetails
                    // recognises neither context type, so a segment may carry the previous
                    // context's details.
                    seg = new Segment(fip.Polyline, ctxGuid, ctxType, ctxName, propVals, propDepVals);
                }
                else
                {
                    // Polylines without points or without context on their first point are still
                    // exported, as segments with no seismic context.
                    seg = new Segment(fip.Polyline, propVals, propDepVals);
                }
                segs_.Add(seg);
                ++polyIdx;
            }
            assignAbfg_ = assignAbfg;
            dataFormat_ = dataFormat;
            clearExisting_ = clearExisting;
        }

        /// <summary>
        /// Constructor for immobile faults that are represented as polylines in a linefamily.
        /// </summary>
        /// <param name="fault">The fault whose segments are to be exported</param>
        /// <param name="name">The name to use for the fault object in TT</param>
        /// <param name="dcModel">The depth conversion model to use if z-values are depth, and 'depth is time' otherwise</param>
        /// <param name="clearExisting">Whether to clear out existing segs in the target </param>
        /// <param name="dataFormat">The format to export time/depth in</param>
        public FsegsCommand(PolylineSet fault, string name, DomainConversionModel dcModel,
                            bool clearExisting, short dataFormat)
            : base(dcModel, fault.Domain)
        {
            faultName_ = name;
            faultGuid_ = DroidMapper.Instance.GetGuid(fault, true);
            segs_ = new List<Segment>();

            foreach (Polyline3 pl in fault.Polylines)
            {
                // Every segment is tagged with the fault itself as its context, using the FAULT
                // LINE type; no property values are attached, so only converted z-values can be
                // sent.
                segs_.Add(new Segment(pl, faultGuid_, 0x14 /* FAULT LINE*/, fault.Name, null, null));
            }
            // An orphaned-segment attribute has no meaning here because every segment comes from a
            // polyline of the set.
            assignAbfg_ = 0;  // not applicable
            clearExisting_ = clearExisting;
            this.dataFormat_ = dataFormat;
        }

        private List<Point3> GetDomainPropertyValues(FaultInterpretationPolyline fip, 
            List<PointPropertyRecord> pprList, int offset)
        {
            // One entry is added per point of the polyline; the extra capacity is never filled.
            List<Point3> ppr = new List<Point3>(fip.Count + 1);
            List<Point3> p = new List<Point3>(fip.Polyline);  // for debug
            for (int i = 0; i < fip.Count; ++i)
            {
                // Relies on GetDomainPropertyRecordList having checked that records line up with
                // the points, so offset plus i stays within pprList.
                PointPropertyRecord r = pprList[offset + i];
                ppr.Add(new Point3(r.Geometry.X, r.Geometry.Y, r.Value));
            }
            return ppr;
        }

        private List<PointPropertyRecord> GetDomainPropertyRecordList(FaultInterpretation fault, Domain domain, string name)
        {
            List<PointPropertyRecord> ret = null;
            FaultProperty prop = null;
            foreach (FaultProperty fp in fault.FaultProperties)
            {
                // A property must match both the template of the requested domain and the given
                // name; the first match wins.
                if (fp.Template.Equals(domain.Template) && fp.Name.Equals(name))
                {
                    prop = fp;
                    break;
                }
            }

            if (prop != null)
            {
                // ensure matching points - some FIPs don't (eg. have been deleted or interpreted only in a subset of z-domain)
                ret = new List<PointPropertyRecord>(prop);

                int offset = 0;
                foreach (FaultInterpretationPolyline fip in fault.GetPolylines())
                {
                    // Too few records for this polyline means points are missing from the
                    // property, so indexing further would run past the end of the list.
                    if (offset + fip.Count > ret.Count)
                    {
                        ret = null;
                        break;
                    }
                    List<Point3> fp = new List<Point3>(fip.Polyline);
                    for (int i = 0; i < fip.Count; ++i)
                    {
                        if (!ret[offset+i].Geometry.Equals(fp[i]))
                        {
                            ret = null;
                            break;
                        }
                    }
                    if (ret == null)
                        break;
                    offset += fip.Count;
                }
            }
            return ret;
        }

        /// <summary>
        ///  Executes the command
        /// </summary>
        /// <param name="reader">The TT data reader to use to read the response</param>
        /// <param name="writer">The TT data writer to use to send the request</param>
        /// <param name="progress">An optional progress display</param>
        public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
        {
        
            string ok = "OK";
         
            TTXYConverter xyConv = new TTXYConverter(0);
            TTDepthConverter zConv = new TTDepthConverter(domain, dcModel);

            // for each row in the polyline:
            // 0 - time, 1 - depth in TT terms
            short propsAvail = 0;
            // Bit 1 (time) is set when time was not restricted to depth-only and conversion is
            // possible, or when a time property was found; a found property is exported even if
            // the format asks for depth only.
            if ((dataFormat_ != 1 && zConv.CanConvertToTime(domain)) || timePpr_ != null)
                propsAvail |= 1;
            // Bit 2 (depth) follows the same rule; with dataFormat 0 and a depth property both
            // bits can be set, giving a mask of 3.
            if ((dataFormat_ != 0 && zConv.CanConvertToDepth(domain)) || depthPpr_ != null)
                propsAvail |= 2;

            // The request is refused before anything is written, so a failure here leaves nothing
            // partly sent.
            if (propsAvail == 0)
                throw new ServerException("ERR-W: no valid data type to export for target Z domain");

            Diag.Msg(1, "SEND: Sentinel\n");
            writer.WriteSentinel();

            Diag.Msg(1, "SEND: FSEGS request\n");
            writer.Write("FSEGS");
            
            Diag.Msg(1, "SEND: Fault guid {0}\n", faultGuid_);
            writer.Write(faultGuid_);

            Diag.Msg(1, "SEND: Fault name {0}\n", faultName_);
            writer.Write(faultName_);

            Diag.Msg(1, "SEND: Data mask {0}\n", propsAvail);
            writer.Write(propsAvail);

            Diag.Msg(1, "SEND: Assign orphaned segments to ABFG: {0}\n", assignAbfg_);
            writer.Write(assignAbfg_);

            // The header so far is flushed before the clear flag is written; the clear flag is
            // then flushed on its own before the acknowledgement is awaited.
            writer.Flush();

            Diag.Msg(1, "SEND: Clear existing segments {0}\n", clearExisting_);
            writer.Write((short)(clearExisting_ ? 1 : 0));
            writer.Flush();

            if (reader != null)
            {
                Diag.Msg(1, "REC: ack\n");
                ok = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", ok);
                checkAndThrow(ok);
            }
            
            // Without a reader no reply is read and ok stays "OK", so the segments are always
            // written.
            if (ok == "OK")
                WriteSegs(segs_, true, propsAvail, reader, writer, progress);
        }

        /// <summary>
        /// Only a 2D line and a 3D cube are recognised, by exact type; any other context leaves
        /// guid, type and name unchanged.
        /// </summary>
        private void GetContextDetails(object ctx, ref string guid, ref short type, ref string name)
        {
            if (ctx.GetType() == typeof(SeismicLine2D))
            {
                guid = DroidMapper.Instance.GetGuid((IIdentifiable)ctx, true);
                type = 0x8; // 2d line
                name = ((SeismicLine2D)ctx).Name;
            }
            else if (ctx.GetType() == typeof(SeismicCube))
            {
                // For a cube the survey collection, not the cube, identifies the context, so all
                // cubes of one survey share one guid and name.
                guid = DroidMapper.Instance.GetGuid(((SeismicCube)ctx).SeismicCollection, true);
                type = 0x7; // 3d stack or cube face
                name = ((SeismicCube)ctx).SeismicCollection.Name;
            }
        }
    }
}
