/*
 * Checks the custom 3D renderer factory, picking and statistics on the Strain scenario. Scene
 * graphs returned by the factory are searched with Nodes for node types such as triangle sets,
 * textures, line sets and cones. The same returned node is inspected again after an object's
 * OnChanged, so the test expects rebuilds to happen in place.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OIV.Inventor;
using OIV.Inventor.Details;
using OIV.Inventor.Nodes;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.UI;
using TT.CDO;
using TT.CDO.Renderer;
using Xunit;

namespace TT.Tests
{
    public class CdoViewTests : ProjectTest
    {
        private readonly CdoTests.Strain s;
        private readonly Window3D window = new Window3D("3D");
        private readonly Custom3DRendererFactory factory = new Custom3DRendererFactory();

        public CdoViewTests()
        {
            s = new CdoTests.Strain();
        }

        /// <summary>
        /// Walks an Open Inventor graph depth first, yielding each node before its children. Only
        /// SoGroup nodes are descended into, so a leaf yields just itself.
        /// </summary>
        private static IEnumerable<SoNode> Nodes(SoNode node)
        {
            yield return node;
            SoGroup g = node as SoGroup;
            if (g != null)
                for (int i = 0; i < g.GetNumChildren(); i++)
                    foreach (SoNode n in Nodes(g.GetChild(i)))
                        yield return n;
        }

        [Fact]
        public void TheRendererFactoryBuildsEachTypesSceneAndRebuildsOnChange()
        {
            Window3DRendererContext context = new Window3DRendererContext(window);
            window.ShowObject(s.Mesh);
            SoNode mesh = factory.Create(s.Mesh, context);
            Assert.IsType<TrimeshRenderer>(mesh);
            SoVertexProperty vertices = (SoVertexProperty)Nodes(mesh).OfType<SoIndexedTriangleSet>().Single().vertexProperty.Value;
            Assert.Equal(3, vertices.vertex.Count);

            s.Mesh.Points = new[] { new Point3(0, 0, -2), new Point3(20, 0, -2), new Point3(0, 20, -2) };
            s.Mesh.OnChanged();
            // The node created before the change is queried again, so the new points must show up
            // in the same renderer. Vertex 1 moved from X 10 to 20.
            vertices = (SoVertexProperty)Nodes(mesh).OfType<SoIndexedTriangleSet>().Single().vertexProperty.Value;
            Assert.Equal(20f, vertices.vertex[1].X);

            // Showing a display method hides the plain mesh and textures it instead.
            window.ShowObject(s.Continuous);
            Assert.Empty(Nodes(mesh).OfType<SoIndexedTriangleSet>());
            // Four colors, one per texel of the 2x2 size, set before the textured node is built.
            s.Continuous.Colors = new[] { -1, -1, -1, -1 };
            SoNode textured = factory.Create(s.Continuous, context);
            // The texture image takes its 2x2 size from the display method's Size.
            Assert.Equal(new SbVec2i32(2, 2), Nodes(textured).OfType<SoTexture2>().First().image.Size);

            window.ShowObject(s.WellPath);
            SoNode path = factory.Create(s.WellPath, context);
            Assert.NotEmpty(Nodes(path).OfType<SoLineSet>());
            // A path of one point has no segment to draw.
            s.WellPath.Path = new[] { new Point3(0, 0, -10) };
            s.WellPath.OnChanged();
            Assert.Empty(Nodes(path).OfType<SoLineSet>());
            window.ShowObject(s.Field);
            Assert.NotEmpty(Nodes(factory.Create(s.Field, context)).OfType<SoCone>());

            window.Domain = Domain.ELEVATION_TIME;
            // The mesh was created in the depth domain, so the factory is expected to decline it
            // once the window shows time.
            Assert.False(factory.CanCreate(s.Mesh, context));
        }

        [Fact]
        public void PickingReportsTheDisplayMethodValueAtThePoint()
        {
            Window3DRendererContext context = new Window3DRendererContext(window);
            window.ShowObject(s.Mesh);
            window.ShowObject(s.Continuous);
            SoNode node = factory.Create(s.Continuous, context);

            // At (7.5, 7.5) the texture coordinates are 0.75, 0.75: row 1, column 1 of the 2x2 image.
            SoPickedPoint hit = new SoPickedPoint(new SoPath(node), new SoFaceDetail(0, 1, 2), new SbVec3f(7.5f, 7.5f, -1));
            Window3DPickedPoint point = new Window3DPickedPoint(hit, new Point3(7.5, 7.5, -1));
            factory.GetPickInfo(s.Continuous, point, context);
            Assert.Contains("Trimesh: Mesh", point.PickString);
            // Texel row 1, column 1 of the 2x2 grid is the fourth attribute value, 4.
            Assert.Contains("Value: 4", point.PickString);

            // The first texel has a value too.
            point = new Window3DPickedPoint(new SoPickedPoint(new SoPath(node), new SoFaceDetail(0, 1, 2), new SbVec3f(2.5f, 2.5f, -1)), new Point3(2.5, 2.5, -1));
            factory.GetPickInfo(s.Continuous, point, context);
            // At (2.5, 2.5) ST is 0.25, 0.25, which falls in row 0, column 0, the first value 1.
            Assert.Contains("Value: 1", point.PickString);
        }

        [Fact]
        public void StatisticsGiveEachTypesRanges()
        {
            CustomStatisticsFactory stats = new CustomStatisticsFactory();
            List<AxisInfoItem> mesh = stats.GetStatistics(s.Mesh).Axes.ToList();
            Assert.Equal(new[] { "X", "Y", "Depth" }, mesh.Select(a => a.Name));
            // X max 10 comes from the trimesh range of 0 to 10.
            Assert.Equal(10, mesh[0].Max);
            // The continuous method has one axis, whose max is the top of its values and range, 4.
            Assert.Equal(4, stats.GetStatistics(s.Continuous).Axes.Single().Max);
            Assert.Equal("Magnitude", stats.GetStatistics(s.Field).Axes.First().Name);
            // The well path's last axis has min -20, the deepest Z of its range.
            Assert.Equal(-20, stats.GetStatistics(s.WellPath).Axes.Last().Min);
            // The scenario has no statistics, so null is expected.
            Assert.Null(stats.GetStatistics(s.Scenario));
        }
    }
}
