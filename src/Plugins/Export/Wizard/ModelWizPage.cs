/*
 * Lets the user pick Petrel model objects (pillar grids and their properties, fracture networks,
 * fault and horizon models, structural-geology horizons and faults, and initial faults) from a
 * tree, and sends them to the export protocol. The constructor restores the grid options from
 * Settings into a GridExportControl tab. tree_DomNodeChanged keeps that control, and one
 * AttribExportControl tab for each grid with checked properties, in step with the tree's check
 * state. Export reads those tabs back, groups the checked objects by kind and hands each non-empty
 * group to its own exporter under one progress level. SaveSettings writes the grid options back to
 * Settings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject.FrameworkModeling;
using Slb.Ocean.Petrel.DomainObject.PillarGrid;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.DomainObject.StructuralGeology;
using TT.Plugins.Export.Exporter;
using TT.Plugins.Export.Tree;
using TT.Plugins.Export.Util;
using TT.Plugins.Export.Controls;
using TT.Util;
using Horizon = Slb.Ocean.Petrel.DomainObject.StructuralGeology.Horizon;
using StructuralFramework = Slb.Ocean.Petrel.DomainObject.FrameworkModeling.StructuralFramework;

namespace TT.Plugins.Export.Wizard
{
    public class ModelWizPage : DomainWizPage
    {
        /// <summary>
        /// Single grid-options tab created in the constructor; its UseAlias, NativeIndexing and
        /// FaultHandling values feed both Export and SaveSettings.
        /// </summary>
        private GridExportControl gridSettings;
        private System.ComponentModel.IContainer components = null;

        public ModelWizPage() : base(typeof(ModelTreeView))
        {
            InitializeComponent();

            // Values persisted by a previous SaveSettings call seed the grid-options control, so
            // the page reopens with the user's last choices.
            bool useAlias = Settings.Instance.ModelWizPage_UseAlias;
            bool indexFrom1 = Settings.Instance.ModelWizPage_NativeIndexing;
            short faultHandling = Settings.Instance.ModelWizPage_FaultHandling;

            // Subscribing here lets every check-state change in the tree rebuild the per-grid
            // attribute tabs and the page title.
            treeView.DomNodeChanged += tree_DomNodeChanged;

            gridSettings = new GridExportControl(indexFrom1, useAlias, faultHandling);
            AddSettingTab(gridSettings, null);
        }

        /// <summary>
        /// Finds the attribute tab belonging to a grid by scanning every tab page whose first
        /// control is exactly an AttribExportControl (GetType equality, so subclasses are not
        /// matched). Returns null when no tab exists, which callers use to decide whether to create
        /// one or skip the grid.
        /// </summary>
        private AttribExportControl GetAttribTabForGrid(Grid grid)
        {
            foreach (TabPage tabPage in optionsTab.TabPages)
            {
                if (tabPage.Controls.Count > 0 && tabPage.Controls[0].GetType() == typeof(AttribExportControl))
                {
                    AttribExportControl attribControl = (AttribExportControl)tabPage.Controls[0];
                    if (attribControl.Grid == grid)
                        return attribControl;
                }
            }
            return null;
        }

        /// <summary>
        /// No validation is done for this page; it always reports that export may proceed.
        /// </summary>
        public override bool CheckExport()
        {
            return true;
        }

        public override void Export(Protocol.DataReader reader, Protocol.DataWriter writer, ServerProgress progress, ExportData data)
        {
            // Counts how many object categories are non-empty, from 0 to 5, so the progress level
            // gets one step per exporter that will actually run.
            int loops = 0;

            bool useAlias = gridSettings.UseAlias;
            bool indexFrom1 = gridSettings.NativeIndexing;
            short faultHandling = gridSettings.FaultHandling;

            // Includes grids that are only implied by a checked property, so properties can be
            // exported without their grid being checked.
            List<Grid> gridNodes = GetCheckedGridNodes();
            if (gridNodes.Count > 0) loops++;

            List<FractureNetwork> fractureNetworks = treeView.GetObjectsForTagType<FractureNetwork>(null, true);
            if (fractureNetworks.Count > 0) loops++;

            // Fault and horizon models are merged into one list because a single FrwkExporter
            // handles both kinds.
            List<ModelRepresentation> modelReps = new List<ModelRepresentation>();
            List<FaultModel> faultModels = treeView.GetObjectsForTagType<FaultModel>(null, true);
            modelReps.AddRange(faultModels);
            List<HorizonModel> horizonModels = treeView.GetObjectsForTagType<HorizonModel>(null, true);
            modelReps.AddRange(horizonModels);
            if (modelReps.Count > 0) loops++;

            // Structural-geology faults and horizons share a list typed as IIdentifiable because
            // SGModelExporter takes them together.
            List<IIdentifiable> sgModels = new List<IIdentifiable>();
            List<FinalFault> sgFaults = treeView.GetObjectsForTagType<FinalFault>(null, true);
            sgModels.AddRange(sgFaults);
            List<Horizon> sgHorizons = treeView.GetObjectsForTagType<Horizon>(null, true);
            sgModels.AddRange(sgHorizons);
            if (sgModels.Count > 0) loops++;

            List<InitialFault> initFaults = treeView.GetObjectsForTagType<InitialFault>(null, true);
            if (initFaults.Count > 0) loops++;

            try
            {
                // Each branch below increments by one, so the pushed level is filled exactly when
                // every non-empty category has been exported.
                progress.PushLevel(null, loops, true);

                if (gridNodes.Count > 0)
                {
                    // Names are generated through data.NameGen so that they are assigned with the
                    // same generator shared by the other exporters.
                    Dictionary<object, string> gridNames = treeView.GetObjectNames(data.NameGen, new Type[]
                    { typeof(Grid) });

                    // Attribute mappings are read from the per-grid tabs; grids absent from this
                    // table have no property attributes to export.
                    Dictionary<Grid, List<PropAttribs>> propAttribs = GetExportPropAttribs();

                    GridExporter exporter = new GridExporter(data, gridNodes, gridNames, propAttribs,
                                                   useAlias, indexFrom1, faultHandling);
                    exporter.Export(reader, writer, progress);
                    progress.Increment(1, true);
                }

                if (fractureNetworks.Count > 0)
                {
                    Dictionary<object, string> fracNames = treeView.GetObjectNames(data.NameGen, new Type[]
                    { typeof(FractureNetwork) });

                    // Fracture exports also need names for the model collections that contain the
                    // networks.
                    Dictionary<object, string> folderNames = treeView.GetObjectNames(data.NameGen, new Type[]
                    { typeof(Slb.Ocean.Petrel.DomainObject.ModelCollection) });

                    FracExporter exporter = new FracExporter(data, fractureNetworks, fracNames, folderNames);
                    exporter.Export(reader, writer, progress);
                    progress.Increment(1, true);
                }

                if (modelReps.Count > 0)
                {
                    Dictionary<object, string> hrznNames = treeView.GetObjectNames(data.NameGen, new Type[]
                    { typeof(HorizonModel) });
                    Dictionary<object, string> faultNames = treeView.GetObjectNames(data.NameGen, new Type[]
                    { typeof(FaultModel) });
                    Dictionary<object, string> frwkNames = treeView.GetObjectNames(data.NameGen, new Type[]
                    { typeof(StructuralFramework) });

                    FrwkExporter exporter = new FrwkExporter(data, modelReps, hrznNames, faultNames, frwkNames);
                    exporter.Export(reader, writer, progress);
                    progress.Increment(1);
                }

                if (sgModels.Count > 0)
                {
                    Dictionary<object, string> hrznNames = treeView.GetObjectNames(data.NameGen, new Type[]
                    { typeof(Horizon) });
                    Dictionary<object, string> faultNames = treeView.GetObjectNames(data.NameGen, new Type[]
                    { typeof(FinalFault) });
                    Dictionary<object, string> modelNames = treeView.GetObjectNames(data.NameGen, new Type[]
                    { typeof(StructuralModel) });

                    SGModelExporter exporter = new SGModelExporter(data, sgModels, hrznNames, faultNames, modelNames);
                    exporter.Export(reader, writer, progress);
                    progress.Increment(1);
                }


                if (initFaults.Count > 0)
                {
                    Dictionary<object, string> faultNames = treeView.GetObjectNames(data.NameGen, new Type[]
                    { typeof(InitialFault) });
                    Dictionary<object, string> fwNames = treeView.GetObjectNames(data.NameGen, new Type[]
                    { typeof(FaultFramework) });

                    SGFaultExporter exporter = new SGFaultExporter(data, initFaults, faultNames, fwNames);
                    exporter.Export(reader, writer, progress);
                    progress.Increment(1);
                }

                // Reached only when every exporter succeeded; on failure the catch closes the
                // level with the exception instead.
                progress.PopLevel(true);
            }
            catch (Exception exc)
            {
                progress.PopLevel(exc);
                // A bare throw keeps the original stack trace while the progress level has already
                // been closed.
                throw;
            }
        }

        /// <summary>
        /// Builds a grid-to-attributes table from the attribute tabs. A grid is left out when it
        /// has no tab or when its tab returns no mapped properties, so an empty table means no
        /// property data is exported.
        /// </summary>
        private Dictionary<Grid, List<PropAttribs>> GetExportPropAttribs()
        {
            Dictionary<Grid, List<PropAttribs>> propTable = new Dictionary<Grid, List<PropAttribs>>();

            List<Grid> grids = GetCheckedGridNodes();
            foreach (Grid grid in grids)
            {
                AttribExportControl attribControl = GetAttribTabForGrid(grid);
                if (attribControl != null)
                {
                    List<PropAttribs> propsAndAttribs = attribControl.GetPropAttribsWithMappings();
                    if (propsAndAttribs.Count > 0)
                        propTable.Add(grid, propsAndAttribs);
                }
            }
            return propTable;
        }

        /// <summary>
        /// Counts checked nodes of every exportable kind for the page title. Grids come from
        /// GetCheckedGridNodes, so a grid reached only through a checked property still counts
        /// once.
        /// </summary>
        public override int GetExportCount()
        {
            int count = 0;

            List<TreeNode> checkedNodes = treeView.GetNodesForTagTypes(null, true, new Type[]
            { typeof(FractureNetwork), typeof(HorizonModel), typeof(FaultModel) });
            count += checkedNodes.Count;

            checkedNodes = treeView.GetNodesForTagTypes(null, true, new Type[]
            { typeof(FinalFault), typeof(Horizon), typeof(InitialFault) });
            count += checkedNodes.Count;

            List<Grid> checkedGridNodes = GetCheckedGridNodes();
            count += checkedGridNodes.Count;

            return count;
        }

        /// <summary>
        /// Searches the checked objects in a fixed order for a point that GetValidDataPoint
        /// accepts: fracture networks, then fault and horizon models, then grids, then
        /// structural-geology horizons, then faults. The first accepted point wins. Point2.Null is
        /// returned when no source yields one.
        /// </summary>
        public override Point2 GetDataPoint()
        {
            Point2 validPoint = Point2.Null;

            // The filter skips networks with no patches, which is what makes indexing fpatches[0]
            // below safe from an empty list.
            List<FractureNetwork> fnets = treeView.GetObjectsForTagType<FractureNetwork>(null, true,
                                                            (fnet) => { return (fnet.FracturePatchCount > 0); });
            foreach (FractureNetwork fnet in fnets)
            {
                List<FracturePatch> fpatches = new List<FracturePatch>(fnet.FracturePatches);

                // Use first patch
                validPoint = GetValidDataPoint(fpatches[0].Center);
                if (validPoint != Point2.Null)
                {
                    Diag.Msg(1, "Got valid point {0},{1} from Fracture Network {2}\n",
                             validPoint.X, validPoint.Y, fnet.Name);
                    break;
                }
            }

            if (validPoint == Point2.Null)
            {
                // Each representation may hold several meshes; empty meshes are skipped, and both
                // loops stop at the first accepted point.
                List<ModelRepresentation> reps = treeView.GetObjectsForTagType<ModelRepresentation>(null, true);
                foreach (ModelRepresentation rep in reps)
                {
                    foreach (IndexedTriangleMesh itm in rep.IndexedTriangleMeshes)
                    {
                        if (itm.VertexCount > 0)
                        {
                            // Use first vertex point
                            validPoint = GetValidDataPoint(itm.Vertices);
                            if (validPoint != Point2.Null)
                            {
                                Diag.Msg(1, "Got valid point {0},{1} from {2} {3}\n", validPoint.X, validPoint.Y,
                                    rep.GetType() == typeof(HorizonModel) ? "HorizonModel" : "FaultModel", rep.Name);
                                break;
                            }
                        }
                    }
                    // Needed to leave the outer loop too, since the inner break only ends the mesh
                    // loop.
                    if (validPoint != Point2.Null)
                        break;
                }
            }

            if (validPoint == Point2.Null)
            {
                // Grids with zero cells along any of I, J or K are filtered out before their
                // bounding-box centre is tried.
                List<Grid> grids = treeView.GetObjectsForTagType<Grid>(null, true,
                    (grid) => { return (grid.NumCellsIJK.I > 0 && grid.NumCellsIJK.J > 0 && grid.NumCellsIJK.K > 0); });

                foreach (Grid grid in grids)
                {
                    validPoint = GetValidDataPoint(grid.BoundingBox.Center);
                    if (validPoint != Point2.Null)
                    {
                        Diag.Msg(1, "Got valid point {0},{1} from Grid {2}\n", validPoint.X, validPoint.Y, grid.Name);
                        break;
                    }
                }
            }

            if (validPoint == Point2.Null)
            {
                // The vertex-count filter skips empty meshes before GetValidDataPoint is given
                // their vertices.
                List<Horizon> horizons = treeView.GetObjectsForTagType<Horizon>(null, true,
                    (hrzn) => { return (hrzn.IndexedTriangleMesh.VertexCount > 0); });

                foreach (Horizon horizon in horizons)
                {
                    // Use first vertex point
                    validPoint = GetValidDataPoint(horizon.IndexedTriangleMesh.Vertices);
                    if (validPoint != Point2.Null)
                    {
                        Diag.Msg(1, "Got valid point {0},{1} from SG horizon {2}\n", validPoint.X, validPoint.Y,
                                 horizon.Name);
                        break;
                    }
                }
            }

            if (validPoint == Point2.Null)
            {
                List<FinalFault> faults = treeView.GetObjectsForTagType<FinalFault>(null, true,
                    (fault) => { return (fault.IndexedTriangleMesh.VertexCount > 0); });

                foreach (FinalFault fault in faults)
                {
                    // Use first vertex point
                    validPoint = GetValidDataPoint(fault.IndexedTriangleMesh.Vertices);
                    if (validPoint != Point2.Null)
                    {
                        Diag.Msg(1, "Got valid point {0},{1} from SG horizon {2}\n", validPoint.X, validPoint.Y,
                                 fault.Name);
                        break;
                    }
                }
            }

            return validPoint;
        }

        /// <summary>
        /// Returns checked grids plus the parent grid of each checked property, without duplicates.
        /// Example: grid A checked, and properties on A and on unchecked grid B checked, gives [A,
        /// B]; A is not added a second time because the Contains test finds it.
        /// </summary>
        private List<Grid> GetCheckedGridNodes()
        {
            List<Grid> checkedGridNodes = treeView.GetObjectsForTagType<Grid>(null, true);
            List<Property> checkedProps = treeView.GetObjectsForTagType<Property>(null, true);
            foreach (Property propNode in checkedProps)
            {
                if (!checkedGridNodes.Contains(propNode.Grid))
                    checkedGridNodes.Add(propNode.Grid);
            }
            return checkedGridNodes;
        }

        /// <summary>
        /// Runs on every tree check change. It refreshes the grid list of the options control and
        /// makes sure each grid with checked properties has an attribute tab showing exactly those
        /// properties. It removes the tabs of grids that no longer have any, then updates the title
        /// count.
        /// </summary>
        private void tree_DomNodeChanged(object sender, DomNodeChangedEvent e)
        {
            int count = GetExportCount();

            // set export objects for grid settings controls (which don't see any objects if Properties are checked
            // but their parent grid isn't)
            List<Grid> checkedGridNodes = GetCheckedGridNodes();
            gridSettings.Grids = checkedGridNodes;

            // Hide property attribute tabs if grid checkbox is unchecked and any properties are hidden, show any
            // grid tabs that are missing
            List<Grid> visiblePropGrids = new List<Grid>();
            foreach (Grid grid in checkedGridNodes)
            {
                TreeNode gridNode = treeView.GetNodeForObject(null, grid);
                // Only properties checked under this grid's own node are gathered, so each tab
                // shows its grid's properties alone.
                List<Property> checkedProps = treeView.GetObjectsForTagType<Property>(gridNode, true);
                if (checkedProps.Count > 0)
                {
                    AttribExportControl attribControl = GetAttribTabForGrid(grid);
                    if (attribControl == null)
                    {
                        attribControl = new AttribExportControl(grid);
                        AddSettingTab(attribControl, null);
                    }
                    attribControl.SetProperties(checkedProps);
                    visiblePropGrids.Add(grid);
                }
            }

            // Tabs to drop are collected first and removed afterwards, because removing pages
            // while enumerating optionsTab.TabPages would change the collection being iterated.
            List<AttribExportControl> hiddenAttribControls = new List<AttribExportControl>();
            foreach (TabPage tabPage in optionsTab.TabPages)
            {
                if (tabPage.Controls.Count > 0 && tabPage.Controls[0].GetType() == typeof(AttribExportControl))
                {
                    AttribExportControl attribControl = (AttribExportControl)tabPage.Controls[0];
                    if (!visiblePropGrids.Contains(attribControl.Grid))
                        hiddenAttribControls.Add(attribControl);
                }
            }

            foreach (AttribExportControl attribControl in hiddenAttribControls)
            {
                RemoveSettingTab(attribControl);
                // Removed tabs are disposed because the next change creates a fresh control for a
                // grid instead of reusing this one.
                attribControl.Dispose();
            }
            // The parent shows the page caption; for example three checked objects give "Models
            // [3]" and none gives "Models".
            if (this.Parent != null)
                this.Parent.Text = (count > 0) ? "Models [" + count + "]" : "Models";
        }

        /// <summary>
        /// Sets the caption as soon as the page gets a parent, since tree_DomNodeChanged may have
        /// run while Parent was still null.
        /// </summary>
        private void InterpWizPage_ParentChanged(object sender, EventArgs e)
        {
            int count = GetExportCount();
            if (this.Parent != null)
                this.Parent.Text = (count > 0) ? "Models [" + count + "]" : "Models";
        }

        /// <summary>
        /// Persists the current grid options so the next constructor call restores them, then lets
        /// the base class save its own settings.
        /// </summary>
        public override void SaveSettings()
        {
            Settings.Instance.ModelWizPage_UseAlias = gridSettings.UseAlias;
            Settings.Instance.ModelWizPage_NativeIndexing = gridSettings.NativeIndexing;
            Settings.Instance.ModelWizPage_FaultHandling = gridSettings.FaultHandling;
            base.SaveSettings();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WellWizPage));
            this.SuspendLayout();
            //
            // CubeWizPage
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "CubeWizPage";
            this.ParentChanged += new System.EventHandler(this.InterpWizPage_ParentChanged);
            this.ResumeLayout(false);

        }
    }
}
