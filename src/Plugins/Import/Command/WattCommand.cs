/*
 * Receives a well log update over the wire and writes it into Petrel as a well log. Handle picks a
 * wire layout by client protocol version. Each layout reads identifiers, resolves the well and log
 * through DroidMapper, and sends a first status string. Only if that status is OK does it read
 * interleaved depth/value samples and, inside one transaction, create the log with CreateWellLog
 * or replace its samples with WriteSamples. A second status string follows. CreateWellLog finds or
 * creates a template and a global log version before creating the log and registering its guid, so
 * later updates with that guid reach the same log.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Slb.Ocean.Core;
using Slb.Ocean.Basics;

using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Units;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Internal;
using Slb.Ocean.Petrel.DomainObject.Seismic;

using Slb.Ocean.Petrel.DomainObject.Well;

using TT.Util;
using TT.Protocol;
using TT.CDO;

namespace TT.Plugins.Import.Command {
    // ---------------------------------------------------------------
    // Defines the WattCommand class, which is used
    // to implement the refresh petrel action.
    // ---------------------------------------------------------------
    public class WattCommand : Command {
        //
        // Subclassed methods
        //
        #region Mandatory Subclassed entry point methods

        // Watt creation mode encoding values: must match server!
		const int CDA_ADEF_FORM_LOGCURVE   = 0;

        /// <summary>
        /// Client protocol version; Handle uses the V12 wire layout at 12 or above and the older
        /// layout below that.
        /// </summary>
        private int clientProtoVer;
        /// <summary>
        /// Maps a global log (adef) name to the unit-domain code that V12 handling passes to
        /// CreateWellLog; a V12 request whose adef name is not a key here is rejected before any
        /// samples are read.
        /// </summary>
        private Dictionary<string, short> adefUdoms;

        //
        // Construction
        //
        public WattCommand(short importMode, 
                            int  clientProtoVer,
                            Dictionary<string, short> adefUdoms)  : base(importMode) {
            this.clientProtoVer = clientProtoVer;
            this.adefUdoms = adefUdoms;
        }

        //
        // The top-level command handler
        //
        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress) {
            // The two layouts differ in field order, so the wrong handler would misread the
            // stream: V12 sends adef guid, adef name and data form before the first ack, older
            // clients send adef details after it.
            if(clientProtoVer >= 12) {
                HandleV12(reader, writer, progress);
            }
            else {
                HandlePreV12(reader, writer, progress);
            }
        }

        //
        // This reads a watt update for V12
        //
        private void HandleV12(DataReader reader, DataWriter writer, UCProgress progress) {
            // Handling wrt migration control, progress bar and error/update logging
            // is similar to ImportCommand.cs.

            // Nothing wrong yet
            string stat = "OK";

            // Parameters
            Diag.Msg(1, "REC: Well guid\n");
            // Fields are read strictly in sequence and each read advances the stream, so this
            // order must match the sender's.
            string wellGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", wellGuid);

            Diag.Msg(1, "REC: Well name\n");
            string wellName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", wellName);

            Diag.Msg(1, "REC: Adef guid\n");
            string adefGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", adefGuid);

            Diag.Msg(1, "REC: Adef name\n");
            string adefName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", adefName);

            Diag.Msg(1, "REC: Log guid\n");
            string logGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", logGuid);

            Diag.Msg(1, "REC: Log name\n");
            string logName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", logName);

            Diag.Msg(1, "REC: Log data form\n");
            short logForm = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", logForm);

            // Only data form 0 is accepted; any other value sets an error status, which skips the
            // well lookup and, after the first ack, all further reading.
            if(logForm != CDA_ADEF_FORM_LOGCURVE) stat = "ERR-W: Unsupported data form (only LOGCURVE supported)";

            // Get the well

            Borehole well = null;
            if(stat == "OK") {
                well  = (Borehole) DroidMapper.Instance.GetFirstDomainObject(wellGuid, typeof(Borehole));
                if(well == null) stat = "ERR-W: Associated well object does not exist";
                // V12 does not send the unit domain, so the adef name must already be known;
                // checking here rejects the request in the first ack instead of after the samples
                // arrive.
                if(stat == "OK" && !adefUdoms.ContainsKey(adefName)) stat = "ERR-W: Associated global well log name not found";
            }

            // Get the well log (possibly null, possibly not coorect by name)
            WellLog wellLog = (WellLog)DroidMapper.Instance.GetFirstDomainObject(logGuid, typeof(WellLog));

            if(stat != "OK") Diag.Msg(0, "{0}\n", stat);

            // First ack, giving the client the lookup status before any sample data. When it is
            // not OK the method reads nothing more and sends no second ack; a null writer skips
            // acknowledgement entirely.
            if(writer != null) {
                Diag.Msg(1, "SEND: ack {0}\n", stat);
                writer.Write(stat);
                writer.Flush();
            }

            // Start processing

            // Impmode is add only if log does not already exist
            // Impmode is update existing only if log already exists
            if(stat == "OK") {
                Diag.Msg(1, "REC: log colour\n");
                 Color color = reader.ReadColor();
                Diag.Msg(1, "REC: got {0}\n", color);

                Diag.Msg(1, "REC: Log run no\n");
                int logRunNo = reader.ReadInt();
                Diag.Msg(1, "REC: got {0}\n", logRunNo);

                Diag.Msg(1, "REC: Log version\n");
                int logVersion = reader.ReadInt();
                Diag.Msg(1, "REC: got {0}\n", logVersion);

                Diag.Msg(1, "REC: Num samples\n");
                int numSamples = reader.ReadInt();
                Diag.Msg(1, "REC: got {0}\n", numSamples);

                // An empty log is acceptable 
                if(numSamples > 0) {
                    Diag.Msg(1, "REC: {0} floats\n", numSamples * 2);
                    // Samples arrive as one flat float array of interleaved pairs, MD then value,
                    // so numSamples pairs need 2 * numSamples floats.
                    float [] flts = reader.ReadFloatArray();
                    Diag.Msg(1, "REC: got {0} floats\n", flts.Length);

                    using(ITransaction t = DataManager.NewTransaction()) {

                        try {

                            // Integer halving means an odd trailing float does not count: 7 floats
                            // hold 3 whole pairs, so numSamples 4 throws and 3 passes. Throwing
                            // inside the try turns the failure into an ERR-W status instead of an
                            // escaping exception.
                            if(flts == null || numSamples > flts.Length / 2) throw new ServerException("Sample count exceeds received data");

                            // If no log exists yet, create it
                            if(wellLog == null) {
                                // A log that DroidMapper does not know by guid is created using
                                // the unit domain mapped to the adef name, then filled.
                                wellLog   = CreateWellLog(t, well, adefUdoms[adefName], adefName, logGuid);
                                if(wellLog == null) throw new ServerException("Failed to create well log");
                                WriteSamples(t, wellLog, flts, numSamples);
                            }

                            // Update the existing log unless impmode is add only
                            else if(importMode != 2) {
                                // For any import mode other than 2 the existing log's samples are
                                // replaced by WriteSamples.
                                WriteSamples(t, wellLog, flts, numSamples);
                            }

                            // Otherwise existing log already exists and impmode is add only so do nothing
                            else {
                                // This status is not OK, so it is logged at level 0 and sent as
                                // the second ack even though nothing failed.
                                stat = "Skipping existing log " + wellLog.Name;
                            }
                            
                        }
                        catch(Exception e) {
                            Diag.Msg(0, "{0}\n{1}\n", e.Message, e.StackTrace);
                            // Any exception, including the count and creation checks above,
                            // becomes the status of the second ack; the commit in finally still
                            // keeps anything CreateWellLog had already made, such as a new
                            // template or global log version.
                            stat = "ERR-W: " + e.Message;
                        }
                        finally {
                            // Commit even after an error
                            t.Commit();
                        }
                    }
                }

                if(stat != "OK") Diag.Msg(0, "{0}\n", stat);

                // Second ack, reached only after an OK first ack; with zero or negative numSamples
                // no floats are read, no transaction is opened and this ack is OK.
                if(writer != null) {
                    Diag.Msg(1, "SEND: ack {0}\n", stat);
                    writer.Write(stat);
                    writer.Flush();
                }
            }
        }

        //
        // This reads a watt update for pre- V12
        //
        private void HandlePreV12(DataReader reader, DataWriter writer, UCProgress progress) {
            // Handling wrt migration control, progress bar and error/update logging
            // is similar to ImportCommand.cs.

            // Nothing wrong yet
            string stat = "OK";

            // Parameters
            Diag.Msg(1, "REC: Well guid\n");
            string wellGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", wellGuid);

            Diag.Msg(1, "REC: Well name\n");
            string wellName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", wellName);

            Diag.Msg(1, "REC: Log guid\n");
            string logGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", logGuid);

            Diag.Msg(1, "REC: Log name\n");
            string logName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", logName);

            // Get the well

            Borehole well = (Borehole)DroidMapper.Instance.GetFirstDomainObject(wellGuid, typeof(Borehole));
            if(well == null) stat = "ERR-W: Associated well object does not exist";

            // Get the well log (possibly null, possibly not coorect by name)
            WellLog wellLog = (WellLog)DroidMapper.Instance.GetFirstDomainObject(logGuid, typeof(WellLog));

            if(stat != "OK") Diag.Msg(0, "{0}\n", stat);

            if(writer != null) {
                Diag.Msg(1, "SEND: ack {0}\n", stat);
                writer.Write(stat);
                writer.Flush();
            }

            // Log parameters only if no errors so far
            if(stat == "OK") {

                // Older clients send the adef details only after the first ack, and the unit
                // domain comes from the stream rather than from adefUdoms.
                Diag.Msg(1, "REC: Adef name\n");
                string adefName = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", adefName);

                Diag.Msg(1, "REC: Adef unit domain\n");
                short uDomain = reader.ReadShort();
                Diag.Msg(1, "REC: got {0}\n", uDomain);

                Diag.Msg(1, "REC: Adef units\n");
                string adefUnits = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", adefUnits);

                Diag.Msg(1, "REC: Adef type\n");
                short adefType = reader.ReadShort();
                Diag.Msg(1, "REC: got {0}\n", adefType);

                Diag.Msg(1, "REC: Log run no\n");
                int logRunNo = reader.ReadInt();
                Diag.Msg(1, "REC: got {0}\n", logRunNo);

                Diag.Msg(1, "REC: Log version\n");
                int logVersion = reader.ReadInt();
                Diag.Msg(1, "REC: got {0}\n", logVersion);

                Diag.Msg(1, "REC: Num samples\n");
                int numSamples = reader.ReadInt();
                Diag.Msg(1, "REC: got {0}\n", numSamples);

                if(numSamples > 0) {
                    Diag.Msg(1, "REC: {0} floats\n", numSamples * 2);
                    float [] flts = reader.ReadFloatArray();
                    Diag.Msg(1, "REC: got {0} floats\n", flts.Length);

                    using(ITransaction t = DataManager.NewTransaction()) {

                        try {
                            if(flts == null || numSamples > flts.Length / 2) throw new ServerException("Sample count exceeds received data");

                            // If no log exists yet, create it
                            if(wellLog == null) {
                                // Here the unit-domain code read from the stream selects the
                                // template.
                                wellLog   = CreateWellLog(t, well, uDomain, adefName, logGuid);
                                if(wellLog == null) throw new ServerException("Failed to create well log");
                                WriteSamples(t, wellLog, flts, numSamples);
                            }

                            // Update the existing log unless impmode is add only
                            else if(importMode != 2) {
                                WriteSamples(t, wellLog, flts, numSamples);
                            }

                            // Otherwise existing log already exists and impmode is add only so do nothing
                            else {
                                stat = "Skipping existing log " + wellLog.Name;
                            }
                        }
                        catch(Exception e) {
                            Diag.Msg(0, "{0}\n{1}\n", e.Message, e.StackTrace);
                            stat = "ERR-W: " + e.Message;
                        }
                        finally {
                            // Commit even after an error
                            t.Commit();
                        }
                    }
                }

                if(stat != "OK") Diag.Msg(0, "{0}\n", stat);

                if(writer != null) {
                    Diag.Msg(1, "SEND: ack {0}\n", stat);
                    writer.Write(stat);
                    writer.Flush();
                }
            }
        }
        #endregion

        //
        // Private members
        //

        //
        // Writes samples to a well log
        //
        private void WriteSamples(ITransaction trans, WellLog log, float [] flts, int numSamps) {
            // The method repeats the bound check so it is guarded on its own; a zero count passes
            // and would assign an empty sample array.
            if(flts == null || numSamps < 0 || numSamps > flts.Length / 2) throw new ServerException("Sample count exceeds received data");

            // Converter for log values, chosen from the unit measurement of the log version's
            // template; when it is null the value is used as received.
            IUnitConverter log_depth_conv = TTUnits.GetConverter(log.WellLogVersion.Template.UnitMeasurement, (short) 1);

            // Converter for depths, chosen from the MD domain's unit measurement.
            IUnitConverter md_conv = TTUnits.GetConverter(Domain.MD.UnitMeasurement, (short) 1);

            WellLogSample [] samps = new WellLogSample[numSamps];
            int numNulls = 0;

            // Apply unit conversions to the data
            for(int i = 0; i < numSamps; i++) {
                // Pair i sits at flts[2i] (MD) and flts[2i+1] (value); with flts {100, 2.5, 101,
                // NaN} and numSamps 2 the samples are (100, 2.5) and (101, NaN) before conversion,
                // counting one null.
                double mdVal =
                    md_conv != null ?
                    md_conv.Convert(flts[i * 2]) :
                    flts[i * 2];

                float logVal = 
                    log_depth_conv != null ?
                    (float) log_depth_conv.Convert(flts[i * 2 + 1]) :
                    flts[i * 2 + 1];

                samps[i] = new WellLogSample(mdVal, logVal);
                // NaN values stay in the samples and are only counted for the summary message.
                if(Single.IsNaN(logVal)) numNulls++;
            }

            // The log is locked in the caller's transaction, then its whole sample array is
            // assigned at once, so earlier samples are replaced rather than merged.
            trans.Lock(new object [] {log});
            log.Samples = samps;
            Diag.Msg(0, "Wrote {0} samples ({1} nulls) for log {2} of well {3}\n", samps.Length, numNulls, log.Name, log.Borehole.Name);
        }

        //
        // This creates a well log
        //
        private WellLog CreateWellLog(ITransaction trans, Borehole well, short uDomain, string adefName, string logGuid) {

            WellLog wellLog = null;

            // First try and get a matching template
            Template t = TTUnits.GetTemplateForUDomain(uDomain, false);

            // Create one if non-exist
            if(t == null) {
                // Templates are looked up by unit-domain code; a missing one is created in the
                // caller's transaction, so it is committed even if later steps fail.
                t = TTUnits.CreateTTTemplateForUDomain(trans, uDomain, false);
                Diag.Msg(0, "Created new template {0}\n", t.Name);
            }

            // Get/Create a matching global well log version: template and name
            if(t != null) {
                WellLogVersion wellLogVer = null;
                // Candidates are the well log versions with this template that are unused on this
                // well; the first whose name equals the adef name exactly, with case, is reused.
                List<WellLogVersion> wellLogVers = new List<WellLogVersion>(well.Logs.FindUnusedWellLogVersions(t));
                if(wellLogVers.Count > 0) {
                    foreach(WellLogVersion vers in wellLogVers) {
                        if(vers.Name.Equals(adefName)) {
                            wellLogVer = vers;
                            break;
                        }
                    }
                }

                // If no match try and create new global version
                if(wellLogVer == null) {
                    WellRoot wellRoot = WellRoot.Get(PetrelProject.PrimaryProject);
                    LogVersionCollection logVers = WellRoot.Get(PetrelProject.PrimaryProject).LogVersionCollection;
                    // The project's global log version collection is locked before a version named
                    // after the adef name is added to it.
                    trans.Lock(new object [] {logVers});
                    wellLogVer = logVers.CreateWellLogVersion(adefName, t);
                    Diag.Msg(0, "Create new global well log {0}\n", wellLogVer.Name);
                }

                // Create well log from global version
                if(wellLogVer != null) {
                    // The well is locked because adding a log changes its log collection.
                    trans.Lock(new object[] {well});
                    wellLog = well.Logs.CreateWellLog(wellLogVer);
                    Diag.Msg(0, "Created new well log {0} for well {1}\n", wellLog.Name, well.Name);
                    // Registering the guid lets a later update with the same log guid find this
                    // log through GetFirstDomainObject and take the update or skip path instead of
                    // creating another.
                    DroidMapper.Instance.SetDroid(logGuid, wellLog);
                }
            }

            // Null when no template or log version could be obtained; both callers turn null into
            // a failed-creation error.
            return wellLog;
        }
    }
}
