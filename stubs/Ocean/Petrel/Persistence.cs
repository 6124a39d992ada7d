// A plain stand-in for the host's API (Slb.Ocean.Petrel.Data.Persistence): the attributes that
// mark what a custom object archives, surrogates for values, and references to bulk data.
using System;
using System.Collections.Generic;
using Slb.Ocean.Core;

namespace Slb.Ocean.Petrel.Data.Persistence
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class ArchivableAttribute : Attribute
    {
        public int Version { get; set; }
        public string FromRelease { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ArchivedAttribute : Attribute
    {
        public bool IsOptional { get; set; }
        public Type Surrogate { get; set; }
    }

    /// <summary>Marks the field that receives the data source when an object is loaded.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ArchivableContextInjectAttribute : Attribute
    {
    }

    public interface IStructuredArchive
    {
        bool IsSaving { get; }
        void SaveReference(string key, object value);
        T LoadReference<T>(string key);
    }

    public abstract class ArchivableSurrogate<T> : IArchivableSurrogate
    {
        protected abstract T Serialize(IStructuredArchive ar, T value);
        protected abstract T CreateInstance(IStructuredArchive ar);

        object IArchivableSurrogate.Save(IStructuredArchive ar, object value) { return Serialize(ar, (T)value); }
        object IArchivableSurrogate.Load(IStructuredArchive ar) { return CreateInstance(ar); }
    }

    internal interface IArchivableSurrogate
    {
        object Save(IStructuredArchive ar, object value);
        object Load(IStructuredArchive ar);
    }

    /// <summary>Bulk data of an object, kept under its owner's droid and a key.</summary>
    [Serializable]
    public class RepositoryReference<T>
    {
        private T value;

        public RepositoryReference(Droid owner, string key, T value)
        {
            Owner = owner;
            Key = key;
            this.value = value;
        }

        public Droid Owner { get; private set; }
        public string Key { get; private set; }
        public bool IsDirty { get; set; }
        public T GetReference() { return value; }
        public void SetReference(T newValue) { value = newValue; }
    }
}
