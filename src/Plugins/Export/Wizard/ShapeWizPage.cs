/*
 * Drives the shapes page of the export wizard through a single settings tab that is always
 * present. The tab holds the surface, point and line output types, the clear-existing flag and the
 * chosen time and depth attributes. Each selection change rebuilds the attribute names offered by
 * the tab from the selected surfaces and point sets, and it retitles the page. Export passes every
 * selected surface, triangle mesh, point set and polyline set, plus their names and the names of
 * their container collections, to one ShapeExporter. The output types and the clear flag persist
 * through Settings between runs.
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
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.UI.Controls;
using Slb.Ocean.Petrel.UI.Controls.Lithology;
using Slb.Ocean.Petrel.UI.Controls.Widgets;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.TreeSearch;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Units;
using Slb.Ocean.Petrel.UI.Visualization3D;
using Slb.Ocean.Petrel.StructuralModel;
using Slb.Ocean.Petrel.DomainObject.StructuralModeling;

using TT.Plugins.Export.Tree;
using TT.Plugins.Export.Controls;
using TT.Plugins.Export.Util;
using TT.Protocol;
using TT.Plugins.Export.Exporter;

using TT.Util;


namespace TT.Plugins.Export.Wizard
{
    public class ShapeWizPage : DomainWizPage
    {
        public ShapeWizPage()
            : base(typeof(ShapeTreeView))
        {
            InitializeComponent();

            this.SuspendLayout();

            // Restores the last run's output types and clear flag. SaveSettings writes the same
            // four keys back.
            short surfType = Settings.Instance.ShapeWizPage_SurfType;
            short ptType = Settings.Instance.ShapeWizPage_PointsType;
            short lineType = Settings.Instance.ShapeWizPage_LinesType;
            bool clearExisting = Settings.Instance.ShapeWizPage_ClearExisting;

            this.treeView.DomNodeChanged += new DomTreeView.DomNodeChangedHandler(tree_DomNodeChanged);
            this.shapeSettings = new ShapeExportControl(surfType, ptType, lineType, clearExisting);
            // The tab is added once and never removed, so it shows even when nothing is selected.
            this.AddSettingTab(shapeSettings, null);

            this.ResumeLayout();
            this.PerformLayout();
        }

        /// <summary>
        /// No precondition is checked for shapes, so the export is always allowed.
        /// </summary>
        public override bool CheckExport()
        {
            bool exportOk = true;

            return exportOk;
        }

        public override void Export(TT.Protocol.DataReader reader, TT.Protocol.DataWriter writer, ServerProgress progress, ExportData data)
        {
            // Every option is read from the tab at export time, so the current state of the tab is
            // what gets exported.
            string selectedTimeAttribute = shapeSettings.SelectedTimeAttribute;
            string selectedDepthAttribute = shapeSettings.SelectedDepthAttribute;
            short surfType = shapeSettings.SurfType;
            short ptType = shapeSettings.PointsType;
            short lineType = shapeSettings.LinesType;
            bool clearExisting = shapeSettings.ClearExisting;

            // Get ALL the Surfaces in the root collection - the exporter will compute
            // the relevant ones for the export.
            List<Surface> allSurfaces = this.treeView.GetObjectsForTagType<Surface>(null, true);
            List<TriangleMesh> allTriMeshes = this.treeView.GetObjectsForTagType<TriangleMesh>(null, true);
            // Get ALL the PointSet's in the root collection - the PointSetExporter will
            // compute the relevant ones for the export.
            List<PointSet> allPointSets = this.treeView.GetObjectsForTagType<PointSet>(null, true);
            // Get ALL the PolylineSet's in the root collection - the PolylinesetExporter
            // will compute the relevant ones for the export.
            List<PolylineSet> allPolylineSets = this.treeView.GetObjectsForTagType<PolylineSet>(null, true);

            // Get surface, points and lines names.
            Dictionary<object, string> surfNames = this.treeView.GetObjectNames(data.NameGen, new Type[] { typeof(Surface), typeof(PointSet), typeof(PolylineSet), typeof(TriangleMesh) });
            // Names for the collection types that can contain these shapes. They come from the
            // same name generator as the shape names and are passed to the exporter separately.
            Dictionary<object, string> surfCellNames = this.treeView.GetObjectNames(data.NameGen, new Type[] { typeof(Collection), typeof(SurveyCollection), typeof(SeismicCollection), typeof(InterpretationCollection) });

            ShapeExporter exporter = new ShapeExporter(data, allSurfaces, allTriMeshes, surfType, allPointSets, ptType, allPolylineSets, lineType, surfNames, surfCellNames, clearExisting, selectedTimeAttribute, selectedDepthAttribute);
            exporter.Export(reader, writer, progress);
        }

        /// <summary>
        /// Counts tree nodes tagged with any of the four shape types, so the title reflects
        /// selected shape objects rather than collections.
        /// </summary>
        public override int GetExportCount()
        {
            List<TreeNode> edges = this.treeView.GetNodesForTagTypes(null, true, new Type[] { typeof(Surface), typeof(TriangleMesh), typeof(PointSet), typeof(PolylineSet) });
            return edges.Count;
        }

        /// <summary>
        /// Tries surfaces first, then triangle meshes, point sets and polyline sets, and moves on
        /// to the next kind only while no point has been found. The first point GetValidDataPoint
        /// accepts is returned, and Point2.Null means none was accepted.
        /// </summary>
        public override Point2 GetDataPoint()
        {
            Point2 pt = Point2.Null;
            List<Surface> surfaces = treeView.GetObjectsForTagType<Surface>(null, true);
            foreach (Surface surf in surfaces)
            {
                pt = GetValidDataPoint(surf.Points);
                if (pt != Point2.Null)
                {
                    Diag.Msg(1, "Got valid point {0},{1} from Surface {2}\n", pt.X, pt.Y, surf.Name);
                    break;
                }
            }
            if (pt == Point2.Null)
            {
                List<TriangleMesh> triMeshes = treeView.GetObjectsForTagType<TriangleMesh>(null, true);
                foreach (TriangleMesh triMesh in triMeshes)
                {
                    pt = GetValidDataPoint(triMesh.Points);
                    if (pt != Point2.Null)
                    {
                        Diag.Msg(1, "Got valid point {0},{1} from TriangleMesh {2}\n", pt.X, pt.Y, triMesh.Name);
                        break;
                    }
                }
            }
            if (pt == Point2.Null)
            {
                // Now the Points
                List<PointSet> points = treeView.GetObjectsForTagType<PointSet>(null, true);
                foreach (PointSet pointSet in points)
                {
                    pt = GetValidDataPoint(pointSet.Points);
                    if (pt != Point2.Null)
                    {
                        Diag.Msg(1, "Got valid point {0},{1} from PointSet {2}\n", pt.X, pt.Y, pointSet.Name);
                        break;
                    }
                }
            }
            if (pt == Point2.Null)
            {
                // Now the Polylines
                List<PolylineSet> lines = treeView.GetObjectsForTagType<PolylineSet>(null, true);
                foreach (PolylineSet polyLine in lines)
                {
                    pt = GetValidDataPoint(polyLine.Points);
                    if (pt != Point2.Null)
                    {
                        Diag.Msg(1, "Got valid point {0},{1} from PolylineSet {2}\n", pt.X, pt.Y, polyLine.Name);
                        break;
                    }
                }
            }
            return pt;
        }

        /// <summary>
        /// Persists the four values the constructor read. The time and depth attribute choices are
        /// not written to Settings.
        /// </summary>
        public override void SaveSettings()
        {
            Settings.Instance.ShapeWizPage_SurfType = shapeSettings.SurfType;
            Settings.Instance.ShapeWizPage_PointsType = shapeSettings.PointsType;
            Settings.Instance.ShapeWizPage_LinesType = shapeSettings.LinesType;
            Settings.Instance.ShapeWizPage_ClearExisting = shapeSettings.ClearExisting;
            base.SaveSettings();
        }

        /// <summary>
        /// Rebuilds from scratch, on every selection change, the attribute lists offered in the
        /// tab. Only surfaces and point sets contribute, and polyline sets and triangle meshes add
        /// no names.
        /// </summary>
        private void tree_DomNodeChanged(object sender, DomNodeChangedEvent e)
        {
            List<string> timeSurfPropNames = new List<string>();
            List<string> depthSurfPropNames = new List<string>();

            List<Surface> surfaces = this.treeView.GetObjectsForTagType<Slb.Ocean.Petrel.DomainObject.Shapes.Surface>(null, true);
            foreach (Surface surface in surfaces)
            {
                foreach (SurfaceProperty prop in surface.Properties)
                {
                    // Geometry properties are skipped. A non-geometry property goes to the depth
                    // list if its template is elevation depth, otherwise to the time list if it is
                    // elevation time, and otherwise to neither list.
                    if (!prop.IsGeometryProperty)
                    {
                        // Names are deduplicated across objects, so a time property named "Twt" on
                        // two surfaces is listed once.
                        if (prop.Template.Equals(Domain.ELEVATION_DEPTH.Template) && !depthSurfPropNames.Contains(prop.Name))
                            depthSurfPropNames.Add(prop.Name);
                        else if (prop.Template.Equals(Domain.ELEVATION_TIME.Template) && !timeSurfPropNames.Contains(prop.Name))
                            timeSurfPropNames.Add(prop.Name);
                    }
                }
            }

            List<PointSet> points = this.treeView.GetObjectsForTagType<PointSet>(null, true);
            foreach (PointSet point in points)
            {
                foreach (PointProperty prop in point.Properties)
                {
                    if (!prop.IsGeometryProperty)
                    {
                        if (prop.Template.Equals(Domain.ELEVATION_DEPTH.Template) && !depthSurfPropNames.Contains(prop.Name))
                            depthSurfPropNames.Add(prop.Name);
                        else if (prop.Template.Equals(Domain.ELEVATION_TIME.Template) && !timeSurfPropNames.Contains(prop.Name))
                            timeSurfPropNames.Add(prop.Name);
                    }
                }
            }

            // Both lists are handed to the tab even when empty.
            this.shapeSettings.TimeAttributes = timeSurfPropNames;
            this.shapeSettings.DepthAttributes = depthSurfPropNames;

            // Titles the host "Shapes [n]" with n from GetExportCount, or plain "Shapes" when
            // nothing is selected.
            if (this.Parent != null)
                this.Parent.Text = GetExportCount() > 0 ? "Shapes [" + GetExportCount() +"]" : "Shapes";
        }

        /// <summary>
        /// Uses the same title logic, run when the page is placed into a container so the title is
        /// right before any tree change.
        /// </summary>
        private void StructWizPage_ParentChanged(object sender, System.EventArgs e)
        {
            if (this.Parent != null)
                this.Parent.Text = GetExportCount() > 0 ? "Shapes [" + GetExportCount() + "]" : "Shapes";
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
            // CubeWizPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "CubeWizPage";
            this.ParentChanged += new System.EventHandler(this.StructWizPage_ParentChanged);
            this.ResumeLayout(false);

        }

        #endregion

        #endregion

        /// <summary>
        /// Created once in the constructor and kept for the lifetime of the page. Export and
        /// SaveSettings both read their values from it.
        /// </summary>
        private ShapeExportControl shapeSettings;
    }
}
