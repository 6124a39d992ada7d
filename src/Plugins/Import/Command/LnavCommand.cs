/*
 * Handles a request to import navigation for one seismic line: it reads survey and line
 * identifiers, checks that the survey exists and that the line can be built, and replies with a
 * status string. Only when that first status is "OK" does it read the line geometry from the same
 * stream. It then builds either a 2D line in the survey or a random line on the survey's first
 * cube, maps it to the line guid and sends a second status. A refused request therefore gets one
 * reply and an accepted one gets two.
 */
using System;
using System.Collections.Generic;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Geometry;
using TT.Protocol;
using TT.Util;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.Shapes;


namespace TT.Plugins.Import.Command
{
    /// <summary>
    /// LnavCommand
    /// </summary>
    /// 
    public class LnavCommand : Command
    {
        /// <summary>
        /// Handle compares only against LINE_TYPE_2D, so every other lineType value, not just
        /// LINE_TYPE_ARB, takes the arbitrary-line path.
        /// </summary>
        public static short LINE_TYPE_2D = 0;
        public static short LINE_TYPE_ARB = 3;
        /// <summary>
        /// Compared against "DEPTH" to choose the vertical domain; any other value, including null,
        /// gives the time domain.
        /// </summary>
        private string clientDomain;
        private short lineType;
        /// <summary>
        /// Set only when a 2D line is created; it keeps its previous value after an arbitrary line
        /// or a failure, and starts out null.
        /// </summary>
        private SeismicLine2D lnavLine2d = null;

        public LnavCommand(short importMode,string clientDomain, short lineType) : base(importMode) { 
            this.clientDomain = clientDomain;
            this.lineType = lineType;
        }
        #region Command Members
        public override void Handle(DataReader reader, DataWriter writer, UCProgress progress)
        {
            string ret = "OK";

            Diag.Msg(1, "REC: Survey guid\n");
            string surveyGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", surveyGuid);

            Diag.Msg(1, "REC: Survey name\n");
            string surveyName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", surveyName);

            Diag.Msg(1, "REC: Line guid\n");
            string lineGuid = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", lineGuid);

            Diag.Msg(1, "REC: Line name\n");
            string lineName = reader.ReadString();
            Diag.Msg(1, "REC: got {0}\n", lineName);
            // The survey is looked up through the guid mapping; a missing survey stops the request
            // before any geometry is read.
            SeismicCollection survey = (SeismicCollection)DroidMapper.Instance.GetFirstDomainObject(surveyGuid, typeof(SeismicCollection));
            if (survey == null) ret = "ERR-W: Associated survey for line does not exist in Petrel";

            else
            {
                if (lineType == LINE_TYPE_2D)
                {
                    // An existing mapping for this line guid refuses the import; the message has
                    // no "ERR" prefix, but it still is not "OK", so no geometry is read.
                    SeismicLine2D line = (SeismicLine2D)DroidMapper.Instance.GetFirstDomainObject(lineGuid, typeof(SeismicLine2D));
                    if (line != null)
                        ret = "Skipping existing navigation for line " + lineName + ", update not supported";
                }
                else  //arbitrary lines
                {
                    //list of seismic cubes per collection
                    if (survey.SeismicCubeCount == 0)
                    {
                        // The random line is built on the survey's first cube, so a survey without
                        // cubes is refused here.
                        ret = "Unable to create random line, no seismic cube in survey";
                    }
                }
            }
            if (ret != "OK") Diag.Msg(0, "{0}\n", ret);


            if (writer != null)
            {
                Diag.Msg(1, "SEND: {0}\n", ret);
                writer.Write(ret);
                writer.Flush();
            }



            // The geometry is read only on this path, so after a refusal the rest of the request
            // is left unread in the stream.
            if (ret == "OK")
            {
                try
                {

                    // The line object is built from the reader and consumes the geometry that
                    // follows the first reply.
                    TTSeismicLine ttline = new TTSeismicLine(reader, false);
                    Domain vdomain = (this.clientDomain == "DEPTH" ? Domain.ELEVATION_DEPTH : Domain.ELEVATION_TIME);
                    // The offset is -4.0 for depth and -0.004 for time, the same magnitude scaled
                    // by 1000.
                    double vOffset = (this.clientDomain == "DEPTH" ? -4.000 : -0.004);
                    IIdentifiable ret2 = null;
                    if (lineType == LINE_TYPE_2D)
                    {
                        // The chained assignment stores the new line both in the field exposed by
                        // LnavLine2d and in ret2, which is used for the guid mapping.
                        ret2 = lnavLine2d = ttline.CreatePetrelLine2d(survey, typeof(sbyte), lineName, "No Seismic",vdomain, 1001, vOffset, 0);
                        Diag.Msg(0, "Created new 2D line {0} for survey {1}\n", lnavLine2d.SeismicLine2DCollection.Name, survey.Name);

                    }
                    else
                    {

                        // The earlier SeismicCubeCount check is what keeps cubes[0] from failing
                        // on an empty list.
                        List<SeismicCube> cubes = new List<SeismicCube>(survey.SeismicCubes);
                        ret2 = ttline.CreatePetrelLine3d(cubes[0], lineName);
                        Diag.Msg(0, "Created new 3D random line {0} for survey {1}\n", lineName, survey.Name);

                    }
                    // Only a non-null result is mapped, so later lookups by this line guid find
                    // the new line.
                    if (ret2 != null)
                        DroidMapper.Instance.SetDroid(lineGuid, ret2);

                }
                catch (Exception e)
                {
                    Diag.Msg(0, "{0}\n{1}\n", e.Message, e.StackTrace);
                    // The error text replaces "OK" in the second reply; the line may still be
                    // partly created.
                    ret = "ERR-W: " + e.Message;
                }
                //Send valida res back to client
                if (writer != null)
                {
                    Diag.Msg(1, "SEND: ack {0}\n", ret);
                    writer.Write(ret);
                    writer.Flush();
                }

            }
        }
        public SeismicLine2D LnavLine2d{
            get {
                return lnavLine2d;
            }
        }
        #endregion


    }
}
