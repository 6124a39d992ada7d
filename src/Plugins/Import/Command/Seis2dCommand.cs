/*
 * Imports one 2D seismic line sent by a client over a DataReader/DataWriter stream into a Petrel
 * survey, trading an "OK" or error string with the client after each stage. The first stage reads
 * the header: survey and line identifiers, sample formats, gain, offset, block size and volume
 * name. It checks them and acknowledges. On success it reads the line geometry, creates the Petrel
 * line (deleting a replaced line's collection first) and acknowledges again. Trace samples then
 * arrive in blocks of blockSize traces, each written in its own transaction, followed by min, max
 * and null amplitudes and colour data, and a final acknowledgement. The client must send each item
 * in exactly this order, because every read consumes the next value on the stream.
 */
using Slb.Ocean.Petrel.DomainObject.Seismic;
using System;
using Slb.Ocean.Petrel.DomainObject.Internal;
using Slb.Ocean.Core;
using Slb.Ocean.Basics;
using Slb.Ocean.Petrel;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command
{
    public class Seis2dCommand : SeisCommand
    {
        /// <summary>
        /// When not null, this line's whole SeismicLine2DCollection is deleted before the new line
        /// is created.
        /// </summary>
        private SeismicLine2D lnavLine;
        /// <summary>
        /// Protocol version of the client; it decides whether per-block acknowledgements are sent
        /// (7 and up) and how colour data is read (12 and up).
        /// </summary>
        private int clientProtoVer;

        #region CONSTRUCTORS

        /// <summary>
        /// importMode is passed to the base Command; in Handle, mode 2 means lines that already
        /// exist by name are skipped.
        /// </summary>
        public Seis2dCommand(short importMode, int clientProtoVer, SeismicLine2D lnavLine): base(importMode) {
            this.lnavLine = lnavLine;
            this.clientProtoVer = clientProtoVer;
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Runs one complete 2D line import. After the first acknowledgement nothing more is read
        /// unless it was "OK", so the client must stop sending on any error reply. A
        /// UserAbortException thrown during the block phase is rethrown to the caller. Any other
        /// failure in creation or writing is sent back as an "ERR-W: " string instead of being
        /// thrown.
        /// </summary>
        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
        {
            // get request from RC
            string resp = "OK";

            // Read args
            Diag.Msg(1, "REC: Survey guid\n");
            // The survey guid is resolved through DroidMapper below; the survey name is only used
            // in messages.
            string surveyGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", surveyGuid);

            Diag.Msg(1, "REC: Survey name\n");
            string surveyName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", surveyName);

            Diag.Msg(1, "REC: Line guid\n");
            string lineGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", lineGuid);

            Diag.Msg(1, "REC: Line name\n");
            string lineName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", lineName);

            Diag.Msg(1, "REC: BGL sample format\n");
            // The stored (BGL) format and the transfer format must be equal, because samples are
            // written as received with no conversion.
            short bglSampFormat = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", bglSampFormat);

            Diag.Msg(1, "REC: Transfer sample format\n");
            short transferSampFormat = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", transferSampFormat);

            Diag.Msg(1, "REC: Gain\n");
            // Gain must be 1 and offset 0, as judged by DomUtils.CompareDoubles, or the request is
            // rejected below.
            double gain = reader.ReadDouble();
            Diag.Msg(1, "REC: got {0}\n", gain);

            Diag.Msg(1, "REC: Offset\n");
            double offset = reader.ReadDouble();
            Diag.Msg(1, "REC: got {0}\n", offset);

            Diag.Msg(1, "REC: Block size\n");
            // The number of traces per block; a value of zero or less is rejected, since the block
            // loop would never advance.
            int blockSize = reader.ReadInt();
            Diag.Msg(1, "REC: got {0}\n", blockSize);

            Diag.Msg(1, "REC: Volume name\n");
            string volName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", volName);

            // get survey
            SeismicCollection survey = (SeismicCollection)DroidMapper.Instance.GetFirstDomainObject(surveyGuid, typeof(SeismicCollection));
            // Each later check only sets resp while it is still "OK", so the client receives the
            // first failure found. The existing-line check also needs a non-null survey.
            if (survey == null)
                resp = "Failed to find survey " + surveyName + " in project";

            // if mode is INSERT, check if this line already exists in petrel (and don't write if it does ...)
            if (importMode == 2 && survey != null && FindSeismicLine2DByName(survey, lineName) != null)
                resp = "Skipping writing seismic data for existing line " + lineName;

            // check gain/offset/format
            if ((bglSampFormat != transferSampFormat || !DomUtils.CompareDoubles(gain, 1.0, 5) || !DomUtils.CompareDoubles(offset, 0.0, 5))
                && resp.Equals("OK")) resp = "Importer does not support volume/bulk format conversion";

            // check block size
            if (blockSize <= 0 && resp.Equals("OK"))
                resp = "Invalid block size " + blockSize;

            // write response
            if(!resp.Equals("OK")) Diag.Msg(0, "{0}\n", resp);
            // The reply is sent even when it is an error. With a null writer nothing is sent, but
            // reads still go on.
            if (writer != null)
            {
                Diag.Msg(1, "SEND: {0}\n", resp);
                writer.Write(resp);
                writer.Flush();
            } 

            // Line geometry (trace XY positions and samples per trace) follows on the stream right
            // after the first "OK"; TTSeismicLine reads it here.
            if (resp.Equals("OK"))
            {
                // get seismic line
                TTSeismicLine tline = new TTSeismicLine(reader, true);
                // Stays null if creation fails; the block phase only runs when creation gave "OK",
                // so line is set there.
                SeismicLine2D line = null;

                // create line
                if (resp.Equals("OK"))
                {
                    try
                    {
                        // A line being replaced is removed with its whole collection inside a
                        // locked transaction. The finally block commits even if Delete throws, and
                        // the exception then reaches the catch below as an "ERR-W" reply.
                        if (lnavLine != null)
                        {
                            SeismicLine2DCollection coll = lnavLine.SeismicLine2DCollection;
                            using (ITransaction trans = DataManager.NewTransaction())
                            {
                                trans.Lock(new object[] { coll });
                                try
                                {
                                    coll.Delete();
                                } finally
                                {
                                    trans.Commit();
                                }
                            }

                        }
                        // The Petrel sample type comes from the BGL format, so the arrays read
                        // later fit the line's storage. lineName is passed for both name
                        // arguments.
                        line = tline.CreatePetrelLine2d(survey, GetTypeForBGLSampleFormat(bglSampFormat), lineName, lineName);
                        // Maps the client's line guid to the new line, replacing any earlier
                        // mapping, so later lookups by that guid find this line.
                        DroidMapper.Instance.SetDroid(lineGuid, line); // blindly remap regardless              
                    } catch (Exception e)
                    {
                        // The second reply carries the creation error, and the block phase is
                        // skipped.
                        Diag.Msg(0, "ERR-W: {0}\n", e);
                        resp = "ERR-W: " + e.Message;
                    }

                    // write response
                    if (writer != null)
                    {
                        Diag.Msg(1, "SEND: {0}\n", resp);
                        writer.Write(resp);
                        writer.Flush();
                    }
                }

                // receive and write data in blocks
                if (resp.Equals("OK"))
                {
                    try
                    {
                        // Opens a progress level that PopLevel in the finally below always closes.
                        progress.PushLevel(null, 2);
                        // Size used only for the log line. Example: 16-bit samples, 1000 traces of
                        // 1500 samples gives 2*1000*1500 = 3,000,000 bytes; integer division gives
                        // 2 MB. Results under 1 MB are shown as 1.
                        long MB = ((long)GetTTSampleSize(bglSampFormat) * (long)tline.XY.Length * tline.NumSampPerTrace) / 1024 / 1024;
                        if (MB <1) MB = 1;
                        Diag.Msg(0, "Importing seismic for line {0} ({1}x{2}, {3}MB) of survey {4}...\n",
                                                    line.Name, line.NumSamplesJK.I, line.NumSamplesJK.J, MB, surveyName);
                        int startTrace = 0;

                        // These start at the extreme values so the first sample sets both; they
                        // are the fallback range when the client sends NaN limits.
                        float actualMin = float.MaxValue;
                        float actualMax = float.MinValue;

                        // Blocks cover traces startTrace..endTrace inclusive. Example: 250 traces
                        // with blockSize 100 gives 0-99, 100-199 and 200-249.
                        while (startTrace < line.NumSamplesJK.I)
                        {

                            // endTrace inclusive
                            int endTrace = (startTrace + blockSize) < line.NumSamplesJK.I ? startTrace + blockSize - 1 : line.NumSamplesJK.I - 1;

                            // now read block (jic)
                            Diag.Msg(1, "REC: {0} samples\n", (endTrace - startTrace + 1) * tline.NumSampPerTrace);
                            object arr;
                            // The array type read must match the BGL format, because the write
                            // loop below casts arr to the same element type.
                            switch (bglSampFormat)
                            {
                                case (short)TTSampleType.BGL_8I: arr = (Object)reader.ReadByteArray(); break;
                                case (short)TTSampleType.BGL_16I: arr = (Object)reader.ReadShortArray(); break;
                                default: arr = (Object)reader.ReadFloatArray(); break;
                            }
                            Diag.Msg(1, "REC: binary data OK\n");

                            // write in petrel now                             
                            Diag.Msg(1, "Writing {0} traces...\n", (endTrace - startTrace + 1));
                            using (ITransaction trans = DataManager.NewTransaction())
                            {
                                trans.Lock(new object[] { line });
                                try
                                {
                                    // Only traces whose J index falls in the current block are
                                    // written. Trace J's samples start at
                                    // NumSampPerTrace*(J-startTrace) in the block array; for
                                    // example, with 1500 samples per trace and startTrace 100,
                                    // trace 102 starts at 3000.
                                    foreach (ITrace itrace in line.Traces)
                                    {
                                        if (itrace.J < startTrace || itrace.J > endTrace) continue;

                                        int offs = tline.NumSampPerTrace * (itrace.J - startTrace);
                                        for (int i = 0; i < itrace.Length; i++)
                                        {
                                            float amp;
                                            switch (bglSampFormat)
                                            {
                                                // Each sample is converted to float both for storage
                                                // and for the running min/max.
                                                case (short)TTSampleType.BGL_8I: itrace[i] = amp = ((sbyte[])arr)[offs + i]; break;
                                                case (short)TTSampleType.BGL_16I: itrace[i] = amp = ((short[])arr)[offs + i]; break;
                                                default: itrace[i] = amp = ((float[])arr)[offs + i]; break;
                                            }
                                            if (amp < actualMin) actualMin = amp;
                                            if (amp > actualMax) actualMax = amp;
                                        }
                                    }
                                }
                                finally 
                                {
                                    // Commits in finally, so samples already written are kept even
                                    // if a cast or index fails partway.
                                    trans.Commit();
                                }
                            }

                            // write intermediate response
                            if (clientProtoVer >= 7 && writer != null)
                            {
                                // Only clients at protocol version 7 or above expect an "OK" after
                                // each block.
                                Diag.Msg(1, "SEND: {0}\n", resp);
                                writer.Write(resp);
                                writer.Flush();
                            }


                            // Memory and abort checks run once per block, after that block's
                            // transaction has been committed.
                            MemoryWatch.Check();
                            startTrace = endTrace + 1;

                            // check for user abort
                            if (progress.IsAborted) throw new UserAbortException();

                        } // end while loop

                        // read RGW volume data
                        Diag.Msg(1, "REC: Min amp\n");
                        // The amplitude summary follows the last block: min, max and null
                        // amplitude, then colour data whose layout depends on the protocol
                        // version.
                        float minAmp = reader.ReadFloat();
                        Diag.Msg(1, "REC: got {0}\n", minAmp);

                        Diag.Msg(1, "REC: Max amp\n");
                        float maxAmp = reader.ReadFloat();
                        Diag.Msg(1, "REC: got {0}\n", maxAmp);

                        Diag.Msg(1, "REC: Null amp\n");
                        float nullAmp = reader.ReadFloat();
                        Diag.Msg(1, "REC: got {0}\n", nullAmp);

                        if (clientProtoVer >= 12)
                        {
                            // Clients at version 12 and above send a full colour bar, which the
                            // base class reads.
                            ReadColourBarData(reader);
                        }
                        else
                        {
                            // Older clients send only a colour map entry count. It is read to keep
                            // the stream aligned and is not used.
                            Diag.Msg(1, "REC: Num cmap entries\n");
                            int nCmapEntries = reader.ReadInt(); // unused
                            Diag.Msg(1, "REC: got {0}\n", nCmapEntries);
                        }

                        // size data range, preferring original from volume
                        if (!Single.IsNaN(minAmp) && !Single.IsNaN(maxAmp))
                            Diag.Msg(0, "Setting min/max to {0} -> {1} (from BGL volume settings)\n", minAmp, maxAmp);
                        else
                        {
                            // If either client limit is NaN, the min/max seen while writing are
                            // used. With no samples written these stay at float.MaxValue and
                            // float.MinValue.
                            Diag.Msg(0, "Setting min/max to {0} -> {1} (from volume values)\n", actualMin, actualMax);
                            minAmp = actualMin;
                            maxAmp = actualMax;
                        }
                        // The range is set on the line's collection, not on the line, under a lock
                        // on that collection.
                        using (ITransaction trans = DataManager.NewTransaction())
                        {
                            trans.Lock(new object[] { line.SeismicLine2DCollection });
                            try
                            {
                                line.SeismicLine2DCollection.ActualRange = new Range1<double>(minAmp, maxAmp);
                            } finally
                            {
                                trans.Commit();
                            }
                        }


                    } catch (Exception e2)
                    {
                        // Any failure other than a user abort is logged with its stack trace and
                        // becomes the final "ERR-W" reply.
                        if (!InstanceOf(e2, new System.Type[] { typeof(UserAbortException) }))
                        {
                            Diag.Msg(0, "{0}\n{1}\n", e2.Message, e2.StackTrace);
                            resp = "ERR-W: " + e2.Message;
                        }
                        else
                        {
                            // A user abort leaves Handle without a final reply; the finally still
                            // pops the progress level.
                            throw e2;
                        }
                    } finally
                    {
                        progress.PopLevel();
                    }

                    // write response
                    if (writer != null)
                    {
                        // Final reply: "OK" after a full import, or the error from the block
                        // phase.
                        Diag.Msg(1, "SEND: {0}\n", resp);
                        writer.Write(resp);
                        writer.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Search collection of line collections for a line with given name.
        /// </summary>
        /// <param name="name">The name of the line to search for.</param>
        /// <returns></returns>
        private SeismicLine2D FindSeismicLine2DByName(SeismicCollection coll, string name)
        {
            // Searches every 2D line collection of the survey by exact, case-sensitive name. break
            // only leaves the inner loop, so with the same name in several collections the match
            // from the last such collection is returned.
            SeismicLine2D subject = null;
            foreach(SeismicLine2DCollection l in coll.SeismicLine2DCollections)
            {
                foreach(SeismicLine2D line in l)
                {
                    if (line.Name == name)
                    {
                        subject = line;
                        break;
                    }                    
                }
            }
            // null when no line has the name, which lets the mode 2 import go ahead.
            return subject;
        }

        #endregion
    }
}
