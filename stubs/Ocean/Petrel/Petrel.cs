// A plain stand-in for the host's API (Slb.Ocean.Petrel): the open project, its folder and
// streams, the logger (which writes to the console) and the unit system.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Units;

namespace Slb.Ocean.Petrel
{
    /// <summary>The project's streams: files in the project's folder.</summary>
    public class ProjectInfo
    {
        private readonly string folder;
        internal ProjectInfo(string folder) { this.folder = folder; }

        public Stream OpenStream(string name, FileAccess access)
        {
            string path = Path.Combine(folder, name);
            if (access == FileAccess.Read)
                return File.Exists(path) ? new FileStream(path, FileMode.Open, FileAccess.Read) : null;
            return new FileStream(path, FileMode.Create, FileAccess.Write);
        }
    }

    public static class PetrelProject
    {
        private static Project primary;
        private static string folder;
        private static long nextId;
        private static readonly ProjectSource source = new ProjectSource();

        public static Project PrimaryProject { get { return primary; } }
        public static bool IsPrimaryProjectOpen { get { return primary != null; } }
        public static WellKnownTemplateGroups WellKnownTemplates { get { return WellKnownTemplateGroups.Instance; } }
        public static UI.ToggleWindows ToggleWindows { get; } = new UI.ToggleWindows();
        public static TreeOperations TreeOperations { get; } = new TreeOperations();
        public static string ProjectFolder { get { return folder; } }

        public static ProjectInfo GetProjectInfo(IDataSourceManager manager) { return new ProjectInfo(folder); }

        /// <summary>The host opens a project: the folder is made if missing, its folders made again, and the workspace opened.</summary>
        public static void OpenProject(string projectFolder)
        {
            if (primary != null)
                CloseProject();
            Directory.CreateDirectory(projectFolder);
            folder = projectFolder;
            DataManager.Registry.AddSource(source);
            PetrelSystem.OpenSources(projectFolder);
            nextId = Math.Max(nextId, ProjectFolders.NextId(projectFolder));
            primary = new Project(Path.GetFileName(Path.GetFullPath(projectFolder).TrimEnd(Path.DirectorySeparatorChar)));
            ProjectFolders.Load(primary, projectFolder);
            DataManager.RaiseWorkspaceOpened();
        }

        /// <summary>The host closes the project: the workspace closing event, then its windows go, its folders are kept, and every object goes.</summary>
        public static void CloseProject()
        {
            if (primary == null)
                return;
            DataManager.RaiseWorkspaceClosing();
            ToggleWindows.Active = null;
            PetrelSystem.CloseSources(folder);
            ProjectFolders.Save(primary, folder, nextId);
            primary.Delete();
            primary = null;
            source.Objects.Clear();
            DataManager.Registry.RemoveSource(source);
        }

        internal static Droid NewDroid(ProjectObject obj, string fixedId)
        {
            Droid d = new Droid(ProjectSource.ID, fixedId ?? (++nextId).ToString());
            source.Objects[d] = obj;
            return d;
        }

        internal static void Forget(ProjectObject obj) { source.Objects.Remove(obj.Droid); }

        private class ProjectSource : IDataSource
        {
            public const string ID = "Project";
            public readonly Dictionary<Droid, object> Objects = new Dictionary<Droid, object>();
            public string DataSourceId { get { return ID; } }
            public bool CanResolve(Droid droid) { return Objects.ContainsKey(droid); }
            public object Resolve(Droid droid) { object o; return Objects.TryGetValue(droid, out o) ? o : null; }
        }
    }

    /// <summary>
    /// The host's services to plug-ins. A data source factory's source is opened with each project
    /// (its saved objects loaded from the project's folder) and saved when the project closes.
    /// </summary>
    public static class PetrelSystem
    {
        public static TemplateService TemplateService { get; } = new TemplateService();
        public static Workflow.ProcessDiagram ProcessDiagram { get; } = new Workflow.ProcessDiagram();
        public static Commands.CommandManager CommandManager { get; } = new Commands.CommandManager();

        private static readonly List<Data.DataSourceFactory> factories = new List<Data.DataSourceFactory>();
        private static readonly List<Data.StructuredArchiveDataSource> open = new List<Data.StructuredArchiveDataSource>();

        public static void AddDataSourceFactory(Data.DataSourceFactory factory) { factories.Add(factory); }

        public static void RemoveDataSourceFactory(Data.DataSourceFactory factory) { factories.Remove(factory); }

        /// <summary>Shows a window the host keeps open beside its own.</summary>
        public static void ShowModeless(System.Windows.Forms.Form form) { form.Show(); }

        internal static void OpenSources(string folder)
        {
            foreach (Data.DataSourceFactory f in factories)
            {
                IDataSource ds = f.GetDataSource();
                DataManager.Registry.AddSource(ds);
                Data.StructuredArchiveDataSource sa = ds as Data.StructuredArchiveDataSource;
                if (sa != null)
                {
                    sa.Load(folder);
                    open.Add(sa);
                }
            }
        }

        internal static void CloseSources(string folder)
        {
            foreach (Data.StructuredArchiveDataSource sa in open)
            {
                sa.Save(folder);
                DataManager.Registry.RemoveSource(sa);
            }
            open.Clear();
        }
    }

    /// <summary>The host's own name, colour and image infos for its objects and for info sources, a borehole's settings and the default style.</summary>
    internal static class HostInfoFactory
    {
        private class Factory : UI.IColorInfoFactory, UI.IImageInfoFactory, DomainObject.Well.IBoreholeSettingsFactory, UI.Style.IStyleFactory
        {
            public object GetStyle(object domainObject, UI.ToggleWindow window) { return new UI.Style.DefaultStyle(); }

            /// <summary>A borehole keeps its own settings.</summary>
            public DomainObject.Well.IBoreholeSettings GetBoreholeSettings(DomainObject.Well.Borehole borehole) { return borehole; }

            public UI.ColorInfo GetColorInfo(object o)
            {
                if (o is UI.IColorInfoSource) return ((UI.IColorInfoSource)o).ColorInfo;
                return o is ProjectObject ? new ObjectColorInfo((ProjectObject)o) : null;
            }

            public UI.ImageInfo GetImageInfo(object o)
            {
                return o is UI.IImageInfoSource ? ((UI.IImageInfoSource)o).ImageInfo : null;
            }
        }

        private class ObjectColorInfo : UI.ColorInfo
        {
            private readonly ProjectObject obj;
            public ObjectColorInfo(ProjectObject obj) { this.obj = obj; }
            public override bool CanChangeColor { get { return true; } }
            public override System.Drawing.Color Color { get { return obj.Color; } set { obj.Color = value; OnColorChanged(obj); } }
        }

        private static readonly Factory factory = new Factory();

        public static object For(Type service, object domainObject)
        {
            return service.IsInstanceOfType(factory) ? factory : null;
        }
    }

    /// <summary>The project's templates: the well-known ones and those made since.</summary>
    public class TemplateService
    {
        private readonly List<Template> made = new List<Template>();

        private IEnumerable<Template> All()
        {
            foreach (object g in typeof(WellKnownTemplateGroups).GetFields().Select(f => f.GetValue(WellKnownTemplateGroups.Instance)))
                foreach (System.Reflection.FieldInfo f in g.GetType().GetFields())
                    if (f.GetValue(g) is Template)
                        yield return (Template)f.GetValue(g);
            foreach (Template t in made)
                yield return t;
        }

        public Template FindTemplateByName(string name) { return All().FirstOrDefault(t => t.Name == name && !(t is DictionaryTemplate)); }

        public DictionaryTemplate FindDictionaryTemplateByName(string name) { return All().OfType<DictionaryTemplate>().FirstOrDefault(t => t.Name == name); }

        public Template CreateTemplate(string name, IUnitMeasurement measurement)
        {
            Template t = new Template(name, measurement);
            made.Add(t);
            return t;
        }
    }

    public enum TreeElementState { Collapsed, Uncollapsed }

    /// <summary>The project tree's expanded state of each object.</summary>
    public class TreeOperations
    {
        private readonly HashSet<object> expanded = new HashSet<object>();
        public bool IsCollapsed(object obj) { return !expanded.Contains(obj); }
        public void SetExpanded(object obj, TreeElementState state) { if (state == TreeElementState.Uncollapsed) expanded.Add(obj); else expanded.Remove(obj); }
    }

    public enum ProgressType { Default }

    /// <summary>The host's busy indicator while a step runs.</summary>
    public interface IProgress : IDisposable
    {
        int ProgressStatus { get; set; }
        void SetProgressText(string text);
    }

    public static class PetrelLogger
    {
        /// <summary>
        /// In this stub all four methods only print a line to the console. In Petrel the Box
        /// methods show a message box the user must close, and InfoOutputWindow writes to the
        /// message log window.
        /// </summary>
        public static void InfoOutputWindow(string text) { Console.WriteLine(text); }
        public static void InfoBox(string text) { Console.WriteLine("[info] " + text); }
        public static void WarnBox(string text) { Console.WriteLine("[warning] " + text); }
        public static void ErrorBox(string text) { Console.WriteLine("[error] " + text); }

        /// <summary>
        /// The min, max, type and cursor are ignored in this stub, and no indicator is shown. In
        /// Petrel this displays a progress bar with the given range until the object is disposed.
        /// Here ProgressStatus is only stored, and Dispose does nothing.
        /// </summary>
        public static IProgress NewProgress(int min, int max, ProgressType type, System.Windows.Forms.Cursor cursor) { return new Progress(); }

        private class Progress : IProgress
        {
            public int ProgressStatus { get; set; }
            public void SetProgressText(string text) { Console.WriteLine("[progress] " + text); }
            public void Dispose() { }
        }
    }

    /// <summary>Display units: time in milliseconds, everything else as stored.</summary>
    public static class PetrelUnitSystem
    {
        public static IUnit Meter { get { return UnitCatalog.Instance.GetUnit("m"); } }

        public static IUnit GetDisplayUnit(Template template)
        {
            IUnitMeasurement m = template.UnitMeasurement;
            // The display unit is fixed here: milliseconds for time and the invariant unit for
            // everything else. In Petrel the display unit comes from the project's unit system
            // settings, which the user can change.
            return m == UnitCatalog.Time ? UnitCatalog.Instance.GetUnit("ms") : UnitCatalog.Instance.GetInvariantUnit(m);
        }

        public static IUnitConverter GetConverter(IUnit from, IUnit to) { return UnitCatalog.Between(from, to); }

        public static IUnitConverter GetConverterToUI(Template template)
        {
            return UnitCatalog.Between(UnitCatalog.Instance.GetInvariantUnit(template.UnitMeasurement), GetDisplayUnit(template));
        }

        public static double ConvertToUI(Domain domain, double value) { return GetConverterToUI(domain.Template).Convert(value); }
        public static double ConvertToUI(Template template, double value) { return GetConverterToUI(template).Convert(value); }
        public static float ConvertToUI(Template template, float value) { return GetConverterToUI(template).Convert(value); }
    }
}
