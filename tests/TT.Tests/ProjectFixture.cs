using System;
using System.IO;
using Slb.Ocean.Petrel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TT.Tests
{
    /// <summary>
    /// Each test opens a fresh project in a folder of its own, as the host would, and closes it.
    /// </summary>
    public abstract class ProjectTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "tt-tests-" + Guid.NewGuid().ToString("N"));

        static ProjectTest()
        {
            PetrelSystem.AddDataSourceFactory(TT.CDO.CustomDataSourceFactory.Instance);
        }

        protected ProjectTest()
        {
            PetrelProject.OpenProject(Folder);
        }

        protected void Reopen()
        {
            PetrelProject.CloseProject();
            PetrelProject.OpenProject(Folder);
        }

        public virtual void Dispose()
        {
            PetrelProject.CloseProject();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
