/*
 * Provides the interpretation page of the export wizard, which gathers fault interpretations,
 * fault patch sets and 2D/3D horizon interpretations checked in its tree and sends them to the
 * server. Whenever the tree selection changes, the page refreshes the time and depth attribute
 * lists on the interpretation settings tab and the property checklist on the horizon attribute
 * tab. It also updates the tab title with a count of checked nodes. At export time it reads those
 * two tabs and passes the choices to a fault exporter and then a horizon exporter, under a shared
 * progress level. It also supplies a sample map point taken from the first checked object that has
 * usable geometry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Slb.Ocean.Basics;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Plugins.Export.Exporter;
using TT.Plugins.Export.Tree;
using TT.Plugins.Export.Util;
using TT.Protocol;
using TT.Util;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Basics;
using Slb.Ocean.Data.Hosting;

namespace TT.Plugins.Export.Wizard
{
    /// <summary>
    /// Uses an InterpTreeView for its tree and adds two setting tabs: interpretation options first,
    /// then horizon attributes.
    /// </summary>
    public class InterpWizPage : DomainWizPage
    {
        /// <summary>
        /// Holds the ABFG assignment, clear-existing flag and time/depth attribute choices that are
        /// read in Export and SaveSettings.
        /// </summary>
        private TT.Plugins.Export.Controls.InterpExportControl interpSettings;
        /// <summary>
        /// Holds the checklist of horizon property names, keyed by name, that is rebuilt on every
        /// tree change.
        /// </summary>
        private TT.Plugins.Export.Controls.HattExportControl hattSettings;

        /// <summary>
        /// Designer container; Dispose releases it only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public InterpWizPage()
            : base(typeof(InterpTreeView))
        {
            InitializeComponent();

            SuspendLayout();
            // Restores the last saved AssignAbfg and ClearExisting values so the interpretation
            // tab opens with the user's previous choices.
            short assignAbfg = Settings.Instance.InterpWizPage_AssignAbfg;
            bool clearExisting = Settings.Instance.InterpWizPage_ClearExisting;

            // Subscribes before the setting controls are created, so the handler must not run
            // until the constructor has finished.
            treeView.DomNodeChanged += new DomTreeView.DomNodeChangedHandler(tree_DomNodeChanged);

            interpSettings = new TT.Plugins.Export.Controls.InterpExportControl(assignAbfg, clearExisting);
            AddSettingTab(interpSettings);

            hattSettings = new TT.Plugins.Export.Controls.HattExportControl();
            AddSettingTab(hattSettings);
            ResumeLayout();
            PerformLayout();
        }

        #region DomainWizPage Members

        /// <summary>
        /// Always reports the page as ready; any checked interpretation is accepted.
        /// </summary>
        public override bool CheckExport()
        {
            return true;
        }

        public override void Export(DataReader reader, DataWriter writer, ServerProgress progress, ExportData data)
        {
            // Settings are read before the try block, so a failure here does not reach the
            // PopLevel call in the catch.
            short assignAbfg = interpSettings.AssignAbfg;
            bool clearExisting = interpSettings.ClearExisting;
            string timeAttribute = interpSettings.SelectedTimeAttribute;
            string depthAttribute = interpSettings.SelectedDepthAttribute;

            try
            {
                List<FaultInterpretation> faultInterps = treeView.GetObjectsForTagType<FaultInterpretation>(null, true);
                List<FaultPatchSet> faultpatchsets = treeView.GetObjectsForTagType<FaultPatchSet>(null, true);
                // 2D and 3D horizons are merged into one list because a single HorizExporter
                // handles both kinds.
                List<IDomainObject> interps = new List<IDomainObject>();
                List<HorizonInterpretation2D> interps2d = treeView.GetObjectsForTagType<HorizonInterpretation2D>(null, true);
                interps.AddRange(interps2d);
                List<HorizonInterpretation3D> interps3d = treeView.GetObjectsForTagType<HorizonInterpretation3D>(null, true);
                interps.AddRange(interps3d);

                // Collection names are computed once and handed to both exporters, so faults and
                // horizons refer to their parent collections by the same generated names.
                Dictionary<Object, string> interpCollNames = treeView.GetObjectNames(data.NameGen, typeof(InterpretationCollection));

                // One progress step per non-empty group. For example, checked faults and no
                // horizons give steps = 1, and both kinds checked give 2.
                int steps = 0;
                if (faultInterps.Count + faultpatchsets.Count > 0) steps++;
                if (interps.Count > 0) steps++;
                progress.PushLevel(null, steps, true);

                if (faultInterps.Count > 0 || faultpatchsets.Count > 0)
                {
                    // Fault interpretations and patch sets share one name map, so names generated
                    // by data.NameGen stay unique across both types.
                    Dictionary<Object, string> faultNames = treeView.GetObjectNames(data.NameGen, typeof(FaultInterpretation), typeof(FaultPatchSet));
                    FaultExporter fExp = new FaultExporter(data, faultInterps, faultpatchsets, faultNames, interpCollNames, assignAbfg, clearExisting, timeAttribute, depthAttribute);
                    fExp.Export(reader, writer, progress);
                    progress.Increment(1, true);
                }

                if (interps.Count > 0)
                {
                    // Only horizon properties ticked on the attribute tab are exported with the
                    // horizons.
                    List<string> activePropNames = hattSettings.CheckedNames;
                    Dictionary<Object, string> interpNames = treeView.GetObjectNames(data.NameGen, typeof(HorizonInterpretation));

                    HorizExporter hExp = new HorizExporter(data, interps, interpNames, interpCollNames, timeAttribute, depthAttribute, activePropNames);
                    hExp.Export(reader, writer, progress);
                    progress.Increment(1, true);
                }
                // Closes the level pushed above on success; the catch closes it with the exception
                // and rethrows, so the caller still sees the failure.
                progress.PopLevel(true);
            }
            catch (Exception ex)
            {
                progress.PopLevel(ex);
                throw;
            }
        }

        /// <summary>
        /// Counts checked nodes of all four exportable types, including fault patch sets.
        /// </summary>
        public override int GetExportCount()
        {
            List<TreeNode> nodes = treeView.GetNodesForTagTypes(null, true, typeof(FaultInterpretation), typeof(HorizonInterpretation2D), typeof(HorizonInterpretation3D), typeof(FaultPatchSet));
            return nodes.Count;
        }

        /// <summary>
        /// Searches fault interpretations, then 2D horizons, then 3D horizons, then fault patch
        /// sets, and stops at the first usable point. It returns Point2.Null if nothing qualifies.
        /// GetValidDataPoint signals "no point" with Point2.Null, which is why each loop tests for
        /// it.
        /// </summary>
        public override Point2 GetDataPoint()
        {
            Point2 point = Point2.Null;
            #region Fault Interps
            List<FaultInterpretation> faults = treeView.GetObjectsForTagType<FaultInterpretation>(null, true);
            foreach (FaultInterpretation fault in faults)
            {
                if (fault.PolylineCount > 0)
                {                    
                    foreach (Polyline3 polyline in fault.Polylines)
                    {
                        point = GetValidDataPoint(polyline);
                        if (point != Point2.Null)
                        {
                            Diag.Msg(1, "Got valid point {0},{1} from FaultInterpretation {2}\n", point.X, point.Y, fault.Name);
                            break;
                        }
                    }
                }
                // The inner break only leaves the polyline loop, so this check is needed to stop
                // the outer loop over faults as well.
                if (point != Point2.Null)
                    break;
            }
            #endregion

            #region Hor Interp 2d
            if (point == Point2.Null)
            {
                List<HorizonInterpretation2D> horizons2d = treeView.GetObjectsForTagType<HorizonInterpretation2D>(null, true);
                foreach (HorizonInterpretation2D whole_horizon2d in horizons2d)
                {
                    if (whole_horizon2d.SampleCount > 0)
                    {
                        {
                            // The line geometries are copied into a list before iterating, and
                            // lines with zero samples are skipped.
                            List<LineGeometry> LGs = new List<LineGeometry>(whole_horizon2d.LineGeometries);
                            foreach (LineGeometry LG in LGs)
                            {
                                int NSample = whole_horizon2d.GetSampleCount(LG);
                                if (NSample > 0)
                                {
                                    point = GetValidDataPoint(whole_horizon2d.GetSamplesAsPointSet(LG));
                                    if (point != Point2.Null)
                                    {
                                        Diag.Msg(1, "Got valid point {0},{1} from HorizonInterpretation2D {2}\n", point.X, point.Y, whole_horizon2d.Name);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (point != Point2.Null)
                        break;
                }
            }
            #endregion

            #region Hor Interp 3d
            if (point == Point2.Null)
            {
                List<HorizonInterpretation3D> horizons3d = treeView.GetObjectsForTagType<HorizonInterpretation3D>(null, true);
                foreach (HorizonInterpretation3D whole_horizon in horizons3d)
                {
                    if (whole_horizon.SampleCount > 0)
                    {
                        // For a 3D horizon only the position at grid index (0,0) is tried. If that
                        // point is not valid, the search moves on to the next horizon.
                        point = GetValidDataPoint(whole_horizon.PositionAtIndex(new IndexDouble2(0, 0)));                     
                        if (point != Point2.Null)
                        {
                            Diag.Msg(1, "Got valid point {0},{1} from HorizonInterpretation3D {2}\n", point.X, point.Y, whole_horizon.Name);
                            break;
                        }
                        
                    }
                }
            }
            #endregion

            #region Fault Patch Sets
            if (point == Point2.Null)
            {
                List<FaultPatchSet> patchsets = treeView.GetObjectsForTagType<FaultPatchSet>(null, true);
                foreach (FaultPatchSet patchset in patchsets)
                {
                    if (patchset.FaultPatchCount > 0)
                    {
                        foreach (FaultPatch patch in patchset.FaultPatches)
                        {
                            // Patches with empty triangle meshes are skipped before vertices are
                            // examined.
                            if (patch.IndexedTriangleMesh.VertexCount > 0)
                            {
                                point = GetValidDataPoint(patch.IndexedTriangleMesh.Vertices);
                                if (point != Point2.Null)
                                {
                                    Diag.Msg(1, "Got valid point {0},{1} from FaultPatch {2}\n", point.X, point.Y, patchset.Name);
                                    break;
                                }
                            }
                        }
                    }
                    if (point != Point2.Null)
                        break;
                }
            }
            #endregion
            return point;
        }

        /// <summary>
        /// Persists only the ABFG assignment and clear-existing flag; attribute selections and the
        /// horizon property checklist are not saved here.
        /// </summary>
        public override void SaveSettings()
        {
            Settings.Instance.InterpWizPage_AssignAbfg = interpSettings.AssignAbfg;
            Settings.Instance.InterpWizPage_ClearExisting = interpSettings.ClearExisting;
            base.SaveSettings();
        }

        #endregion

        /// <summary>
        /// Rebuilds both setting tabs from the currently checked objects. Time and depth lists draw
        /// on non-geometry properties of faults and horizons, classified by their elevation time or
        /// depth template. The attribute checklist draws on every horizon property name, geometry
        /// properties included. Duplicate names are added once.
        /// </summary>
        private void tree_DomNodeChanged(object sender, DomNodeChangedEvent e)
        {
            int count = GetExportCount();

            List<string> timeNames = new List<string>();
            List<string> depthNames = new List<string>();
            List<string> allNames = new List<string>();

            List<FaultInterpretation> faultInterps = treeView.GetObjectsForTagType<FaultInterpretation>(null, true);
            foreach (FaultInterpretation faultInterp in faultInterps)
            {
                foreach (FaultProperty prop in faultInterp.FaultProperties)
                {
                    // Geometry properties describe the object's own surface and are not offered as
                    // separate time or depth attributes.
                    if (prop.IsGeometryProperty) continue;

                    // A property that matches the depth template is never also tested against the
                    // time template.
                    if (prop.Template.Equals(Slb.Ocean.Petrel.DomainObject.Domain.ELEVATION_DEPTH.Template) && !depthNames.Contains(prop.Name))
                        depthNames.Add(prop.Name);
                    else if (prop.Template.Equals(Slb.Ocean.Petrel.DomainObject.Domain.ELEVATION_TIME.Template) && !timeNames.Contains(prop.Name))
                        timeNames.Add(prop.Name);
                }
            }

            List<HorizonInterpretation2D> interps2d = treeView.GetObjectsForTagType<HorizonInterpretation2D>(null, true);
            foreach (HorizonInterpretation2D interpretation in interps2d)
            {
                foreach (HorizonProperty2D prop in interpretation.HorizonProperty2Ds)
                {
                    if (!prop.IsGeometryProperty)
                    {
                        if (prop.Template.Equals(Slb.Ocean.Petrel.DomainObject.Domain.ELEVATION_DEPTH.Template) && !depthNames.Contains(prop.Name))
                            depthNames.Add(prop.Name);
                        else if (prop.Template.Equals(Slb.Ocean.Petrel.DomainObject.Domain.ELEVATION_TIME.Template) && !timeNames.Contains(prop.Name))
                            timeNames.Add(prop.Name);
                    }

                    // Fault properties are not added to allNames, so only horizon properties
                    // appear on the attribute tab.
                    if (!allNames.Contains(prop.Name))
                        allNames.Add(prop.Name);
                }
            }

            List<HorizonInterpretation3D> interps3d = treeView.GetObjectsForTagType<HorizonInterpretation3D>(null, true);
            foreach (HorizonInterpretation3D interpretation in interps3d)
            {
                foreach (HorizonProperty3D prop in interpretation.HorizonProperty3Ds)
                {
                    if (!prop.IsGeometryProperty)
                    {
                        if (prop.Template.Equals(Slb.Ocean.Petrel.DomainObject.Domain.ELEVATION_DEPTH.Template) && !depthNames.Contains(prop.Name))
                            depthNames.Add(prop.Name);
                        else if (prop.Template.Equals(Slb.Ocean.Petrel.DomainObject.Domain.ELEVATION_TIME.Template) && !timeNames.Contains(prop.Name))
                            timeNames.Add(prop.Name);
                    }

                    if (!allNames.Contains(prop.Name))
                        allNames.Add(prop.Name);
                }
            }

            interpSettings.TimeAttributes = timeNames;
            interpSettings.DepthAttributes = depthNames;

            // Merges the new names into the existing checklist. Names already present keep their
            // checked state, new names start unchecked, and names no longer present are removed.
            Dictionary<string, bool> names = hattSettings.Names;

            foreach (string name in allNames)
            {
                if (!names.ContainsKey(name))
                    names[name] = false;
            }

            // Stale keys are gathered first and removed in a second loop, because removing entries
            // from a Dictionary while enumerating its Keys throws InvalidOperationException.
            List<string> rem = new List<string>();
            foreach (string name in names.Keys)
                if (!allNames.Contains(name))
                    rem.Add(name);

            foreach (string name in rem)
                names.Remove(name);

            hattSettings.Names = names;

            // The parent tab shows the count, for example "Interpretation [3]", or plain
            // "Interpretation" when nothing is checked.
            if (this.Parent != null)
                this.Parent.Text = (count > 0) ? "Interpretation [" + count + "]" : "Interpretation";
        }

        /// <summary>
        /// Sets the tab title as soon as the page is placed in a parent. This count includes fault
        /// interpretations and 2D and 3D horizons.
        /// </summary>
        private void InterpWizPage_ParentChanged(object sender, EventArgs e)
        {
            List<TreeNode> nodes = treeView.GetNodesForTagTypes(null, true, typeof(FaultInterpretation), typeof(HorizonInterpretation2D), typeof(HorizonInterpretation3D));
            if (this.Parent != null)
                this.Parent.Text = (nodes.Count > 0) ? "Interpretation [" + nodes.Count + "]" : "Interpretation";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Sets auto-scaling and wires ParentChanged to the title update above.
        /// </summary>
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

        #endregion
    }
}
