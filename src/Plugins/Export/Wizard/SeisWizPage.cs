/*
 * Drives the seismic page of the export wizard. Whenever the selection tree changes, it works out
 * which selected 3D surveys, cubes and 2D line collections exist, and it shows, refreshes or
 * removes one settings tab for each kind. CheckExport guards the row-by-column size of the chosen
 * surveys. Export gathers the selected collections, the settings from the visible tabs and the
 * selected 3D lines grouped by cube, and hands them all to one SeisExporter. The three settings
 * controls are created once and are re-added as tabs come and go, and their flags persist through
 * Settings between runs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System;
using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.Seismic;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.UI.Controls;
using Slb.Ocean.Petrel.UI.Controls.Lithology;
using Slb.Ocean.Petrel.UI.Controls.Widgets;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.TreeSearch;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Units;
using Slb.Ocean.Petrel.UI.Visualization3D;
using Slb.Ocean.Petrel.StructuralModel;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.DomainObject.StructuralModeling;

using TT.Plugins.Export.Tree;
using TT.Plugins.Export.Controls;
using TT.Plugins.Export.Util;
using TT.Protocol;
using TT.Plugins.Export.Exporter;
using TT.Util;

namespace TT.Plugins.Export.Wizard
{
    public class SeisWizPage : DomainWizPage
    {
        public SeisWizPage() 
            : base(typeof(SeisTreeView))
        {
            InitializeComponent();

            this.SuspendLayout();

            // Every selection change re-syncs the tabs and the page title through
            // tree_DomNodeChanged. No tab is added here, so a page with nothing selected starts
            // with no settings tabs.
            this.treeView.DomNodeChanged += new DomTreeView.DomNodeChangedHandler(tree_DomNodeChanged);

            this.srvy3dSettings = new Survey3dExportControl();
            // The saved flags seed the controls so the choices of the last run reappear.
            // SaveSettings writes the same three keys back.
            bool export3dseis = Settings.Instance.SeisWizPage_Export3DSeis;
            bool export3dseisLink = Settings.Instance.SeisWizPage_Export3DSeisLink;
            this.seis3dSettings = new Seismic3dExportControl(export3dseis, export3dseisLink);
            export3dseis = Settings.Instance.SeisWizPage_Export2DSeis;
            this.seis2dSettings = new Seismic2dExportControl(export3dseis);

            this.ResumeLayout();
            this.PerformLayout();
        }

        /// <summary>
        /// Only surveys in a visible 3D survey tab are checked, so with no such tab the export
        /// passes. Every survey is visited even after one fails, and then a single warning is
        /// shown.
        /// </summary>
        public override bool CheckExport()
        {
            bool exportOk = true;

            if (FindSettingTab(srvy3dSettings) != null)
            {
                Dictionary<SeismicCollection, TT.Util.TTSeismicCube> surveys = srvy3dSettings.GetSurveys();
                foreach (SeismicCollection srvy in surveys.Keys)
                {
                    TT.Util.TTSeismicCube cube = surveys[srvy];
                    // Example: 40000 rows by 30000 columns gives 1.2e9, which is above the limit
                    // of 1e9, so the method returns false. A survey whose product is exactly 1e9
                    // still passes.
                    if ((cube.NumRows * cube.NumCols) > CDA_GNAV_MAX_RC)
                        exportOk = false;
                }

                if (!exportOk)
                {
                    const string info = "Surveys chosen for export are too large to represent in T7.\n\nPlease choose a smaller row and column range such that\nnumber of rows x number of columns < one billion (10^9)\n\nThe 'Get range' combination box in the '3D survey' tab can\nbe used to obtain the minimum survey bounds from 3D horizon\ndata and seismic volumes";
                    PetrelLogger.WarnBox(info);
                }
            }

            return exportOk;
        }

        public override void Export(TT.Protocol.DataReader reader, TT.Protocol.DataWriter writer, ServerProgress progress, ExportData data)
        {
            try
            {
                // Names come from the shared name generator, one map for survey collections and
                // one for seismic collections. The exporter gets them as separate maps.
                Dictionary<object, string> surveyNames = this.treeView.GetObjectNames(data.NameGen, new Type[] { typeof(SurveyCollection) });
                Dictionary<object, string> surfNames = this.treeView.GetObjectNames(data.NameGen, new Type[] { typeof(SeismicCollection) });

                // Keeps cube collections that sit at the root or directly under a
                // SurveyCollection, and 2D collections that hold at least one 2D line collection.
                // Any other collection, such as a nested cube collection, is left out of this
                // list.
                List<SeismicCollection> allSeisCollections = this.treeView.GetObjectsForTagType<SeismicCollection>(null, true, delegate(SeismicCollection srvy) { 
                    if (srvy.MemberType == typeof(SeismicCube)) {
                        if (srvy.ParentCollection == null || srvy.ParentCollection is SurveyCollection)
                            return true;
                    } else if (srvy.MemberType == typeof(SeismicLine2DCollection) && srvy.SeismicLine2DCollectionCount > 0) {
                        return true;
                    }
                    return false;
                });
                
                // A hidden tab means nothing of that kind is selected, so an empty map is passed
                // for its settings instead of reading the control.
                Dictionary<SeismicCollection, TT.Util.TTSeismicCube> surveys = FindSettingTab(srvy3dSettings) != null ? srvy3dSettings.GetSurveys() : new Dictionary<SeismicCollection, TT.Util.TTSeismicCube>();
                Dictionary<SeismicCube, CubeSettings> seismicCollections = FindSettingTab(seis3dSettings) != null ? seis3dSettings.GetCubes() : new Dictionary<SeismicCube, CubeSettings>();

                // Groups the selected 3D lines by the cube they belong to. For example, two
                // inlines and one crossline of cube A give one entry for A holding three lines.
                Dictionary<SeismicCube, List<SeismicLine3D>> lines3dMap = new Dictionary<SeismicCube, List<SeismicLine3D>>();
                List<SeismicLine3D> lines3d = this.treeView.GetObjectsForTagType<SeismicLine3D>(null, true);
                foreach (SeismicLine3D line in lines3d)
                {
                    List<SeismicLine3D> lineList = lines3dMap.ContainsKey(line.SeismicCube) ? lines3dMap[line.SeismicCube] : new List<SeismicLine3D>();
                    lineList.Add(line);
                    lines3dMap[line.SeismicCube] = lineList;
                }

                List<SeismicLine2DCollection> lines2d = this.treeView.GetObjectsForTagType<SeismicLine2DCollection>(null, true);
                Dictionary<SeismicCollection, VolSettings> colls2d = seis2dSettings.GetSeismicCollections();

                // With no qualifying collection, no exporter is created and nothing is sent
                // through the writer.
                if (allSeisCollections.Count > 0)
                {
                    bool seisLinked = seis3dSettings.SeismicLink;
                    SeisExporter exporter = new SeisExporter(data, allSeisCollections, surveys, seismicCollections, lines3dMap, lines2d, colls2d, surfNames, surveyNames, seisLinked);
                    exporter.Export(reader, writer, progress);
                }
            }
            catch (Exception e)
            {
                // On any failure the progress level is popped first, and then the exception is
                // rethrown with its original stack trace.
                progress.PopLevel(e);
                throw;
            }
        }

        /// <summary>
        /// Counts every selected SeismicCollection, without the survey and 2D filters that Export
        /// applies. The count drives the page title.
        /// </summary>
        public override int GetExportCount()
        {
            List<SeismicCollection> cubeColls = treeView.GetObjectsForTagType<SeismicCollection>(null, true);
            return cubeColls.Count;
        }

        /// <summary>
        /// Looks for a sample location collection by collection. For a cube collection it tries the
        /// origin of its first cube, and for a 2D collection the first trace position of the first
        /// line in its first line collection. It stops at the first point GetValidDataPoint accepts
        /// and returns Point2.Null when none is found.
        /// </summary>
        public override Point2 GetDataPoint()
        {
            Point2 pt = Point2.Null;
            List<SeismicCollection> collections = treeView.GetObjectsForTagType<SeismicCollection>(null, true);
            foreach (SeismicCollection coll in collections)
            {
                if (coll.MemberType == typeof(SeismicCube))
                {
                    // Copied to a list only so the first cube can be reached by index.
                    List<SeismicCube> cubes = new List<SeismicCube>(coll.SeismicCubes);
                    if (cubes.Count > 0)
                    {
                        TTSeismicCube cube = new TTSeismicCube(cubes[0]);
                        pt = GetValidDataPoint(cube.Origin);
                        if (pt != Point2.Null)
                        {
                            Diag.Msg(1, "Got valid point {0},{1} from SeismicCube {2}\n", pt.X, pt.Y, cubes[0].Name);
                            break;
                        }
                    }
                }
                else if (coll.MemberType == typeof(SeismicLine2DCollection))
                {
                    List<SeismicLine2DCollection> lines2dColls = new List<SeismicLine2DCollection>(coll.SeismicLine2DCollections);
                    if (lines2dColls.Count > 0)
                    {
                        // Each count is checked before indexing, so an empty line collection or a
                        // line without traces is skipped rather than indexed.
                        if (lines2dColls[0].SeismicLine2DCount > 0)
                        {
                            List<SeismicLine2D> line2ds = new List<SeismicLine2D>(lines2dColls[0]);
                            if (line2ds.Count > 0)
                            {
                                if (line2ds[0].TraceCount > 0)
                                {
                                    pt = GetValidDataPoint(line2ds[0].TracePositionAtIndex(0.0));
                                    if (pt != Point2.Null)
                                    {
                                        Diag.Msg(1, "Got valid point {0},{1} from SeismicLine {2}\n", pt.X, pt.Y, line2ds[0].Name);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return pt;
        }

        /// <summary>
        /// Writes back the three flags the constructor read, then lets the base class save its own
        /// state.
        /// </summary>
        public override void SaveSettings()
        {
            Settings.Instance.SeisWizPage_Export3DSeis = this.seis3dSettings.ExportSeismic;
            Settings.Instance.SeisWizPage_Export3DSeisLink = this.seis3dSettings.SeismicLink;
            Settings.Instance.SeisWizPage_Export2DSeis = this.seis2dSettings.ExportSeismic;

            base.SaveSettings();
        }

        /// <summary>
        /// Re-syncs each settings tab with the new selection, then retitles the hosting container.
        /// For example, three selected collections give "Seismic [3]", and none gives plain
        /// "Seismic".
        /// </summary>
        private void tree_DomNodeChanged(object sender, DomNodeChangedEvent e)
        {
            UpdateSurvey3dTab();
            UpdateSeismic3dTab();
            UpdateSeismic2dTab();

            int exportCount = GetExportCount();
            if (this.Parent != null)
                this.Parent.Text = exportCount > 0 ? "Seismic [" + exportCount + "]" : "Seismic";
        }

        /// <summary>
        /// Shows the tab for cube collections at the root or directly under a SurveyCollection,
        /// matching the survey rule in Export. The tab is added once, refreshed on every change and
        /// removed when no such survey is left.
        /// </summary>
        private void UpdateSurvey3dTab()
        {
            List<SeismicCollection> surveys = this.treeView.GetObjectsForTagType<SeismicCollection>(null, true, delegate(SeismicCollection coll) { return coll.MemberType != null && coll.MemberType == typeof(SeismicCube) && (coll.ParentCollection == null || coll.ParentCollection is SurveyCollection); });

            if (surveys.Count > 0)
            {
                if (FindSettingTab(this.srvy3dSettings) == null)
                    AddSettingTab(this.srvy3dSettings, null);
                this.srvy3dSettings.SetSurveys(surveys);
            }
            else if (FindSettingTab(this.srvy3dSettings) != null)
            {
                RemoveSettingTab(this.srvy3dSettings);
            }
        }

        /// <summary>
        /// Pairs each 2D seismic collection with its selected 2D line collections whose storage is
        /// good. A collection left with no line collections is dropped, and the tab appears only
        /// while at least one pair exists.
        /// </summary>
        private void UpdateSeismic2dTab()
        {
            List<SeismicCollection> seismicCollsTemp = this.treeView.GetObjectsForTagType<SeismicCollection>(null, true, delegate(SeismicCollection coll) { return coll.MemberType == typeof(SeismicLine2DCollection) && coll.SeismicLine2DCollectionCount > 0; });
            List<SeismicLine2DCollection> lines2d = this.treeView.GetObjectsForTagType<SeismicLine2DCollection>(null, true, delegate(SeismicLine2DCollection line) { return line.IsStorageGood; });
            Dictionary<SeismicCollection, List<SeismicLine2DCollection>> seismicCollections = new Dictionary<SeismicCollection, List<SeismicLine2DCollection>>();
            foreach (SeismicCollection coll in seismicCollsTemp)
            {
                List<SeismicLine2DCollection> collList = new List<SeismicLine2DCollection>();
                foreach (SeismicLine2DCollection line in lines2d)
                {
                    // Compares the owner of the line collection to the outer collection by
                    // reference. The nested loop costs the number of collections times the number
                    // of line collections.
                    if (line.SeismicCollection == coll)
                        collList.Add(line);
                }
                if (collList.Count > 0)
                    seismicCollections.Add(coll, collList);
            }

            if (seismicCollections.Count > 0)
            {
                if (FindSettingTab(this.seis2dSettings) == null)
                    AddSettingTab(this.seis2dSettings, null);
                this.seis2dSettings.SetSeismicCollections(seismicCollections);
            }
            else if (FindSettingTab(this.seis2dSettings) != null)
            {
                RemoveSettingTab(this.seis2dSettings);
            }
        }

        /// <summary>
        /// Only cubes with good storage count. The tab follows the same add, refresh and remove
        /// pattern as the other two.
        /// </summary>
        private void UpdateSeismic3dTab()
        {
            List<SeismicCube> cubes = this.treeView.GetObjectsForTagType<SeismicCube>(null, true, delegate(SeismicCube cube) { return cube.IsStorageGood; });

            if (cubes.Count > 0)
            {
                if (FindSettingTab(this.seis3dSettings) == null) 
                    AddSettingTab(this.seis3dSettings, null);
                this.seis3dSettings.SetCubes(cubes);
            }
            else if (FindSettingTab(this.seis3dSettings) != null)
            {
                RemoveSettingTab(this.seis3dSettings);
            }
        }

        /// <summary>
        /// Also retitles the page when it is placed into a container, because the title is
        /// otherwise set only on tree changes.
        /// </summary>
        private void CubeWizPage_ParentChanged(object sender, System.EventArgs e)
        {
            int exportCount = GetExportCount();
            if (this.Parent != null)
                this.Parent.Text = exportCount > 0 ? "Seismic [" + exportCount + "]" : "Seismic";
        }
        #region Constructor, Dispose & InitializeComponent

        /// <summary>Required designer variable.</summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // A settings control that was removed from its tab, or never added to one, has no
            // parent to dispose it, so it is disposed here. A control that is still hosted is left
            // to its container.
            if (!this.srvy3dSettings.IsDisposed && this.srvy3dSettings.Parent == null)
                this.srvy3dSettings.Dispose();
            if (!this.seis3dSettings.IsDisposed && this.seis3dSettings.Parent == null)
                this.seis3dSettings.Dispose();
            if (!this.seis2dSettings.IsDisposed && this.seis2dSettings.Parent == null)
                this.seis2dSettings.Dispose();

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TT.Plugins.Export.Wizard.WellWizPage));
            this.SuspendLayout();
            // 
            // SeisWizPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "SeisWizPage";
            this.ParentChanged += new System.EventHandler(this.CubeWizPage_ParentChanged);
            this.ResumeLayout(false);

        }

        #endregion

        #endregion

        /// <summary>
        /// Created once in the constructor. The same instance is re-added when its tab returns.
        /// </summary>
        private Survey3dExportControl srvy3dSettings;
        private Seismic3dExportControl seis3dSettings;
        private Seismic2dExportControl seis2dSettings;
        /// <summary>
        /// Upper bound on rows times columns for one survey in CheckExport. A survey whose product
        /// exceeds it blocks the export.
        /// </summary>
        private int CDA_GNAV_MAX_RC = 1000000000;
    }
}
