using System;
using System.Collections.Generic;

using TT.Plugins.Export.Command;
using TT.Plugins.Export.Util;
using TT.Protocol;
using TT.Util;
using Slb.Ocean.Geometry;
using SlbDo = Slb.Ocean.Petrel.DomainObject;
using SlbDoInternal = Slb.Ocean.Petrel.DomainObject.Internal;
using SlbDo3 = Slb.Ocean.Petrel.DomainObject.Seismic;
using SlbBasicsUi = Slb.Ocean.Petrel.Basics.Internal.UI;

namespace TT.Plugins.Export.Exporter {
    /// <summary>
    /// Sends 3D volumes in two passes: survey and grid headers for all cubes first, then optionally
    /// their traces.
    /// </summary>
    public class CubeExporter : Exporter {
        private List<SlbDo3.SeismicCube> cubes;
        private bool exportSeis;
        private bool bgl8Bit;
        private Dictionary<object, string> srvyNames;

        public CubeExporter(ExportData data, List<SlbDo3.SeismicCube> cubes, 
                            Dictionary<object, string> srvyNames, bool exportSeis,
                            bool bgl8Bit) : base(data) {
            this.cubes = cubes;
            this.exportSeis = exportSeis;
            this.bgl8Bit = bgl8Bit;
            this.srvyNames = srvyNames;
        }

        public override void Export(DataReader reader, DataWriter writer, ServerProgress progress) {
            Diag.Msg(0, "Exporting {0} 3D volumes...\n",
                      cubes.Count);

            List<SlbDo3.SeismicCollection> exportedCollections =
                new List<SlbDo3.SeismicCollection>();

            // we will use this to store all cubes from which we will
            // export seismic data (if applicable) in case export of
            // some cube header fails
            List<SlbDo3.SeismicCube> seisCubes = new List<SlbDo3.SeismicCube>();

            // Child cubes are resolved to their top-level cube, so the survey and grid are sent
            // once per top-level collection however many descendants are listed.
            foreach (SlbDo3.SeismicCube cubePetrel in cubes) {
                SlbDo3.SeismicCube curCube = cubePetrel;
                Diag.Msg(0, "Exporting 3D volume {0}...\n", curCube.Name);

                // figure out to which top-level collection this belongs
                // if this is a child cube, keep in mind more than 1 level of recursion
                // may be present
                SlbDo3.SeismicCube topLevelCube = GetTopLevelSeismicCube(curCube);

                // Protocol only supports 3d cubes that are orthogonal at the moment
                // so check, and if not orthgonal, then nag the user
                Lattice lattice = topLevelCube.Lattice.Single;
                // Orthogonality is tested on the top-level lattice, so a child is skipped whenever
                // its root is non-orthogonal.
                if (lattice.IsOrthogonal) {
                    // Keep track of which cubes will have seismic data
                    // exported for them.
                    if (data.InterpFormat == 2 ||
                        (data.InterpFormat == 0 &&
                        curCube.Domain != SlbDo.Domain.ELEVATION_DEPTH) ||
                        (data.InterpFormat == 1 &&
                        curCube.Domain == SlbDo.Domain.ELEVATION_DEPTH)) {
                            // A cube is queued for traces even when its survey header fails below,
                            // or when it belongs to a collection already sent.
                            seisCubes.Add(curCube);
                    }

                    // issue export survey command
                    if (!exportedCollections.Contains(topLevelCube.SeismicCollection)) {
                        try {
                            // get survey name
                            string name = GetObjectName(srvyNames, topLevelCube.SeismicCollection);

                            SrvyCommand srvyCommand = new SrvyCommand(topLevelCube.SeismicCollection, name);
                            srvyCommand.Invoke(reader, writer, progress);
                            // Marked as sent before the grid command, so a GnavCommand failure is
                            // not retried for later cubes of the same collection.
                            exportedCollections.Add(topLevelCube.SeismicCollection);

                            //if user aborts, exit no more serve commands
                            if (progress.IsAborted)
                                throw new UserAbortException();

                            // issue export cube command
                            GnavCommand gnavCommand = new GnavCommand(topLevelCube, data.Offset, data.InterpFormat, name);
                            // The grid is sent with the top-level cube, not the current cube,
                            // matching the collection-level survey.
                            gnavCommand.Invoke(reader, writer, progress);

                            // if user aborts, exit no more serve commands
                            if (progress.IsAborted)
                                throw new UserAbortException();
                        } catch (ServerException e) {
                            Diag.Msg(0, e.Message + "\n");
                            if (data.AbortOnError)
                                throw;
                        }
                    }
                }
                else {
                    Diag.Msg(0, "Skipping, non-orthogonal cube detected\n");
                }
            }

            if (exportSeis) {
                try {
                    // Progress counts only queued cubes; the header pass reports no progress of
                    // its own.
                    progress.PushLevel(null, seisCubes.Count, true);

                    // this loop is separate from previous because if export cube
                    // header fails above, we don't export the seismic data below
                    foreach (SlbDo3.SeismicCube cubePetrel in seisCubes) {
                        SlbDo3.SeismicCube curCube = cubePetrel;
                        try {
                            Diag.Msg(0, "Exporting seismic data for 3D volume {0}...\n", curCube.Name);
                            // The survey name comes from the current cube's collection, not the
                            // top-level cube's collection used for the header.
                            Seis3dCommand seis3dCommand = new Seis3dCommand(curCube,
                                data.Offset, data.InterpFormat, bgl8Bit,
                                GetObjectName(srvyNames, curCube.SeismicCollection));
                            seis3dCommand.Invoke(reader, writer, progress);
                        } catch (ServerException e) {
                            Diag.Msg(0, e.Message + "\n");
                            // Without AbortOnError a failed cube is logged and the loop moves on
                            // to the next one.
                            if (data.AbortOnError)
                                throw;
                        }

                        // if user aborts, exit no more serve commands
                        if (progress.IsAborted)
                            throw new UserAbortException();

                        progress.Increment(1, true);
                    }
                    progress.PopLevel(true);
                } catch (Exception e) {
                    progress.PopLevel(e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Recurses through ParentSeismicCube until a cube has no parent; depth equals the nesting
        /// of derived cubes.
        /// </summary>
        private SlbDo3.SeismicCube GetTopLevelSeismicCube(SlbDo3.SeismicCube cube) {
            if (cube.ParentSeismicCube != null)
                return GetTopLevelSeismicCube(cube.ParentSeismicCube);
            return cube;
        }
    }
}
