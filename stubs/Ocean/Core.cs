// A plain stand-in for the host's API (Slb.Ocean.Core): identities, transactions, services and the
// registry of data sources that resolves an identity to its object, and the module the host loads.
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

    /// <summary>Raised when an object cannot be locked for a change.</summary>
    public class TransactionLockException : Exception
    {
        public TransactionLockException(string message) : base(message) { }
    }

    public interface ITransaction : IDisposable
    {
        void Lock(object obj);
        void Commit();
    }

    public interface IDataSource : IDroidResolver
    {
        string DataSourceId { get; }
    }

    /// <summary>The registry of data sources; it resolves droids through them.</summary>
    internal class DataSourceRegistry : IDataSourceManager
    {
        private readonly List<IDataSource> sources = new List<IDataSource>();

        public void AddSource(IDataSource source)
        {
            if (!sources.Contains(source))
                sources.Add(source);
        }

        public void RemoveSource(IDataSource source) { sources.Remove(source); }

        public IDataSource GetSource(string id) { return sources.Find(s => s.DataSourceId == id); }

        public bool CanResolve(Droid droid) { return droid != null && sources.Exists(s => s.CanResolve(droid)); }

        public object Resolve(Droid droid)
        {
            IDataSource s = droid == null ? null : sources.Find(x => x.CanResolve(droid));
            return s == null ? null : s.Resolve(droid);
        }
    }

    public static class DataManager
    {
        private static readonly DataSourceRegistry manager = new DataSourceRegistry();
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

        public static IDataSourceManager DataSourceManager { get { return manager; } }
        internal static DataSourceRegistry Registry { get { return manager; } }

        public static ITransaction NewTransaction() { return new Transaction(); }

        public static object Resolve(Droid droid) { return manager.Resolve(droid); }

        public static IDataSource GetSource(string id) { return manager.GetSource(id); }

        private class Transaction : ITransaction
        {
            /// <summary>
            /// Lock, Commit and Dispose have empty bodies in this stub, so no lock is taken and
            /// TransactionLockException is never raised. In Ocean, Lock takes write access to the
            /// object and throws TransactionLockException when it cannot.
            /// </summary>
            public void Lock(object obj) { }
            public void Commit() { }
            public void Dispose() { }
        }
    }

    /// <summary>
    /// The host's services, found by their interface, and the services that plug-ins register for
    /// the objects of a type (with the host's own for its objects' names, colours and images).
    /// </summary>
    public static class CoreSystem
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>
        {
            { typeof(Slb.Ocean.Units.IUnitService), Slb.Ocean.Units.UnitCatalog.Instance },
            { typeof(Slb.Ocean.Petrel.DomainObject.Seismic.ISeismicIntersectionFactory), new Slb.Ocean.Petrel.DomainObject.Seismic.SeismicIntersectionFactory() },
            { typeof(Slb.Ocean.Petrel.DomainObject.DomainConversion.IDomainConverterFactory), new Slb.Ocean.Petrel.DomainObject.DomainConversion.ConstantVelocityConverterFactory() },
        };

        private static readonly ServiceRegistry registry = new ServiceRegistry();

        public static ServiceRegistry Services { get { return registry; } }

        /// <summary>The host runs; the stand-in has no shutdown state of its own.</summary>
        public static OperationState State { get { return OperationState.Running; } }

        public static T GetService<T>() where T : class
        {
            object s;
            return services.TryGetValue(typeof(T), out s) ? (T)s : null;
        }

        public static T GetService<T>(object domainObject) where T : class
        {
            return domainObject == null ? null : (T)(registry.Find(domainObject.GetType(), typeof(T)) ?? Slb.Ocean.Petrel.HostInfoFactory.For(typeof(T), domainObject));
        }
    }

    public enum OperationState { Running, Exiting }

    public class ServiceRegistry
    {
        private readonly List<KeyValuePair<Type, KeyValuePair<Type, object>>> entries = new List<KeyValuePair<Type, KeyValuePair<Type, object>>>();

        public void AddService(Type objectType, Type serviceType, object service)
        {
            entries.Add(new KeyValuePair<Type, KeyValuePair<Type, object>>(objectType, new KeyValuePair<Type, object>(serviceType, service)));
        }

        public void RemoveService(Type objectType, Type serviceType)
        {
            entries.RemoveAll(e => e.Key == objectType && e.Value.Key == serviceType);
        }

        /// <summary>The service registered for the type or the nearest of its bases.</summary>
        public object Find(Type objectType, Type serviceType)
        {
            for (Type t = objectType; t != null; t = t.BaseType)
                foreach (KeyValuePair<Type, KeyValuePair<Type, object>> e in entries)
                    if (e.Key == t && e.Value.Key == serviceType)
                        return e.Value.Value;
            return null;
        }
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

namespace Slb.Ocean.Core
{
    public interface IDataSourceManager : IDroidResolver
    {
        IDataSource GetSource(string id);
    }

    public interface ISyncable : ICopyable
    {
        object CreateSnapshot();
        void Overwrite(object source, OverwriteContext context);
    }

    public interface ICopyable
    {
        object Copy(CopyContext context);
    }

    public class OverwriteContext
    {
    }

    /// <summary>What a copy goes into, and whether it keeps identities and copies elements.</summary>
    public class CopyContext
    {
        public enum Elements { AllComponents, Ignore, No = Ignore }
        public enum Identity { Keep, Yes = Keep, WithLinks = Keep, No, NoLinks = No, Overwrite = No }

        public CopyContext(IDataSourceManager sourceDataManager, IDataSourceManager targetDataManager, object sourceProjectInfo, object targetProjectInfo,
            object sourceCrs, object targetCrs, object operation, Elements elements, Identity identity, object targetCollection, object source)
        {
            SourceDataManager = sourceDataManager;
            TargetDataManager = targetDataManager;
            SourceProjectInfo = sourceProjectInfo;
            TargetProjectInfo = targetProjectInfo;
            SourceCoordinateReferenceSystem = sourceCrs;
            TargetCoordinateReferenceSystem = targetCrs;
            CoordinateOperation = operation;
            IgnoreElements = elements != Elements.AllComponents;
            KeepIdentity = identity == Identity.Keep;
            TargetCollection = targetCollection;
            Source = source;
        }

        public IDataSourceManager SourceDataManager { get; private set; }
        public IDataSourceManager TargetDataManager { get; private set; }
        public object SourceProjectInfo { get; private set; }
        public object TargetProjectInfo { get; private set; }
        public object SourceCoordinateReferenceSystem { get; private set; }
        public object TargetCoordinateReferenceSystem { get; private set; }
        public object CoordinateOperation { get; private set; }
        public bool IgnoreElements { get; private set; }
        public bool KeepIdentity { get; private set; }
        public object TargetCollection { get; private set; }
        public object Source { get; private set; }
    }

    public enum ComparisonResult { Equal, NotEqual, LessAndNotEqual, GreaterAndNotEqual, NotSupported }

    public enum WellKnownComparisons { ByIdentity, ByVersion }

    public class CompareContext
    {
        public CompareContext(WellKnownComparisons comparison) { Comparison = comparison; }
        public WellKnownComparisons Comparison { get; private set; }
    }

    public interface IPropertyComparable
    {
        ComparisonResult CompareTo(object other, CompareContext context);
    }
}

namespace Slb.Ocean.Core
{
    /// <summary>What the host loads: it calls Initialize, Integrate and IntegratePresentation at the
    /// start, and Disintegrate at the end.</summary>
    public interface IModule
    {
        void Initialize();
        void Integrate();
        void IntegratePresentation();
        void Disintegrate();
    }

    public interface IModuleAppearance
    {
        string Description { get; }
        string DisplayName { get; }
        string ImageResourceName { get; }
        Uri ModuleUri { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleAppearanceAttribute : Attribute
    {
        public ModuleAppearanceAttribute(Type appearance) { Appearance = appearance; }
        public Type Appearance { get; private set; }
    }
}
