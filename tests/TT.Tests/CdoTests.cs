/*
 * Defines Strain, a small project of custom domain objects: a scenario, a run, a well path, a
 * vector field and a trimesh with one continuous and one dictionary display method. The command
 * and view tests share it too. The test here builds a Strain and reopens the project, then fetches
 * every object again by its droid. It checks that names, geometry, attribute arrays and parent
 * links came back, and that deleting still works on the reloaded objects.
 */
using System.Collections.Generic;
using System.Drawing;
using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using TT.CDO;
using TT.Util;
using Xunit;

namespace TT.Tests
{
    public class CdoTests : ProjectTest
    {
        /// <summary>A scenario with a model run holding a well path and a vector field, and a trimesh with both display methods.</summary>
        internal class Strain
        {
            public EdScenarioDomainObject Scenario;
            public EdRunDomainObject Run;
            public EdWellPathDomainObject WellPath;
            public EdVectorFieldDomainObject Field;
            public TrimeshDomainObject Mesh;
            public ContinuousDMDomainObject Continuous;
            public DictionaryDMDomainObject Dictionary;

            /// <summary>
            /// Builds everything in the primary project. The field and path live in a run inside a
            /// scenario folder, and the trimesh sits in its own Shapes collection.
            /// </summary>
            public Strain()
            {
                ModelCollection models = PetrelProject.PrimaryProject.CreateModelCollection("Models");
                Scenario = EdScenarioDomainObject.CreateScenario(models, "sc", "Scenario", Color.Red);
                Run = EdRunDomainObject.CreateModelRun(EdFolderDomainObject.CreateEDFolder(Scenario, 50, 31), "run", "Run", Color.Blue);
                // Two points going from depth -10 to -20. The XYZ range is set by hand to match
                // them: X 0 to 5, Y 0, Z -20 to -10.
                WellPath = EdWellPathDomainObject.CreateWellPath(Run, "Path", 55, new[] { new Point3(0, 0, -10), new Point3(5, 0, -20) }, new XYZRange(0, 5, 0, 0, -20, -10));
                List<VectorFieldPoint> points = new List<VectorFieldPoint> { new VectorFieldPoint(new Point3(1, 2, -3), new Vector3(0, 0, 1), 0.5f) };
                EdvfAttrStyle style = new EdvfAttrStyle { Symbol = 0, ScaleValue = 1, RadScaleValue = 1, FixedColor = Color.Green };
                // One point at (1, 2, -3) with magnitude 0.5. The magnitude range and XYZ range
                // both collapse to that single value, and refIdx is 2.
                Field = EdVectorFieldDomainObject.CreateVectorField(EdFolderDomainObject.CreateEDFolder(Run, 53, -1), "E1", Domain.ELEVATION_DEPTH.Template,
                    points, null, null, new SRange1<float>(0.5f, 0.5f), new XYZRange(1, 1, 2, 2, -3, -3), 2, style);

                Mesh = TrimeshDomainObject.CreateTrimesh(PetrelProject.PrimaryProject.CreateCollection("Shapes"), "tri", "Mesh", Color.Yellow, Domain.ELEVATION_DEPTH);
                // One triangle at depth -1. Its texture coordinates put (0,0) at the origin, 1
                // along X at (10,0) and 1 along Y at (0,10), so ST equals the position divided by
                // 10.
                Mesh.Points = new[] { new Point3(0, 0, -1), new Point3(10, 0, -1), new Point3(0, 10, -1) };
                Mesh.Normals = new[] { new Direction3(0, 0, 1), new Direction3(0, 0, 1), new Direction3(0, 0, 1) };
                Mesh.Triangles = new[] { new IndexedTriangle(0, 1, 2) };
                Mesh.STs = new[] { new ST(0, 0), new ST(1, 0), new ST(0, 1) };
                Mesh.Range = new XYZRange(0, 10, 0, 10, -1, -1);
                var ds = CustomDataSourceFactory.Instance.Get(DataManager.DataSourceManager);
                Continuous = new ContinuousDMDomainObject(ds, Mesh, "Amplitude", Color.White, 0, "Amplitude");
                Continuous.Size = new Size(2, 2);
                // Four values for the 2x2 size, spanning exactly the declared range of 1 to 4.
                Continuous.AttribValues = new[] { 1f, 2f, 3f, 4f };
                Continuous.AttribRange = new SRange1<float>(1, 4);
                Mesh.AddDisplayMethod(Continuous);
                Dictionary = new DictionaryDMDomainObject(ds, Mesh, "Facies", Color.White);
                Dictionary.Size = new Size(2, 2);
                // Values are 0 or 1, with one name given for each of the two values.
                Dictionary.AttribValues = new[] { 0, 1, 1, 0 };
                Dictionary.CmapNames = new[] { "Sand", "Shale" };
                // Display methods are added as Amplitude then Facies, the order the reopen test
                // expects back.
                Mesh.AddDisplayMethod(Dictionary);
            }
        }

        /// <summary>
        /// Looks the object up through the data source manager by its droid. The as cast yields
        /// null if the resolved object is not of type T.
        /// </summary>
        private static T Resolve<T>(IIdentifiable o) where T : class
        {
            return DataManager.DataSourceManager.Resolve(o.Droid) as T;
        }

        [Fact]
        public void CustomObjectsAreFoundAgainAfterTheProjectIsReopened()
        {
            Strain s = new Strain();
            // After reopening, every object is fetched again by the droid of the instance made
            // before, so the assertions see what was reloaded.
            Reopen();

            EdScenarioDomainObject scenario = Resolve<EdScenarioDomainObject>(s.Scenario);
            Assert.Equal("Scenario", scenario.Name);
            List<IIdentifiable> all = new List<IIdentifiable>();
            // Collects the scenario's custom objects into the list, which is expected to include
            // the resolved run.
            scenario.GetEdObjects(all, null);
            EdRunDomainObject run = Resolve<EdRunDomainObject>(s.Run);
            Assert.Contains(run, all);
            EdWellPathDomainObject path = Resolve<EdWellPathDomainObject>(s.WellPath);
            // Same, not just Equal: the reloaded path's parent must be the very run instance that
            // resolving returned.
            Assert.Same(run, path.Parent);
            Assert.Equal(new Point3(5, 0, -20), path.Path[1]);
            EdVectorFieldDomainObject field = Resolve<EdVectorFieldDomainObject>(s.Field);
            Assert.Same(run, field.GetEdRun());
            Assert.Equal(0.5f, field.VPoints[0].Magnitude);
            Assert.Equal(new Point3(1, 2, -3), field.VPoints[0].Point);

            TrimeshDomainObject mesh = Resolve<TrimeshDomainObject>(s.Mesh);
            Assert.Equal(new Point3(10, 0, -1), mesh.Points[1]);
            Assert.Equal(2, mesh.Triangles[0].Vertex3);
            Assert.Equal(1f, mesh.STs[2].T);
            Assert.Equal(new[] { "Amplitude", "Facies" }, mesh.DisplayMethods.ConvertAll(d => d.Name));
            Assert.Equal(new[] { 1f, 2f, 3f, 4f }, Resolve<ContinuousDMDomainObject>(s.Continuous).AttribValues);
            // Strain sets no color table, so the reloaded continuous method is expected to carry
            // one named General.
            Assert.Equal("General", Resolve<ContinuousDMDomainObject>(s.Continuous).ColorTable.Name);
            Assert.Equal(new[] { "Sand", "Shale" }, Resolve<DictionaryDMDomainObject>(s.Dictionary).CmapNames);

            // Deleting a display method after the reload still takes it out of its trimesh.
            mesh.DisplayMethods[0].Delete();
            Assert.Single(mesh.DisplayMethods);
            path.Delete();
            // Deleting the reloaded path must also drop it from the run's droid lookup.
            Assert.Null(run.ItemForDroid(s.WellPath.Droid));
        }
    }
}
