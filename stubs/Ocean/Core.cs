// A plain stand-in for the host's API (Slb.Ocean.Core): identities, transactions, services and the
// registry of data sources that resolves an identity to its object.
using System;
using System.Collections.Generic;

namespace Slb.Ocean.Core
{
    [Serializable]
    public class Droid
    {
        private readonly string text;
        public Droid(string text) { this.text = text; }
        public Droid(string source, string id) { text = source + "/" + id; }
        public string Source { get { int i = text.IndexOf('/'); return i < 0 ? "" : text.Substring(0, i); } }
        public override string ToString() { return text; }
        public override bool Equals(object o) { return o is Droid && ((Droid)o).text == text; }
        public override int GetHashCode() { return text.GetHashCode(); }
        public static bool operator ==(Droid a, Droid b) { return Equals(a, b); }
        public static bool operator !=(Droid a, Droid b) { return !Equals(a, b); }
    }

    public interface IIdentifiable
    {
        Droid Droid { get; }
    }

    public interface IDroidResolver
    {
        bool CanResolve(Droid droid);
        object Resolve(Droid droid);
    }

    public interface ITransaction : IDisposable
    {
        void Lock(object obj);
        void Commit();
    }

    public interface IDataSource
    {
        string DataSourceId { get; }
        bool CanResolve(Droid droid);
        object Resolve(Droid droid);
    }

    /// <summary>The registry of data sources; it resolves droids through them.</summary>
    public class DataSourceManager : IDroidResolver
    {
        private readonly List<IDataSource> sources = new List<IDataSource>();

        public void AddSource(IDataSource source)
        {
            if (!sources.Contains(source))
                sources.Add(source);
        }

        public void RemoveSource(IDataSource source) { sources.Remove(source); }

        public IDataSource GetSource(string id) { return sources.Find(s => s.DataSourceId == id); }

        internal List<IDataSource> Sources { get { return sources; } }

        public bool CanResolve(Droid droid) { return droid != null && sources.Exists(s => s.CanResolve(droid)); }

        public object Resolve(Droid droid)
        {
            IDataSource s = droid == null ? null : sources.Find(x => x.CanResolve(droid));
            return s == null ? null : s.Resolve(droid);
        }
    }

    public static class DataManager
    {
        private static readonly DataSourceManager manager = new DataSourceManager();
        private static readonly WorkspaceEventSet workspaceEvents = new WorkspaceEventSet();

        public static WorkspaceEventSet WorkspaceEvents { get { return workspaceEvents; } }
        public static event EventHandler WorkspaceOpened;
        public static event System.ComponentModel.CancelEventHandler WorkspaceClosing;

        internal static void RaiseWorkspaceOpened()
        {
            if (WorkspaceOpened != null) WorkspaceOpened(null, EventArgs.Empty);
        }

        internal static void RaiseWorkspaceClosing()
        {
            if (WorkspaceClosing != null) WorkspaceClosing(null, new System.ComponentModel.CancelEventArgs());
            workspaceEvents.RaiseClosing();
        }

        public static DataSourceManager DataSourceManager { get { return manager; } }

        public static ITransaction NewTransaction() { return new Transaction(); }

        public static object Resolve(Droid droid) { return manager.Resolve(droid); }

        public static IDataSource GetSource(string id) { return manager.GetSource(id); }

        private class Transaction : ITransaction
        {
            public void Lock(object obj) { }
            public void Commit() { }
            public void Dispose() { }
        }
    }

    /// <summary>The host's services, found by their interface.</summary>
    public static class CoreSystem
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>
        {
            { typeof(Slb.Ocean.Units.IUnitService), Slb.Ocean.Units.UnitCatalog.Instance },
            { typeof(Slb.Ocean.Petrel.DomainObject.Seismic.ISeismicIntersectionFactory), new Slb.Ocean.Petrel.DomainObject.Seismic.SeismicIntersectionFactory() },
        };

        public static T GetService<T>() where T : class
        {
            object s;
            return services.TryGetValue(typeof(T), out s) ? (T)s : null;
        }

        public static void AddService(Type serviceType, object service) { services[serviceType] = service; }

        public static void RemoveService(Type serviceType) { services.Remove(serviceType); }
    }
}

namespace Slb.Ocean.Core
{
    public class WorkspaceCancelEventArgs : System.ComponentModel.CancelEventArgs
    {
    }

    public class WorkspaceEventSet
    {
        public event EventHandler<WorkspaceCancelEventArgs> Closing;

        internal void RaiseClosing()
        {
            if (Closing != null) Closing(null, new WorkspaceCancelEventArgs());
        }
    }
}
