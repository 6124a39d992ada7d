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

        /// <summary>The plug-in, loaded once as the host loads it.</summary>
        protected static readonly TT.Plugins.Export.Module Module = new TT.Plugins.Export.Module();

        static ProjectTest()
        {
            Module.Initialize();
            Module.Integrate();
            Module.IntegratePresentation();
        }

        /// <summary>The command the host registered under that ID.</summary>
        protected static Slb.Ocean.Petrel.Commands.ICommandHandler Handler(string id)
        {
            return PetrelSystem.CommandManager.GetHandler(id);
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
