/*
 * Exports one 2D horizon interpretation on one seismic line to a server over a request/acknowledge
 * exchange. Invoke first works out which Z domains can be sent, then writes a header and waits for
 * an acknowledgement. If the reply is OK, it sends a flat float array with three values per
 * sample. The array comes either from the interpretation samples, converted to time and/or depth,
 * or from a single custom property. The properties chosen by the constructors are fields that
 * Invoke and the two data builders read and may clear.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.DomainConversion;
using Slb.Ocean.Units;

using TT.Util;
using TT.Protocol;

namespace TT.Plugins.Export.Command
{
    public class Hzaz2dCommand : ExportCommand
    {
        private const double TOLERANCE = 1.0;      // 1 m
        private const int PROG_INC = 1000;

        private HorizonInterpretation2D hor2d;
        private SeismicLine2D line;
        private List<HorizonInterpretation2DSample> samples;
        private DomainConversionModel dcModel;
        private short dataFormat;
        private string hrznName;

        // Export attributes are determined by analysing the horizon stored on the
        // server to determine which domains exist. For TDT and REVTDT conversions
        // to succeed, both time and depth data must be exported in time or depth
        // format. These variables control what data is exported.
        private HorizonProperty2D timeProp;
        private HorizonProperty2D depthProp;

        private HorizonProperty2D customProp;

        /// <summary>
        /// Shared by both public constructors. It only stores the arguments, so timeProp, depthProp
        /// and customProp stay null unless a public constructor sets them.
        /// </summary>
        private Hzaz2dCommand(
            HorizonInterpretation2D    hor2d,
            SeismicLine2D              line,
            List<HorizonInterpretation2DSample> samples,
            string                     hrznName,
            DomainConversionModel      dcModel,
            short                      dataFormat)
        {
            this.hor2d = hor2d;
            this.line = line;
            this.samples = samples;
            this.hrznName = hrznName; 
            this.dcModel = dcModel;
            this.dataFormat = dataFormat;
        }

        /// <summary>
        /// Used for time/depth export. A null attribute name, or a name that matches no property,
        /// leaves that property null, and the data is then converted from the interpretation
        /// instead.
        /// </summary>
        public Hzaz2dCommand(
            HorizonInterpretation2D    hor2d,
            SeismicLine2D              line,
            List<HorizonInterpretation2DSample> samples,
            string                     hrznName,
            DomainConversionModel      dcModel,
            short                      dataFormat,
            string                     timeAttrib,
            string                     depthAttrib)
            : this(hor2d, line, samples, hrznName, dcModel, dataFormat)
        {
            timeProp = timeAttrib != null ? FindDomainProperty(Domain.ELEVATION_TIME, timeAttrib) : null;
            depthProp = depthAttrib != null ? FindDomainProperty(Domain.ELEVATION_DEPTH, depthAttrib) : null;
        }

        /// <summary>
        /// Used for custom property export. A non-null customProp makes Invoke send a fixed format
        /// of 3 and take its data from GetCustomPropertyData.
        /// </summary>
        public Hzaz2dCommand(
            HorizonInterpretation2D hor2d,
            SeismicLine2D line,
            List<HorizonInterpretation2DSample> samples,
            string hrznName,
            DomainConversionModel dcModel,
            short dataFormat,
            HorizonProperty2D customProp)
            : this(hor2d, line, samples, hrznName, dcModel, dataFormat)
        {
            this.customProp = customProp;
        }

        /// <summary>
        /// Scans the horizon's 2D properties and returns the first one whose template equals the
        /// domain's template and whose name matches exactly. It returns null when nothing matches.
        /// </summary>
        private HorizonProperty2D FindDomainProperty(Domain domain, string name)
        {
            HorizonProperty2D prop = null;
            foreach (HorizonProperty2D horProp in hor2d.HorizonProperty2Ds) {
                if (horProp.Template.Equals(domain.Template) && horProp.Name.Equals(name)) {
                    prop = horProp;
                    break;
                }
            }

            return prop;
        }

        public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
        {
            // Starts as OK so that, with no reader, the data phase still runs without waiting for
            // any acknowledgement.
            string response = "OK";

            HorizonInterpretation horInt = hor2d.HorizonInterpretation;

            TTXYConverter xyConv = new TTXYConverter(0);
            TTZConverter depConv = new TTZConverter(Domain.ELEVATION_DEPTH, 0);
            TTZConverter timeConv = new TTZConverter(Domain.ELEVATION_TIME, 0);
            TTDepthConverter tdConv = new TTDepthConverter(hor2d.HorizonInterpretation.Domain, dcModel);

            // Property values are read per trace through LineGeometry, so without geometry both
            // properties are dropped and only tdConv conversion can supply the Z values.
            if (line.LineGeometry == null && (timeProp != null || depthProp != null))
            {
                timeProp = depthProp = null;    // no geometry info: properties cannot be sampled along the line
            }

            // Decide what data is to be exported. TString exports are done in the requested data format
            // for conversion times as TDT and REVTDT must do both conversions. Grid properties can also 
            // be exported in the requested format.
            short exportFormat = 0; // Set to unsupported format
            // Bit 1 means time and bit 2 means depth. For example, with DATA_FORMAT_TIME the depth
            // test is skipped, so the result is 1 when time is reachable. A format that is neither
            // time nor depth can yield 3.
            if (customProp == null)
            {
                if (dataFormat != (short)ZDataFormat.DATA_FORMAT_DEPTH)
                {
                    if (tdConv.CanConvertToTime(horInt.Domain) || (timeProp != null))
                    {
                        exportFormat |= 1;  // time
                    }
                }

                if (dataFormat != (short)ZDataFormat.DATA_FORMAT_TIME)
                {
                    if (tdConv.CanConvertToDepth(horInt.Domain) || (depthProp != null))
                    {
                        exportFormat |= 2;  // depth
                    }
                }
            }
            else
            {
                exportFormat = 3; // Export as Time & Depth. Z values are regstered later.
            }

            // Neither domain is reachable by conversion or by a stored property, so nothing is
            // written to the server.
            if (exportFormat == 0)
            {
                throw new ServerException("ERR-W: no valid data type to export for target Z domain");
            }
            // Send horizon basecamp data to the server
            Diag.Msg(1, "SEND: Sentinel\n");
            // The header fields below are written in a fixed order, and the receiver reads them
            // positionally, so reordering or dropping a write shifts every later field.
            writer.WriteSentinel();

            Diag.Msg(1, "SEND: HZAZ2D request\n");
            writer.Write("HZAZ2D");

            string hrznGUID = DroidMapper.Instance.GetGuid(hor2d,true);
            Diag.Msg(1, "SEND: Guid {0}\n", hrznGUID);
            writer.Write(hrznGUID);

            // Joins the horizon name and the seismic collection name with a plus sign. For
            // example, H1 and C give H1+C.
            string hrznBCName = hrznName + "+" + hor2d.SeismicCollection.Name;
            Diag.Msg(1, "SEND: Name {0}\n", hrznBCName);
            writer.Write(hrznBCName);

            hrznGUID = DroidMapper.Instance.GetGuid(horInt, true);
            Diag.Msg(1, "SEND: Horizon Guid {0}\n", hrznGUID);
            writer.Write(hrznGUID);

            Diag.Msg(1, "SEND: Horizon Name {0}\n", hrznName);
            writer.Write(hrznName);

            // An empty GUID is always sent for this slot. Only the name slot after it carries the
            // custom property name, or an empty string.
            Diag.Msg(1, "SEND: Hadf Guid {0}\n", "");
            writer.Write("");

            string prplName = customProp != null ? customProp.Name : "";
            Diag.Msg(1, "SEND: Hadf Name {0}\n", prplName);
            writer.Write(prplName);

            Diag.Msg(1, "SEND: Interp format {0}\n", exportFormat);
            writer.Write(exportFormat);

            string lineGUID = DroidMapper.Instance.GetGuid(line,true);
            Diag.Msg(1, "SEND: Line Guid {0}\n", lineGUID);
            writer.Write(lineGUID);

            Diag.Msg(1, "SEND: Line Name {0}\n", line.Name);
            writer.Write(line.Name);

            Diag.Msg(1, "SEND: No. line nodes {0}\n", line.NumSamplesJK.I);
            writer.Write(line.NumSamplesJK.I);

            Point2 startPt = xyConv.Convert(line.TracePositionAtIndex(0));
            Diag.Msg(1, "SEND: First node X {0}\n", startPt.X);
            writer.Write(startPt.X);
            Diag.Msg(1, "SEND: First node Y {0}\n", startPt.Y);
            writer.Write(startPt.Y);

            startPt = xyConv.Convert(line.TracePositionAtIndex(line.TraceCount - 1));
            Diag.Msg(1, "SEND: Last node X {0}\n", startPt.X);
            writer.Write(startPt.X);
            Diag.Msg(1, "SEND: Last node Y {0}\n", startPt.Y);
            writer.Write(startPt.Y);

            writer.Flush();

            if (reader != null)
            {
                Diag.Msg(1, "REC: ack\n");
                // checkAndThrow is called on each acknowledgement, so the data phase only starts
                // when the reply is exactly OK.
                response = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", response);
                checkAndThrow(response);
            }

            if (response == "OK")
            {
                // Both builders return three floats per sample. The length is written before the
                // array so the receiver knows how many floats follow.
                float[] pointData = customProp == null
                    ? GetLinePointData(hor2d.HorizonInterpretation.Domain, tdConv, timeConv, depConv, exportFormat, progress)
                    : GetCustomPropertyData(progress);

                Diag.Msg(1, "SEND: Num floats {0}\n", pointData.Length);
                writer.Write(pointData.Length);

                Diag.Msg(1, "SEND: Sample data ({0} floats)\n", pointData.Length);
                writer.Write(pointData);

                writer.Flush();

                if (reader != null)
                {
                    Diag.Msg(1, "REC: ack\n");
                    response = reader.ReadString();
                    Diag.Msg(1, "REC: got {0}\n", response);
                    checkAndThrow(response);
                }
            }
        }

        private float[] GetCustomPropertyData(UCProgress progress)
        {
            TTZConverter genZConv = null;
            IUnitConverter customValuesConv = null;
            // A depth or time template gets the matching Z converter. Any other template gets a
            // unit converter from TTUnits for the time data format. Only one converter is set, so
            // the conversion below is applied once.
            if (customProp.Template.Equals(Domain.ELEVATION_DEPTH.Template))
                genZConv = new TTZConverter(Domain.ELEVATION_DEPTH, 0);
            else if (customProp.Template.Equals(Domain.ELEVATION_TIME.Template))
                genZConv = new TTZConverter(Domain.ELEVATION_TIME, 0);
            else
                customValuesConv = TTUnits.GetConverter(customProp.Template.UnitMeasurement, (short)ZDataFormat.DATA_FORMAT_TIME); // Same for other data types (depth is used as is...)

            // Reads every sample of the property along the line geometry. The values array and the
            // data array, three floats per sample, are sized from this list.
            List<HorizonProperty2DSample> customValues = new List<HorizonProperty2DSample>(customProp.GetAllSamples(line.LineGeometry));
            double[] values = new double[customValues.Count];
            float[] data = new float[customValues.Count * 3];

            try
            {
                // Four progress steps, matching the four Increment calls. PopLevel in the finally
                // block restores the level even if reading or conversion throws.
                progress.PushLevel(null, 4);

                // build / convert all data
                progress.Increment(1);
                int i = 0;
                foreach (HorizonProperty2DSample samp in customValues)
                {
                    values[i] = samp.Value;
                    i++;
                }

                progress.Increment(1);
                //converting the values
                if (genZConv != null) values = genZConv.Convert(values);
                else if (customValuesConv != null) values = customValuesConv.Convert(values);

                progress.Increment(1);

                // each custom value is sent both as its depth and as its value
                i = 0;
                // Each triple is trace, converted value, converted value, which fills both Z slots
                // of the format-3 layout. Because i advances by 3, i / 3 is the sample index. For
                // example, the second sample writes data[3..5] from values[1].
                foreach (HorizonProperty2DSample samp in customValues)
                {
                    data[i] = samp.Trace;
                    data[i + 1] = (float)values[i / 3];
                    data[i + 2] = (float)values[i / 3];
                    i += 3;
                }

                progress.Increment(1);
            }
            finally
            {
                progress.PopLevel();
            }
            return data;
        }

        /// <summary>
        /// Builds triples of trace index, depth and time for each interpretation sample. dataMask
        /// is the export format, so bit 2 asks for depth and bit 1 asks for time. Aborts are
        /// checked after each of the three progress steps.
        /// </summary>
        private float[] GetLinePointData(
            Domain horDomain, TTDepthConverter tdConv, TTZConverter timeConv, TTZConverter depthConv,
            short dataMask, UCProgress progress)
        {
            float[] data = new float[samples.Count * 3];
            int j = 0;

            try
            {
                progress.PushLevel(null, 3);

                // build / convert all data
                int numPts = samples.Count;

                Point3[] pts = new Point3[numPts];
                // A property array is allocated only when that property exists and its bit is
                // requested. Later, null means the values must be converted from the
                // interpretation.
                Point3[] depthPts = depthProp != null && (dataMask & 2) != 0 ? new Point3[numPts] : null;
                Point3[] timePts = timeProp != null && (dataMask & 1) != 0 ? new Point3[numPts] : null;
                int i = 0;
                foreach (HorizonInterpretation2DSample samp in samples)
                {
                    Point2 linePos = line.TracePositionAtIndex(samp.TraceIndex);
                    // pts holds the trace position and the interpretation value in the horizon's
                    // own domain. It is the input for the tdConv conversions below.
                    pts[i] = new Point3(linePos.X, linePos.Y, samp.Value);
                    if (timePts != null) timePts[i] = new Point3(linePos.X, linePos.Y, timeProp[line.LineGeometry, samp.TraceIndex]);
                    if (depthPts != null) depthPts[i] = new Point3(linePos.X, linePos.Y, depthProp[line.LineGeometry, samp.TraceIndex]);
                    ++i;
                }
                progress.Increment(1);

                if (progress.IsAborted) throw new UserAbortException();

                // With no depth property, depth comes from converting the interpretation points
                // through the domain conversion model. Otherwise the property's depth values pass
                // through the depth Z converter.
                if (depthPts == null && (dataMask & 2) != 0) // No depth properties but depth is required - convert from time domain if possible
                {
                    depthPts = tdConv.ConvertToDepth(pts);
                }
                else if (depthPts != null)  // otherwise convert depth properties but if not convert anyway
                {
                    depthPts = depthConv.Convert(depthPts);
                }

                // This is the same choice for time: convert the interpretation points when there
                // is no time property, otherwise pass the property's time values through the time
                // Z converter.
                if (timePts == null && (dataMask & 1) != 0) // No time properties but time is required - convert from depth domain if possible
                {
                    timePts = tdConv.ConvertToTime(pts);
                }
                else if (timePts != null)  // otherwise convert time properties but if not convert anyway
                {
                    timePts = timeConv.Convert(timePts);
                }

                progress.Increment(1);

                if (progress.IsAborted) throw new UserAbortException();

                // The triple order is trace index, depth, time. For example, with mask 1, slot j +
                // 1 is NaN and depthPts is never indexed, so an unconverted domain never causes a
                // null access.
                foreach (HorizonInterpretation2DSample samp in samples)
                {
                    data[j] = samp.TraceIndex;
                    data[j + 1] = (dataMask & 2) != 0 ? (float)depthPts[j / 3].Z : float.NaN;  // Set to NaN and DPC will issue warning
                    data[j + 2] = (dataMask & 1) != 0 ? (float)timePts[j / 3].Z : float.NaN;   // Set to NaN and DPC will issue warning
                    j += 3;
                }
                progress.Increment(1);

                if (progress.IsAborted) throw new UserAbortException();
            }
            finally
            {
                // PopLevel is always called, including when a UserAbortException is thrown, so the
                // progress level pushed above is balanced.
                progress.PopLevel();
            }
            return data;
        }
    }
}
