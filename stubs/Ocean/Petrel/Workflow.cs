// A plain stand-in for the host's API (Slb.Ocean.Petrel.Workflow, and the appearance types of
// Slb.Ocean.Petrel.UI): a process whose window the host builds when the user opens it.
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
