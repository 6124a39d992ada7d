/*
 * Streams surfaces, triangle meshes, point sets and polyline sets under the shape category. The
 * three type flags choose whether each kind is first registered as a horizon or a fault, or, for
 * polylines, as fault segments or boundaries. Every shape goes through the private Send overload.
 * That overload wraps the base Send, emits the folder's list the first time a folder is met, and
 * then calls a lambda with the shape's name and list name. One listed list is shared by all four
 * loops, so a folder holding shapes of different kinds is listed once.
 */
using System;
using System.Collections.Generic;

using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Shapes;

using TT.Plugins.Export.Command;
using TT.Plugins.Export.Controls;
using TT.Plugins.Export.Util;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Exporter
{
    /// <summary>
    /// Sends the checked shapes under the "Shape" category, each after its folder's LIST: surfaces
    /// and triangle meshes as triangles (CTRI), point sets as points (CPTS), polyline sets as
    /// segments (CSEGS); registered first as a horizon (HRZN) or a fault (FPLN) when so chosen,
    /// and polylines as fault segments (FPLN, FSEGS) or as fault boundaries (ABFG, CSEGS).
    /// </summary>
    public class ShapeExporter : Exporter
    {
        private List<Surface> surfaces;
        private List<TriangleMesh> meshes;
        /// <summary>
        /// Compared against the SURF_HORIZON and SURF_FAULT choices. Any other value sends bare
        /// triangles. It applies to both surfaces and meshes.
        /// </summary>
        private short surfType;
        private List<PointSet> pointSets;
        /// <summary>
        /// Compared against POINTS_HORIZON and POINTS_FAULT. Any other value sends bare points.
        /// </summary>
        private short pointsType;
        private List<PolylineSet> polylineSets;
        /// <summary>
        /// LINES_FAULT sends fault segments only. LINES_BOUNDARY adds an ABFG before the segments.
        /// Any other value sends plain segments.
        /// </summary>
        private short linesType;
        private Dictionary<object, string> names;
        private Dictionary<object, string> folderNames;
        private bool clearExisting;
        private string timeAttribute;
        private string depthAttribute;

        public ShapeExporter(ExportData data, List<Surface> surfaces, List<TriangleMesh> meshes, short surfType, List<PointSet> pointSets, short pointsType,
            List<PolylineSet> polylineSets, short linesType, Dictionary<object, string> names, Dictionary<object, string> folderNames, bool clearExisting,
            string timeAttribute, string depthAttribute)
            : base(data)
        {
            this.surfaces = surfaces;
            this.meshes = meshes;
            this.surfType = surfType;
            this.pointSets = pointSets;
            this.pointsType = pointsType;
            this.polylineSets = polylineSets;
            this.linesType = linesType;
            this.names = names;
            this.folderNames = folderNames;
            this.clearExisting = clearExisting;
            this.timeAttribute = timeAttribute;
            this.depthAttribute = depthAttribute;
        }

        /// <summary>A shape whose command fails is logged and the next goes on, unless errors abort.</summary>
        public override void Export(DataReader reader, DataWriter writer, ServerProgress progress)
        {
            try
            {
                // One progress step per shape across all four lists. For example, 2 surfaces, 1
                // mesh, 0 point sets and 3 polyline sets give 6.
                progress.PushLevel(null, surfaces.Count + meshes.Count + pointSets.Count + polylineSets.Count, true);
                new CatCommand("Shape").Invoke(reader, writer, progress);
                // This list is shared by every kind of shape, so a folder already listed for a
                // surface is not listed again for a point set in it.
                List<Collection> listed = new List<Collection>();
                foreach (Surface surface in surfaces)
                    Send(progress, surface, surface.Collection, listed, reader, writer, (name, listName) =>
                    {
                        if (surfType == ShapeExportControl.SURF_HORIZON)
                            new HrznCommand(surface, name, listName).Invoke(reader, writer, progress);
                        else if (surfType == ShapeExportControl.SURF_FAULT)
                            new FplnCommand(surface, name, listName).Invoke(reader, writer, progress);
                        // Triangles are always sent, after the optional HRZN or FPLN so that they
                        // follow the registration under the same name.
                        new CTriCommand(surface, name, data.DCModel, data.DataFormat, timeAttribute, depthAttribute).Invoke(reader, writer, progress);
                    });
                foreach (TriangleMesh mesh in meshes)
                    Send(progress, mesh, mesh.ParentCollection, listed, reader, writer, (name, listName) =>
                    {
                        if (surfType == ShapeExportControl.SURF_HORIZON)
                            new HrznCommand(mesh, name, listName).Invoke(reader, writer, progress);
                        else if (surfType == ShapeExportControl.SURF_FAULT)
                            new FplnCommand(mesh, name, listName).Invoke(reader, writer, progress);
                        // Meshes send CTRI without the time and depth attributes that surfaces
                        // pass.
                        new CTriCommand(mesh, name, data.DCModel, data.DataFormat).Invoke(reader, writer, progress);
                    });
                foreach (PointSet points in pointSets)
                    Send(progress, points, points.ParentCollection, listed, reader, writer, (name, listName) =>
                    {
                        if (pointsType == ShapeExportControl.POINTS_HORIZON)
                            new HrznCommand(points, name, listName).Invoke(reader, writer, progress);
                        else if (pointsType == ShapeExportControl.POINTS_FAULT)
                            new FplnCommand(points, name, listName).Invoke(reader, writer, progress);
                        // Points are always sent, with the time and depth attributes, after any
                        // registration.
                        new CPtsCommand(points, name, data.DCModel, data.DataFormat, timeAttribute, depthAttribute).Invoke(reader, writer, progress);
                    });
                foreach (PolylineSet lines in polylineSets)
                    Send(progress, lines, lines.ParentCollection, listed, reader, writer, (name, listName) =>
                    {
                        if (linesType == ShapeExportControl.LINES_FAULT)
                        {
                            new FplnCommand(lines, name, listName).Invoke(reader, writer, progress);
                            new FsegsCommand(lines, name, data.DCModel, clearExisting, data.DataFormat).Invoke(reader, writer, progress);
                            // Fault polylines stop here, so they never get the CSEGS below.
                            return;
                        }
                        if (linesType == ShapeExportControl.LINES_BOUNDARY)
                            new AbfgCommand(lines, name).Invoke(reader, writer, progress);
                        // Reached for boundary and for plain polylines alike. Only boundaries get
                        // the ABFG before it.
                        new CSegsCommand(lines, data.DCModel, data.DataFormat).Invoke(reader, writer, progress);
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
        /// Sends the shape's folder once (unless it is a folder of unlisted shapes), then the
        /// shape's commands with its name and its folder's; and counts the shape.
        /// </summary>
        private void Send(ServerProgress progress, object shape, Collection folder, List<Collection> listed, DataReader reader, DataWriter writer, Action<string, string> commands)
        {
            // Everything, including the folder LIST, runs inside the base Send, so a failing LIST
            // counts as a failure of this shape.
            Send(progress, delegate
            {
                // The list name stays empty for shapes with no folder or in an all-list folder,
                // and no LIST is sent for them.
                string listName = "";
                if (folder != null && !DomUtils.IsCollectionAllList(folder))
                {
                    listName = GetObjectName(folderNames, folder);
                    // The folder is recorded only after its LIST succeeds, so a failed LIST is
                    // tried again with the next shape in that folder.
                    if (!listed.Contains(folder))
                    {
                        new ListCommand(folder, listName, CDAType.LIST).Invoke(reader, writer, progress);
                        listed.Add(folder);
                    }
                }
                // The shape's name is resolved through the names map and passed with the list name
                // to the kind-specific lambda.
                commands(GetObjectName(names, shape), listName);
            });
        }
    }
}
