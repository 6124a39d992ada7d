// A plain stand-in for the host's API (Slb.Ocean.Petrel.Data.Persistence): archives and surrogates.
namespace Slb.Ocean.Petrel.Data.Persistence
{
    public interface IStructuredArchive
    {
        bool IsSaving { get; }
        void SaveReference(string key, object value);
        T LoadReference<T>(string key);
    }

    public abstract class ArchivableSurrogate<T>
    {
        protected abstract T Serialize(IStructuredArchive ar, T value);
        protected abstract T CreateInstance(IStructuredArchive ar);
    }
}
