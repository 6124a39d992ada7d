/*
 * Creates or updates an indexed (dictionary) display method on a trimesh, using attribute values
 * and colours sent by a client. It reads the display method name, colour and host identifiers,
 * plus fields added in later protocol versions, then looks up the trimesh by scenario name or by
 * guid. After checking that the trimesh exists, has STs and has no continuous method under that
 * name, it sends an acknowledgement. On "OK" it reads the grid size, attribute values, colour
 * bytes, an optional transparency flag and named colour mappings. It then stores them on a new or
 * existing display method, rebuilds its colour table and sends a second acknowledgement.
 */
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Core;
using System.Drawing;
using System;
using TT.CDO;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command
{
    public class SidmCommand : Command
    {

        private const short TXM_TYPE_INT8 = 1;
        private const short TXM_TYPE_INT16 = 2;
        private const short TXM_TYPE_INT32 = 3;
        private const short TXM_TYPE_FLOAT = 4;
        private const short UDOMAIN_Z = 2;

        /// <summary>
        /// Protocol version of the client; it decides which optional fields are on the stream
        /// (surface type from 18, scenario name from 16, transparency flag from 19).
        /// </summary>
        private int clientProtoVer;

        public SidmCommand(short importMode, int clientProtoVer) : base(importMode) {
            this.clientProtoVer = clientProtoVer;
        }

        /// <summary>
        /// Reads are strictly ordered, and nothing after the first acknowledgement is read unless
        /// it was "OK". The client must stop sending on any error reply.
        /// </summary>
        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
        {
            // get request from RC
            string resp = "OK";

            TTXYConverter horConv = new TTXYConverter(1);
            TTZConverter verConv = new TTZConverter(Domain.ELEVATION_DEPTH, 1);

            Diag.Msg(1, "REC: Display method name\n");
            string imName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", imName);

            // read color
            Diag.Msg(1, "REC: Color\n");
            // Colours arrive as R,G,B,A bytes. Only the first four bytes are used, packed as ARGB;
            // for example [255,128,0,200] becomes 0xC8FF8000.
            byte[] rgba = reader.ReadByteArray();
            Diag.Msg(1, "REC: got {0} color\n", rgba.Length/4);
            Color petrelCol = Color.FromArgb((rgba[3] << 24) | (rgba[0] << 16) | (rgba[1] << 8) | rgba[2]);

            Diag.Msg(1, "REC: Host guid\n");
            string hostGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", hostGuid);

            Diag.Msg(1, "REC: Host name\n");
            string hostName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", hostName);

            Diag.Msg(1, "REC: Host type\n");
            // Read to keep the stream aligned; its value is only logged.
            short hostType = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", hostType);

            // read surface type from view/att guid suffix if proto is recent enough
            short ttSurfType = -1;
            // Older clients send no surface type, so it stays -1 and no suffix is added to the
            // guid.
            if (clientProtoVer >= 18)
            {
                Diag.Msg(1, "REC: Surface type\n");
                ttSurfType = reader.ReadShort();
                Diag.Msg(1, "REC: got {0}\n", ttSurfType);
            }

            // read scenario name (used to find correct domain object to hang SIDM off from)
            string scenarioName = "";
            // An empty scenario name makes the trimesh lookup go by guid instead of by name.
            if (clientProtoVer >= 16)
            {
                Diag.Msg(1, "REC: Scenario name\n");
                scenarioName = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", scenarioName);
            }

            // read corresponding attrib name - should correspond to Trimesh name
            Diag.Msg(1, "REC: Attrib name\n");
            string attName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", attName);

            string guid = hostGuid;
            // For the Time, Depth, RDT and Residual surface types, the lookup guid is the host
            // guid plus ":" and the numeric type code. Other types use the host guid unchanged.
            switch(ttSurfType)
            {
                case (short)GuidPrefixType.Time:
                case (short)GuidPrefixType.Depth:
                case (short)GuidPrefixType.RDT:
                case (short)GuidPrefixType.Residual:
                    guid += ":" + ttSurfType; break;
            }

            // we check the scenario name here if passed
            TrimeshDomainObject tm = null;
            if (scenarioName != "")
            {
                // find scenario collection
                Collection scenarioColl = DomUtils.FindScenarioCollectionByName(scenarioName);
                // In a scenario, the trimesh is found by the name "hostName: scenarioName" in that
                // scenario's collection; if the collection is missing, tm stays null.
                if (scenarioColl != null) tm = TrimeshDomainObject.FindTrimeshByName(scenarioColl, hostName + ": " + scenarioName);
            }
            else
            {
                // Without a scenario, the trimesh is looked up by the (possibly suffixed) guid in
                // the custom data source.
                tm = (TrimeshDomainObject)DroidMapper.Instance.GetFirstDomainObject(guid, typeof(TrimeshDomainObject), CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager));
            }
            // A trimesh with no STs is refused, so the display method is never attached to it.
            if (tm == null) resp = "ERR-W: Unable to find trimesh " + hostName;
            else if (tm.STs.Length == 0) resp = "ERR-W: Cannot create display method '" + imName + "' as parent trimesh has no STs.  Try deleting trimesh first."; 

            DictionaryDMDomainObject dm = null;
            if (resp == "OK")
            {
                // get/create display method
                AbstractDMDomainObject dmo = tm.GetDisplayMethodForName(imName);
                // An existing continuous method with this name can't be turned into an indexed
                // one. An existing dictionary method is reused, and null means a new one is built
                // later.
                if (dmo is ContinuousDMDomainObject) resp = "ERR-W: Unable to replace continuous display method " + imName + " with indexed display method";
                dm = dmo as DictionaryDMDomainObject;
            }

            // write response
            if (resp != "OK") Diag.Msg(0, "{0}\n", resp);
            // First reply; the data below is only read after "OK".
            if (writer != null)
            {
                Diag.Msg(1, "SEND: ack {0}\n", resp);
                writer.Write(resp);
                writer.Flush();
            }

            // receive and write data in blocks
            if (resp == "OK")
            {
                // read attrib dims
                Diag.Msg(1, "REC: Attrib width\n");
                // Width and height become the display method's size, the grid the attribute values
                // fill.
                int width = reader.ReadInt();
                Diag.Msg(1, "REC: got {0}\n", width);

                Diag.Msg(1, "REC: Attrib height\n");
                int height = reader.ReadInt();
                Diag.Msg(1, "REC: got {0}\n", height);

                // read attributes
                Diag.Msg(1, "REC: {0} attribute values\n");
                // Attribute values are stored as sent; the colour table is built from them later
                // by UpdateColortable.
                int[] attributes = reader.ReadIntArray();
                Diag.Msg(1, "REC: got {0} values\n", attributes.Length);

                // read colors
                Diag.Msg(1, "REC: {0} RGBA colors\n");
                // R,G,B,A bytes for the colour array, converted to packed ARGB ints when stored.
                byte [] arr = reader.ReadByteArray();
                Diag.Msg(1, "REC: got {0} colors\n", arr.Length/4);

                // read RGBA transparency flag (assumes colour array read above implicitly contains all the transparency info)
                short rgbaTransFlag = 0;
                // Older clients send no flag, which leaves transparency off.
                if (clientProtoVer >= 19)
                {
                    Diag.Msg(1, "REC: RGBA transparency flag\n");
                    rgbaTransFlag = reader.ReadShort();
                    Diag.Msg(1, "REC: got {0}\n", rgbaTransFlag);
                }

                // read na colors
                Diag.Msg(1, "REC: Num mappings\n");
                // The number of named colour mappings that follow, each sent as an RGBA byte array
                // and then a name.
                int numRGBAs = reader.ReadInt();
                Diag.Msg(1, "REC: got {0}\n", numRGBAs);

                // read mapping colours
                string[] nacolorRGBAs = new string[numRGBAs];
                int[] nacolorValues = new int[numRGBAs];
                for (int i = 0; i < numRGBAs; i++)
                {
                    // read colour
                    Diag.Msg(1, "REC: Mapping {0} RGBA color\n", i);
                    rgba = reader.ReadByteArray();
                    Diag.Msg(1, "REC: got {0} color\n", rgba.Length / 4);
                    
                    // convert TT RGBA format to petrel packed ARGB
                    int argb = (rgba[3] << 24) | (rgba[0] << 16) | (rgba[1] << 8) | rgba[2];
                    // Values and names are kept in two arrays with the same index, so mapping i is
                    // nacolorValues[i] with name nacolorRGBAs[i].
                    nacolorValues[i] = argb;

                    // read name
                    Diag.Msg(1, "REC: Mapping {0} name\n", i);
                    nacolorRGBAs[i] = reader.ReadString();
                    Diag.Msg(1, "REC: got {0}\n", nacolorRGBAs[i]);
                }

                // build new color table
                if (dm == null)
                {
                    // A new dictionary method takes the custom data source, the trimesh, the name
                    // and the colour, and is added to the trimesh.
                    dm = new DictionaryDMDomainObject(CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager), tm, imName, petrelCol);
                    tm.AddDisplayMethod(dm);
                }
                else
                {
                    // A reused method only gets its name and colour replaced; the assignments
                    // below overwrite the rest of its data.
                    dm.Name = imName;
                    dm.Color = petrelCol;
                }
                dm.Size = new System.Drawing.Size(width, height);
                // Colours, attribute values and mappings must all be set before UpdateColortable
                // runs, because it builds the table from them.
                dm.Colors = ConvertRGBABytesToARGBInts(arr);
                dm.AttribValues = attributes;
                dm.CmapNames = nacolorRGBAs;
                dm.CmapValues = nacolorValues;
                dm.Transparency = rgbaTransFlag != 0;

                // generate table from values
                dm.UpdateColortable(true);

                // petrel has changed
                dm.OnChanged();
                // Change notifications go to both the display method and its trimesh after the
                // table update.
                tm.OnChanged();
                Diag.Msg(0, "Writing " + attributes.Length + " values for display method " + dm.Name + " on trimesh " + tm.Name + "\n");

                // write response
                if (resp != "OK") Diag.Msg(0, "{0}\n", resp);
                // Second reply, sent once the data has been stored.
                if (writer != null)
                {
                    Diag.Msg(1, "SEND: ack {0}\n", resp);
                    writer.Write(resp);
                    writer.Flush();
                }
            }
        }

        #region AUXILIARY METHODS

        /// <summary>
        /// Convert RGBA byte array in [R,G,B,A][R,G,B,A]... format to ARGB int array in [A,R,G,B,A,R,G,B...] format
        /// </summary>
        private int[] ConvertRGBABytesToARGBInts(byte[] rgbaBytes)
        {
            // One int per full group of four bytes. A trailing group of 1 to 3 bytes is ignored;
            // for example, 10 bytes give 2 colours.
            int[] argbInts = new int[rgbaBytes.Length / 4];
            // Each group is packed as A<<24 | R<<16 | G<<8 | B. When alpha is 128 or more the
            // resulting int is negative.
            for (int i = 0; i + 3 < rgbaBytes.Length; i += 4)
                argbInts[i / 4] = (rgbaBytes[i + 3] << 24) | (rgbaBytes[i] << 16) | (rgbaBytes[i + 1] << 8) | rgbaBytes[i + 2];
            return argbInts;
        }

        #endregion

        #region INNER CLASSES

        /// <summary>
        /// Structure to hold values we're remapping on
        /// </summary>
        private class MappingEntry
        {
            /// <summary>
            /// An immutable record of one colour mapping: a value, a packed colour and a name, all
            /// set only through the constructor.
            /// </summary>
            public int Value { get; private set; }
            public int Color { get; private set; }
            public string Name { get; private set; }

            public MappingEntry(int val, int col, string name)
            {
                Value = val;
                Color = col;
                Name = name;
            }   
        }

        #endregion  
    }
}
