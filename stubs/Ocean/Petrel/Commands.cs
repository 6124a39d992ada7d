// A plain stand-in for the host's API (Slb.Ocean.Petrel.Commands, Slb.Ocean.Petrel.Contexts):
// commands and the context they run in (the selection and the active window).
using System.Collections.Generic;
using Slb.Ocean.Petrel.UI;

namespace Slb.Ocean.Petrel.Contexts
{
    public class Context
    {
        private readonly List<object> selection;
        private readonly ToggleWindow window;

        public Context(IEnumerable<object> selection, ToggleWindow window)
        {
            this.selection = new List<object>(selection);
            this.window = window;
        }

        public IEnumerable<T> GetSelectedObjects<T>() where T : class
        {
            foreach (object o in selection)
                if (o is T)
                    yield return (T)o;
        }

        public ToggleWindow GetActiveWindow() { return window; }
    }
}

namespace Slb.Ocean.Petrel.Commands
{
    using Slb.Ocean.Petrel.Contexts;

    public abstract class SimpleCommandHandler
    {
        public virtual bool CanExecute(Context context) { return true; }
        public abstract void Execute(Context context);
    }
}
