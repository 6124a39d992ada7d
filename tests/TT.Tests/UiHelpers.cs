using System.Linq;
using System.Windows.Forms;

namespace TT.Tests
{
    internal static class UiHelpers
    {
        /// <summary>Lets the window run, as it does between a user's actions, until done holds.</summary>
        public static void Pump(System.Func<bool> done)
        {
            System.DateTime end = System.DateTime.Now.AddSeconds(30);
            while (!done() && System.DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Xunit.Assert.True(done());
        }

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
    
        /// <summary>The first control of that type under root.</summary>
        public static T FindOf<T>(Control root) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                T found = c as T ?? FindOf<T>(c);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Answers the next dialog of that title as a user would; the returned check tells whether
        /// it was shown.
        /// </summary>
        public static System.Func<bool> Answer(string title, DialogResult result)
        {
            bool asked = false;
            Timer answer = new Timer { Interval = 100 };
            answer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title);
                if (dialog != null)
                {
                    answer.Dispose();
                    asked = true;
                    dialog.DialogResult = result;
                }
            };
            answer.Start();
            return () => asked;
        }
    }
}
