// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject.PillarGrid): pillar grids with
// their pillars, faults, horizons and cell properties. A pillar keeps its control points and, for
// each of the four cells around it, the depths of its nodes (one a layer boundary).
using System;
using System.Collections.Generic;
using System.Linq;
using Slb.Ocean.Basics;
using Slb.Ocean.Geometry;

namespace Slb.Ocean.Petrel.DomainObject
{
    /// <summary>The four cells around a pillar.</summary>
    public enum Direction { NE, SE, SW, NW }

    /// <summary>The corners of a cell; I runs east and J north.</summary>
    public enum Corner { NorthEast, SouthEast, SouthWest, NorthWest }
}

namespace Slb.Ocean.Petrel.DomainObject.PillarGrid
{
    public class PillarGridRoot
    {
        private PillarGridRoot() { }
        public static PillarGridRoot Get(Project project) { return new PillarGridRoot(); }

        /// <summary>
        /// This stub ignores extents and rotation, so the grid keeps only its cell counts, and its
        /// pillars start with no control points and NaN nodes, which leaves BoundingBox all NaN
        /// until points are set; Petrel lays out the new grid's geometry from these arguments.
        /// </summary>
        public Grid CreateGrid(ModelCollection parent, string name, Box3 extents, Index3 numCells, Angle rotation)
        {
            return new Grid(name, parent, numCells);
        }

        public IEnumerable<Grid> GetGrids(ModelCollection collection) { return collection.ChildObjects.OfType<Grid>(); }
    }

    public enum PillarType { Linear, TwoPoint }

    public class Pillar
    {
        private readonly Dictionary<Direction, double[]> nodes = new Dictionary<Direction, double[]>();
        private readonly int numNodes;

        internal Pillar(Index2 index, int numNodes)
        {
            PillarIndex = index;
            this.numNodes = numNodes;
            ControlPoints = new Point3[0];
            SetNodes(Enumerable.Repeat(double.NaN, numNodes).ToArray());
        }

        public Index2 PillarIndex { get; private set; }
        public PillarType PillarType { get; set; }
        public Point3[] ControlPoints { get; private set; }
        public void SetControlPoints(Point3[] points) { ControlPoints = (Point3[])points.Clone(); }

        public void SetNodes(double[] zs)
        {
            foreach (Direction d in Enum.GetValues(typeof(Direction)))
                SetNodes(d, zs);
        }

        public void SetNodes(Direction dir, double[] zs) { nodes[dir] = (double[])zs.Clone(); }
        public double[] GetNodes(Direction dir) { return (double[])nodes[dir].Clone(); }
    }

    public class Grid : ProjectObject
    {
        private readonly Pillar[,] pillars;

        internal Grid(string name, ProjectObject parent, Index3 numCells) : base(name, parent)
        {
            NumCellsIJK = numCells;
            pillars = new Pillar[numCells.I + 1, numCells.J + 1];
            for (int i = 0; i <= numCells.I; i++)
                for (int j = 0; j <= numCells.J; j++)
                    pillars[i, j] = new Pillar(new Index2(i, j), numCells.K + 1);
            new PropertyCollection("Properties", this);
            new FaultCollection("Faults", this);
        }

        public Index3 NumCellsIJK { get; private set; }
        /// <summary>Pillar grids are in depth.</summary>
        public Domain Domain { get { return Domain.ELEVATION_DEPTH; } }
        public Index2 NumPillarsIJ { get { return new Index2(NumCellsIJK.I + 1, NumCellsIJK.J + 1); } }
        public PropertyCollection PropertyCollection { get { return Children<PropertyCollection>().First(); } }
        public FaultCollection FaultCollection { get { return Children<FaultCollection>().FirstOrDefault(); } }
        public IEnumerable<Horizon> Horizons { get { return Children<Horizon>(); } }
        public Pillar GetPillarAt(Index2 index) { return pillars[index.I, index.J]; }
        public IEnumerable<Pillar> Pillars { get { return pillars.Cast<Pillar>(); } }
        public Horizon CreateHorizonAt(int k, string name) { return new Horizon(name, this, k); }

        /// <summary>The box around the pillars' control points.</summary>
        public Box3 BoundingBox
        {
            get
            {
                Point3[] points = Pillars.SelectMany(p => p.ControlPoints).ToArray();
                if (points.Length == 0)
                    return new Box3(double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN);
                return new Box3(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z), points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z));
            }
        }

        /// <summary>The index that the user sees; this stand-in's grids have their origin at I=0, J=0.</summary>
        public Index2 ConvertIndexToUI(Index2 index) { return index; }

        /// <summary>The cell in that direction from a pillar.</summary>
        public Index2 ToCellIndex(Index2 pillar, Direction dir)
        {
            switch (dir)
            {
                case Direction.NE: return new Index2(pillar.I, pillar.J);
                case Direction.NW: return new Index2(pillar.I - 1, pillar.J);
                case Direction.SW: return new Index2(pillar.I - 1, pillar.J - 1);
                default: return new Index2(pillar.I, pillar.J - 1);
            }
        }

        /// <summary>The corner of that cell which the pillar is.</summary>
        public Corner ToCorner(Direction dir)
        {
            switch (dir)
            {
                case Direction.NE: return Corner.SouthWest;
                case Direction.NW: return Corner.SouthEast;
                case Direction.SW: return Corner.NorthEast;
                default: return Corner.NorthWest;
            }
        }
    }

    public class Horizon : ProjectObject
    {
        internal Horizon(string name, Grid parent, int k) : base(name, parent) { K = k; }
        public int K { get; private set; }
    }

    public class FaultCollection : ProjectObject
    {
        internal FaultCollection(string name, ProjectObject parent) : base(name, parent) { }
        public IEnumerable<FaultCollection> FaultCollections { get { return Children<FaultCollection>(); } }
        public IEnumerable<PillarFault> PillarFaults { get { return Children<PillarFault>(); } }
        public FaultCollection CreateFaultCollection(string name) { return new FaultCollection(name, this); }
        public PillarFault AddPillarFault(string name, IEnumerable<Index2> pillars) { return new PillarFault(name, this, pillars); }
    }

    public class PillarFault : ProjectObject
    {
        internal PillarFault(string name, FaultCollection parent, IEnumerable<Index2> pillars) : base(name, parent) { PillarIndices = pillars.ToArray(); }
        public Index2[] PillarIndices { get; private set; }
    }

    public class PropertyCollection : ProjectObject
    {
        internal PropertyCollection(string name, ProjectObject parent) : base(name, parent) { }
        private Grid Grid { get { ProjectObject o = this; while (!(o is Grid)) o = o.ParentObject; return (Grid)o; } }
        public IEnumerable<PropertyCollection> PropertyCollections { get { return Children<PropertyCollection>(); } }
        public IEnumerable<Property> Properties { get { return Children<Property>(); } }
        public IEnumerable<DictionaryProperty> DictionaryProperties { get { return Children<DictionaryProperty>(); } }
        public PropertyCollection CreatePropertyCollection(string name) { return new PropertyCollection(name, this); }
        public Property CreateProperty(Template template) { return new Property(template, this, Grid.NumCellsIJK); }
        public DictionaryProperty CreateDictionaryProperty(DictionaryTemplate template) { return new DictionaryProperty(template, this, Grid.NumCellsIJK); }
        /// <summary>
        /// Neither event is ever raised in this stub, even when CreateProperty or
        /// CreatePropertyCollection adds a child, whereas Petrel raises them when the collection's
        /// members change.
        /// </summary>
        public event EventHandler<Slb.Ocean.Data.Hosting.DomainObjectCollectionChangeEventArgs<Property>> PropertiesChanged;
        public event EventHandler<Slb.Ocean.Data.Hosting.DomainObjectCollectionChangeEventArgs<PropertyCollection>> PropertyCollectionsChanged;
    }

    public class Property : ProjectObject
    {
        private readonly float[,,] values;

        internal Property(Template template, ProjectObject parent, Index3 size) : base(template.Name, parent)
        {
            Template = template;
            NumCellsIJK = size;
            values = new float[size.I, size.J, size.K];
        }

        public Template Template { get; private set; }
        public Index3 NumCellsIJK { get; private set; }
        public PropertyCollection PropertyCollection { get { return ParentObject as PropertyCollection; } }
        public Grid Grid { get { ProjectObject o = this; while (!(o is Grid)) o = o.ParentObject; return (Grid)o; } }
        public int NumCells { get { return NumCellsIJK.I * NumCellsIJK.J * NumCellsIJK.K; } }
        /// <summary>
        /// Fixed false for every property in this stub, whereas Petrel reports true for its
        /// geometrical properties such as cell volume.
        /// </summary>
        public bool IsGeometryProperty { get { return false; } }
        public float this[Index3 cell] { get { return values[cell.I, cell.J, cell.K]; } set { values[cell.I, cell.J, cell.K] = value; } }
    }

    public class DictionaryProperty : ProjectObject
    {
        internal DictionaryProperty(DictionaryTemplate template, ProjectObject parent, Index3 size) : base(template.Name, parent)
        {
            Template = template;
            Values = new int[size.I, size.J, size.K];
        }

        public DictionaryTemplate Template { get; private set; }
        internal int[,,] Values { get; private set; }
        public int this[Index3 cell] { get { return Values[cell.I, cell.J, cell.K]; } }
        public DictionarySpecializedAccess SpecializedAccess { get { return new DictionarySpecializedAccess(this); } }
    }

    public class DictionarySpecializedAccess
    {
        private readonly DictionaryProperty property;
        internal DictionarySpecializedAccess(DictionaryProperty property) { this.property = property; }
        public FastDictionaryPropertyIndexer OpenFastDictionaryPropertyIndexer() { return new FastDictionaryPropertyIndexer(property); }
    }

    public class FastDictionaryPropertyIndexer : IDisposable
    {
        private readonly DictionaryProperty property;
        internal FastDictionaryPropertyIndexer(DictionaryProperty property) { this.property = property; }
        public int this[int i, int j, int k] { get { return property.Values[i, j, k]; } set { property.Values[i, j, k] = value; } }
        public void Dispose() { }
    }

    /// <summary>A property of a grid's faults, in its collection.</summary>
    public class FaultPropertyVersion : ProjectObject
    {
        internal FaultPropertyVersion(Template template, ProjectObject parent) : base(template.Name, parent) { Template = template; }
        public Template Template { get; private set; }
        public object FaultPropertyVersionCollection { get { return ParentObject; } }
    }
}
