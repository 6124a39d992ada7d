// A plain stand-in for the host's API (Slb.Ocean.Petrel.Data): data source factories and the
// structured archive data source, which keeps a plug-in's custom objects and saves them in the
// project's folder: their [Archived] members, through the surrogates they name, with a binary
// formatter (which also runs their [OnDeserialized] methods).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel.Data.Persistence;

namespace Slb.Ocean.Petrel.Data
{
    public abstract class DataSourceFactory
    {
        public abstract IDataSource GetDataSource();
    }

    public class StructuredArchiveDataSource : IDataSource
    {
        private readonly string id;
        private readonly Type[] types;
        private Dictionary<Droid, object> items = new Dictionary<Droid, object>();
        private long next;

        public StructuredArchiveDataSource(string id, Type[] types)
        {
            this.id = id;
            this.types = types;
        }

        public string DataSourceId { get { return id; } }
        public bool IsDirty { get; set; }

        public Droid GenerateDroid() { return new Droid(id, Guid.NewGuid().ToString("N") + "-" + (++next)); }

        public void AddItem(Droid droid, object item) { items[droid] = item; IsDirty = true; }

        public void RemoveItem(Droid droid) { items.Remove(droid); IsDirty = true; }

        public bool CanResolve(Droid droid) { return droid != null && items.ContainsKey(droid); }

        public object Resolve(Droid droid) { object o; return droid != null && items.TryGetValue(droid, out o) ? o : null; }

        private string FileIn(string folder) { return Path.Combine(folder, id + ".archive"); }

        internal void Save(string folder)
        {
            using (FileStream fs = new FileStream(FileIn(folder), FileMode.Create))
                Formatter().Serialize(fs, items);
            IsDirty = false;
        }

        internal void Load(string folder)
        {
            if (!File.Exists(FileIn(folder)))
                return;
            using (FileStream fs = new FileStream(FileIn(folder), FileMode.Open, FileAccess.Read))
                items = (Dictionary<Droid, object>)Formatter().Deserialize(fs);
        }

        private BinaryFormatter Formatter()
        {
            SurrogateSelector selector = new ArchiveSelector(this);
            return new BinaryFormatter(selector, new StreamingContext(StreamingContextStates.File));
        }

        /// <summary>Hands every [Archivable] type to the archive surrogate.</summary>
        private class ArchiveSelector : SurrogateSelector
        {
            private readonly ArchiveSurrogate surrogate;
            public ArchiveSelector(StructuredArchiveDataSource ds) { surrogate = new ArchiveSurrogate(ds); }

            public override ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector)
            {
                if (type.IsDefined(typeof(ArchivableAttribute), false))
                {
                    selector = this;
                    return surrogate;
                }
                return base.GetSurrogate(type, context, out selector);
            }
        }

        /// <summary>Saves and loads the [Archived] fields and properties of each class of an object.</summary>
        private class ArchiveSurrogate : ISerializationSurrogate
        {
            private readonly StructuredArchiveDataSource ds;
            public ArchiveSurrogate(StructuredArchiveDataSource ds) { this.ds = ds; }

            private static IEnumerable<KeyValuePair<string, MemberInfo>> Members(Type type)
            {
                for (Type t = type; t != null; t = t.BaseType)
                    foreach (MemberInfo m in t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if ((m is FieldInfo || m is PropertyInfo) && (m.IsDefined(typeof(ArchivedAttribute), false) || m.IsDefined(typeof(ArchivableContextInjectAttribute), false)))
                            yield return new KeyValuePair<string, MemberInfo>(t.FullName + ":" + m.Name, m);
            }

            private static IArchivableSurrogate SurrogateOf(MemberInfo m)
            {
                ArchivedAttribute a = (ArchivedAttribute)Attribute.GetCustomAttribute(m, typeof(ArchivedAttribute));
                return a == null || a.Surrogate == null ? null : (IArchivableSurrogate)Activator.CreateInstance(a.Surrogate, true);
            }

            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                foreach (KeyValuePair<string, MemberInfo> km in Members(obj.GetType()))
                {
                    if (km.Value.IsDefined(typeof(ArchivableContextInjectAttribute), false))
                        continue;
                    object value = km.Value is FieldInfo ? ((FieldInfo)km.Value).GetValue(obj) : ((PropertyInfo)km.Value).GetValue(obj, null);
                    IArchivableSurrogate s = SurrogateOf(km.Value);
                    if (s != null && value != null)
                    {
                        Archive ar = new Archive(true);
                        s.Save(ar, value);
                        value = ar.Values.ToArray();
                    }
                    info.AddValue(km.Key, value);
                }
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                HashSet<string> present = new HashSet<string>();
                foreach (SerializationEntry e in info)
                    present.Add(e.Name);
                foreach (KeyValuePair<string, MemberInfo> km in Members(obj.GetType()))
                {
                    object value;
                    if (km.Value.IsDefined(typeof(ArchivableContextInjectAttribute), false))
                        value = ds;
                    else if (!present.Contains(km.Key))
                        continue;
                    else
                    {
                        value = info.GetValue(km.Key, typeof(object));
                        IArchivableSurrogate s = SurrogateOf(km.Value);
                        if (s != null && value != null)
                            value = s.Load(new Archive(false) { Values = new List<object>((object[])value) });
                    }
                    if (km.Value is FieldInfo)
                        ((FieldInfo)km.Value).SetValue(obj, value);
                    else
                        ((PropertyInfo)km.Value).GetSetMethod(true).Invoke(obj, new[] { value });
                }
                return obj;
            }
        }

        /// <summary>A surrogate's values as key, value pairs in one list.</summary>
        private class Archive : IStructuredArchive
        {
            public Archive(bool saving) { IsSaving = saving; Values = new List<object>(); }
            public bool IsSaving { get; private set; }
            public List<object> Values { get; set; }
            public void SaveReference(string key, object value) { Values.Add(key); Values.Add(value); }
            public T LoadReference<T>(string key) { return (T)Values[Values.IndexOf(key) + 1]; }
        }
    }
}
