/*
 * Receives one horizon header record and, for the interpretation category, finds or creates the
 * matching horizon interpretation in Petrel, then replies with a single ack string. Fields are
 * read strictly in wire order, and two extra fields depend on the client protocol version, so
 * every read has to stay even when its value is unused. The colour and list guid are kept on
 * fields and exposed through properties after Handle runs; these are the kind of values
 * Hzaz2dCommand takes in its constructor. The constructor arguments decide the category branch,
 * the depth/time domain for new horizons and which optional fields are read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Slb.Ocean.Core;
using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Protocol;
using TT.Util;
using Slb.Ocean.Petrel.DomainObject;

namespace TT.Plugins.Import.Command {
    public class HrznCommand : Command {
        private string category;
        private Color color;
        private string listGuid;
        /// <summary>
        /// Only "DEPTH" is tested; any other value gives newly created horizons the time domain.
        /// </summary>
        private string clientDomain;
        /// <summary>
        /// Version 7 and above adds the framework flag to the record, and 8 and above adds the list
        /// name.
        /// </summary>
        private int clientProtoVer;
        
        public Color Color {
            get { return color; }
        }
        
        public string ListGuid {
            get { return listGuid; }
        }
        
        public HrznCommand(short importMode, string category, string clientDomain, int clientProtoVer) : base(importMode) {
            this.category = category;
            this.clientDomain = clientDomain;
            this.clientProtoVer = clientProtoVer;
        }
        
        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress) {
            string ack = "OK";
            
            Diag.Msg(1, "REC: Hrzn guid\n");
            string guid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", guid);
            
            Diag.Msg(1, "REC: Hrzn name\n");
            string name = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", name);
            
            Diag.Msg(1, "REC: Hrzn type\n");
            short type = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", type);
            
            Diag.Msg(1, "REC: Hrzn colour\n");
            color = reader.ReadColor();
            Diag.Msg(1, "REC: got {0}\n", color.ToString());
            
            Diag.Msg(1, "REC: Hrzn lithotype\n");
            short lithotype = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", lithotype);
            
            Diag.Msg(1, "REC: Hrzn grq\n");
            short grq = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", grq);
            
            Diag.Msg(1, "REC: Hrzn use throw comp?\n");
            short useThrowComp= reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", useThrowComp);
            
            Diag.Msg(1, "REC: Hrzn is trunc?\n");
            short isTrunc = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", isTrunc);
            
            Diag.Msg(1, "REC: Start seq no\n");
            int seqNo = reader.ReadInt();

            if(clientProtoVer >= 7)
            {
                Diag.Msg(1, "REC: Use as framework?\n");
                short useAsFramework = reader.ReadShort();
                Diag.Msg(1, "REC: got {0}\n", useAsFramework);
            }
            
            Diag.Msg(1, "REC: List guid\n");
            listGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", listGuid);
            
            string listName = "";
            if(clientProtoVer >= 8)
            {
                Diag.Msg(1, "REC: List name\n");
                listName = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", listName);
            }
            
            // Records of any other category are still read in full and get an "OK" ack without
            // touching the project.
            if(category == CAT_INTERP)
            {
                InterpretationCollection iCol = null;
                
                // see if it exists already
                if(listGuid != "")
                {
                    // A named list must already exist and is never created here; a missing one
                    // becomes an ERR-W ack.
                    iCol = DroidMapper.Instance.GetFirstDomainObject(listGuid, typeof(InterpretationCollection)) as InterpretationCollection;
                    if(iCol == null)
                        ack = "ERR-W: Specified list does not exist";
                }
                else
                {
                    // With no list guid, horizons go into the shared all-horizons list, which
                    // DomUtils finds or creates.
                    iCol = DomUtils.GetCreateAllList(DomUtils.ALL_HRZN_INTERP_LIST) as InterpretationCollection;
                    if(iCol == null)
                        ack = "ERR-W: Failed to find or create interpretation list";
                }
                
                if(ack == "OK" && iCol != null)
                {
                    // Commit sits in finally, so the transaction is committed even after an
                    // exception, and the error is reported through the ack rather than thrown.
                    using(ITransaction trans = DataManager.NewTransaction())
                    {
                        try {
                            // The lookup is by the Hrzn guid, so a horizon received before is
                            // updated or skipped instead of duplicated.
                            HorizonInterpretation hor = (HorizonInterpretation) DroidMapper.Instance.GetFirstDomainObject(guid, typeof(HorizonInterpretation));
                            if(hor == null)
                            {
                                Diag.Msg(0, "Creating new horizon {0}...\n", name);
                                DomUtils.CreateHorizonInterpretation(trans, iCol, name, guid, 
                                                                     color, "DEPTH".Equals(clientDomain) ? 
                                                                     Domain.ELEVATION_DEPTH : Domain.ELEVATION_TIME);
                            }
                            else {
                                // Only import mode 0 overwrites the name and colour of an existing
                                // horizon; every other mode leaves its metadata untouched.
                                if(importMode == 0) {
                                    Diag.Msg(0, "Updating existing horizon {0}...\n", name);
                                    trans.Lock(new object[] { hor });
                                    hor.Name = name;
                                    DomUtils.SetDomainObjectColor(hor, color);
                                }
                                else
                                    Diag.Msg(0, "Skipping existing horizon {0} meta data...\n", name);
                            }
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
            }
            if(ack != "OK")
                Diag.Msg(0, "{0}\n", ack);
            // The ack is either "OK" or an "ERR-W: " message; without a writer nothing is sent.
            if(writer != null)
            {
                Diag.Msg(1, "SEND: ack {0}\n", ack);
                writer.Write(ack);
                writer.Flush();
            }
        }
    }
}
