using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Slb.Ocean.Geometry;

using TT.Plugins.Export.Tree;
using TT.Plugins.Export.Util;

namespace TT.Plugins.Export.Wizard
{
    /// <summary>
    /// A wizard page for one kind of data: the tree of the project's objects of that kind, whose
    /// checked objects the page exports, beside the page's settings tabs.
    /// </summary>
    public abstract class DomainWizPage : ExportWizPage, IWizPageServices
    {
        protected DomTreeView treeView;

        protected DomainWizPage(Type treeViewType)
        {
            this.SuspendLayout();
            this.treeView = (DomTreeView)Activator.CreateInstance(treeViewType);
            this.treeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.treeView.Location = new System.Drawing.Point(10, 10);
            this.treeView.Name = "treeView";
            this.treeView.Size = new System.Drawing.Size(290, 400);
            this.Controls.Add(this.treeView);
            this.ResumeLayout(false);

            this.treeView.PopulateTree();
            WizPageServices.Instance.RegisterServices(GetType(), this);
        }

        /// <summary>False stops the export before anything is written.</summary>
        public abstract bool CheckExport();

        public abstract void Export(TT.Protocol.DataReader reader, TT.Protocol.DataWriter writer, ServerProgress progress, ExportData data);

        /// <summary>How many checked objects the page exports; the page's caption shows it.</summary>
        public abstract int GetExportCount();

        /// <summary>A position in the checked data, or Point2.Null; the wizard sends it with OFFSET.</summary>
        public abstract Point2 GetDataPoint();

        public List<T> GetCheckedObjects<T>(DomTreeView.ValidObjDelegate<T> valid)
        {
            return treeView.GetObjectsForTagType<T>(null, true, valid);
        }

        /// <summary>The point, or Point2.Null when a coordinate is undefined.</summary>
        protected Point2 GetValidDataPoint(Point2 point)
        {
            return (double.IsNaN(point.X) || double.IsNaN(point.Y)) ? Point2.Null : point;
        }

        protected Point2 GetValidDataPoint(Point3 point)
        {
            return GetValidDataPoint(new Point2(point.X, point.Y));
        }

        /// <summary>The first of the points that is defined, or Point2.Null.</summary>
        protected Point2 GetValidDataPoint(IEnumerable<Point3> points)
        {
            foreach (Point3 point in points)
                if (GetValidDataPoint(point) != Point2.Null)
                    return GetValidDataPoint(point);
            return Point2.Null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                WizPageServices.Instance.DeregisterServices(GetType());
                this.treeView.UnPopulateTree();
            }
            base.Dispose(disposing);
        }
    }
}
