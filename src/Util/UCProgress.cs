/*
 * A modeless WinForms dialog that reports progress as a stack of nested levels. The constructor
 * builds the label, bar and Cancel button, pushes a root level of one step and shows the form.
 * Callers then wrap each sub-task in PushLevel and PopLevel and call Increment as its steps
 * finish. Each of these calls recomputes the bar from the whole stack and pumps the message loop,
 * so a Cancel click is handled while the caller's loop keeps the UI thread busy.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TT.Util
{
    /// <summary>
    /// A progress window with nested levels: each level splits the share of one step of the
    /// level above it into its own steps. Cancel sets IsAborted, which the protocol's readers and
    /// writers turn into a UserAbortException.
    /// </summary>
    public class UCProgress : Form
    {
        private class Level
        {
            public string Name;
            public int Steps;
            public int Done;
        }

        private readonly Stack<Level> levels = new Stack<Level>();
        private readonly Label text;
        private readonly ProgressBar bar;
        private readonly Button cancel;
        private bool aborted;

        public UCProgress(string title)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 90);
            text = new Label { Name = "text", Location = new Point(10, 8), Size = new Size(340, 18) };
            bar = new ProgressBar { Name = "bar", Location = new Point(10, 30), Size = new Size(340, 20), Maximum = 1000 };
            cancel = new Button { Name = "cancel", Text = "Cancel", Location = new Point(275, 58), Size = new Size(75, 24) };
            cancel.Click += delegate { aborted = true; };
            Controls.AddRange(new Control[] { text, bar, cancel });
            // This root level is never popped, because PopLevel stops at one level, so Fraction
            // always has a bottom level to start from.
            levels.Push(new Level { Name = title, Steps = 1 });
            Show();
            Refresh();
        }

        public bool IsAborted
        {
            get { return aborted; }
        }

        public virtual void PushLevel(string name, int steps)
        {
            // A steps value of zero or less becomes 1, which keeps Fraction from dividing by zero.
            levels.Push(new Level { Name = name, Steps = Math.Max(steps, 1) });
            if (name != null)
                SetText(name);
            Update();
        }

        public virtual void PopLevel()
        {
            if (levels.Count > 1)
                levels.Pop();
            Update();
        }

        public virtual void Increment(int steps)
        {
            levels.Peek().Done += steps;
            Update();
        }

        public virtual void SetText(string message)
        {
            text.Text = message;
            Update();
        }

        /// <summary>
        /// The finished share of the whole: each level adds its share of the step it stands in.
        /// </summary>
        private double Fraction
        {
            get
            {
                double fraction = 0, share = 1;
                Level[] nested = levels.ToArray();
                for (int i = nested.Length - 1; i >= 0; i--)
                {
                    // ToArray lists the top level first, so the loop runs from the root upwards
                    // and each level divides the share of one step of the level below it. For
                    // example, take the root (1 step, Done 0), then A (4 steps, Done 1), then B (2
                    // steps, Done 1): the root adds 0, A adds 0.25, and B adds 0.125 from a share
                    // of 0.25, giving 0.375, which the bar shows as 375. Math.Min caps Done at
                    // Steps, so extra increments do not spill into the next step of the parent.
                    double step = share / nested[i].Steps;
                    fraction += step * Math.Min(nested[i].Done, nested[i].Steps);
                    share = step;
                }
                return Math.Min(fraction, 1);
            }
        }

        /// <summary>
        /// This hides Control.Update. The IsDisposed check keeps the bar from being touched after
        /// the form is closed, and DoEvents lets the Cancel click reach the aborted flag.
        /// </summary>
        private new void Update()
        {
            if (IsDisposed)
                return;
            bar.Value = (int)(Fraction * bar.Maximum);
            Application.DoEvents();
        }
    }
}
