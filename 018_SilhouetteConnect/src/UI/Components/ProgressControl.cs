/*
 * Runs an action on a new background thread. While a task is reported as started, the parent
 * control is covered by a spinning loading circle and disabled. In sync mode the caller pumps
 * Windows Forms messages until the thread ends; in async mode it returns at once. Monitor
 * callbacks made from the worker are re-sent to the UI thread with Invoke. The thread field holds
 * the latest run, which is aborted if the parent is disposed while it is still alive.
 */
using System;
using System.Threading;
using Silhouette.Common.Threading;
using Silhouette.Connect.UI;

namespace Silhouette.Connect.UI.Components
{
    // Executes a synchronous process on a background thread.
    public class ProgressControl : IAsyncProcessHost, IAsyncProcessProgressMonitor 
    {
        private System.Windows.Forms.Control parent;

        private LoadingCircle circle;
        private Thread thread;
        /// <summary>
        /// Captured in TaskStarted and restored in TaskStopped, so the parent returns to whatever
        /// enabled state it had before.
        /// </summary>
        private bool previousEnabledState;

        public ProgressControl(System.Windows.Forms.Control parent)
        {
            this.parent = parent;
            this.parent.Disposed += Parent_Disposed;
            IsRunning = false;
        }

        public bool IsRunning { get; internal set; }

        private void Parent_Disposed(object sender, EventArgs e)
        {
            if ((thread != null) && thread.IsAlive)
            {
                thread.Abort();
            }
        }

        public void ExecuteProcessOnBackgroundThreadSync (Action process)
        {
            ExecuteProcessOnBackgroundThread(process, false);
        }

        public void ExecuteProcessOnBackgroundThreadAsync(Action process)
        {
            ExecuteProcessOnBackgroundThread(process, true);
        }

        protected void ExecuteProcessOnBackgroundThread(Action process, bool async)
        {
            // A fresh thread is created for each call, replacing the previous reference.
            thread = new Thread(new ThreadStart(process));
            thread.Start();
            if (! async)
            {
                // Join(0) returns immediately. DoEvents keeps the message loop running, so the
                // worker's parent.Invoke calls can execute on this UI thread instead of waiting on
                // it forever.
                while (!thread.Join(0))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
        }

#region IAsyncProcessHost implementation

        IAsyncProcessProgressMonitor IAsyncProcessHost.ProgressMonitor { get { return this; } }
        
        void IAsyncProcessProgressMonitor.TaskStarted(string title)
        {
            if (parent.InvokeRequired)
            {
                // Re-runs this same method on the UI thread and returns, so the code below always
                // runs on the control's own thread.
                parent.Invoke(new Action(() => ((IAsyncProcessProgressMonitor)this).TaskStarted(title)));
                return;
            }

            IsRunning = true;

            // The circle is created only if none is showing. A repeated TaskStarted reuses the
            // existing one.
            if (circle == null)
            {
                circle = new LoadingCircle();
                circle.StylePreset = LoadingCircle.StylePresets.MacOSX;
                circle.InnerCircleRadius = 25;
                circle.OuterCircleRadius = 40;
                circle.NumberSpoke = 12;
                circle.SpokeThickness = 10;
                circle.RotationSpeed = 200;
                // Filling the parent and moving to child index 0 puts the circle in front of every
                // other child control.
                circle.Dock = System.Windows.Forms.DockStyle.Fill;

                circle.Active = true;

                parent.Controls.Add(circle);
                parent.Controls.SetChildIndex(circle, 0);
            }

            previousEnabledState = parent.Enabled;
            parent.Enabled = false;
        }
        
        void IAsyncProcessProgressMonitor.TaskStopped()
        {
            if (parent.InvokeRequired)
            {
                try
                {
                    parent.Invoke(new Action(() => ((IAsyncProcessProgressMonitor)this).TaskStopped()));
                }
                catch (ObjectDisposedException)
                {
                    // If parent has disposed while we are running, then InvokeRequired gives the wrong result 
                }

                return;
            }

            // Runs on the UI thread. It restores the saved enabled state and removes and disposes
            // the circle, so the next TaskStarted builds a new one.
            IsRunning = false;

            parent.Enabled = previousEnabledState;

            if (circle != null)
            {
                parent.Controls.Remove(circle);
                circle.Dispose();
                circle = null;
            }
        }
        
        /// <summary>
        /// Text and progress updates have no effect on this control. Only start and stop change
        /// what is shown.
        /// </summary>
        void IAsyncProcessProgressMonitor.TaskUpdate(string message)
        {
        }
        
        void IAsyncProcessProgressMonitor.TaskUpdate(string title, string message)
        {
        }

        void IAsyncProcessProgressMonitor.TaskUpdate(string title, string message, int progressBarTotal)
        {
        }

        void IAsyncProcessProgressMonitor.TaskUpdateProgress(int newProgressBarValue, string progressMessage)
        {
        }
        
        /// <summary>
        /// Polls every millisecond until the cancel flag reports the process finished, then always
        /// returns true.
        /// </summary>
        bool IAsyncProcessProgressMonitor.WaitForAsyncProcessToComplete(CancelFlag cf)
        {
            while ( ! cf.ProcessFinished)
            {
                Thread.Sleep(1);
            }

            // We cannot perform an abort here without risking locks within the processing
            return true;
        }

        /// <summary>
        /// CancellationToken.None never signals, so work hosted here cannot be cancelled through
        /// this token.
        /// </summary>
        public CancellationToken CancellationToken { get { return CancellationToken.None; } }

        bool IAsyncProcessProgressMonitor.ShowErrorPrompt(string title, string message)
        {
            if (parent.InvokeRequired)
            {
                // Invoke returns object, so the answer from the UI thread is cast back to bool.
                return (bool)parent.Invoke(new Func<bool>(() => ((IAsyncProcessProgressMonitor)this).ShowErrorPrompt(title, message)));
            }

            // Shows Yes and No choices and returns the user's answer.
            return FormExtensions.QuestionPromptMessageBox(parent, message, title, "Yes", "No");
        }

        void IAsyncProcessProgressMonitor.ShowErrorMessage(string title, string message)
        {
            if (parent.InvokeRequired)
            {
                parent.Invoke(new Action(() => ((IAsyncProcessProgressMonitor)this).ShowErrorMessage(title, message)));
                return;
            }
            FormExtensions.ErrorMessageBox(parent, message, title);
        }
#endregion

    }
}
