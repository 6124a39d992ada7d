/*
 * Builds an empty seismic cube from the grid navigation the client sends, for a survey already
 * mapped by guid. An ack follows the survey header. If that ack is "OK", TTSeismicCube reads the
 * navigation from the stream. A cube is created only when the survey has no cubes yet, and
 * GnavCube exposes it. A second ack reports whether creation succeeded.
 */
using System;
using System.Windows.Forms;

using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Core;

using TT.Protocol;
using TT.Util;
using Slb.Ocean.Petrel.UI;

namespace TT.Plugins.Import.Command
{
  public class GnavCommand : TT.Plugins.Import.Command.Command
  {
    /// <summary>
    /// Stays null unless this Handle call created a cube.
    /// </summary>
    private SeismicCube gnavCube = null;
    private string clientDomain = null;

    public GnavCommand(short importMode, string clientDomain) : base(importMode) { 
      this.clientDomain = clientDomain;
    }

    public override void Handle(DataReader reader, DataWriter writer, UCProgress progress) {
      string ack = "OK";

      Diag.Msg(1, "REC: Survey guid\n");
      string surveyGuid = reader.ReadString();
      Diag.Msg(1, "REC: got {0}\n", surveyGuid);

      Diag.Msg(1, "REC: Survey name\n");
      string surveyName = reader.ReadString();
      Diag.Msg(1, "REC: got {0}\n", surveyName);

      SeismicCollection survey = DroidMapper.Instance.GetFirstDomainObject(surveyGuid, typeof(SeismicCollection))
        as SeismicCollection;

      if (survey == null)
        ack = "ERR-W: Survey " + surveyName + " does not exist in project";

      if (ack != "OK")
        Diag.Msg(Diag.L_0, "{0}\n", ack);
      if (writer != null) {
        Diag.Msg(1, "SEND: ack {0}\n");
        writer.Write(ack);
        writer.Flush();
      }

      if (ack == "OK") {
        // The navigation is read before the cube count is checked, so the stream is consumed even
        // when creation is skipped.
        TTSeismicCube seisCube = new TTSeismicCube(reader);
        if (survey.SeismicCubeCount == 0) {
          Diag.Msg(Diag.L_0, "Creating seismic cube from T7 grid navigation for survey {0}...\n", surveyName);
          try {
            Domain domain = clientDomain == DomUtils.DOM_DEPTH ? Domain.ELEVATION_DEPTH : Domain.ELEVATION_TIME;
            int numZ;
            double zStep, firstZ;
            // T7 has units mixed up. Use T7 units, independently of project
            if (seisCube.NumZ > 0) {
              numZ = seisCube.NumZ;
              zStep = seisCube.ZStep;
              firstZ = seisCube.FirstZ;
            }
            else {
              numZ = 1001;
              zStep = (clientDomain == DomUtils.DOM_DEPTH) ? -4.0 : -0.004;
              firstZ = 0.0;
            }
            // The cube is created with sbyte samples and the name "No Seismic".
            gnavCube = seisCube.CreatePetrelCube(survey, typeof(sbyte), "No Seismic", domain, numZ, zStep, firstZ);
          }
          catch (Exception ex) {
            Diag.Msg(Diag.L_0, "{0}\n{1}\n", ex.Message, ex.StackTrace);
            ack = "ERR-W: " + ex.Message;
          }
        }
        else {
          // A survey that already has cubes keeps them, and the ack stays "OK".
          Diag.Msg(Diag.L_0, "Skipping existing grid for for survey {0}, update not supported...\n", surveyName);
        }

        // The second ack is "OK" both on creation and on skip.
        if (writer != null) {
          Diag.Msg(1, "SEND: {0}\n", ack);
          writer.Write(ack);
          writer.Flush();
        }
      }
    }

    public SeismicCube GnavCube {
      get {
        return this.gnavCube;
      }
    }
  }
}
