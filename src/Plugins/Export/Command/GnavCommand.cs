using Slb.Ocean.Core;
using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.Seismic;
using Slb.Ocean.Petrel.Well;
using Slb.Ocean.Petrel.DomainObject;

using TT.Util;
using TT.Protocol;

namespace TT.Plugins.Export.Command
{
    /// <summary>
    /// Class for populating and sending a GNAV export command to Tetra Tools
    /// </summary>
    public class GnavCommand : ExportCommand
    {
        private SeismicCollection coll_;
        private TTSeismicCube ttCube_;
        private short dataFormat_;      // 0=twt, 1=depth
        private string surveyName_;

        /// <summary>
        /// Constructs a GNAV command.
        /// </summary>
        /// <param name="coll">The Petrel SeismicCollection containing the survey to export</param>
        /// <param name="ttCube">The TT cube export format describing the survey to export</param>
        /// <param name="dataFormat">0=time or 1=depth, format in which to export the survey data</param>
        /// <param name="surveyName">The name to assign to the survey in TT</param>
        public GnavCommand(SeismicCollection coll, TTSeismicCube ttCube, short dataFormat, string surveyName)
        {
            coll_ = coll;
            ttCube_ = ttCube;
            dataFormat_ = dataFormat;
            surveyName_ = surveyName;
        }

        /// <summary>
        ///  Executes the command
        /// </summary>
        /// <param name="reader">The TT data reader to use to read the response</param>
        /// <param name="writer">The TT data writer to use to send the request</param>
        /// <param name="progress">An optional progress display</param>
        public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
        {
            string ok = "OK";
            Diag.Msg(1, "SEND: Sentinel\n");
            writer.WriteSentinel();

            Diag.Msg(1, "SEND: GNAV request\n");
            writer.Write("GNAV");

            string guid = DroidMapper.Instance.GetGuid(coll_, true);
            Diag.Msg(1, "SEND: Survey guid {0}\n", guid);
            writer.Write(guid);

            Diag.Msg(1, "SEND: Survey name {0}\n", surveyName_);
            writer.Write(surveyName_);

            writer.Flush();

            if (reader != null)
            {
                Diag.Msg(1, "REC: acknowledgement\n");
                ok = reader.ReadString();
                Diag.Msg(1, "REC: got {0}\n", ok);
                checkAndThrow(ok);
            }

            if (ok == "OK")
            {
                Domain elevDomain;
                // Any value other than 0 or 1 passes a null domain to the cube writer.
                switch (dataFormat_)
                {
                case 0: elevDomain = Domain.ELEVATION_TIME; break;
                case 1: elevDomain = Domain.ELEVATION_DEPTH; break;
                default: elevDomain = null; break;
                }
                // The cube geometry is sent only after the server accepted the header, and then a
                // second acknowledgement is expected.
                ttCube_.Write(writer, elevDomain);
                

                writer.Flush();
                // With no reader neither acknowledgement is read, so the cube is sent without
                // waiting.
                if (reader != null)
                {
                    Diag.Msg(1, "REC: ack\n");
                    ok = reader.ReadString();
                    Diag.Msg(1, "REC: got {0}\n", ok);
                    checkAndThrow(ok);
                }
            }
        }
    }
}
