/*
 * Sends one HRZN header that describes a horizon-like object to Tetra Tools. Each constructor
 * takes a horizon, horizon model, horizon interpretation, surface, triangle mesh or point set and
 * stores the same five values: the object's GUID from DroidMapper, its display colour, the name
 * and list name to use in TT, and the GUID of its parent container. Invoke then writes the
 * sentinel, the request tag and a fixed run of header fields in an order the receiver must expect,
 * flushes, and reads one acknowledgement when a reader is supplied. No point or grid data is
 * written by this command.
 */
using System;
using System.Drawing;

using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Internal;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Petrel.DomainObject.StructuralGeology;
using Slb.Ocean.Petrel.DomainObject.FrameworkModeling;
using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Util;
using TT.Protocol;

namespace TT.Plugins.Export.Command
{
    /// <summary>
    /// Class for populating and sending a HRZN export command to Tetra Tools
    /// </summary>
    public class HrznCommand : ExportCommand
    {
        /// <summary>
        /// Type codes for the header's Type field; Invoke writes HRZN_TYPE_PRIM.
        /// </summary>
        private const short HRZN_TYPE_PRIM = 1;
        private const short HRZN_TYPE_MARK = 2;

        private string guid_;
        /// <summary>
        /// GUID of the list the horizon goes into in TT; the constructors set it to an empty string
        /// when there is no usable parent container.
        /// </summary>
        private string listGuid_;
        private string name_;
        private Color color_;
        private string listName_;

        /// <summary>
        /// Constructs a Hrzn Command from a horizon using the supplied name
        /// </summary>
        /// <param name="hrzn">The horizon whose data is to written</param>
        /// <param name="name">The name to assign when importing into TT</param>
        /// <param name="listName">The name of the list the horizon should be imported into</param>
        public HrznCommand(Horizon hrzn, string name, string listName)
        {
            name_ = name;
            listName_ = listName;
            guid_ = DroidMapper.Instance.GetGuid(hrzn, true);
            color_ = DomUtils.GetDomainObjectColor(hrzn);
            // For a horizon, the list is identified by the GUID of its structural model.
            listGuid_ = DroidMapper.Instance.GetGuid(hrzn.StructuralModel, true);
        }
        public HrznCommand(HorizonModel hrznModel, string name, string listName)
        {
            name_ = name;
            listName_ = listName;
            guid_ = DroidMapper.Instance.GetGuid(hrznModel, true);
            color_ = DomUtils.GetDomainObjectColor(hrznModel);
            // For a horizon model, the list is identified by the GUID of its structural framework.
            listGuid_ = DroidMapper.Instance.GetGuid(hrznModel.StructuralFramework, true);
        }
        public HrznCommand(HorizonInterpretation hrzn, string name, string listName)
        {
            name_ = name;
            listName_ = listName;
            guid_ = DroidMapper.Instance.GetGuid(hrzn, true);
            color_ = DomUtils.GetDomainObjectColor(hrzn);
            // An interpretation whose collection is the all-list gets an empty list GUID instead
            // of the collection's GUID.
            listGuid_ = (DomUtils.IsCollectionAllList(hrzn.InterpretationCollection)) ? "" : DroidMapper.Instance.GetGuid(hrzn.InterpretationCollection, true);
        }
        public HrznCommand(Surface surface, string name, string listName)
        {
            name_ = name;
            listName_ = listName;
            guid_ = DroidMapper.Instance.GetGuid(surface, true);
            color_ = DomUtils.GetDomainObjectColor(surface);
            // A surface outside any collection gets an empty list GUID.
            listGuid_ = (surface.Collection == null) ? "" : DroidMapper.Instance.GetGuid(surface.Collection, true);
        }

        public HrznCommand(TriangleMesh mesh, string name, string listName)
        {
            name_ = name;
            listName_ = listName;
            guid_ = DroidMapper.Instance.GetGuid(mesh, true);
            color_ = DomUtils.GetDomainObjectColor(mesh);
            // The parent collection is checked for null before IsCollectionAllList is called, so a
            // mesh with no parent also gets an empty list GUID.
            listGuid_ = (mesh.ParentCollection == null || DomUtils.IsCollectionAllList(mesh.ParentCollection)) ? "" : DroidMapper.Instance.GetGuid((Collection)mesh.ParentCollection, true);
        }


        public HrznCommand(PointSet pointset, string name, string listName)
        {
            name_ = name;
            listName_ = listName;
            guid_ = DroidMapper.Instance.GetGuid(pointset, true);
            color_ = DomUtils.GetDomainObjectColor(pointset);
            // Same rule as for meshes: no parent, or the all-list parent, gives an empty list
            // GUID.
            listGuid_ = (pointset.ParentCollection == null || DomUtils.IsCollectionAllList(pointset.ParentCollection)) ? "" : DroidMapper.Instance.GetGuid((IIdentifiable)pointset.ParentCollection, true);
        }

        /// <summary>
        ///  Executes the command
        /// </summary>
        /// <param name="reader">The TT data reader to use to read the response</param>
        /// <param name="writer">The TT data writer to use to send the request</param>
        /// <param name="progress">An optional progress display</param>
        public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
        {
            Diag.Msg(1, "SEND: Sentinel\n");
            writer.WriteSentinel();

            Diag.Msg(1, "SEND: HRZN request\n");
            writer.Write("HRZN");

            Diag.Msg(1, "SEND: Guid {0}\n", guid_);
            writer.Write(guid_);

            Diag.Msg(1, "SEND: Name {0}\n", name_);
            writer.Write(name_);

            Diag.Msg(1, "SEND: Type {0}\n", HRZN_TYPE_PRIM);
            writer.Write(HRZN_TYPE_PRIM);

            Diag.Msg(1, "SEND: Color {0}\n", color_.ToArgb());
            // The colour goes through the writer's Color overload, and the log shows its ARGB
            // integer.
            writer.Write(color_);

            Diag.Msg(1, "SEND: Lithotype -1 (use TT default)\n");
            // Each -1 field asks TT to apply its own default for that attribute.
            writer.Write((short)-1);

            Diag.Msg(1, "SEND: Lithotype quality -1 (use TT default)\n");
            writer.Write((short)-1);

            Diag.Msg(1, "SEND: Use throw comp? -1 (use TT default)\n");
            writer.Write((short)-1);

            Diag.Msg(1, "SEND: Is trunc/unconform? -1 (use TT default)\n");
            writer.Write((short)-1);

            Diag.Msg(1, "SEND: Strat seq no -1 (not supported)\n");
            // This -1 is written as an int literal, while the neighbouring fields are cast to
            // short.
            writer.Write(-1);

            Diag.Msg(1, "SEND: Use as framework -1 (not supported)\n");
            writer.Write((short)-1);

            Diag.Msg(1, "SEND: List Guid {0}\n", listGuid_);
            writer.Write(listGuid_);

            Diag.Msg(1, "SEND: List Name {0}\n", listName_);
            writer.Write(listName_);


            // The buffered header is flushed before the acknowledgement is read, so the receiver
            // has the whole request before this side waits.
            writer.Flush();

            // With a null reader, nothing is read back and Invoke returns once the request is
            // sent.
            if (reader != null)
            {
                Diag.Msg(1, "REC: ack\n");
                string ok = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", ok);
                checkAndThrow(ok);
            }
        }
    }
}
