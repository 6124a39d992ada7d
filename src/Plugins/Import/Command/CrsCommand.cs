/*
 * Handles the coordinate reference system exchange: reads an operation code, a GUI flag and the
 * client CRS name. With a writer it replies with the current project's CRS name followed by "OK".
 * Without a writer it may warn the user about a name mismatch in a Yes/No dialog. Choosing No
 * aborts with UserAbortException, and choosing Yes turns off further warnings through a static
 * flag.
 */
using System;
using System.Windows.Forms;
using Slb.Ocean.Coordinates;
using Slb.Ocean.Petrel;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command {
    public class CrsCommand : Command {
        private const short CRS_OP_CHECK = 0;
        private const short CRS_OP_UPDATE = 1;
        /// <summary>
        /// Shared by all instances, so once the user accepts one mismatch, no later CrsCommand
        /// shows the dialog again.
        /// </summary>
        private static bool warn = true;

        private string clientCrs = null;
        private short operation;

        public CrsCommand(short importMode) : base(importMode) {
        }

        //REQ:
        //  CRS Op      short
        //  GUI flag    short
        //  Client CRS  str
        //REP:
        //  This project's CRS  str
        //  OK                  str
        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress) {
            ICoordinateReferenceSystem projCrs = PetrelProject.PrimaryProject.GetCoordinateReferenceSystem();
            // A project with no CRS yields an empty name, which is sent as is and also turns off
            // the mismatch warning.
            string projCrsName = projCrs != null ? projCrs.Name : "";

            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: CRS op flag\n");
            operation = reader.ReadShort();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got CRS op {0}\n", operation);
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: GUI flag\n");
            // This local hides the static field of the same name and is only logged, which is why
            // the code below writes CrsCommand.warn explicitly.
            short warn = reader.ReadShort();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got gui flag {0}\n", warn);
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Client CRS\n");
            clientCrs = reader.ReadString();
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got client CRS {0}\n", clientCrs);

            if(writer != null) {
                Diag.Msg(Diag.MSG_CE_DEBUG, "SEND: our CRS {0}\n", projCrsName);
                writer.Write(projCrsName);
                Diag.Msg(Diag.MSG_CE_DEBUG, "SEND: status OK\n");
                writer.Write("OK");
                writer.Flush();
            }
            else {
                // Prompts only for the update operation when both names are non-empty and differ,
                // for example project "A" against client "B"; other operations never prompt.
                if(operation == CRS_OP_UPDATE && writer == null &&
                   !projCrsName.Equals("") && !clientCrs.Equals("") &&
                   !projCrsName.Equals(clientCrs) && CrsCommand.warn) {
                    DialogResult dr = MessageBox.Show(
                        "Warning: The Petrel project coordinate reference system '" + projCrsName + "'\n" + 
                        "does not match the T7 CRS '" + clientCrs + "'\n" + 
                        "\n" +
                        "Note that the T7 CRS name is for informational purposes only.\n" +
                        "No coordinate system conversions are applied to any data transferred\n" + 
                        "using this plugin\n" + 
                        "\n" + 
                        "Do you wish to continue?",
                        "Coordinate system mismatch",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Asterisk,
                        MessageBoxDefaultButton.Button1);
                    if(dr == DialogResult.No)
                        throw new UserAbortException();
                    CrsCommand.warn = false;
                }
            }
        }
    }
}
