/*
 * Imports a continuous display method, a width by height block of float attribute values with RGBA
 * colours and a colour map, onto a trimesh or well-path parent. Handle reads a header, finds the
 * parent by scenario name or by guid, and sends a first ack. Only after an OK does it read the
 * sizes, unit domain, null value, values, colours, an optional transparency flag and the colour
 * map. Null entries become NaN, elevation values are negated and some unit domains are converted
 * before an existing display method is updated or replaced. A second ack reports the outcome.
 */
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using static Slb.Ocean.Petrel.PetrelProject;
using Slb.Ocean.Units;
using System;
using System.Drawing;
using TT.CDO;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command
{
    /// <summary>
    /// Which header fields arrive depends on clientProtoVer, so the constructor must be given the
    /// version the client negotiated.
    /// </summary>
    public class ScdmCommand : Command
    {
        #region Constants
        private const short UDOMAIN_Z = 2;
        #endregion

        #region Variables
        private int clientProtoVer;
        #endregion

        #region Constructor

        public ScdmCommand(short importMode, int clientProtoVer) : base(importMode) 
        {
            this.clientProtoVer = clientProtoVer;
        }

        #endregion

        #region Public methods

        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
        {
            string ack = "OK";
            /* Read display method info */
            Diag.Msg(1,"REC: Display method name\n");
            string dmName = reader.ReadString();
            Diag.Msg(1,"REC: got {0}\n", dmName);
            Diag.Msg(1,"REC: Color\n");
            byte[] bcol = reader.ReadByteArray();
            Diag.Msg(1,"REC: got {0} color\n", bcol.Length / 4);
            // The four bytes arrive as R, G, B, A and are repacked as A,R,G,B; for example {255,
            // 0, 0, 128} gives 0x80FF0000, red at about half opacity.
            Color dmColor = Color.FromArgb(bcol[3] << 24 | bcol[0] << 16 | bcol[1] << 8 | bcol[2]);
            Diag.Msg(1,"REC: Host guid\n");
            string trimGuid = reader.ReadString();
            Diag.Msg(1,"REC: got {0}\n", trimGuid);
            Diag.Msg(1,"REC: Host name\n");
            string trimName = reader.ReadString();
            Diag.Msg(1,"REC: got {0}\n", trimName);
            Diag.Msg(1,"REC: Host type\n");
            Int16 hostType = reader.ReadShort();
            Diag.Msg(1,"REC: got {0}\n", hostType);
            Int16 surfaceType = -1;
            // Older clients send neither field, leaving surfaceType at -1 and scenarioName empty,
            // which selects the plain guid lookup below.
            if (clientProtoVer >= 18) 
            {
                Diag.Msg(1,"REC: Surface type\n");
                surfaceType = reader.ReadShort();
                Diag.Msg(1,"REC: got {0}\n", surfaceType);
            }
            string scenarioName = "";
            if (clientProtoVer >= 16)
            {
                Diag.Msg(1, "REC: Scenario name\n");
                scenarioName = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", scenarioName);
            }
            /* Read attribute model name */
            Diag.Msg(1,"REC: Attrib name\n");
            string amName = reader.ReadString();
            Diag.Msg(1,"REC: got {0}\n", amName);

            string trimGuidPlus = trimGuid;
            Type trimType = typeof(TrimeshDomainObject);
            // For these surface types the lookup key becomes the guid with ":" and the type
            // appended, e.g. "abc:51"; type 55 also switches the searched type to the well-path
            // object.
            if (surfaceType == 51 || surfaceType == 52 || surfaceType == 49)
                trimGuidPlus = trimGuidPlus + ":" + surfaceType;
            else if (surfaceType == 55)
            {
                trimType = typeof(EdWellPathDomainObject);
                trimGuidPlus = trimGuidPlus + ":" + surfaceType;
            }

            AbstractDMFolderObject parent = null;
            // A scenario copy is matched by its display name, the host name followed by ": " and
            // the scenario name, instead of by guid.
            if (scenarioName != "")
            {
                /* Must find the trimesh by name in a scenario */
                Collection scenarioCol = DomUtils.FindScenarioCollectionByName(scenarioName);
                if (scenarioCol != null)
                    parent = TrimeshDomainObject.FindTrimeshByName(scenarioCol, trimName + ": " + scenarioName);
            }
            else
            {
                parent = (AbstractDMFolderObject)DroidMapper.Instance.GetFirstDomainObject(trimGuidPlus, trimType, CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager));
            }
            // The checks run in order and the first one that fails sets ack; the parent must exist
            // and, if it is a trimesh, must have at least one ST.
            if (parent == null)
                ack = "ERR-W: Unable to find display method parent " + trimName;
            else if (parent is TrimeshDomainObject && ((TrimeshDomainObject)parent).STs.Length == 0)
                ack = "ERR-W: Cannot create display method '" + dmName + "' as parent trimesh has no STs.  Try deleting trimesh first.";
            
            ContinuousDMDomainObject dm = null;
            if (ack == "OK")
            {
                // An existing display method of the same name is reused only if it is continuous;
                // an indexed one blocks the import, and when there is none, dm stays null and a
                // new one is created later.
                AbstractDMDomainObject dmo = parent.GetDisplayMethodForName(dmName);
                if (dmo is DictionaryDMDomainObject)
                    ack = "ERR-W: Unable to replace indexed display method " + dmName + " with continuous display method";
                else
                    dm = dmo as ContinuousDMDomainObject;
            }

            if (ack != "OK")
                Diag.Msg(0, "{0}\n", ack);

            /* Acknowledge the client */
            if (writer != null)
            {
                Diag.Msg(1,"SEND: ack {0}\n", ack);
                writer.Write(ack);
                writer.Flush();
            }

            /* Continue to import DM, or not */
            if (ack != "OK")
                return;

            /* Read attribute height and width */
            Diag.Msg(1,"REC: Attrib width\n");
            int width = reader.ReadInt();
            Diag.Msg(1,"REC: got {0}\n", width);
            Diag.Msg(1,"REC: Attrib height\n");
            int height = reader.ReadInt();
            Diag.Msg(1,"REC: got {0}\n", height);

            /* Read attribute value unit domain */
            Diag.Msg(1,"REC: Attrib unit domain\n");
            short uDomain = reader.ReadShort();
            Diag.Msg(1,"REC: got {0}\n", uDomain);

            /* Read attribute null value in client's own domain */
            Diag.Msg(1,"REC: Attrib null value \n");
            float null_value = reader.ReadFloat();
            Diag.Msg(1,"REC: got {0}\n", null_value);

            /* Read attribute values */
            Diag.Msg(1,"REC: {0} attribute values\n");
            float[] values = reader.ReadFloatArray();
            Diag.Msg(1,"REC: got {0} values\n", values.Length);
            /* Read attribute colors */
            Diag.Msg(1,"REC: {0} RGBA colors\n");
            byte[] colors = reader.ReadByteArray();
            Diag.Msg(1,"REC: got {0} colors\n", colors.Length / 4);

            short transparency = 0;
            // Clients below protocol 19 send no transparency flag, so the display method is then
            // stored as not transparent.
            if (clientProtoVer >= 19)
            {
                /* Read attribute colors transparency */
                Diag.Msg(1, "REC: RGBA transparency flag\n");
                transparency = reader.ReadShort();
                Diag.Msg(1, "REC: got {0}\n", transparency);
            }

            IUnitConverter uCon = null;
            bool cmapRead = false;
            try
            {
                // A well-path parent has no Domain of its own, so it is treated as elevation
                // depth.
                Domain domain = parent is TrimeshDomainObject ? ((TrimeshDomainObject)parent).Domain : Domain.ELEVATION_DEPTH;
                /* Create template & lookup unit */
                Template template = TTUnits.GetTemplateForUDomain(uDomain, domain == Domain.ELEVATION_TIME, amName);
                
                /* Ensure template wasn't null */
                if (template == null)
                    template = WellKnownTemplates.MiscellaneousGroup.General;

                float oldest = Single.MaxValue;
                float youngest = Single.MinValue;

                /* invert depth attributes */
                bool flip = template.Equals(WellKnownTemplates.SpatialGroup.ElevationTime) || template.Equals(WellKnownTemplates.SpatialGroup.ElevationDepth);
                // A NaN null value means the client marks nulls only as NaN, so no tolerance
                // comparison against null_value is done.
                bool trans_null = !Double.IsNaN(null_value);
                for (int i = 0; i < values.Length; i++)
                {
                    // Null entries become NaN and are skipped for the range; for example values
                    // {10, -999, 30} with null -999 on an elevation template become {-10, NaN,
                    // -30}, giving oldest -30 and youngest -10.
                    if (Single.IsNaN(values[i]) || (trans_null && DomUtils.CompareDoubles(values[i], null_value, 5)))
                    {
                        values[i] = Single.NaN;
                        continue;
                    }
                    if (flip) values[i] = -values[i];
                    oldest = Math.Min(oldest, values[i]);
                    youngest = Math.Max(youngest, values[i]);
                }

                /* check attribute range */
                if (oldest == Single.MaxValue)
                {
                    oldest = 0;
                    youngest = 0;
                }

                /* Convert values from IRAP (always OSDU) to profile unit (OSDD) */
                IUnitCatalog osdd = CoreSystem.GetService<IUnitService>().GetCatalog("OSDD");
                // Unit domain 30 is converted from D to m2, and the Z domain on a time parent from
                // ms to s; any other domain is left as it is.
                if (uDomain == 30)
                {
                    uCon = PetrelUnitSystem.GetConverter(osdd.GetUnit("D"), osdd.GetUnit("m2"));
                }
                else if (uDomain == UDOMAIN_Z && domain == Domain.ELEVATION_TIME)
                {
                    /* Domain = SECOND */
                    uCon = PetrelUnitSystem.GetConverter(osdd.GetUnit("ms"), osdd.GetUnit("s"));

                }
                // The range limits are converted with the same converter as the values so that
                // AttribRange matches the stored values; the converter is also handed to the
                // colour map reader.
                if (uCon != null)
                {
                    values = uCon.Convert(values);
                    oldest = uCon.Convert(oldest);
                    youngest = uCon.Convert(youngest);
                }

                if (dm != null && dm.UDomain != uDomain)
                {
                    /* we need to replace the display method as new one involves a change on time<->depth. Petrel handles this display method as two
                       different domain objects */
                    parent.RemoveDisplayMethod(dm, true);
                    dm = null;
                }
                if (dm == null)
                {
                    dm = new ContinuousDMDomainObject(CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager), parent, dmName, dmColor, uDomain, amName);
                    parent.AddDisplayMethod(dm);
                }
                else
                {
                    dm.Name = dmName;
                    dm.Color = dmColor;
                }
                // These properties are set whether the display method is new or reused, so a
                // reused one is fully overwritten with the new data.
                dm.Size = new Size(width, height);
                dm.Colors = ConvertRGBABytesToARGBInts(colors);
                dm.AttribValues = values;
                dm.AttribRange = new SRange1<float>(oldest, youngest);
                dm.UDomain = uDomain;
                dm.Transparency = (transparency != 0) ? true : false;

                // The flag is set before reading starts, so if the colour map read itself throws,
                // the catch does not try to read the colour map a second time.
                cmapRead = true;
                ContinuousColorMapping cs = ContinuousColorMapping.ReadColorMapping(reader, dm.AttribRange, uCon, flip);

                /* Cmap specific part of the art */
                dm.CmapValues = ConvertColorsToARGBInts(cs.Colors);
                dm.CmapRange = new SRange1<float>(cs.C1, cs.C2);
                dm.CmapScale = (short)cs.ScaleMode;
                
                // The colour table is rebuilt from the colour map read just above and the
                // attribute range, after the Cmap fields are stored.
                cs.UpdateColortable(dm, dm.AttribRange, true);

                /* Notify domain object changes to fire events to the UI when needed */
                dm.OnChanged();
                parent.OnChanged();
                Diag.Msg(0, "Wrote " + values.Length + " values for display method " + dm.Name + " on " + parent.Name + "\n");
            }
            catch (Exception ex)
            {
                // Any failure in the block, from template lookup to the colour map, is reported to
                // the client as a warning in the second ack.
                ack = "ERR-W: " + ex.Message;
                /* Consume the colour map so the stream stays in step with the client */
                if (!cmapRead)
                {
                    // If the error came before the colour map was read, it is read and thrown away
                    // with an empty range so the stream stays in step with the client; an error
                    // during that read is ignored.
                    try
                    {
                        ContinuousColorMapping.ReadColorMapping(reader, new SRange1<float>(0, 0), uCon, false);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            if (ack != "OK")
                Diag.Msg(0, "{0}\n", ack);

            /* Acknowledge the client */
            if (writer != null)
            {
                // This second ack is sent on every path that passed the first one, and it carries
                // the error text when the import failed.
                Diag.Msg(1,"SEND: ack {0}\n", ack);
                writer.Write(ack);
                writer.Flush();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Color.ToArgb packs each colour into one int in A,R,G,B order, which is how the colour
        /// map colours are stored.
        /// </summary>
        private int[] ConvertColorsToARGBInts(Color[] cols)
        {
            int[] iCols = new int[cols.Length];
            for (int i = 0; i < cols.Length; i++)
                iCols[i] = cols[i].ToArgb();
            return iCols;
        }

        private int[] ConvertRGBABytesToARGBInts(byte[] rgbaBytes)
        { 
            int[] iCols = new int[rgbaBytes.Length / 4];
            // Only whole groups of four bytes are used; for a 10-byte array the loop makes 2
            // colours and ignores the last 2 bytes.
            for (int i = 0; i + 3 < rgbaBytes.Length; i += 4)
                iCols[i / 4] = rgbaBytes[i+3] << 24 | rgbaBytes[i] << 16 | rgbaBytes[i+1] << 8 | rgbaBytes[i+2];
            return iCols;
        }
        #endregion

    }
}
