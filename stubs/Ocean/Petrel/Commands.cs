// A plain stand-in for the host's API (Slb.Ocean.Petrel.Commands, Slb.Ocean.Petrel.Contexts):
// commands, the host's register of them, and the context they run in (the selection and the
// active window).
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
    using System.Collections.Generic;
    using Slb.Ocean.Petrel.Contexts;

    public interface ICommandHandler
    {
        bool CanExecute(Context context);
        void Execute(Context context);
    }

    public abstract class SimpleCommandHandler : ICommandHandler
    {
        public virtual bool CanExecute(Context context) { return true; }
        public abstract void Execute(Context context);
    }

    /// <summary>A menu entry that holds the commands it lists.</summary>
    public abstract class GroupCommandHandler : ICommandHandler
    {
        public virtual bool CanExecute(Context context) { return true; }
        public abstract void Execute(Context context);
        public abstract IEnumerable<CommandItem> GetCommands(Context context);
    }

    public class CommandItem
    {
        public CommandItem(string id) { Id = id; }
        public string Id { get; private set; }
    }

    /// <summary>The host's commands by their IDs; its menus show them.</summary>
    public class CommandManager
    {
        private readonly Dictionary<string, ICommandHandler> handlers = new Dictionary<string, ICommandHandler>();

        public void CreateCommand(string id, ICommandHandler handler) { handlers[id] = handler; }
        public void RemoveCommand(string id) { handlers.Remove(id); }
        public ICommandHandler GetHandler(string id) { ICommandHandler h; return handlers.TryGetValue(id, out h) ? h : null; }
        public IEnumerable<string> CommandIds { get { return new List<string>(handlers.Keys); } }
    }
}
