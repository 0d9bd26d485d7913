using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace FH2Tests
{
    /// <summary>
    /// Runs a program's code on a UI thread as a user meets it: each form that is up is handed to
    /// a script, which answers it by clicking its buttons. The texts of every message box seen are
    /// kept in Messages.
    /// </summary>
    public class Ui
    {
        public readonly List<string> Messages = new List<string>();
        public bool TimedOut;

        // Every program runs on one UI thread: Mono's forms keep to the thread that first used them.
        static readonly BlockingCollection<Action> UiThreadWork = new BlockingCollection<Action>();

        static Ui()
        {
            var thread = new Thread(() =>
            {
                foreach (Action work in UiThreadWork.GetConsumingEnumerable())
                    work();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Mono aborts every thread of the test domain when it unloads. Its timer thread, if
            // aborted while it sorts the timers, dies of another exception, on which the runner
            // exits and hangs in the unload. Refused, the unload does not start: the domain stays
            // until the process ends, and the runner, which ignores the refusal, goes on.
            AppDomain.CurrentDomain.DomainUnload += (s, e) => { throw new CannotUnloadAppDomainException("kept until the process ends"); };
        }

        public T Run<T>(Func<T> main, Func<Form, bool> script, int timeoutSeconds = 90)
        {
            T result = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            UiThreadWork.Add(() =>
            {
                var seen = new HashSet<Form>();
                // A form whose answer still runs (a dialog it opened is up, or about to be) is
                // not answered again.
                var answering = new HashSet<Form>();
                Form pending = null;
                var watch = Stopwatch.StartNew();
                var timer = new System.Windows.Forms.Timer { Interval = 250 };
                timer.Tick += (s, e) =>
                {
                    Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                    if (watch.Elapsed.TotalSeconds > timeoutSeconds)
                    {
                        TimedOut = true;
                        foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                        {
                            open.DialogResult = DialogResult.Abort;
                            if (!open.Modal) open.Close();
                        }
                        return;
                    }
                    // A form that closed before its answer ran drops the answer.
                    if (pending != null && !pending.IsDisposed && pending.Visible) return;
                    if (form == null || answering.Contains(form)) return;
                    if (seen.Add(form) && form is FH2Common.CustomMessageBoxForm)
                        Messages.Add(string.Join("\n", AllControls(form).OfType<Label>().Select(l => l.Text)));
                    // Answered from the form's queue, so a dialog the click opens gets its own ticks.
                    pending = form;
                    form.BeginInvoke((Action)(() =>
                    {
                        pending = null;
                        answering.Add(form);
                        try { script(form); }
                        finally { answering.Remove(form); }
                    }));
                };
                timer.Start();
                try { result = main(); }
                catch (Exception ex) { error = ex; }
                timer.Dispose();
                done.Set();
            });
            done.Wait();
            if (error != null) throw new Exception("The program failed.", error);
            if (TimedOut) throw new TimeoutException("The program's windows were still open after " + timeoutSeconds + " s: " + string.Join(" | ", Messages));
            return result;
        }

        public static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in AllControls(c))
                    yield return child;
            }
        }

        /// <summary>Clicks the enabled button with this text, if the form has one.</summary>
        public static bool Click(Form form, string text)
        {
            Button button = AllControls(form).OfType<Button>().FirstOrDefault(b => b.Text == text && b.Enabled && b.Visible);
            if (button == null) return false;
            button.PerformClick();
            return true;
        }
    }
}
