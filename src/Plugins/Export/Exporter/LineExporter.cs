/*
 * Sends each 2D line collection to the server as a sequence of protocol commands. For each
 * collection, a survey command goes out once per distinct seismic collection. Each line then gets
 * a line command, a navigation command and, if seismic export is on, a seismic data command. A
 * server error is logged and skips the rest of that collection unless AbortOnError is set.
 * Progress advances once per collection, and the progress level is closed on success and on any
 * exception.
 */
using System;
using System.Collections.Generic;

using TT.Plugins.Export.Command;
using TT.Plugins.Export.Util;
using TT.Protocol;
using TT.Util;

using SlbDo3 = Slb.Ocean.Petrel.DomainObject.Seismic;
using SlbDoInternal = Slb.Ocean.Petrel.DomainObject.Internal;

namespace TT.Plugins.Export.Exporter {
    public class LineExporter : Exporter {
        private List<SlbDo3.SeismicLine2DCollection> lines;
        private bool exportSeis;
        private bool bgl8Bit;
        /// <summary>
        /// Passed to GetObjectName to get the survey name that goes with every command sent for a
        /// collection.
        /// </summary>
        private Dictionary<object, string> srvyNames;

        public LineExporter(ExportData data, List<SlbDo3.SeismicLine2DCollection> lines,
                            Dictionary<object, string> srvyNames, bool exportSeis, bool bgl8Bit)
            : base(data) {
            this.lines = lines;
            this.exportSeis = exportSeis;
            this.bgl8Bit = bgl8Bit;
            this.srvyNames = srvyNames;
        }

        public override void Export(DataReader reader, DataWriter writer, ServerProgress progress) {
            try {
                // The level is sized to the number of collections, not lines, because it is
                // incremented once per collection below.
                progress.PushLevel(null, lines.Count, true);

                Diag.Msg(0, "Exporting {0} 2D lines...\n",
                          lines.Count);

                if (lines.Count > 0) {
                    List<SlbDo3.SeismicCollection> exportedCollections =
                        new List<SlbDo3.SeismicCollection>();

                    foreach (SlbDo3.SeismicLine2DCollection collection in lines) {
                        Diag.Msg(0, "Exporting {0} 2D lines for {1}...\n",
                                  collection.SeismicLine2DCount, collection.Name);
                        // A ServerException caught here abandons only the remaining lines of this
                        // collection; the loop moves on to the next one.
                        try {
                            // figure out survey name
                            string name = GetObjectName(srvyNames, collection.SeismicCollection);

                            // issue export survey command
                            if (!exportedCollections.Contains(
                                collection.SeismicCollection)) {
                                // Two line collections from the same survey produce a single
                                // survey command; the second one finds its seismic collection
                                // already listed.
                                SrvyCommand srvyCommand = new SrvyCommand(
                                    collection.SeismicCollection, name);
                                srvyCommand.Invoke(reader, writer, progress);
                                // The survey is recorded only after Invoke returns, so if the
                                // command throws, the next collection from that survey sends it
                                // again.
                                exportedCollections.Add(collection.SeismicCollection);
                            }

                            foreach (SlbDo3.SeismicLine2D line in collection) {
                                // create a line command
                                LineCommand lineCommand =
                                    new LineCommand(line, name);
                                lineCommand.Invoke(reader, writer, progress);

                                // also define the navigation/vitaual grid to match the line
                                LnavCommand lnavCommand = new LnavCommand(line, data.Offset);
                                lnavCommand.Invoke(reader, writer, progress);

                                // export seismic data too?
                                if (exportSeis) {
                                    Seis2dCommand seis2dCommand =
                                        new Seis2dCommand(bgl8Bit, line, name);
                                    seis2dCommand.Invoke(reader, writer, progress);
                                }

                                //if user aborts, exit no more serve commands
                                if (progress.IsAborted)
                                    throw new UserAbortException();
                            }
                        } catch (ServerException e) {
                            Diag.Msg(0, e.Message + "\n");
                            if (data.AbortOnError)
                                throw;
                        }
                        // Sits outside the try, so a collection that failed without aborting still
                        // counts toward progress.
                        progress.Increment(1, true);
                    }
                }
                progress.PopLevel(true);
            } catch (Exception e) {
                // Any exception, including a user abort, closes the pushed level before
                // rethrowing, keeping progress levels balanced.
                progress.PopLevel(e);
                throw;
            }
        }
    }
}
