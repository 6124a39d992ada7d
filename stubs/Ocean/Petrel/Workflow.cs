// A plain stand-in for the host's API (Slb.Ocean.Petrel.Workflow, and the appearance types of
// Slb.Ocean.Petrel.UI): a process whose window the host builds when the user opens it, and the
// process diagram that lists them.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Slb.Ocean.Petrel.Workflow
{
    public abstract class Process
    {
        protected Process(string name) { Name = name; }

        public string Name { get; private set; }

        /// <summary>The host asks for the process's window through this.</summary>
        public Control CreateUI() { return CreateUICore(); }

        protected abstract Control CreateUICore();
    }

    /// <summary>The host's process diagram: processes by folder.</summary>
    public class ProcessDiagram
    {
        private readonly System.Collections.Generic.List<Process> processes = new System.Collections.Generic.List<Process>();

        public void Add(Process process, string folder) { processes.Add(process); }
        public void Remove(Process process) { processes.Remove(process); }
        public System.Collections.Generic.IEnumerable<Process> Processes { get { return processes.ToArray(); } }
    }
}

namespace Slb.Ocean.Petrel.UI
{
    public class ImageChangedEventArgs : EventArgs { }

    public class TextChangedEventArgs : EventArgs { }

    public interface IAppearance
    {
        event EventHandler<ImageChangedEventArgs> ImageChanged;
        event EventHandler<TextChangedEventArgs> TextChanged;
        string Text { get; }
        Bitmap Image { get; }
    }

    /// <summary>The host's button images; blank placeholders here.</summary>
    public static class PetrelImages
    {
        public static Bitmap Cancel { get { return new Bitmap(16, 16); } }
        public static Bitmap Copy { get { return new Bitmap(16, 16); } }
    }
}
