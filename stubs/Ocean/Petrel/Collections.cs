// A plain stand-in for the host's API (Slb.Ocean.Petrel.DomainObject): the project's folders, which
// also hold a plug-in's custom objects as extensions, and are kept in the project's folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel.DomainObject.Shapes;

namespace Slb.Ocean.Petrel.DomainObject
{
    /// <summary>Custom objects attached to a project object.</summary>
    public class ExtensionList : IEnumerable<object>
    {
        private readonly List<object> items = new List<object>();
        public void Add(object item) { if (!items.Contains(item)) items.Add(item); }
        public bool Remove(object item) { return items.Remove(item); }
        public bool Contains(object item) { return items.Contains(item); }
        public int Count { get { return items.Count; } }
        public IEnumerator<object> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Collection : ProjectObject
    {
        internal Collection(string name, ProjectObject parent, string fixedId = null) : base(name, parent, fixedId) { Extensions = new ExtensionList(); }
        public ExtensionList Extensions { get; private set; }
        public override IEnumerable<object> TreeChildren { get { return base.TreeChildren.Concat(Extensions); } }
        public IEnumerable<Collection> Collections { get { return Children<Collection>(); } }
        public Collection CreateCollection(string name) { return new Collection(name, this); }
        public PolylineSet CreatePolylineSet(string name) { return new PolylineSet(name, this); }
        public PointSet CreatePointSet(string name) { return new PointSet(name, this); }
        public IEnumerable<TriangleMesh> GetTriangleMeshes() { return Children<TriangleMesh>(); }
        public IEnumerable<PolylineSet> PolylineSets { get { return Children<PolylineSet>(); } }
        public IEnumerable<PointSet> PointSets { get { return Children<PointSet>(); } }
        public IEnumerable<Surface> Surfaces { get { return Children<Surface>(); } }
        public TriangleMesh CreateTriangleMesh(string name, Domain domain) { return new TriangleMesh(name, this, domain); }
        public RegularHeightFieldSurface CreateRegularHeightFieldSurface(string name, Domain domain, Slb.Ocean.Geometry.Point2 origin, double spacingI, double spacingJ, Slb.Ocean.Basics.Index2 size)
        {
            return new RegularHeightFieldSurface(name, this, domain, origin, spacingI, spacingJ, size);
        }
    }

    public class ModelCollection : ProjectObject
    {
        internal ModelCollection(string name, ProjectObject parent, string fixedId = null) : base(name, parent, fixedId) { Extensions = new ExtensionList(); }
        public static readonly ModelCollection NullObject = new ModelCollection("", null);
        public ExtensionList Extensions { get; private set; }
        public override IEnumerable<object> TreeChildren { get { return base.TreeChildren.Concat(Extensions); } }
        public IEnumerable<ModelCollection> ModelCollections { get { return Children<ModelCollection>(); } }
        public IEnumerable<DomainConversion.DomainConversionModel> DomainConversionModels { get { return Children<DomainConversion.DomainConversionModel>(); } }
        /// <summary>A model of one interval velocity, from time to depth.</summary>
        public DomainConversion.DomainConversionModel CreateDomainConversionModel(string name, double velocity) { return new DomainConversion.DomainConversionModel(name, this, velocity); }
        public FractureNetwork CreateFractureNetwork(string name, Domain domain) { return new FractureNetwork(name, this, domain); }
        public IFractureNetworkAccess GetFractureNetworkAccess() { return new FractureNetworkAccess(this); }
        /// <summary>
        /// Nothing in this stub ever raises ModelsChanged, so handlers attached here are never
        /// called, unlike Ocean, where the event fires when the folder's models change.
        /// </summary>
        public event EventHandler<Slb.Ocean.Data.Hosting.DomainObjectCollectionChangeEventArgs<Model>> ModelsChanged;
    }

    /// <summary>
    /// The project's folders kept when it closes: the next identity, then a line for each folder
    /// (kind, where it hangs, its droid, name, and the droids of the objects in its Extensions),
    /// parents first. On opening the folders are made again with their droids, and their Extensions
    /// get back what the data sources resolve. The host's native objects are not kept.
    /// </summary>
    internal static class ProjectFolders
    {
        private static string FileIn(string folder) { return Path.Combine(folder, "Project.folders"); }

        /// <summary>A folder's extensions, or null for what is not a folder.</summary>
        private static ExtensionList ExtensionsOf(ProjectObject o)
        {
            return o is Collection ? ((Collection)o).Extensions : o is ModelCollection ? ((ModelCollection)o).Extensions : null;
        }

        public static void Save(Project project, string folder, long nextId)
        {
            List<string> lines = new List<string> { nextId.ToString() };
            Add(project, "", lines);
            File.WriteAllLines(FileIn(folder), lines);
        }

        private static void Add(ProjectObject parent, string parentId, List<string> lines)
        {
            foreach (ProjectObject c in parent.ChildObjects.Where(o => ExtensionsOf(o) != null))
            {
                string id = c.Droid.ToString().Substring(c.Droid.Source.Length + 1);
                lines.Add(string.Join("\t", new[] { c.GetType().Name, parentId, id, c.Name }.Concat(ExtensionsOf(c).OfType<IIdentifiable>().Select(o => o.Droid.ToString()))));
                Add(c, id, lines);
            }
        }

        /// <summary>The next identity the project had given, or 0 for a new project.</summary>
        public static long NextId(string folder)
        {
            return File.Exists(FileIn(folder)) ? long.Parse(File.ReadLines(FileIn(folder)).First()) : 0;
        }

        public static void Load(Project project, string folder)
        {
            if (!File.Exists(FileIn(folder)))
                return;
            Dictionary<string, ProjectObject> made = new Dictionary<string, ProjectObject> { { "", project } };
            foreach (string[] f in File.ReadAllLines(FileIn(folder)).Skip(1).Select(l => l.Split('\t')))
            {
                ProjectObject c = f[0] == typeof(ModelCollection).Name ? (ProjectObject)new ModelCollection(f[3], made[f[1]], f[2]) : new Collection(f[3], made[f[1]], f[2]);
                made[f[2]] = c;
                foreach (string droid in f.Skip(4))
                {
                    object o = DataManager.Resolve(new Droid(droid));
                    if (o != null)
                        ExtensionsOf(c).Add(o);
                }
            }
        }
    }

    public interface IFractureNetworkAccess
    {
        IEnumerable<FractureNetwork> FractureNetworks { get; }
        event EventHandler<Slb.Ocean.Data.Hosting.DomainObjectCollectionChangeEventArgs<FractureNetwork>> FractureNetworksChanged;
    }

    /// <summary>The fracture networks of a folder, or of the whole project.</summary>
    public class FractureNetworkAccess : IFractureNetworkAccess
    {
        private readonly ProjectObject folder;
        internal FractureNetworkAccess(ProjectObject folder) { this.folder = folder; }
        public IEnumerable<FractureNetwork> FractureNetworks { get { return folder.ChildObjects.OfType<FractureNetwork>(); } }
        /// <summary>
        /// Nothing in this stub ever raises FractureNetworksChanged, so subscribers never hear of
        /// networks being added or removed, unlike Ocean, where the event fires when the collection
        /// changes.
        /// </summary>
        public event EventHandler<Slb.Ocean.Data.Hosting.DomainObjectCollectionChangeEventArgs<FractureNetwork>> FractureNetworksChanged;
    }

    /// <summary>What a model folder holds.</summary>
    public abstract class Model : ProjectObject
    {
        protected Model(string name, ProjectObject parent) : base(name, parent) { }
    }

    public static class DomainSystem
    {
        public static Domain GetDomain(string name)
        {
            foreach (Domain d in new[] { Domain.ELEVATION_DEPTH, Domain.ELEVATION_TIME, Domain.TWT, Domain.MD, Domain.TVD, Domain.X, Domain.Y })
                if (d.ToString() == name)
                    return d;
            return Domain.UNKNOWN;
        }
    }
}
