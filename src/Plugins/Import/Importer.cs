/*
 * Drives one import session as a command interpreter over a protocol stream. Import first runs the
 * login exchange to learn the import mode, error mode, project domain and peer protocol version.
 * It then loops, reading a sentinel and a command name and handing the stream to the matching
 * command handler, until EXIT or an abort. Local variables carry results from one command to later
 * ones: the CAT category, GNAV cube, LINE type, LNAV line, HRZN or FPLN color and list id, HADF
 * and ADEF definitions, EDST styles and the last RCPG. After the loop, collected check-shot
 * trajectories and strain runs are finished in a second pass.
 */
using System;
using System.Collections.Generic;
using Slb.Ocean.Petrel.DomainObject.Internal;
using Slb.Ocean.Petrel.UI.Controls;
using Slb.Ocean.Petrel.Modeling;
using Slb.Ocean.Petrel.Workflow;
using Slb.Ocean.Petrel.UI;
using Slb.Ocean.Petrel.Basics;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.StructuralGeology;
using Slb.Ocean.Petrel.DomainObject.FrameworkModeling;
using Slb.Ocean.Petrel;
using System.Drawing;
using System.Diagnostics;
using TT.CDO;
using TT.Protocol;
using TT.Util;
using TT.Plugins.Import.Command;
using Horizon = Slb.Ocean.Petrel.DomainObject.Well.Horizon;

namespace TT.Plugins.Import
{
    public class Importer
    {
        /// <summary>
        /// Source of the sentinels, the command names and each command's payload, read by the
        /// handlers themselves.
        /// </summary>
        private DataReader reader;
        /// <summary>
        /// Reply channel; it may be null, and the progress setup, the unknown-command reply and
        /// ShowAborted all check for that.
        /// </summary>
        private DataWriter writer;

        public Importer(DataReader reader, DataWriter writer)
        {
            this.reader = reader;
            this.writer = writer;
        }

        /// <summary>
        /// Returns 0 when the stream ends with EXIT and 1 when the user aborts. It returns -1 when
        /// a command fails while the error mode is 1; with any other error mode a failed command is
        /// logged and the loop goes on to the next sentinel.
        /// </summary>
        public int Import()
        {
            short importMode, errMode;
            string command = "", listGuid = "", category = "";
            int ret = 0;
            int servProtoVer;
            SeismicCube Cube3D = null;			// When reading single Cube3D
            SeismicLine2D Line2D = null;		// When readin a line within an LNAV
            // Trajectories with check shots, kept until every well of the session exists.
            List<WtrjCommand> wtrjList = new List<WtrjCommand>();
            Dictionary<int, Horizon> horizonPositionMap = new Dictionary<int, Horizon>();	// Maps where well pick positions must be added
            // Maps each ADEF name to its unit domain, for the WATT commands that follow.
            Dictionary<string, short> userUnitMap = new Dictionary<string, short>();
            // HADF definitions by name, handed to both horizon attribute commands.
            Dictionary<string, HadfCommand> hadfs = new Dictionary<string, HadfCommand>();
            // Strain runs seen in EDVF data, revisited after the loop for despiked values.
            List<EdRunDomainObject> edRunList = new List<EdRunDomainObject>();
            // An RCPG whose grid update is held back until a command other than RFLT or PROG
            // arrives.
            RcpgCommand rcpgCommand = null;
            UCProgress progress;
            string projectDomain;
            Color color = new Color();
            TT.Util.EdvfStyleSettings edvfSettings = null;
            // LNAV uses this default until a LINE command sets the type.
            short lineType = LnavCommand.LINE_TYPE_2D;
            LoginCommand cmdLogin = new LoginCommand();

            // Login runs before the progress bar exists, hence the null progress. Its results fix
            // the modes, domain and protocol version for the whole session.
            cmdLogin.Handle(reader, writer, null);
            importMode = cmdLogin.ImportMode;
            errMode = cmdLogin.ErrorMode;
            projectDomain = cmdLogin.ProjectDomain;
            servProtoVer = cmdLogin.ClientProtoVer;

            // One progress object is shared by the reader, the writer and every handler, and the
            // finally block disposes it however the loop ends.
            progress = new UCProgress("Importing...");
            reader.Progress = progress;
            if (writer != null)
                writer.Progress = progress;

            try
            {
                // Main command processing loop.
                while (!command.Equals("EXIT"))
                {
                    Diag.Msg(1, "REC: Waiting for sentinel\n");
                    try
                    {
                        // Each command is preceded by a sentinel; the command name is read only
                        // after it.
                        reader.SkipSentinel();
                        Diag.Msg(1, "REC: Got sentinel\n");
                        Diag.Msg(1, "REC: Waiting for command\n");
                        command = reader.ReadString();
                    }
                    catch (TT.Protocol.UserAbortException)
                    {
                        // An abort while waiting sets EXIT so the while condition ends the loop.
                        // continue skips dispatch, yet the check-shot and strain passes after the
                        // loop still run.
                        ShowAborted();
                        command = "EXIT";
                        ret = 1;
                        continue;
                    }
                    // Only names shorter than ten characters are logged.
                    if (command.Length < 10)
                    {
                        Diag.Msg(1, "REC: Got command {0}\n", command);
                    }
                    try
                    {
                        // A pending RCPG grid is updated as soon as any other command arrives,
                        // EXIT included. RFLT and PROG leave it pending so RFLT can still work on
                        // its grids.
                        if (rcpgCommand != null && rcpgCommand.TTGrid != null && rcpgCommand.Grid != null)
                            if (!command.Equals("RFLT") && !command.Equals("PROG"))
                            {
                                // The field is cleared before UpdateGrid, so a failing update is
                                // not tried again on every later command.
                                RcpgCommand pendingRcpg = rcpgCommand;
                                rcpgCommand = null;
                                pendingRcpg.UpdateGrid(progress);
                            }
                        if (command.Equals("OFFSET"))
                        {
                            OffsetCommand cmd = new OffsetCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("CRS"))
                        {
                            CrsCommand cmd = new CrsCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("CAT"))
                        {
                            CatCommand cmd = new CatCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                            // The category applies to the LIST, HRZN, FPLN and STRI commands that
                            // follow.
                            category = cmd.Category;
                        }
                        else if (command.Equals("SRVY"))
                        {
                            SrvyCommand cmd = new SrvyCommand(importMode, servProtoVer);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("GNAV"))
                        {
                            GnavCommand cmd = new GnavCommand(importMode, projectDomain);
                            cmd.Handle(reader, writer, progress);
                            // The cube set here is the target of the next SEIS3D.
                            Cube3D = cmd.GnavCube;
                        }
                        else if (command.Equals("SEIS3D"))
                        {
                            Seis3dCommand cmd = new Seis3dCommand(importMode, servProtoVer, Cube3D);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("LINE"))
                        {
                            LineCommand cmd = new LineCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                            // LINE only changes the line type that the next LNAV uses.
                            lineType = cmd.LineType;
                        }
                        else if (command.Equals("LNAV"))
                        {
                            LnavCommand cmd = new LnavCommand(importMode, projectDomain, lineType);
                            cmd.Handle(reader, writer, progress);
                            // The line set here is the target of the next SEIS2D.
                            Line2D = cmd.LnavLine2d;
                        }
                        else if (command.Equals("SEIS2D"))
                        {
                            Seis2dCommand cmd = new Seis2dCommand(importMode, servProtoVer, Line2D);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("PROG"))
                        {
                            ProgCommand cmd = new ProgCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("LIST"))
                        {
                            ListCommand cmd = new ListCommand(importMode, category);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("HRZN"))
                        {
                            HrznCommand cmd = new HrznCommand(importMode, category, projectDomain, servProtoVer);
                            cmd.Handle(reader, writer, progress);
                            // HRZN and FPLN both set the color and list id that HZAZ3D, HZAZ2D,
                            // SPTS and STRI use; whichever came last wins.
                            color = cmd.Color;
                            listGuid = cmd.ListGuid;
                        }
                        else if (command.Equals("HZAZ3D"))
                        {
                            Hzaz3dCommand cmd = new Hzaz3dCommand(importMode, color, listGuid, hadfs, projectDomain, servProtoVer);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("HZAZ2D"))
                        {
                            Hzaz2dCommand cmd = new Hzaz2dCommand(importMode, color, listGuid, hadfs, projectDomain, servProtoVer);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("FPLN"))
                        {
                            FplnCommand cmd = new FplnCommand(importMode, category, projectDomain, servProtoVer);
                            cmd.Handle(reader, writer, progress);
                            color = cmd.Color;
                            listGuid = cmd.ListGuid;
                        }
                        else if (command.Equals("FSEGS"))
                        {
                            FSegsCommand cmd = new FSegsCommand(importMode, projectDomain, servProtoVer);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("SPTS"))
                        {
                            SPtsCommand cmd = new SPtsCommand(importMode, servProtoVer, color, listGuid);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("STRI"))
                        {
                            STriCommand cmd = new STriCommand(importMode, servProtoVer, category, color, listGuid);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("SSEGS"))
                        {
                            SSegsCommand cmd = new SSegsCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("WELL"))
                        {
                            WellCommand cmd = new WellCommand(importMode, servProtoVer);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("WTRJ"))
                        {
                            // Only trajectories that come back with both a check shot and samples
                            // are kept.
                            WtrjCommand cmd = new WtrjCommand(importMode, servProtoVer);
                            cmd.Handle(reader, writer, progress);
                            // Accumulate any check-shot wells, for latter hook-up
                            if (cmd.CheckShot != null & cmd.Samples != null)
                                wtrjList.Add(cmd);
                        }
                        else if (command.Equals("WATT"))
                        {
                            WattCommand cmd = new WattCommand(importMode, servProtoVer, userUnitMap);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("ADEF"))
                        {
                            AdefCommand cmd = new AdefCommand(importMode, servProtoVer);
                            cmd.Handle(reader, writer, progress);
                            // A repeated ADEF name makes Add throw; the generic catch below logs
                            // it, or ends the import in error mode 1.
                            userUnitMap.Add(cmd.Name, cmd.UDomain);
                        }
                        else if (command.Equals("POLY"))
                        {
                            PolyCommand cmd = new PolyCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("WPCKS"))
                        {
                            // The map passed in is replaced by the one the command returns, so
                            // successive WPCKS commands build on the same horizon positions.
                            WpcksCommand cmd = new WpcksCommand(importMode, servProtoVer, horizonPositionMap);
                            cmd.Handle(reader, writer, progress);
                            horizonPositionMap = cmd.HorizonPositions;
                        }
                        else if (command.Equals("FNWK"))
                        {
                            FnwkCommand cmd = new FnwkCommand(importMode, projectDomain, servProtoVer);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("FNSF"))
                        {
                            FnsfCommand cmd = new FnsfCommand(importMode, servProtoVer);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("RESM"))
                        {
                            ResmCommand cmd = new ResmCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("RATM"))
                        {
                            RatmCommand cmd = new RatmCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("RCPG"))
                        {
                            RcpgCommand cmd = new RcpgCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                            // Handle reads the grid now; its update waits for the check at the top
                            // of a later pass.
                            rcpgCommand = cmd;
                        }
                        else if (command.Equals("RFZS"))
                        {
                            RfzsCommand cmd = new RfzsCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("RFLT"))
                        {
                            // RFLT works on the grids of the RCPG still pending, so it has to
                            // follow an RCPG with only RFLT or PROG in between.
                            RfltCommand cmd = new RfltCommand(importMode, rcpgCommand.Grid, rcpgCommand.TTGrid);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("ATTRIB"))
                        {
                            AttribCommand cmd = new AttribCommand(importMode, servProtoVer);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("SCDM"))
                        {
                            ScdmCommand cmd = new ScdmCommand(importMode, servProtoVer);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("SIDM"))
                        {
                            SidmCommand cmd = new SidmCommand(importMode, servProtoVer);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("EDSC"))
                        {
                            EdscCommand cmd = new EdscCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("EDMR"))
                        {
                            EdmrCommand cmd = new EdmrCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("EDPR"))
                        {
                            EdprCommand cmd = new EdprCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("EDDW"))
                        {
                            EddwCommand cmd = new EddwCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (command.Equals("EDVF"))
                        {
                            // Uses the styles from the latest EDST, or null if none has come yet.
                            EdvfCommand cmd = new EdvfCommand(importMode, edvfSettings);
                            cmd.Handle(reader, writer, progress);

                            // record all the strain runs
                            if (cmd.Edvf.refIdx >= (int)EdvfAttrStyle.AttrTypes.a1Magnitude && cmd.Edvf.refIdx <= (int)EdvfAttrStyle.AttrTypes.a3Ratio)
                            {
                                // Attribute indices from a1Magnitude through a3Ratio inclusive
                                // count as strain; this range relies on the order of the enum.
                                EdRunDomainObject run = cmd.Edvf.GetEdRun();
                                // Contains keeps one entry per run, so several EDVF commands for
                                // the same run queue it once.
                                if (!edRunList.Contains(run))
                                {
                                    edRunList.Add(run);
                                }
                            }
                        }
                        else if (command.Equals("EDST"))
                        {
                            EdstCommand cmd = new EdstCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                            edvfSettings = cmd.StyleSettings;
                        }
                        else if (command.Equals("HADF"))
                        {
                            HadfCommand cmd = new HadfCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                            // A repeated HADF name makes Add throw, handled like any other failed
                            // command.
                            hadfs.Add(cmd.Name, cmd);
                        }
                        else if (command.Equals("FNDA"))
                        {
                            FndaCommand cmd = new FndaCommand(importMode);
                            cmd.Handle(reader, writer, progress);
                        }
                        else if (!command.Equals("EXIT") && writer != null)
                        {
                            // Unknown names get an error reply only when a writer exists; without
                            // one they are ignored, and the loop reads the next sentinel.
                            writer.Write("ERR-W: Command not supported");
                            writer.Flush();
                        }
                    }
                    catch (TT.Protocol.UserAbortException)
                    {
                        // An abort inside a handler ends the session just as one during reading
                        // does.
                        ShowAborted();
                        command = "EXIT";
                        ret = 1;
                    }
                    catch (Exception x)
                    {
                        Diag.Msg(0, "{0}\n{1}\n", x.Message, x.StackTrace);
                        // With error mode 1 the first failure ends the import. The finally block
                        // still disposes progress, but the passes after the loop are skipped.
                        if (errMode == 1)
                            return -1;
                    }
                }

                // All done, Now add any check-shot well picks to the wells (must do this after all wells,
                //	have been imported in case CS well comes before a well being used as a check-shot
                //	data source well.
                if (wtrjList.Count > 0)
                {
                    // Errors here are only logged and do not change the return value.
                    try
                    {
                        WtrjCommand.SetCheckShotsForWells(wtrjList);
                    }
                    catch (Exception x)
                    {
                        Diag.Msg(0, "{0}\n{1}\n", x.Message, x.StackTrace);
                    }
                }

                // done, check if we can add in despiked strain values
                if (edRunList.Count > 0 && edvfSettings != null)
                {
                    try
                    {
                        // A fresh EdvfCommand with the final EDST styles handles all collected
                        // runs at once; this pass needs both runs and styles.
                        EdvfCommand despikedCmd = new EdvfCommand(importMode, edvfSettings);
                        despikedCmd.HandleStrainEdvf(edRunList);
                    }
                    catch (Exception x)
                    {
                        Diag.Msg(0, "{0}\n{1}\n", x.Message, x.StackTrace);
                    }
                }
            }
            finally
            {
                // Disposed on every exit path, including the early -1 return.
                progress.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Tells the user that the import was aborted; with a connected sender, the sender may
        /// have to be stopped as well.
        /// </summary>
        private void ShowAborted()
        {
            if (writer != null)
                PetrelLogger.InfoBox("Import aborted.\n\nYou may also need to manually\nstop the T7 Export Tool");
            else
                PetrelLogger.InfoBox("Import aborted.");
        }
    }
}
