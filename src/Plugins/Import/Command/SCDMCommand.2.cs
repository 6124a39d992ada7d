using System;
using System.Text;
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
    /// Command handler class to support creation/replacement of Petrel continuous scalar display methods
    /// </summary>
    public class SCDMCommand : Command
    {
        private const short UDOMAIN_Z = 2;
        private int clientProtoVer;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="importMode">Whether to import in Import or UpdateOnly mode</param>
        /// <param name="clientProtoVer">Protocol version for the client, used for checking command input arguments</param>
        public SCDMCommand(short importMode, int clientProtoVer) : base(importMode)
        {
            this.clientProtoVer = clientProtoVer;
        }


        /// <summary>
        /// Handle incoming SCDM command
        /// </summary>
        /// <param name="reader">Data input stream</param>
        /// <param name="writer">Data output stream, for writing return/error status</param>
        /// <param name="progress">GUI progress bar widget</param>
        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
        {
            string rtnval = "OK";
            short txmAttribType;
            byte[] colorBytes;
            string hostGuid, hostName, attribName, scenarioName;
            short hostType;

            // Extract continuous display method from the stream
            Diag.Msg(1, "REC: Display method name\n");
            string dmName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", dmName);

            Diag.Msg(1, "REC: Color\n");
            colorBytes = reader.ReadByteArray();
            Diag.Msg(1, "REC: got {0} color\n", colorBytes.Length / 4);
            Color dmColor = Color.FromArgb((colorBytes[3] << 24) | (colorBytes[0] << 16) | (colorBytes[1] << 8) |
                colorBytes[2]);

            Diag.Msg(1, "REC: Host guid\n");
            hostGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", hostGuid);

            Diag.Msg(1, "REC: Host name\n");
            hostName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", hostName);

            Diag.Msg(1, "REC: Host type\n");
            hostType = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", hostType);

            scenarioName = "";
            if (clientProtoVer >= 16)
            {
                Diag.Msg(1, "REC: Scenario name\n");
                scenarioName = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", scenarioName);
            }

            Diag.Msg(1, "REC: Attrib name\n");
            attribName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", attribName);

            // Find the trimesh to hang it off
            // ****************************************************************
            TrimeshDomainObject trimesh = null;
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
            ContinuousDMDomainObject dmdo = null;
            if (rtnval == "OK")
            {
                // Find the specified display method on the trimesh
                AbstractDMDomainObject existingDMDO = trimesh.GetDisplayMethodForName(dmName);
                // If it exists but is of the wrong type, then get rid of it
                if (existingDMDO is DictionaryDMDomainObject)
                    rtnval = "ERR-W: Unable to replace indexed display method " + dmName + " with continuous display method";
                dmdo = existingDMDO as ContinuousDMDomainObject;
            }

            // Send ack
            if (rtnval != "OK")
                Diag.Msg(0, "{0}\n", rtnval);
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
                // Extract continuous scalar data from the stream
                Diag.Msg(1, "REC: Attrib width\n");
                int width = reader.ReadInt();
                Diag.Msg(1, "REC: got {0}\n", width);

                Diag.Msg(1, "REC: Attrib height\n");
                int height = reader.ReadInt();
                Diag.Msg(1, "REC: got {0}\n", height);

                Diag.Msg(1, "REC: Attrib unit domain\n");
                txmAttribType = reader.ReadShort();
                Diag.Msg(1, "REC: got {0}\n", txmAttribType);

                Diag.Msg(1, "REC: Attrib null value \n");
                float nullvalue = reader.ReadFloat();
                Diag.Msg(1, "REC: got {0}\n", nullvalue);

                Diag.Msg(1, "REC: {0} attribute values\n");
                float[] attribValues = reader.ReadFloatArray();
                Diag.Msg(1, "REC: got {0} values\n", attribValues.Length);

                Diag.Msg(1, "REC: {0} RGBA colors\n");
                byte[] colors = reader.ReadByteArray();
                Diag.Msg(1, "REC: got {0} colors\n", colors.Length / 4);

                // Unit conversion for input data
                IUnitConverter unitConverter = null;
                bool cmapRead = false;

                try
                {
                    // Find input min/max for vertex attributes
                    float vertexAttributeMin = float.MaxValue;
                    float vertexAttributeMax = float.MinValue;

                    bool zTimeDomain = txmAttribType == UDOMAIN_Z;
                    bool nullValuesDefined = !double.IsNaN(nullvalue);

                    for (int i = 0; i < attribValues.Length; i++)
                    {
                        if (float.IsNaN(attribValues[i]) ||
                            (nullValuesDefined && DomUtils.CompareDoubles(attribValues[i], nullvalue, 5)))
                        {
                            attribValues[i] = float.NaN;
                        }
                        else
                        {
                            if (zTimeDomain) attribValues[i] = -attribValues[i];
                            vertexAttributeMin = Math.Min(vertexAttributeMin, attribValues[i]);
                            vertexAttributeMax = Math.Max(vertexAttributeMax, attribValues[i]);
                        }
                    }
                    if (vertexAttributeMin == float.MaxValue)
                    {
                        vertexAttributeMin = 0;
                        vertexAttributeMax = 0;
                    }

                    IUnitCatalog unitCatalogOSDD = CoreSystem.GetService<IUnitService>().GetCatalog("OSDD");

                    if (txmAttribType == 30)
                    {
                        unitConverter = PetrelUnitSystem.GetConverter(unitCatalogOSDD.GetUnit("D"), unitCatalogOSDD.GetUnit("m2"));
                    }
                    else if (txmAttribType == UDOMAIN_Z && trimesh.Domain == Slb.Ocean.Petrel.DomainObject.Domain.ELEVATION_TIME)
                    {
                        unitConverter = PetrelUnitSystem.GetConverter(unitCatalogOSDD.GetUnit("ms"), unitCatalogOSDD.GetUnit("s"));
                    }

                    // Convert between native txm and native petrel unit system (CDP Framework)
                    if (unitConverter != null)
                    {
                        attribValues = unitConverter.Convert(attribValues);
                        vertexAttributeMin = unitConverter.Convert(vertexAttributeMin);
                        vertexAttributeMax = unitConverter.Convert(vertexAttributeMax);
                    }

                    // Test whether we need to add a template for this attribute
                    Template template = TTUnits.GetTemplateForUDomain(txmAttribType, trimesh.Domain == Slb.Ocean.Petrel.DomainObject.Domain.ELEVATION_TIME);
                    if (template == null)
                    {
                        using (ITransaction transaction = DataManager.NewTransaction())
                        {
                            try
                            {
                                template = TTUnits.CreateTTTemplateForUDomain(transaction, txmAttribType, trimesh.Domain == Slb.Ocean.Petrel.DomainObject.Domain.ELEVATION_TIME);
                                Diag.Msg(0, "Created template '{0}'\n", template.Name);
                            }
                            finally
                            {
                                transaction.Commit();
                            }
                        }
                    }

                    // If updating then delete if the udomain has changed
                    if (dmdo != null && dmdo.UDomain != txmAttribType)
                    {
                        trimesh.RemoveDisplayMethod(dmdo);
                        dmdo.Delete();
                        dmdo = null;
                    }

                    // If no existing display method then create a new one
                    if (dmdo == null)
                    {
                        // Create new display method
                        dmdo = new ContinuousDMDomainObject(CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager), trimesh, dmName,
                            dmColor, txmAttribType);
                        trimesh.AddDisplayMethod(dmdo);   // This calls trimesh.OnChanged(), which we don't want yet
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
                    dmdo.AttribRange = new SRange1<float>(vertexAttributeMin, vertexAttributeMax);
                    dmdo.UDomain = txmAttribType;

                    // display method-specific color table, with unit conversion for color table min/max
                    Diag.Msg(1, "REC: color table scale mode\n");
                    cmapRead = true;
                    short cmapScaleMode = reader.ReadShort();
                    Diag.Msg(1, "REC: got {0}\n", cmapScaleMode);

                    Diag.Msg(1, "REC: 256 color table colors\n");
                    byte[] cmapColors = reader.ReadByteArray();
                    Diag.Msg(1, "REC: got {0} colors\n", cmapColors.Length / 4);

                    Diag.Msg(1, "REC: color table min value\n");
                    float cmapMinValue = reader.ReadFloat();
                    float cmapMinValueConverted = (cmapScaleMode == 2 ? (float)Math.Pow(10, cmapMinValue) : cmapMinValue);
                    Diag.Msg(1, "REC: got {0}\n", cmapMinValueConverted);

                    Diag.Msg(1, "REC: color table max value\n");
                    float cmapMaxValue = reader.ReadFloat();
                    float cmapMaxValueConverted = (cmapScaleMode == 2 ? (float)Math.Pow(10, cmapMaxValue) : cmapMaxValue);
                    Diag.Msg(1, "REC: got {0}\n", cmapMaxValueConverted);


                    // Handle conversion and direction in Z-time domain
                    if (unitConverter != null)
                    {
                        cmapMinValueConverted = unitConverter.Convert(cmapMinValueConverted);
                        cmapMaxValueConverted = unitConverter.Convert(cmapMaxValueConverted);
                    }

                    // Set time sign/negative depth if udomain is Z
                    if (txmAttribType == UDOMAIN_Z)
                    {
                        cmapMinValueConverted = -cmapMinValueConverted;
                        cmapMaxValueConverted = -cmapMaxValueConverted;
                    }


                    dmdo.CmapValues = ConvertRGBABytesToARGBInts(cmapColors);
                    dmdo.CmapRange = new SRange1<float>(cmapMinValueConverted, cmapMaxValueConverted);
                    dmdo.CmapScale = cmapScaleMode;
                    dmdo.UpdateColortable(true);                   // force update now to preserve interpolation before window refresh

                    // Update Petrel
                    dmdo.OnChanged();
                    trimesh.OnChanged();

                    Diag.Msg(0, "Wrote " + attribValues.Length + " values for display method " + dmdo.Name + " on trimesh " + trimesh.Name + "\n");
                }
                catch (Exception e)
                {
                    rtnval = "ERR-W: " + e.Message;
                    /* Consume the colour table so the stream stays in step with the client */
                    if (!cmapRead)
                    {
                        try
                        {
                            ContinuousColorMapping.ReadColorMapping(reader, new SRange1<float>(0, 0), unitConverter, false);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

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
            int[] colorInts = new int[rgbaBytes.Length / 4];
            for (int i = 0; i + 3 < rgbaBytes.Length; i += 4)
                colorInts[i / 4] = (rgbaBytes[i + 3] << 24) | (rgbaBytes[i] << 16) |
                    (rgbaBytes[i + 1] << 8) | rgbaBytes[i + 2];
            return colorInts;
        }
    }
}
