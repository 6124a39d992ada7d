// A plain stand-in for the host's API (Slb.Ocean.Petrel): the open project, its folder and
// streams, the logger (which writes to the console) and the unit system.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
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
        public static WellKnownTemplates WellKnownTemplates { get { return WellKnownTemplates.Instance; } }
        public static string ProjectFolder { get { return folder; } }

        public static ProjectInfo GetProjectInfo(DataSourceManager manager) { return new ProjectInfo(folder); }

        /// <summary>The host opens a project: the folder is made if missing, and the workspace opened.</summary>
        public static void OpenProject(string projectFolder)
        {
            if (primary != null)
                CloseProject();
            Directory.CreateDirectory(projectFolder);
            folder = projectFolder;
            DataManager.DataSourceManager.AddSource(source);
            primary = new Project(Path.GetFileName(Path.GetFullPath(projectFolder).TrimEnd(Path.DirectorySeparatorChar)));
            DataManager.RaiseWorkspaceOpened();
        }

        /// <summary>The host closes the project: the workspace closing event, then every object goes.</summary>
        public static void CloseProject()
        {
            if (primary == null)
                return;
            DataManager.RaiseWorkspaceClosing();
            primary.Delete();
            primary = null;
            source.Objects.Clear();
            DataManager.DataSourceManager.RemoveSource(source);
        }

        internal static Droid NewDroid(ProjectObject obj)
        {
            Droid d = new Droid(ProjectSource.ID, (++nextId).ToString());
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

    public static class PetrelLogger
    {
        public static void InfoOutputWindow(string text) { Console.WriteLine(text); }
        public static void InfoBox(string text) { Console.WriteLine("[info] " + text); }
        public static void WarnBox(string text) { Console.WriteLine("[warning] " + text); }
        public static void ErrorBox(string text) { Console.WriteLine("[error] " + text); }
    }

    /// <summary>Display units: time in milliseconds, everything else as stored.</summary>
    public static class PetrelUnitSystem
    {
        public static IUnit Meter { get { return UnitCatalog.Instance.GetUnit("m"); } }

        public static IUnit GetDisplayUnit(Template template)
        {
            IUnitMeasurement m = template.UnitMeasurement;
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
