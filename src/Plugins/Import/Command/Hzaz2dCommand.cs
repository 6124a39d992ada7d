/*
 * Imports the samples of one horizon on one 2D seismic line, either as horizon interpretation
 * values or, when a Hadf name is given, as a named horizon property. Handle reads a header, then
 * resolves the seismic line, the interpretation list, the horizon and its 2D interpretation,
 * creating them where needed, and sends a first ack. Only after "OK" does it read the value array,
 * store it through HandleHorizInterp2D or HandleHorizProperty2D, and send a second ack. Property
 * creation relies on the HadfCommand definitions in hadfMap, keyed by Hadf name. Each store change
 * runs in its own transaction, and progress advances in three steps so a user abort can stop the
 * import between them.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Drawing;

using Slb.Ocean.Core;
using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Units;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command {
    public class Hzaz2dCommand : Command {
        /// <summary>
        /// Tolerance passed to DomUtils.ComparePoints when a line's first and last trace positions
        /// are matched against the received end points.
        /// </summary>
        private const float FLT_TOL = 0.001f;
        /// <summary>
        /// Hadf definitions, looked up by the suffixed Hadf name when a property has to be created;
        /// a missing key makes the import fail with an ERR-W ack.
        /// </summary>
        private Dictionary<string, HadfCommand> hadfMap;
        /// <summary>
        /// The list guid and colour are used only when a horizon interpretation has to be created
        /// here; an empty list guid selects the shared all-horizons list.
        /// </summary>
        private string listGuid;
        private Color color;
        /// <summary>
        /// Decides the template for a Hadf of type Z: "DEPTH" gives the depth template and "TIME"
        /// the time template.
        /// </summary>
        private string clientDomain;
        /// <summary>
        /// Version 18 and above sends the Hadf guid and name in the header; with older clients the
        /// Hadf name stays empty, so values are always stored as interpretation samples.
        /// </summary>
        private int clientProtoVer;
        
        public Hzaz2dCommand(short importMode, Color color, string listGuid, 
                             Dictionary<string, HadfCommand> hadfMap, 
                             string clientDomain, int clientProtoVer) : base(importMode) {
            this.listGuid = listGuid;
            this.color = color;
            this.hadfMap = hadfMap;
            this.clientDomain = clientDomain;
            this.clientProtoVer = clientProtoVer;
        }
        
        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress) {
            string ack = "OK";
            // Converts the received end points before IsValidLine compares them with Petrel trace
            // positions.
            TTXYConverter xyconv = new TTXYConverter(1);
            
            Diag.Msg(1, "REC: Hzaz guid\n");
            string guid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", guid);
            
            Diag.Msg(1, "REC: Hzaz name\n");
            string hzazName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", hzazName);
            
            Diag.Msg(1, "REC: Hrzn guid\n");
            string hrznGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", hrznGuid);
            
            Diag.Msg(1, "REC: Hrzn name\n");
            string hrznName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", hrznName);
            
            string hadfGuid = "", hadfName = "";
            if(clientProtoVer >= 18)
            {
                Diag.Msg(1, "REC: Hadf guid\n");
                hadfGuid = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", hadfGuid);
                
                Diag.Msg(1, "REC: Hadf name\n");
                hadfName = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", hadfName);
            }
            // Same suffix rule that HadfCommand applies to its Name, so "Z" is looked up as "Z
            // (T7)"; an empty name stays empty.
            if(hadfName == "TWT" || hadfName == "Z")
                hadfName += " (T7)";
            
            Diag.Msg(1, "REC: Data mask\n");
            // When the value 2 bit is set in this mask, a newly created horizon interpretation
            // gets the depth domain; otherwise it gets the time domain.
            short dataMask = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", dataMask);
            
            Diag.Msg(1, "REC: Line guid\n");
            string lineGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", lineGuid);
            
            Diag.Msg(1, "REC: Line name\n");
            string lineName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", lineName);
            
            Diag.Msg(1, "REC: Node count\n");
            // The node count and the first and last node positions identify the line when its guid
            // is empty or unknown.
            int nodeCount = reader.ReadInt();
            Diag.Msg(1, "REC got {0}\n", nodeCount);
            
            Diag.Msg(1, "REC: First node X\n");
            double firstX = reader.ReadDouble();
            Diag.Msg(1, "REC got {0}\n", firstX);
            Diag.Msg(1, "REC: First node Y\n");
            double firstY = reader.ReadDouble();
            Diag.Msg(1, "REC got {0}\n", firstY);
            Point2 pt1 = xyconv.Convert(new Point2(firstX, firstY));

            Diag.Msg(1, "REC: Last node X\n");
            double lastX = reader.ReadDouble();
            Diag.Msg(1, "REC got {0}\n", lastX);
            Diag.Msg(1, "REC: Last node Y\n");
            double lastY = reader.ReadDouble();
            Diag.Msg(1, "REC got {0}\n", lastY);
            Point2 pt2 = xyconv.Convert(new Point2(lastX, lastY));
            
            SeismicLine2D line = null;
            if(lineGuid != "")
                line = (SeismicLine2D) DroidMapper.Instance.GetFirstDomainObject(lineGuid, typeof(SeismicLine2D));
            // In the fallback search, the first line across all 2D collections whose trace count
            // and end trace positions match is taken, so two lines with identical geometry resolve
            // to whichever is met first.
            if(line == null)
            {
                List<SeismicLine2DCollection> seis2dcols = DomUtils.GetAllSeismicLine2DCollections();
                foreach(SeismicLine2DCollection col2d in seis2dcols) {
                    foreach(SeismicLine2D algo in col2d) {
                        if(IsValidLine(algo, nodeCount, pt1, pt2)) {
                            line = algo;
                            break;
                        }
                    }
                    if(line != null)
                        break;
                }
                // If nothing matches, line stays null and the ack is not OK, so no later step
                // dereferences it.
                if(line == null)
                    ack = "ERR-W: Associated line does not exist";
            }
            
            InterpretationCollection iCol = null;
            if(ack == "OK")
            {
                // A given list guid is only looked up. With an empty guid, the all-horizons list
                // is searched by name in the primary project's seismic project, and nothing is
                // created here.
                if(listGuid != "")
                    iCol = (InterpretationCollection) DroidMapper.Instance.GetFirstDomainObject(listGuid, typeof(InterpretationCollection));
                else
                {
                    if(SeismicRoot.Get(Slb.Ocean.Petrel.PetrelProject.PrimaryProject).HasSeismicProject)
                    {
                        SeismicProject project = SeismicRoot.Get(Slb.Ocean.Petrel.PetrelProject.PrimaryProject).SeismicProject;
                        iCol = DomUtils.FindInterpretationCollectionByName(project, DomUtils.ALL_HRZN_INTERP_LIST);
                    }
                }
                
                if(iCol == null)
                    ack = "ERR-W: Cannot find specified list";
            }
            
            HorizonInterpretation hor = null;
            // The Hzaz guid identifies the 2D interpretation; a hit means this Hzaz was imported
            // before.
            HorizonInterpretation2D hor2d = (HorizonInterpretation2D) DroidMapper.Instance.GetFirstDomainObject(guid,
                                                                  typeof(HorizonInterpretation2D));
            if(ack == "OK")
            {
                if(hor2d == null)
                {
                    // the hzaz doesn't exist yet so find/create the horizon interpretation and then create the horizon interp 2d
                    hor = FindHorizonForHzaz(hrznGuid, line.SeismicLine2DCollection.SeismicCollection);
                    // One transaction covers both the optional horizon creation and the 2D
                    // interpretation, and it is committed in finally even when either step throws.
                    using(ITransaction trans = DataManager.NewTransaction())
                    {
                        try {
                            if(hor == null)
                            {
                                Diag.Msg(0, "Creating new horizon {0}...\n", hrznName);
                                // Domain example: a dataMask of 3 has the value 2 bit set and
                                // gives ELEVATION_DEPTH, while a dataMask of 1 gives
                                // ELEVATION_TIME.
                                hor = DomUtils.CreateHorizonInterpretation(trans, iCol, hrznName, 
                                                                           hrznGuid, color, 
                                                                           (dataMask & 2) != 0 ?
                                						   Domain.ELEVATION_DEPTH : 
                                                                           Domain.ELEVATION_TIME);
                            }
                            if(hor == null)
                                throw new ServerException("Failed to create horizon interpretation");
                            
                            trans.Lock(new object[] { hor });
                            // Creates the 2D interpretation of this horizon for the line's survey,
                            // which FindHorizonForHzaz required to be free on that survey.
                            hor2d = hor.CreateHorizonInterpretation2D(line.SeismicLine2DCollection.SeismicCollection);
                            // Records hor2d against the Hzaz guid in the same mapper queried
                            // above, so a later record with this guid takes the
                            // existing-interpretation branch.
                            DroidMapper.Instance.AddDroid(guid, hor2d);
                            
                        }
                        catch(Exception e) {
                            Diag.Msg(0, "{0}\n{1}\n", e.Message, e.StackTrace);
                            ack = "ERR-W: " + e.Message;
                        }
                        finally {
                            trans.Commit();
                        }
                    }
                }
                else
                {
                    // Import mode 2 leaves a line that already has samples untouched. The
                    // "Skipping" message is sent as the ack, and because it is not "OK", Handle
                    // reads no values for this record.
                    if(importMode == 2 && hor2d.GetSampleCount(line.LineGeometry) > 0)
                        ack = "Skipping existing horizon data for " + hrznName + " on line " + lineName;
                    else
                        hor = hor2d.HorizonInterpretation;
                }
            }
            HorizonProperty2D prop = null;
            // A property is resolved only when a Hadf name arrived; on failure,
            // GetCreateHorizonProperty2D sets ack and may return null.
            if(ack == "OK" && hadfName != "")
                // hzaz represents a horizon property for this line and horizon
                prop = GetCreateHorizonProperty2D(hor2d, hadfName, ref ack);
            
            if(ack != "OK")
                Diag.Msg(0, "{0}\n", ack);
            // First ack: only after "OK" does Handle go on to read the value count and array; any
            // other reply ends the record here.
            if(writer != null)
            {
                Diag.Msg(1, "SEND: ack {0}\n", ack);
                writer.Write(ack);
                writer.Flush();
            }
            
            if(ack == "OK")
            {
                Diag.Msg(1, "REC: num values\n");
                // numValues counts floats, not samples. Each sample is a triple, so 300 floats are
                // logged as 100 values. The array is read separately, and its own length drives
                // the loops.
                int numValues = reader.ReadInt();
                Diag.Msg(1, "REC got {0}\n", numValues);
            
                if(numValues > 0)
                {
                    if(prop == null)
                        Diag.Msg(0, "Importing {0} values for horizon {1} and line {2}...\n", numValues / 3, 
                                 hrznName, lineName);
                    else
                        Diag.Msg(0, "Importing {0} values for property {1} on horizon {2} and line {3}...\n", 
                             numValues / 3, prop.Name, hrznName, lineName);
                    try {
                        // Three progress steps are used: one after reading the array, one after
                        // building the samples and one after storing them in the handler.
                        progress.PushLevel(null, 3);
                        
                        Diag.Msg(1, "REC: {0} floats\n");
                        float[] floats = reader.ReadFloatArray();
                        Diag.Msg(1, "REC got {0} floats\n", floats.Length);
                        
                        progress.Increment(1);
                        if(progress.IsAborted)
                            throw new UserAbortException();
                        
                        // An empty Hadf name means the triples are horizon interpretation values;
                        // otherwise they become property samples on prop.
                        ack = hadfName == "" ? 
                              HandleHorizInterp2D(hor2d, line, floats, hzazName, progress) : 
                              HandleHorizProperty2D(hor2d, line, prop, floats, hzazName, progress);
                    }
                    catch(Exception e) {
                        // A user abort is rethrown to the caller; any other failure is turned into
                        // an ERR-W second ack.
                        if(!InstanceOf(e, new Type[] { typeof(UserAbortException) })) {
                            Diag.Msg(0, "{0}\n{1}\n", e.Message, e.StackTrace);
                            ack = "ERR-W: " + e.Message;
                        }
                        else
                            throw e;
                    }
                    finally {
                        // PopLevel runs in finally, so the pushed progress level is balanced even
                        // on abort.
                        progress.PopLevel();
                    }
                }
                
                if(ack != "OK")
                    Diag.Msg(0, "{0}\n", ack);
                // The second ack reports the outcome of storing the values.
                if(writer != null)
                {
                    Diag.Msg(1, "SEND: ack {0}\n", ack);
                    writer.Write(ack);
                    writer.Flush();
                }
            }
        }
        
        
        /// <summary>
        /// Converts the third float of each triple into the property's units and replaces the
        /// property's samples on this line.
        /// </summary>
        private string HandleHorizProperty2D(HorizonInterpretation2D hor2d, SeismicLine2D line, HorizonProperty2D prop, 
                                   float[] floats, string hzazName, UCProgress progress) {
            string ack = "OK";
            TTZConverter zconv = null;
            IUnitConverter unitconv = null;
            // Depth and time templates use the z converter; any other template gets a unit
            // converter for its measurement. If neither converter exists, the raw value is stored.
            if(prop.Template.Equals(Domain.ELEVATION_DEPTH.Template))
                zconv = new TTZConverter(Domain.ELEVATION_DEPTH, 1);
            else if(prop.Template.Equals(Domain.ELEVATION_TIME.Template))
                zconv = new TTZConverter(Domain.ELEVATION_TIME, 1);
            else
                unitconv = TTUnits.GetConverter(prop.Template.UnitMeasurement, (short) 1);
            
            List<HorizonProperty2DSample> proped = new List<HorizonProperty2DSample>();
            
            // Floats must come in complete triples. A trailing partial triple indexes past the
            // array, and Handle reports the resulting exception as ERR-W.
            for(int i = 0; i < floats.Length; i += 3) {
                double val = floats[i + 2];
                if(zconv != null)
                    val = zconv.Convert(val);
                else if(unitconv != null)
                    val = unitconv.Convert(val);
                // The trace number is the triple's first float truncated to int; for example, 12.0
                // becomes trace 12.
                proped.Add(new HorizonProperty2DSample((int) floats[i], val));
            }
            progress.Increment(1);
            if(progress.IsAborted)
                throw new UserAbortException();
            
            using(ITransaction trans = DataManager.NewTransaction())
            {
                try {
                    trans.Lock(new object[] {prop});
                    Diag.Msg(1, "Removing existing samples\n");
                    // Samples are removed for this line geometry only before the new set is
                    // written, so the property's other lines keep theirs.
                    prop.RemoveSamples(line.LineGeometry);
                    Diag.Msg(1, "Adding {0} replacement samples\n", proped.Count);
                    prop.SetSamples(line.LineGeometry, proped);
                }
                catch(Exception e) {
                    Diag.Msg(0, "{0}\n{1}\n", e.Message, e.StackTrace);
                    ack = "ERR-W: " + e.Message;
                }
                finally {
                    trans.Commit();
                }
            }
            progress.Increment(1);
            if(progress.IsAborted)
                throw new UserAbortException();
            
            return ack;
        }
        
        /// <summary>
        /// Stores one value per triple as interpretation samples, replacing the existing samples on
        /// this line and renaming the 2D interpretation to the Hzaz name.
        /// </summary>
        private string HandleHorizInterp2D(HorizonInterpretation2D hor2d, SeismicLine2D line, 
                                           float[] floats, string hzazName, UCProgress progress) {
            string ack = "OK";
            
            // Triple layout is trace, depth, time: depth horizons take index 1 and time horizons
            // index 2. For triple (12, 2100, 1500) a depth horizon stores 2100 and a time horizon
            // stores 1500, after conversion.
            int offset = hor2d.HorizonInterpretation.Domain == Domain.ELEVATION_DEPTH ? 1 : 2;

            TTZConverter zconv = new TTZConverter(hor2d.HorizonInterpretation.Domain, 1);
            
            List<HorizonInterpretation2DSample> interped = new List<HorizonInterpretation2DSample>();
            
            for(int i = 0; i < floats.Length; i += 3) {
                double val = zconv.Convert(floats[i + offset]);
                interped.Add(new HorizonInterpretation2DSample((int) floats[i], val));
            }
            progress.Increment(1);
            if(progress.IsAborted)
                throw new UserAbortException();
            
            using(ITransaction trans = DataManager.NewTransaction())
            {
                try {
                    trans.Lock(new object[] {hor2d});
                    hor2d.Name = hzazName;
                    Diag.Msg(1, "Removing {0} existing samples for line {1}\n", 
                             hor2d.GetSampleCount(line.LineGeometry), line.Name);
                    hor2d.RemoveSamples(line.LineGeometry);
                    Diag.Msg(1, "Adding {0} replacement samples for line {1}\n", interped.Count, line.Name);
                    // Assigning through the indexer writes the new sample list for this line after
                    // the old samples were removed.
                    hor2d[line.LineGeometry] = interped;
                }
                catch(Exception e) {
                    Diag.Msg(0, "{0}\n{1}\n", e.Message, e.StackTrace);
                    ack = "ERR-W: " + e.Message;
                }
                finally {
                    trans.Commit();
                }
            }
            
            progress.Increment(1);
            if(progress.IsAborted)
                throw new UserAbortException();
            
            return ack;
        }
        
        /// <summary>
        /// Finds the property by exact name on hor2d, or creates it from the Hadf definition. On
        /// error, ack is set and the returned value may be null.
        /// </summary>
        private HorizonProperty2D GetCreateHorizonProperty2D(HorizonInterpretation2D hor2d, string hadfName, ref string ack) {
            
            HorizonProperty2D prop = null;
            foreach(HorizonProperty2D algo in hor2d.HorizonProperty2Ds) {
                if(algo.Name == hadfName) {
                    prop = algo;
                    break;
                }
            }
            if(prop == null)
            {
                // see if we know about the hadf
                if(hadfMap.ContainsKey(hadfName))
                {
                    HadfCommand hadf = hadfMap[hadfName];
                    Template template = null;
                    // && binds tighter than ||, so this test means Type DEPTH, or Type Z with a
                    // DEPTH client. For example, Type 1 (Z) with clientDomain "TIME" falls to the
                    // next test and gets the time template.
                    if(hadf.Type == HadfCommand.HadfType.DEPTH || 
                       hadf.Type == HadfCommand.HadfType.Z && clientDomain == "DEPTH")
                        template = Domain.ELEVATION_DEPTH.Template;
                    else if	(hadf.Type == HadfCommand.HadfType.TWT ||
                            hadf.Type == HadfCommand.HadfType.Z && clientDomain == "TIME")
                        template = Domain.ELEVATION_TIME.Template;
                    else
                        template = TTUnits.GetTemplateForUDomain(hadfMap[hadfName].UDomain, false);
                    
                    using(ITransaction trans = DataManager.NewTransaction())
                    {
                        try {
                            // When no template exists for the unit domain, one is created inside
                            // this transaction before the property is made.
                            if(template == null)
                            {
                                template = TTUnits.CreateTTTemplateForUDomain(trans, hadf.UDomain,  false);
                                Diag.Msg(0, "Created new template {0}\n", template.Name);
                            }
                            trans.Lock(new object[] { hor2d });
                            prop = hor2d.CreateProperty(template);
                            // The property is named after the Hadf name, so the name search above
                            // finds it on the next record for this line and horizon.
                            prop.Name = hadfName;
                        }
                        catch(Exception e) {
                            Diag.Msg(0, "{0}\n{1}\n", e.Message, e.StackTrace);
                            ack = "ERR-W: " + e.Message;
                        }
                        finally {
                            trans.Commit();
                        }
                    }
                }
                else {
                    ack = "ERR-W: missing HADF definition for attribute name";
                }
            }
            
            return prop;
        }
        
        // returns null if can't find one
        private HorizonInterpretation FindHorizonForHzaz(string hrzn_guid, SeismicCollection srvy) {
            // Several horizon interpretations may be mapped to one Hrzn guid; the first one with
            // no 2D interpretation on this survey is returned.
            List<object> hors = DroidMapper.Instance.GetDomainObjects(hrzn_guid, 
                                                                      typeof(HorizonInterpretation));
            // look for one that isn't already associated with this survey
            HorizonInterpretation hor = null;
            foreach(IDomainObject domObj in hors)
            {
                HorizonInterpretation temp = (HorizonInterpretation) domObj;
                if(temp.GetHorizonInterpretation2D(srvy) == HorizonInterpretation2D.NullObject)
                {
                    hor = temp;
                    break;
                }
            }
            return hor;
        }
        
        /// <summary>
        /// A line matches only if its trace count equals the node count and both end traces lie
        /// within FLT_TOL of the converted end points.
        /// </summary>
        private bool IsValidLine(SeismicLine2D line, int numPts, Point2 firstPt, Point2 lastPt) {
            // OK, this might be dodgy, (since we scale the coordinates into metres)
            // but it's a bit of validation.
            if(line.TraceCount != numPts)
                return false;
            Point2 point = line.TracePositionAtIndex(0);
            if(!DomUtils.ComparePoints(point, firstPt, FLT_TOL))
                return false;
            point = line.TracePositionAtIndex(line.TraceCount - 1);
            if(!DomUtils.ComparePoints(point, lastPt, FLT_TOL))
                return false;
            return true;
        }
    }

}
