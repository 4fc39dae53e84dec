using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Castle.MicroKernel;
using Castle.Windsor;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Initialization;
using Silhouette.Connect.UI;
using Silhouette.Connect.UI.Views.ApplicationStartup;
using Xunit;

namespace Silhouette.Connect.Tests
{
    /// <summary>
    /// The start-up path of the program without its web host: the program's container, and its shell with the
    /// startup view resolved as Program.RunApplication resolves them, run on a message loop of their own.
    /// There is no SQL Server here.
    /// </summary>
    public class StartupTests
    {
        /// <summary>
        /// The exact text the standalone path shows when no SQL Server answers; FindText matches it
        /// in full.
        /// </summary>
        private const string SqlInstanceUnavailable = "The SQL instance is unavailable.";

        [Fact]
        public void Start_shows_the_startup_view_in_the_shell_and_a_first_run_moves_on_to_mode_selection()
        {
            // MachineSettings.Instance is shared across tests, so the mode is set explicitly; with
            // syncing off the start counts as a first run.
            MachineSettings.Instance.SyncEnabled = false;

            var seen = RunShell(forceModeSelection: false, step: (shell, views) =>
                Find<ModeSelectionView>(shell) != null);

            Assert.IsType<StartupView>(seen.First());
            Assert.IsType<ModeSelectionView>(seen.Last());
        }

        [Fact]
        public void Setup_start_moves_to_mode_selection_even_with_a_mode_configured()
        {
            MachineSettings.Instance.SyncEnabled = true;
            // This address only makes a sync mode look configured; forceModeSelection must still
            // lead to mode selection.
            MachineSettings.Instance.SyncUrl = "http://127.0.0.1:9/SyncService/";
            try
            {
                var seen = RunShell(forceModeSelection: true, step: (shell, views) =>
                    Find<ModeSelectionView>(shell) != null);

                Assert.IsType<ModeSelectionView>(seen.Last());
            }
            finally
            {
                // The configured mode is undone even when the run fails, so later tests do not
                // inherit it.
                MachineSettings.Instance.SyncEnabled = false;
                MachineSettings.Instance.SyncUrl = string.Empty;
            }
        }

        [Fact]
        public void Choosing_standalone_reaches_the_database_step_and_tells_the_sql_instance_is_unavailable()
        {
            MachineSettings.Instance.SyncEnabled = false;
            var chosen = false;
            // Archive folders that were there before the run are kept; only the ones this run
            // makes are deleted.
            var archivesBefore = Archives();

            try
            {
                RunShell(forceModeSelection: false, step: (shell, views) =>
                {
                    var modeSelection = Find<ModeSelectionView>(shell);
                    if (!chosen && modeSelection != null)
                    {
                        chosen = true;
                        ((RadioButton)FindNamed(modeSelection, "btnStandalone")).Checked = true;
                        // Clicked after this tick, as a user's click would come.
                        shell.BeginInvoke((Action)(() => ((IButtonControl)FindNamed(modeSelection, "btnSave")).PerformClick()));
                        // False keeps the timer ticking until the message box appears.
                        return false;
                    }

                    // The message box is a lightbox over the shell's view; its OK ends it, and the program then exits.
                    var text = FindText(shell, SqlInstanceUnavailable);
                    if (text == null)
                    {
                        return false;
                    }

                    // Walks up from the message text to the ShellView holding the lightbox, so its
                    // OK button is looked for only among that view's controls.
                    var box = text.Parent;
                    while (!(box is ShellView))
                    {
                        box = box.Parent;
                    }

                    // Clicked on a later tick; the program exits after this, so exitsByItself
                    // leaves the shell to close on its own.
                    shell.BeginInvoke((Action)(() => ((IButtonControl)All(box).Single(control => control is IButtonControl && control.Text == "OK")).PerformClick()));
                    return true;
                }, timeout: TimeSpan.FromSeconds(45), exitsByItself: true);
            }
            finally
            {
                // Standalone first archives the clinical data folder; the archives this run made go again.
                foreach (var archive in Archives().Except(archivesBefore))
                {
                    Directory.Delete(archive, true);
                }
            }

            Assert.True(chosen);
            // Choosing standalone leaves syncing off.
            Assert.False(MachineSettings.Instance.SyncEnabled);
        }

        private static string[] Archives()
        {
            // Archives are the Data_* folders directly under the common program data folder.
            return Directory.GetDirectories(DirectoryManager.CommonProgramDataFolder, "Data_*");
        }

        /// <summary>
        /// Runs the shell until <paramref name="step"/> says it is done (and then, unless the program exits by itself
        /// from there, closes it), and gives the views it showed in order.
        /// </summary>
        private static List<Control> RunShell(bool forceModeSelection, Func<Form, List<Control>, bool> step, TimeSpan? timeout = null, bool exitsByItself = false)
        {
            var seen = new List<Control>();
            var done = false;
            UiThread.Run(() =>
            {
                // Each run gets a new container, put where Program reads it, so no registrations
                // carry over between runs.
                using (var container = ContainerInitialization.CreateAndRegister())
                {
                    typeof(Program).GetProperty("WindsorContainer", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, container);

                    // As Program.RunApplication resolves them.
                    var startupView = container.Resolve<StartupView>(Arguments.FromProperties(new { forceModeSelection }));
                    var shell = container.Resolve<ShellForm>(Arguments.FromProperties(new { initialView = startupView }));
                    // The startup view can be shown and replaced between two ticks, so it is
                    // recorded as soon as it gets a parent, which keeps it first in seen.
                    startupView.ParentChanged += (sender, args) =>
                    {
                        if (startupView.Parent != null && !seen.Contains(startupView))
                        {
                            seen.Add(startupView);
                        }
                    };

                    var deadline = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(20));
                    // A Windows Forms timer ticks on the UI thread, so step can touch the controls
                    // directly.
                    var timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += (sender, args) =>
                    {
                        seen.AddRange(Views(shell).Where(view => !seen.Contains(view)).ToList());
                        done = step(shell, seen);
                        // Past the deadline the shell is closed with done still false, and the
                        // assertion below lists the views that were seen.
                        if (done || DateTime.UtcNow > deadline)
                        {
                            timer.Stop();
                            if (done && exitsByItself)
                            {
                                // Leaving the shell open lets the program's own exit end
                                // Application.Run.
                                return;
                            }

                            // Closed after this tick; ExitThread also ends a shell that refuses to close.
                            shell.BeginInvoke((Action)(() =>
                            {
                                shell.Close();
                                Application.ExitThread();
                            }));
                        }
                    };
                    timer.Start();
                    // Blocks until the shell closes or ExitThread ends the loop; the 90-second
                    // bound of UiThread.Run covers the whole run.
                    Application.Run(shell);
                    timer.Dispose();
                }
            }, TimeSpan.FromSeconds(90));

            Assert.True(done, "the shell did not get there; views seen: " + string.Join(", ", seen.Select(view => view.GetType().Name)));
            return seen;
        }

        /// <summary>
        /// Every ShellView under parent, depth first, including views nested in other views.
        /// </summary>
        private static IEnumerable<Control> Views(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                if (child is ShellView)
                {
                    yield return child;
                }

                foreach (var view in Views(child))
                {
                    yield return view;
                }
            }
        }

        private static T Find<T>(Control parent) where T : Control
        {
            // Only visible controls count, so a view that is built but hidden is not found.
            return All(parent).OfType<T>().FirstOrDefault(control => control.Visible);
        }

        private static Control FindNamed(Control parent, string name)
        {
            // Single makes a missing or repeated name fail the test.
            return All(parent).Single(control => control.Name == name);
        }

        private static Control FindText(Control parent, string text)
        {
            return All(parent).FirstOrDefault(control => control.Text == text);
        }

        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (var descendant in All(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
