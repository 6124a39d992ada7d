using System.Windows.Forms;

namespace TT.Tests
{
    internal static class UiHelpers
    {
        /// <summary>The control of that name under root, as a user finds it on screen.</summary>
        public static T Find<T>(Control root, string name) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c.Name == name && c is T)
                    return (T)c;
                T found = Find<T>(c, name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
