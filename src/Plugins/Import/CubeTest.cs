using System;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Basics;
using Slb.Ocean.Petrel.DomainObject;

namespace TT.Plugins.Import
{
    /// <summary>
    /// Test helper that builds a size x size x size cube in the primary project and fills every
    /// trace with a repeating -128..127 ramp.
    /// </summary>
    public class CubeTest
    {
        public static void RunTest(int size)
        {
            SeismicCollection col = null;
            SeismicCube cube = null;
            ITransaction trans;

            using (trans = DataManager.NewTransaction())
            {
                try
                {
                    col = CreateSeismicCollection(trans);
                    cube = CreateSeismicCube(trans, col, size);
                }
                finally
                {
                    trans.Commit();
                }
            }            

            // A second transaction writes the samples, so it works on the cube committed by the
            // first one.
            using (trans = DataManager.NewTransaction())
            {
                try
                {                    
                    // The cube must be locked in this transaction before its traces are written.
                    trans.Lock(new object[] {cube});

                    foreach(ITrace trace in cube.Traces)
                    {
                        // Each trace restarts the ramp at -128, so all traces hold the same
                        // values.
                        float sampleval = -128;
                        for (int i=0; i < cube.NumSamplesIJK.K; i++)
                        {
                            trace[i] = sampleval;
                            sampleval++;
                            // Wrapping keeps values within the sbyte storage range, so the ramp
                            // repeats every 256 samples: sample 256 gets -128 again.
                            if (sampleval > 127)
                                sampleval = -128;
                        }
                    }

                }
                finally
                {
                    trans.Commit();
                }
            }
            
             
            }

        private static SeismicCube CreateSeismicCube(ITransaction trans, SeismicCollection coll, int size)
        {
            Index3 dimensions = new Index3(size, size, size); // cube size including fast, slow and vertical.

            float maxLength = 50f;

            Vector3 M1 = new Vector3(maxLength*Math.Sin(0*Math.PI/180),  // X
                                     maxLength*Math.Cos(0*Math.PI/180),  // Y
                                     0);                                 //Z
            // An azimuth of 90 degrees gives about (50, 0, 0), so J steps along +X.
            Vector3 M2 = new Vector3(maxLength*Math.Sin(90*Math.PI/180), // X
                                     maxLength*Math.Cos(90*Math.PI/180), // Y
                                     0);                                 // Z

            // Seismic interval.
            float sampleInterval = -0.050f;
            // A negative interval makes Z fall by 0.05 per sample as K increases.
            Vector3 M3 = new Vector3(0, 0, sampleInterval);

            SeismicCube ind = coll.CreateSeismicCube(
                dimensions, new Point3(0, 0, 0), // Origin in I/J = 0/0 of the seismic cube the motion vectors
                            // points from.
                M1,                         // Vector defining increasing I from 0 for the seismic cube.
                            // Note: In a survey geographical sense the projected x is the first coordinate in the
                            // vector and the projected y the second coordinate in the vector.
                M2,                         // Vector defining increasing J from 0 for the seismic cube.
                            // Note: In a survey geographical sense the projected x is the first coordinate in the
                            // vector and the projected y the second coordinate in the vector.
                M3,                         // Vector defining increasing K from 0 for the seismic cube.
                new Index2(0, 0),            // Mapping to first trace coordinate.
                new Index2(1, 1),            // Mapping to last trace coordinate.
                typeof(sbyte),               // Storage type of the seismic cube
                Domain.ELEVATION_TIME,      // Domain. If none, use Domain.UNKNOWN.
                PetrelProject.WellKnownTemplates.SeismicColorGroup.SeismicDefault,
                new Range1<double>(-128.0, 127.0));  // Color range.

            return ind;
        }

        private static SeismicCollection CreateSeismicCollection(ITransaction trans)
        {
            // If one does not already exist.
            SeismicRoot seismicData = SeismicRoot.Get(PetrelProject.PrimaryProject);
            SeismicProject seismicProject = null;
            // The root is locked only when a seismic project has to be created under it. Otherwise
            // the existing project is locked before a survey collection is added to it.
            if (!seismicData.HasSeismicProject)
            {
                trans.Lock(new object[] {seismicData});
                seismicProject = seismicData.CreateSeismicProject();
            }
            else
            {
                seismicProject = SeismicRoot.Get(PetrelProject.PrimaryProject).SeismicProject;
                trans.Lock(new object[] { seismicProject });
            }
            // Each call adds another "Test" survey collection holding a new "Test" seismic
            // collection.
            SurveyCollection survColl = seismicProject.CreateSurveyCollection("Test");
            return survColl.CreateSeismicCollection("Test");
        }
    }
}
