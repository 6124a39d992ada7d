using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Drawing;

using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Units;
using TT.Util;
using TT.CDO;
using TT.Protocol;

namespace TT.Plugins.Import.Command
{
    /// <summary>
    /// Command handler class to support creation/replacement of Petrel indexed display methods
    /// </summary>
    public class SIDMCommand : Command
    {
        private const short TXM_TYPE_INT8 = 1;
        private const short TXM_TYPE_INT16 = 2;
        private const short TXM_TYPE_INT32 = 3;
        private const short TXM_TYPE_FLOAT = 4;
        private const short UDOMAIN_Z = 2;
        private int clientProtoVer;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="importMode">Whether to import in Import or UpdateOnly mode</param>
        /// <param name="clientProtoVer">Protocol version for the client, used for checking command input arguments</param>
        public SIDMCommand(short importMode, int clientProtoVer) : base(importMode)
        {
            // Decides whether the scenario name field is read from the stream.
            this.clientProtoVer = clientProtoVer;
        }

        /// <summary>
        /// Handle incoming SIDM command
        /// </summary>
        /// <param name="reader">Data input stream</param>
        /// <param name="writer">Data output stream, for writing return/error status</param>
        /// <param name="progress">GUI progress bar widget</param>
        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
        {
            // Sent as the first ack; anything but "OK" skips reading the rest of the payload.
            string rtnval = "OK";

            TTXYConverter xyConverter = new TTXYConverter(1);
            TTZConverter zConverter = new TTZConverter(Domain.ELEVATION_DEPTH, 1);

            // Extract indexed display method from the stream
            Diag.Msg(1, "REC: Display method name\n");
            string dmName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", dmName);

            Diag.Msg(1, "REC: Color\n");
            byte[] colorBytes = reader.ReadByteArray();
            Diag.Msg(1, "REC: got {0} color\n", colorBytes.Length / 4);
            // R, G, B, A bytes packed as ARGB; needs at least 4 bytes, and extra bytes are
            // ignored.
            Color dmColor = Color.FromArgb((colorBytes[3] << 24) | (colorBytes[0] << 16) | (colorBytes[1] << 8) |
                colorBytes[2]);

            Diag.Msg(1, "REC: Host guid\n");
            string hostGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", hostGuid);

            Diag.Msg(1, "REC: Host name\n");
            string hostName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", hostName);

            Diag.Msg(1, "REC: Host type\n");
            short hostType = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", hostType);

            string scenarioName = "";
            // The scenario name is present only from protocol version 16; reading it earlier would
            // misalign every later field.
            if (clientProtoVer >= 16)
            {
                Diag.Msg(1, "REC: Scenario name\n");
                scenarioName = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", scenarioName);
            }

            Diag.Msg(1, "REC: Attrib name\n");
            string attribName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", attribName);

            // Find the trimesh to hang it off
            // ****************************************************************
            TrimeshDomainObject trimesh = null;
            // Scenario trimeshes are looked up as "hostName: scenarioName"; otherwise the lookup
            // uses the host GUID.
            if (scenarioName != "")
            {
                // find scenario
                Collection scenColl = DomUtils.FindScenarioCollectionByName(scenarioName);
                if (scenColl != null)
                    trimesh = TrimeshDomainObject.FindTrimeshByName(scenColl, hostName + ": " + scenarioName);
            }
            else
            {
                // find trimesh anywhere
                trimesh = (TrimeshDomainObject)DroidMapper.Instance.GetFirstDomainObject(hostGuid,
                    typeof(TrimeshDomainObject), CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager));
            }

            if (trimesh == null)
            {
                rtnval = "ERR-W: Unable to find trimesh " + hostName;
            }
            else if (trimesh.STs.Length == 0)
            {
                rtnval = "ERR-W: Cannot create display method '" + attribName +
                    "' as parent trimesh has no STs.  Try deleting trimesh first.";
            }

            // Look for existing display method on the trimesh
            // **************************************************************
            DictionaryDMDomainObject dmdo = null;
            // Reached only when a trimesh with STs exists. A continuous method of the same name is
            // refused, not replaced.
            if (rtnval == "OK")
            {
                // Find the specified display method on the trimesh
                AbstractDMDomainObject existingDMDO = trimesh.GetDisplayMethodForName(dmName);
                // If it exists but is of the wrong type, then get rid of it
                if (existingDMDO is ContinuousDMDomainObject)
                    rtnval = "ERR-W: Unable to replace continuous display method " + dmName + " with indexed display method";
                // Null when nothing has this name or when it is continuous; continuous has already
                // been turned into an error.
                dmdo = existingDMDO as DictionaryDMDomainObject;
            }

            // Send ack
            if (rtnval != "OK")
                Diag.Msg(0, "{0}\n", rtnval);
            // First ack. After an error nothing more is read; a null writer only skips sending.
            if (writer != null)
            {
                Diag.Msg(1, "SEND: ack {0}\n", rtnval);
                writer.Write(rtnval);
                writer.Flush();
            }

            // *******************************************************************
            // Now get the actual vertex attribute data and create the display method
            if (rtnval == "OK")
            {
                // Extract indexed data from the stream
                Diag.Msg(1, "REC: Attrib width\n");
                int width = reader.ReadInt();
                Diag.Msg(1, "REC: got {0}\n", width);

                Diag.Msg(1, "REC: Attrib height\n");
                int height = reader.ReadInt();
                Diag.Msg(1, "REC: got {0}\n", height);

                Diag.Msg(1, "REC: {0} attribute values\n");
                int[] attribValues = reader.ReadIntArray();
                Diag.Msg(1, "REC: got {0} values\n", attribValues.Length);

                Diag.Msg(1, "REC: {0} RGBA colors\n");
                byte[] colors = reader.ReadByteArray();
                Diag.Msg(1, "REC: got {0} colors\n", colors.Length / 4);

                Diag.Msg(1, "REC: Num mappings\n");
                // Each mapping is sent as an RGBA byte array followed by its name, in that order.
                // A count of zero or less leaves both lists empty.
                int numMappings = reader.ReadInt();
                Diag.Msg(1, "REC: got {0}\n", numMappings);
                List<string> mappingNames = new List<string>();
                List<int> mappingColors = new List<int>();
                for (int i = 0; i < numMappings; i++)
                {
                    Diag.Msg(1, "REC: Mapping {0} RGBA color\n", i);
                    colorBytes = reader.ReadByteArray();
                    Diag.Msg(1, "REC: got {0} color\n", colorBytes.Length / 4);
                    // Same R, G, B, A to ARGB packing as the method colour; each array needs at
                    // least 4 bytes.
                    int clr = (colorBytes[3] << 24) | (colorBytes[0] << 16) | (colorBytes[1] << 8) | colorBytes[2];
                    mappingColors.Add(clr);
                    Diag.Msg(1, "REC: Mapping {0} name\n", i);
                    mappingNames.Add(reader.ReadString());
                    Diag.Msg(1, "REC: got {0}\n", mappingNames[i]);
                }

                // If no existing display method then create a new one
                if (dmdo == null)
                {
                    dmdo = new DictionaryDMDomainObject(CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager), trimesh, dmName,
                        dmColor);
                    trimesh.AddDisplayMethod(dmdo);
                }
                else
                {
                    // Otherwise update the existing one
                    dmdo.Name = dmName;
                    dmdo.Color = dmColor;
                }

                dmdo.Size = new System.Drawing.Size(width, height);

                dmdo.Colors = ConvertRGBABytesToARGBInts(colors);
                dmdo.AttribValues = attribValues;
                // CmapNames and CmapValues are parallel: entry i of each comes from mapping i.
                dmdo.CmapNames = mappingNames.ToArray();
                dmdo.CmapValues = mappingColors.ToArray();

                dmdo.UpdateColortable(true);                   // force update now to preserve interpolation before window refresh

                // Update Petrel
                dmdo.OnChanged();
                // Raised after all properties and the colour table are set.
                trimesh.OnChanged();

                Diag.Msg(0, "Writing " + attribValues.Length + " values for display method " + dmdo.Name + " on trimesh " + trimesh.Name + "\n");

                // Send ack
                if (rtnval != "OK")
                    Diag.Msg(0, "{0}\n", rtnval);
                if (writer != null)
                {
                    Diag.Msg(1, "SEND: ack {0}\n", rtnval);
                    writer.Write(rtnval);
                    writer.Flush();
                }
            }
        }

        /// <summary>
        /// Convert an array of RGBA bytes to an array of ARGB integers
        /// </summary>
        /// <param name="rgbaBytes">Array of colors to convert.  Format is "R G B A"</param>
        /// <returns>Array of corresponding colors in ARGB format</returns>
        private int[] ConvertRGBABytesToARGBInts(byte[] rgbaBytes)
        {
            // One int per complete 4-byte group; trailing bytes are ignored, e.g. 10 bytes give 2
            // colours.
            int[] colorInts = new int[rgbaBytes.Length / 4];
            for (int i = 0; i + 3 < rgbaBytes.Length; i += 4)
                colorInts[i / 4] = (rgbaBytes[i + 3] << 24) | (rgbaBytes[i] << 16) |
                    (rgbaBytes[i + 1] << 8) | rgbaBytes[i + 2];
            return colorInts;
        }


        /// <summary>
        /// Private class to pair up a label with an actual indexed value
        /// </summary>
        private class MappingEntry
        {
            /// <summary>
            /// Construct a new indexed value label
            /// </summary>
            /// <param name="val">value the entry corresponds to</param>
            /// <param name="col">corresponding color</param>
            /// <param name="name">optional label to use on this entry in the Petrel GUI (can be null)</param>
            public MappingEntry(int val, int col, string name)
            {
                Value = val;
                Color = col;
                Name = name;
            }

            #region properties
            /// <summary>
            /// Indexed value the map entry corresponds to
            /// </summary>
            public int Value { get; private set; }
            /// <summary>
            /// Color the entry corresponds to
            /// </summary>
            public int Color { get; private set; }
            /// <summary>
            /// Label the entry corresponds to
            /// </summary>
            public string Name { get; private set; }
            #endregion
        }
    }
}
