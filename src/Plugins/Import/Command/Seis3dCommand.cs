/*
 * Imports one 3D seismic cube sent by a client over a DataReader/DataWriter stream into a Petrel
 * survey, trading an "OK" or error string with the client at each stage. The header (survey
 * identifiers, sample formats, gain, offset, block size, cube name) is read and checked, then
 * acknowledged. On success it reads the cube geometry, creates the Petrel cube (deleting a
 * replaced cube first) and acknowledges again. Samples then arrive in blocks of blockSize inline
 * rows, each acknowledged when received and written in its own transaction. Min and max amplitude
 * follow and set the cube's range, then the null amplitude and colour data, and a final reply
 * closes the exchange.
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
    public class Seis3dCommand : SeisCommand
    {
        /// <summary>
        /// Protocol version of the client; at 12 and up colour data comes as a full colour bar
        /// instead of a bare entry count.
        /// </summary>
        private int clientProtoVer;
        /// <summary>
        /// When not null, this cube is deleted before the imported cube is created.
        /// </summary>
        private SeismicCube gnavCube;

        #region CONSTRUCTORS

        /// <summary>
        /// importMode goes to the base Command; mode 2 makes Handle skip cubes whose name already
        /// exists in the survey.
        /// </summary>
        public Seis3dCommand(short importMode, int clientProtoVer, SeismicCube gnavCube): base(importMode) {
            this.clientProtoVer = clientProtoVer;
            this.gnavCube = gnavCube;
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Runs one complete 3D cube import. Every read takes the next value in the client's fixed
        /// order, so a mismatch in order or count misreads everything after it. A
        /// UserAbortException from the block phase is rethrown; any other error is sent back as an
        /// "ERR-W: " reply.
        /// </summary>
        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
        {
            // get request from RC
            string resp = "OK";

            // Read args
            Diag.Msg(1, "REC: Survey guid\n");
            // The survey guid is resolved through DroidMapper; the name only appears in messages.
            string surveyGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", surveyGuid);

            Diag.Msg(1, "REC: Survey name\n");
            string surveyName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", surveyName);

            Diag.Msg(1, "REC: BGL sample format\n");
            // The stored and transfer formats must be equal, and gain and offset must be 1 and 0,
            // because samples are written exactly as received.
            short bglSampFormat = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", bglSampFormat);

            Diag.Msg(1, "REC: Transfer sample format\n");
            short transferSampFormat = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", transferSampFormat);

            Diag.Msg(1, "REC: Gain\n");
            double gain = reader.ReadDouble();
            Diag.Msg(1, "REC: got {0}\n", gain);

            Diag.Msg(1, "REC: Offset\n");
            double offset = reader.ReadDouble();
            Diag.Msg(1, "REC: got {0}\n", offset);

            Diag.Msg(1, "REC: Block size\n");
            // The number of inline (I) rows per block; zero or less is rejected, since the loop
            // would not advance.
            int blockSize = reader.ReadInt();
            Diag.Msg(1, "REC: got {0}\n", blockSize);

            Diag.Msg(1, "REC: Volume name\n");
            string volName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", volName);

            // get survey
            SeismicCollection survey = (SeismicCollection)DroidMapper.Instance.GetFirstDomainObject(surveyGuid, typeof(SeismicCollection));
            // Later checks only replace resp while it is still "OK", so only the first failure is
            // reported. The existing-cube check (mode 2) needs a non-null survey.
            if (survey == null)
                resp = "Failed to find survey " + surveyName + " in project";

            // if mode is INSERT, check if this cube already exists in petrel (and don't write if it does ...)
            if (importMode == 2 && survey != null && FindSeismicCubeByName(survey, volName) != null)
                resp = "Skipping writing seismic data for existing cube " + volName;

            // check gain/offset/format
            if ((bglSampFormat != transferSampFormat || !DomUtils.CompareDoubles(gain, 1.0, 5) || !DomUtils.CompareDoubles(offset, 0.0, 5))
                && resp.Equals("OK")) resp = "Importer does not support volume/bulk format conversion";

            // check block size
            if (blockSize <= 0 && resp.Equals("OK"))
                resp = "Invalid block size " + blockSize;

            // write response
            if(!resp.Equals("OK")) Diag.Msg(0, "{0}\n", resp);
            // The reply goes out even for errors. Without a writer the exchange continues
            // silently.
            if (writer != null)
            {
                Diag.Msg(1, "SEND: {0}\n", resp);
                writer.Write(resp);
                writer.Flush();
            } 

            // Cube geometry follows the first "OK" on the stream; TTSeismicCube reads it here.
            if (resp.Equals("OK"))
            {
                // get seismic cube
                TTSeismicCube tcube = new TTSeismicCube(reader);
                SeismicCube cube = null;

                // create cube
                try
                {
                    // The replaced cube is deleted in a locked transaction committed in finally. A
                    // failed Delete lands in the catch below as an "ERR-W" reply.
                    if (gnavCube != null)
                    {
                        using (ITransaction trans = DataManager.NewTransaction())
                        {
                            trans.Lock(new object[] { gnavCube });
                            try
                            {
                                gnavCube.Delete();
                            } finally
                            {
                                trans.Commit();
                            }
                        }
                    }
                    // The Petrel storage type follows the BGL format, so the arrays read per block
                    // fit the cube. volName becomes the cube name.
                    cube = tcube.CreatePetrelCube(survey, GetTypeForBGLSampleFormat(bglSampFormat), volName);
                } catch(Exception e)
                {
                    // The second reply carries this error, and no block data is read after it.
                    resp = "ERR-W: " + e.Message; 
                }
                if (!resp.Equals("OK")) Diag.Msg(0, "{0}\n", resp);
                
                // write response
                if (writer != null)
                {
                    Diag.Msg(1, "SEND: {0}\n", resp);
                    writer.Write(resp);
                    writer.Flush();
                }

                // receive and write data in blocks
                if (resp.Equals("OK"))
                {
                    try
                    {
                        Index3 numSamplesIJK = cube.NumSamplesIJK;
                        // One progress step per block plus one. Example: I = 250 and blockSize 100
                        // gives 250/100+1 = 3 steps, matching the three blocks.
                        progress.PushLevel(null, numSamplesIJK.I / blockSize + 1);
                        // Size shown only in the log. Example: 32-bit floats and 100x200x500
                        // samples gives 4*10,000,000 = 40,000,000 bytes, or 38 MB after integer
                        // division. Results under 1 MB are shown as 1.
                        long MB = ((long)GetTTSampleSize(bglSampFormat) * numSamplesIJK.I * numSamplesIJK.J * numSamplesIJK.K)/1024/1024;
                        if (MB <1) MB = 1;
                        Diag.Msg(0, "Importing cube {0} ({1}x{2}x{3}, {4}MB) of survey {5}...\n", 
                                                    volName, numSamplesIJK.I, numSamplesIJK.J, numSamplesIJK.K, MB, surveyName);
                        // Running extremes of the written samples; they are used as the range when
                        // the client sends NaN limits.
                        float actualMin = float.MaxValue;
                        float actualMax = float.MinValue;

                        // read each block
                        int startRow = 0;
                        // Each pass covers rows startRow..endRow inclusive. Example: I = 250 and
                        // blockSize 100 gives 0-99, 100-199 and 200-249.
                        while (startRow < numSamplesIJK.I)
                        {
                            // endRow is inclusive!
                            int endRow = (startRow + blockSize) < numSamplesIJK.I? startRow + blockSize - 1: numSamplesIJK.I - 1;
                            Diag.Msg(1, "REC: {0} rows, starting at {1}\n", blockSize, startRow);

                            // now read block (jic)
                            object arr;
                            // The array type read must match the BGL format, because the write
                            // loop casts arr to that element type.
                            switch (bglSampFormat)
                            {
                                case (short)TTSampleType.BGL_8I: arr = (Object)reader.ReadByteArray(); break;
                                case (short)TTSampleType.BGL_16I: arr = (Object)reader.ReadShortArray(); break;
                                default: arr = (Object)reader.ReadFloatArray(); break;
                            }
                            Diag.Msg(1, "REC: binary data OK\n");

                            // write response
                            if (resp != "OK") Diag.Msg(0, "{0}\n", resp);
                            // Unlike the 2D import, each block is acknowledged as soon as it is
                            // received, before it is written, and whatever the protocol version.
                            if (writer != null)
                            {
                                Diag.Msg(1, "SEND: ack {0}\n", resp);
                                writer.Write(resp);
                                writer.Flush();
                            }

                            // write in petrel now             
                            if (resp == "OK")
                            {
                                // Writes the block under a lock on the cube. The transaction is
                                // committed in finally, so traces already written stay if an
                                // exception stops the loop.
                                Diag.Msg(1, "Writing row range {0} -> {1} to volume...\n", startRow, endRow);
                                using (ITransaction trans = DataManager.NewTransaction())
                                {
                                    trans.Lock(new object[] { cube });
                                    try
                                    {
                                        // The block is laid out row by row, then crossline, then
                                        // sample. Example: J = 200, K = 500, startRow 100: trace I
                                        // = 102, J = 3 starts at 2*100000 + 3*500 = 201500.
                                        int numJK = numSamplesIJK.J * numSamplesIJK.K;
                                        // Every trace of the cube is visited for each block, and
                                        // those outside rows startRow..endRow are skipped.
                                        foreach (ITrace itrace in cube.Traces)
                                        {
                                            if (itrace.I < startRow || itrace.I > endRow) continue;

                                            // SEGY style z sample ordering applies to BGL right here 
                                            // -- ie. it is the order the data is stored in Petrel 
                                            int offs = (itrace.I - startRow) * numJK + (itrace.J * numSamplesIJK.K);
                                            // Samples are converted to float for storage and for
                                            // the running min/max.
                                            for (int i = 0; i < itrace.Length; i++)
                                            {
                                                float amp;
                                                switch (bglSampFormat)
                                                {
                                                    case (short)TTSampleType.BGL_8I: itrace[i] = amp = ((sbyte[])arr)[offs + i]; break;
                                                    case (short)TTSampleType.BGL_16I: itrace[i] = amp = ((short[])arr)[offs + i]; break;
                                                    default: itrace[i] = amp = ((float[])arr)[offs + i]; break;
                                                }
                                                if (amp < actualMin) actualMin = amp;
                                                if (amp > actualMax) actualMax = amp;
                                            }

                                            // Memory and user-abort checks run after every trace.
                                            // An abort commits the partial block through the
                                            // finally before the exception leaves the loop.
                                            MemoryWatch.Check();

                                            // check for user abort
                                            if (progress.IsAborted) throw new UserAbortException();

                                        } // end foreach trace
                                    } finally
                                    {
                                        trans.Commit();
                                    }
                                } // end transaction

                                // prep for next block
                                startRow = endRow + 1;
                            }

                            // update progress
                            progress.Increment(1);


                        } // end while loop

                        // read RGW volume data
                        Diag.Msg(1, "REC: Min amp\n");
                        // Only min and max come before the range is set; null amplitude and colour
                        // data are read afterwards, which is a different order from the 2D import.
                        float minAmp = reader.ReadFloat();
                        Diag.Msg(1, "REC: got {0}\n", minAmp);

                        Diag.Msg(1, "REC: Max amp\n");
                        float maxAmp = reader.ReadFloat();
                        Diag.Msg(1, "REC: got {0}\n", maxAmp);

                        // size data range, preferring original from volume
                        if (!Single.IsNaN(minAmp) && !Single.IsNaN(maxAmp))
                            Diag.Msg(0, "Setting min/max to {0} -> {1} (from BGL volume settings)\n", minAmp, maxAmp);
                        else
                        {
                            Diag.Msg(0, "Setting min/max to {0} -> {1} (from volume values)\n", actualMin, actualMax);
                            minAmp = actualMin;
                            maxAmp = actualMax;
                        }
                        // If either client limit is NaN, the observed extremes are used instead.
                        // With no samples written they remain float.MaxValue and float.MinValue.
                        using (ITransaction trans = DataManager.NewTransaction())
                        {
                            trans.Lock(new object[] { cube });
                            try
                            {
                                // The range is set on the cube itself, under a lock on the cube.
                                cube.ActualRange = new Range1<double>(minAmp, maxAmp);
                            } finally
                            {
                                trans.Commit();
                            }
                        }

                        // read null amplitude
                        Diag.Msg(1, "REC: Null amp\n");
                        // Read to keep the stream aligned; the value is only logged.
                        float nullAmp = reader.ReadFloat();
                        Diag.Msg(1, "REC: got {0}\n", nullAmp);

                        // Clients at version 12 and above send a colour bar read by the base
                        // class. Older ones send an entry count that is read and discarded.
                        if (clientProtoVer >= 12)
                        {
                            ReadColourBarData(reader);
                        }
                        else
                        {
                            Diag.Msg(1, "REC: Num cmap entries\n");
                            int nCmapEntries = reader.ReadInt(); // unused
                            Diag.Msg(1, "REC: got {0}\n", nCmapEntries);
                        }
                    } catch (Exception e2)
                    {
                        // Errors other than a user abort are logged with their stack trace and
                        // become the final "ERR-W" reply. An abort is rethrown without a final
                        // reply.
                        if (!InstanceOf(e2, new System.Type[] { typeof(UserAbortException) }))
                        {
                            Diag.Msg(0, "{0}\n{1}\n", e2.Message, e2.StackTrace);
                            resp = "ERR-W: " + e2.Message;
                        }
                        else
                        {
                            throw e2;
                        }
                    } finally
                    {
                        // Always closes the progress level opened before the block loop.
                        progress.PopLevel();
                    }

                    // write response
                    if (resp != "OK") Diag.Msg(0, "{0}\n", resp);
                    // Final reply: "OK" after a full import, or the block-phase error.
                    if (writer != null)
                    {
                        Diag.Msg(1, "SEND: {0}\n", resp);
                        writer.Write(resp);
                        writer.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Search collection of cubes for a cube with given name.
        /// </summary>
        /// <param name="name">The name of the cube to search for.</param>
        /// <returns></returns>
        private SeismicCube FindSeismicCubeByName(SeismicCollection coll, string name)
        {
            SeismicCube subject = null;
            // Exact, case-sensitive match on the survey's cubes; the first match wins.
            foreach (SeismicCube cube in coll.SeismicCubes)
            {
                if (cube.Name == name)
                {
                    subject = cube;
                    break;
                }
            }
            // null when no cube has the name, which lets the mode 2 import go ahead.
            return subject;
        }

        #endregion
    }
}
