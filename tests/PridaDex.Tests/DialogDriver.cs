using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PridaDex.Tests
{
    /// <summary>
    /// Acts on the report's modal dialogs from a Windows Forms timer, which ticks inside their
    /// modal loops on the test thread. Each step waits for a visible form of its type and runs
    /// once; a dialog left open after the time limit is closed so the test never hangs.
    /// </summary>
    public sealed class DialogDriver : IDisposable
    {
        private readonly Timer timer = new Timer { Interval = 50 };
        private readonly Queue<KeyValuePair<Func<Form, bool>, Action<Form>>> steps = new Queue<KeyValuePair<Func<Form, bool>, Action<Form>>>();
        private readonly DateTime deadline = DateTime.Now.AddSeconds(30);
        public readonly List<string> Seen = new List<string>();
        public readonly List<string> MessageBoxTexts = new List<string>();

        public DialogDriver()
        {
            timer.Tick += OnTick;
            timer.Start();
        }

        public DialogDriver On<T>(Action<T> action) where T : Form
        {
            steps.Enqueue(new KeyValuePair<Func<Form, bool>, Action<Form>>(f => f is T && f.Visible, f => action((T)f)));
            return this;
        }

        /// <summary>
        /// Closes a form of type T, shown or hidden (Windows ends the modal loop of a dialog that
        /// hides itself; Mono keeps it, and shows it again).
        /// </summary>
        public DialogDriver Close<T>() where T : Form
        {
            steps.Enqueue(new KeyValuePair<Func<Form, bool>, Action<Form>>(f => f is T, f => f.Close()));
            return this;
        }

        /// <summary>
        /// A message box (on Mono a form of the runtime's own type) is answered with its first
        /// button.
        /// </summary>
        public DialogDriver OnMessageBox()
        {
            steps.Enqueue(new KeyValuePair<Func<Form, bool>, Action<Form>>(
                f => f.GetType().Name == "MessageBoxForm" && f.Visible,
                f => { MessageBoxTexts.Add(MessageBoxText(f)); f.Close(); }));
            return this;
        }

        public bool Done
        {
            get { return steps.Count == 0; }
        }

        private static string MessageBoxText(Form form)
        {
            var field = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            return field != null ? (string)field.GetValue(form) : form.Text;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).First();
        }

        public static void Click(Control parent, string name)
        {
            Button button = Find<Button>(parent, name);
            button.PerformClick();
        }

        private void OnTick(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (form.Visible && !Seen.Contains(form.GetType().Name))
                    Seen.Add(form.GetType().Name);
                if (steps.Count > 0 && steps.Peek().Key(form))
                {
                    // Run from the message loop, not from the tick, so a dialog the step opens
                    // gets its own ticks.
                    Action<Form> step = steps.Dequeue().Value;
                    Form target = form;
                    form.BeginInvoke((MethodInvoker)(() => step(target)));
                    return;
                }
                if (DateTime.Now > deadline && form.Modal)
                    form.Close();
            }
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}
