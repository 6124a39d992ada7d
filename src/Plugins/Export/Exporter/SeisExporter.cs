/*
 * Streams seismic surveys and their selected cubes and lines under the seismic category. The
 * constructor receives per-object settings in maps keyed by collection or cube. Export looks each
 * collection up in those maps, so only objects that are present get their optional commands. Each
 * collection's work is one delegate given to the base Send: survey list, survey, navigation, the
 * cubes and 3D lines handled by ExportCubes, then the 2D lines. The linked flag chooses between
 * sending ZGY references with colour tables and sending cube traces.
 */
using System;
using System.Collections.Generic;

using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.ColorTables;
using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Plugins.Export.Command;
using TT.Plugins.Export.Util;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Exporter
{
    /// <summary>
    /// Sends the checked seismic under the "Seismic" category: for each survey its list, SRVY and,
    /// for a 3D survey, GNAV with the chosen range; then its cubes' traces (SEIS3D) or, when
    /// linked, their ZGY files with their colour tables (SEISZGY, CBAR); then its 3D lines, and
    /// its 2D lines with their traces (LINE, LNAV, SEIS2D).
    /// </summary>
    public class SeisExporter : Exporter
    {
        private List<SeismicCollection> collections;
        /// <summary>
        /// Only collections present here get a GNAV. The value supplies the chosen range.
        /// </summary>
        private Dictionary<SeismicCollection, TTSeismicCube> surveys;
        /// <summary>
        /// The selected cubes with their settings. When linked, these settings also give the ZGY
        /// file.
        /// </summary>
        private Dictionary<SeismicCube, CubeSettings> cubes;
        /// <summary>
        /// The 3D lines to send, grouped under the cube that they were chosen from.
        /// </summary>
        private Dictionary<SeismicCube, List<SeismicLine3D>> lines3d;
        private List<SeismicLine2DCollection> lines2d;
        /// <summary>
        /// Only collections present here get SEIS2D traces for their 2D lines, sent with these
        /// settings.
        /// </summary>
        private Dictionary<SeismicCollection, VolSettings> colls2d;
        private Dictionary<object, string> collNames;
        private Dictionary<object, string> surveyNames;
        private bool linked;

        public SeisExporter(ExportData data, List<SeismicCollection> collections, Dictionary<SeismicCollection, TTSeismicCube> surveys,
            Dictionary<SeismicCube, CubeSettings> cubes, Dictionary<SeismicCube, List<SeismicLine3D>> lines3d, List<SeismicLine2DCollection> lines2d,
            Dictionary<SeismicCollection, VolSettings> colls2d, Dictionary<object, string> collNames, Dictionary<object, string> surveyNames, bool linked)
            : base(data)
        {
            this.collections = collections;
            this.surveys = surveys;
            this.cubes = cubes;
            this.lines3d = lines3d;
            this.lines2d = lines2d;
            this.colls2d = colls2d;
            this.collNames = collNames;
            this.surveyNames = surveyNames;
            this.linked = linked;
        }

        /// <summary>
        /// A survey whose command fails is logged and the next goes on, unless errors abort.
        /// </summary>
        public override void Export(DataReader reader, DataWriter writer, ServerProgress progress)
        {
            try
            {
                // One progress step per collection. Cubes and lines do not add steps.
                progress.PushLevel(null, collections.Count, true);
                new CatCommand("Seismic").Invoke(reader, writer, progress);
                List<SurveyCollection> listed = new List<SurveyCollection>();
                foreach (SeismicCollection coll in collections)
                    Send(progress, delegate
                    {
                        string name = GetObjectName(collNames, coll);
                        // A collection with no survey collection gets no LIST. Otherwise the
                        // survey collection's LIST goes out once, before its first survey, and it
                        // is recorded only after the command succeeds.
                        SurveyCollection list = DomUtils.GetSurveyCollection(coll);
                        if (list != null && !listed.Contains(list))
                        {
                            new ListCommand(list, GetObjectName(surveyNames, list), CDAType.SRVY).Invoke(reader, writer, progress);
                            listed.Add(list);
                        }
                        new SrvyCommand(coll, name).Invoke(reader, writer, progress);
                        if (surveys.ContainsKey(coll))
                            new GnavCommand(coll, surveys[coll], data.DataFormat, name).Invoke(reader, writer, progress);
                        // Cubes run inside the same delegate, so a failing cube command ends this
                        // survey's delegate before its 2D lines.
                        ExportCubes(coll, name, reader, writer, progress);
                        // Every selected 2D line folder is scanned for each collection, and only
                        // folders belonging to this collection are used.
                        foreach (SeismicLine2DCollection lines in lines2d)
                            if (lines.SeismicCollection == coll)
                                foreach (SeismicLine2D line in lines)
                                {
                                    new LineCommand(line, name).Invoke(reader, writer, progress);
                                    new LnavCommand(line).Invoke(reader, writer, progress);
                                    // LINE and LNAV are sent for every line. Traces follow only
                                    // when the collection has 2D settings.
                                    if (colls2d.ContainsKey(coll))
                                        new Seis2dCommand(line, colls2d[coll], name).Invoke(reader, writer, progress);
                                }
                    });
                progress.PopLevel(true);
            }
            catch (Exception e)
            {
                progress.PopLevel(e);
                throw;
            }
        }

        /// <summary>
        /// Sends the cubes, then the 3D lines, that belong to one collection. A cube belongs to the
        /// collection of its top-level cube, so derived cubes are sent under their root's survey.
        /// </summary>
        private void ExportCubes(SeismicCollection coll, string name, DataReader reader, DataWriter writer, ServerProgress progress)
        {
            foreach (SeismicCube cube in cubes.Keys)
                if (DomUtils.GetTopLevelSeismicCube(cube).SeismicCollection == coll)
                {
                    // When linked, the cube goes out as a reference to its ZGY file, followed by
                    // its colour bar. Otherwise its traces are sent with SEIS3D.
                    if (linked)
                    {
                        new SeisZgyCommand(cube, cubes[cube], coll, data.DataFormat, name, cubes[cube].VolSettings.ZgyFile).Invoke(reader, writer, progress);
                        // The colour table is read from the primary project for this cube.
                        ColorTableAccess colors = ColorTableRoot.Get(PetrelProject.PrimaryProject).GetColorTableAccess(cube);
                        new CBarCommand(colors, coll, name, cube, cube.Name).Invoke(reader, writer, progress);
                    }
                    else
                        new Seis3dCommand(cube, cubes[cube], data.DataFormat, name).Invoke(reader, writer, progress);
                }
            // 3D lines are matched through their cube's top-level collection in the same way. Only
            // LINE and LNAV go out for them, with no trace command.
            foreach (SeismicCube cube in lines3d.Keys)
                if (DomUtils.GetTopLevelSeismicCube(cube).SeismicCollection == coll)
                    foreach (SeismicLine3D line in lines3d[cube])
                    {
                        new LineCommand(line, coll, name).Invoke(reader, writer, progress);
                        new LnavCommand(line, coll).Invoke(reader, writer, progress);
                    }
        }
    }
}
