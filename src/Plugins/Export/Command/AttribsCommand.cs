namespace TT.Plugins.Export.Command {
    using System.Collections.Generic;
    using Slb.Ocean.Basics;
    using Slb.Ocean.Petrel.DomainObject.PillarGrid;
    using Slb.Ocean.Units;
    using TT.Protocol;
    using TT.Util;

    /// <summary>
    /// Send the attribs to eclipse.
    /// </summary>
    public class AttribsCommand : ExportCommand {
        private const int BLOCK_MAXFLOATS = 240000;
        private Grid grid;
        private Property prop;
        /// <summary>
        /// Attribute names are sent in list order after their count; the list is held by reference,
        /// so changes made to it before Invoke are what gets sent.
        /// </summary>
        private List<string> attribs;
        private string name;

        /// <summary>
        /// Initializes a new instance of the AttribCommand class.
        /// </summary>
        public AttribsCommand(Grid grid, string name, Property prop,
            List<string> attribs) {
            this.grid = grid;
            this.prop = prop;
            this.attribs = attribs;
            this.name = name;
        }

        /// <summary>
        /// Invoke the remote procedure with appropriate arguments.
        /// </summary>
        /// <param name="reader">Reader for results.</param>
        /// <param name="writer">Writer for command.</param>
        public override void Invoke(DataReader reader, DataWriter writer,
            UCProgress progress) {
            // Stays OK when there is no reader, so the values are then sent without waiting for
            // any reply.
            string ack = "OK";
            IUnit punit;
            IUnitConverter cfjunit =
                TTUnits.GetConverter(prop.Template.UnitMeasurement, 0,
                out punit);

            if (grid.NumCellsIJK.I < 1 ||
                grid.NumCellsIJK.J < 1 ||
                grid.NumCellsIJK.K < 1) {
                throw new ServerException("Invalid grid dimension (" +
                    grid.NumCellsIJK.I + "x" + grid.NumCellsIJK.J +
                    "x" + grid.NumCellsIJK.K + ")");
            }

            bool tflip, rflip;
            Index2 cnerI11 = OceanCompat.ConvertIndexToUI(grid, new Index2(0, 0));
            Index2 cnerI12 = OceanCompat.ConvertIndexToUI(grid, new Index2(grid.NumCellsIJK.I - 1, 0));
            tflip = cnerI11.I > cnerI12.I;
            Index2 cnerJ11 = OceanCompat.ConvertIndexToUI(grid, new Index2(0, 0));
            Index2 cnerJ12 = OceanCompat.ConvertIndexToUI(grid, new Index2(0, grid.NumCellsIJK.J - 1));
            rflip = cnerJ11.J > cnerJ12.J;
            Diag.Msg(1, "{0} I indexing, {1} J indexing\n", tflip ? "Reverse" : "Standard",
                rflip ? "Reverse" : "Standard");

            // send sentinel to begin send
            Diag.Msg(1, "SEND: Sentinel\n");
            writer.WriteSentinel();

            // send the attrib command
            Diag.Msg(1, "SEND: ATTRIBS request\n");
            writer.Write("ATTRIBS");
            string guid = "";
            guid = DroidMapper.Instance.GetGuid(grid, true); // map to droid guid
            
            Diag.Msg(1, "SEND: Guid {0}\n", guid);
            writer.Write(guid); // selected grid guid
            Diag.Msg(1, "SEND: Name {0}\n", grid.Name);
            writer.Write(grid.Name); // selected grid name
            Diag.Msg(1, "SEND: Num attribs {0}\n", attribs.Count);
            // The count goes before the names so the receiver knows how many strings follow.
            writer.Write(attribs.Count); // number of attribs
            foreach (string c in attribs) {
                Diag.Msg(1, "SEND: attrib {0}\n", c);
                writer.Write(c);
            }

            writer.Flush(); // send all now...

            // wait for a response from the server!
            if (reader != null) {
                Diag.Msg(1, "REC: ack\n");
                ack = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", ack);
                checkAndThrow(ack);
            }

            // Values are sent only after an OK reply; any other ack skips the whole transfer.
            if (ack == "OK") {
                // Fetch the property values, converted to the export
                // unit, and send them all in one block.
                Diag.Msg(1, "SEND: num floats {0}\n", prop.NumCells);
                writer.Write(prop.NumCells);
                float[] vals = new float[prop.NumCells];
                try {
                    // Tell the progress object what we intend
                    // to do.
                    progress.PushLevel(null, 2);
                    try {
                        progress.PushLevel(null,
                           prop.NumCellsIJK.K);
                        int iprop = 0;
                        for (int k = 0;
                                k < prop.NumCellsIJK.K;
                                ++k) {
                            for (int j = 0;
                                 j < prop.NumCellsIJK.J;
                                 ++j) {
                                for (int i = 0;
                                     i < prop.NumCellsIJK.I;
                                     ++i) {
                                    // With tflip set and I = 10, loop index i = 0 reads cell 9 and
                                    // i = 9 reads cell 0; rflip mirrors J the same way, and K is
                                    // never mirrored.
                                    Index3 cell =
                                        new Index3(tflip ? grid.NumCellsIJK.I -
                                            (i + 1) : i,
                                            rflip ? grid.NumCellsIJK.J -
                                            (j + 1) : j, k);
                                    // NaN cells stay NaN without conversion; a null converter
                                    // leaves values in their stored unit.
                                    float val = float.NaN;
                                    if (!float.IsNaN(prop[cell])) {
                                        val = cfjunit != null ?
                                            (float)cfjunit.Convert(prop[cell]) : prop[cell];
                                    }
                                    vals[iprop] = val;
                                    ++iprop;
                                }
                            }
                            // update status every now and then...
                            progress.Increment(1);
                            // Abort is noticed only between K layers; the finally blocks pop each
                            // pushed level, so the progress stack stays balanced on abort.
                            if (progress.IsAborted) {
                                throw new UserAbortException();
                            }
                        }
                    } finally {
                        progress.PopLevel();
                    }

                    // got here so finish with all the processing
                    progress.Increment(1);
                    if (progress.IsAborted) {
                        throw new UserAbortException();
                    }

                    Diag.Msg(1, "SEND: {0} floats\n", prop.NumCells);
                    writer.Write(vals);
                    writer.Flush();
                    progress.Increment(1);
                } finally {
                    progress.PopLevel();
                }

                if (reader != null) {
                    Diag.Msg(1, "REC: ack\n");
                    // A second reply is read after the values and passed to checkAndThrow, like
                    // the first.
                    ack = reader.ReadString();
                    Diag.Msg(1, "REC: got {0}\n", ack);
                    checkAndThrow(ack);
                }
            }
        }
    }
}
