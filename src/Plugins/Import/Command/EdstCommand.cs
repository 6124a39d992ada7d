/*
 * Reads a vector style block (version, compression flag, length and bytes), inflates it when
 * flagged, and decodes it as ASCII text. It then parses the text into StyleSettings, which stays
 * null when parsing fails. It always replies with an "OK" ack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Slb.Ocean.Core;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command
{
    public class EdstCommand : TT.Plugins.Import.Command.Command
    {
        /// <summary>
        /// Holds the parsed style after Handle runs; null means the style text could not be parsed.
        /// </summary>
        public EdvfStyleSettings StyleSettings { get; private set; }

        public EdstCommand(short importMode) : base(importMode)
        {
        }

        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
        {
            string ack = "OK";

            #region Edst Attributes

            Diag.Msg(1, "REC: Style version\n");
            int styleVersion = reader.ReadInt();
            Diag.Msg(1, "REC: got {0}\n", styleVersion);
            Diag.Msg(1, "REC: Style compressed\n");
            short compressed = reader.ReadShort();
            Diag.Msg(1, "REC: got {0}\n", compressed);
            Diag.Msg(1, "REC: Style length\n");
            int length = reader.ReadInt();
            Diag.Msg(1, "REC: got {0}\n", length);
            Diag.Msg(1, "REC: Style\n");
            byte[] bytes = reader.ReadByteArray();
            Diag.Msg(1, "REC: got {0} bytes\n", bytes.Length);

            ASCIIEncoding ascii = new ASCIIEncoding();
            string xmlStr;
            
            // A non-zero flag means the bytes are compressed; zero means they are plain ASCII
            // text.
            if (compressed != 0)
            {
                
                MemoryStream oStream = new MemoryStream(bytes);
                
                // The first two bytes are discarded before inflating, because DeflateStream reads
                // raw deflate data and does not consume a stream header itself.
                oStream.ReadByte();
                oStream.ReadByte();
                
                MemoryStream uStream = new MemoryStream();
                
                DeflateStream def = new DeflateStream(oStream, CompressionMode.Decompress);
                
                def.CopyTo(uStream);
                // GetBuffer returns the whole internal buffer, which can be longer than the data
                // written, so only the written length is decoded.
                xmlStr = ascii.GetString(uStream.GetBuffer(), 0, (int)uStream.Length);
                
            }
            else
            { 
                xmlStr = ascii.GetString(bytes);  
            }
            Diag.Msg(0, "Read vector style information\n");


            try
            {
                // A parse failure is logged and leaves StyleSettings null instead of failing the
                // whole command.
                StyleSettings = new EdvfStyleSettings(xmlStr, styleVersion);
            }
            catch (Exception e)
            {
                Diag.Msg(0, "Warning: failed to parse vector attribute style settings, vector attributes will not be imported\n");
                Diag.Exception(e);
                StyleSettings = null;
            }
 
            #endregion

            if (ack != "OK")
                Diag.Msg(0, "{0}\n", ack);

            // With a null writer no ack is sent.
            if (writer != null)
            {
                Diag.Msg(1, "SEND: ack {0}\n", ack);
                writer.Write(ack);
                writer.Flush();
            }
        }
    }
}
