/*
 * Reads one Hadf definition record from the client stream, keeps its name, type and unit domain on
 * public properties, and acknowledges it. The fields are read in a fixed wire order: guid, name,
 * colour, type, type-fixed, unit domain. Guid, colour and type-fixed are only logged, but each
 * read is still needed to keep the stream aligned for the next record.
 */
using System;

using Slb.Ocean.Core;
using Slb.Ocean.Data;
using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Units;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command {
    public class HadfCommand : Command {
        
        /// <summary>
        /// Values that Hzaz2dCommand compares against Type when it chooses a property template.
        /// </summary>
        public class HadfType {
            public const short Z = 1;
            public const short TWT = 2;
            public const short DEPTH = 3;
        }
        
        public string Name { get; private set; }
        public short UDomain { get; private set; }
        public short Type { get; private set; }
        
        public HadfCommand(short importMode) : base(importMode) {
        }
        
        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress) {
            string ack = "OK";
            
            Diag.Msg(1, "REC: Hadf guid\n");
            string guid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", guid);
            
            Diag.Msg(1, "REC: name\n");
            Name = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", Name);
            // A name of exactly "TWT" or "Z" gets a suffix, so "Z" becomes "Z (T7)". Hzaz2dCommand
            // applies the same rule to the Hadf name it receives.
            if(Name == "TWT" || Name == "Z")
                Name += " (T7)";
            
            Diag.Msg(1, "REC: Hadf colour\n");
            System.Drawing.Color color = reader.ReadColor();
            Diag.Msg(1, "REC: got {0}\n", color.ToString());
            
            Diag.Msg(1, "REC: Hadf type\n");
            Type = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", Type);
            
            Diag.Msg(1, "REC: Hadf type-fixed\n");
            short typeFixed = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", typeFixed);
            
            Diag.Msg(1, "REC: Adef unit domain\n");
            UDomain = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", UDomain);
            
            if(ack != "OK")
                Diag.Msg(0, "{0}\n", ack);
            // With no writer, the record is consumed and no ack is sent.
            if(writer != null)
            {
                Diag.Msg(1, "SEND: ack {0}\n", ack);
                writer.Write(ack);
                writer.Flush();
            }
        }

    }
}
