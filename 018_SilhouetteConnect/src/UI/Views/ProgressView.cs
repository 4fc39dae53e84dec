/*
 * Runs a delegate on a worker thread while keeping the UI thread pumping messages, and lets the
 * worker report progress through the IAsyncProcessProgressMonitor methods, which marshal onto the
 * UI thread with Invoke when called from elsewhere. Cancel sets userCanceled and cancels the
 * shared CancellationTokenSource, and the worker sees this through CancellationToken or
 * WaitForAsyncProcessToComplete. A derived class calls ExecuteProcessOnBackgroundThread, which
 * returns only when the worker ends. Disposing the view aborts a worker that is still alive.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using Silhouette.Connect;
using Silhouette.Common.Threading;
using Silhouette.Connect.UI.Components;

namespace Silhouette.Connect.UI.Views
{
    /// <summary>
    /// Displays a progress bar and a title for indicating progress of synchronous procedures. 
    /// </summary>
    public class ProgressView : ShellView, IAsyncProcessHost, IAsyncProcessProgressMonitor
    {
        /// <summary>
        /// Written by the Cancel click, cleared at the start of each run, and read by
        /// WaitForAsyncProcessToComplete on whatever thread calls it.
        /// </summary>
        private bool userCanceled;
        /// <summary>
        /// Holds the most recently started worker so the Disposed handler can still reach it.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// Replaced at the start of ExecuteProcessOnBackgroundThread once Cancel has been clicked,
        /// so each later process starts with an uncanceled token.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Leaves the designer defaults in place: the progress bar and description are hidden and
        /// the labels show placeholder text.
        /// </summary>
        public ProgressView()
        {
            InitializeComponent();
            Disposed += this.ProgressView_Disposed;
        }

        public ProgressView(string viewTitle, string initialTaskTitle, string initialTaskMessage)
            : this(viewTitle, initialTaskTitle, initialTaskMessage, 25)
        {
        }

        public ProgressView(string viewTitle, string initialTaskTitle, string initialTaskMessage, int maxProgress)
        {
            InitializeComponent();
            Disposed += this.ProgressView_Disposed;

            this.Title = viewTitle;

            this.lblTitle.Text = initialTaskTitle;
            this.lblMessage.Text = initialTaskMessage;

            // Value is zeroed before Maximum is set, and marquee style makes the bar animate
            // without showing the value at all.
            this.pbProgress.Value = 0;
            this.pbProgress.Style = ProgressBarStyle.Marquee;
            this.pbProgress.Maximum = maxProgress;
            this.pbProgress.Visible = true;
        }

        private void ProgressView_Disposed(object sender, EventArgs e)
        {
            if (thread != null && thread.IsAlive)
            {
                thread.Abort();
                thread = null; 
            }
        }

        public override bool CanBeLocked { get => false; }

        /// <summary>
        /// This handler can fire during a run because ExecuteProcessOnBackgroundThread keeps
        /// pumping UI messages while it waits.
        /// </summary>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            userCanceled = true;
            this.cancellationTokenSource.Cancel();
        }

        protected void ExecuteProcessOnBackgroundThread(Action process)
        {
            // Both cancel signals are reset before the thread starts, so a new worker never sees a
            // cancel left over from an earlier run.
            this.userCanceled = false;
            if (this.cancellationTokenSource.IsCancellationRequested)
                this.cancellationTokenSource = new CancellationTokenSource();

            this.thread = new Thread(new ThreadStart(process));
            this.thread.Start();

            // Join(0) polls without blocking, and DoEvents lets paint, input and the worker's
            // Invoke calls run in between. A plain Join would block the UI thread, and the
            // worker's first synchronous Invoke would then wait forever.
            while (!this.thread.Join(0))
            {
                Thread.Sleep(20);
                Application.DoEvents();
            }
        }

        #region IAsyncProcessHost members

        public IAsyncProcessProgressMonitor ProgressMonitor { get => this; }

        /// <summary>
        /// The token is read from the current source on each call, so a worker that copied it
        /// before a reset keeps the old token.
        /// </summary>
        public CancellationToken CancellationToken { get => this.cancellationTokenSource.Token; }

        /// <summary>
        /// Invoke is synchronous, so the worker waits here until the labels are updated; the
        /// message is cleared for each new task.
        /// </summary>
        void IAsyncProcessProgressMonitor.TaskStarted(string title)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler((object o, EventArgs e) => { ((IAsyncProcessProgressMonitor)this).TaskStarted(title); }));
            }
            else
            {
                this.lblTitle.Text = title;
                this.lblMessage.Text = string.Empty;

                Application.DoEvents();
            }
        }

        /// <summary>
        /// Called off the UI thread, it only round-trips through Invoke and waits for the UI
        /// thread; on the UI thread it changes nothing.
        /// </summary>
        void IAsyncProcessProgressMonitor.TaskStopped()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler((object o, EventArgs e) => { ((IAsyncProcessProgressMonitor)this).TaskStopped(); }));
            }
        }

        /// <summary>
        /// A message-only update hides both the bar and its description, so they stay hidden until
        /// the three-argument overload runs.
        /// </summary>
        void IAsyncProcessProgressMonitor.TaskUpdate(string message)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler((object o, EventArgs e) => { ((IAsyncProcessProgressMonitor)this).TaskUpdate(message); }));
            }
            else
            {
                this.lblMessage.Text = message;
                this.pbProgress.Visible = false;
                this.lblProgressDescription.Visible = false;
            }
        }

        void IAsyncProcessProgressMonitor.TaskUpdate(string title, string message)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler((object o, EventArgs e) => { ((IAsyncProcessProgressMonitor)this).TaskUpdate(title, message); }));
            }
            else
            {
                this.lblTitle.Text = title;
                this.lblMessage.Text = message;
                this.pbProgress.Visible = false;
                this.lblProgressDescription.Visible = false;
            }
        }

        /// <summary>
        /// A total of -1 selects marquee style with Maximum 25; any other total gives a continuous
        /// bar, e.g. 10 makes TaskUpdateProgress(5, ...) fill half. Value is reset to 0 so each
        /// task starts empty.
        /// </summary>
        void IAsyncProcessProgressMonitor.TaskUpdate(string title, string message, int progressBarTotal)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler((object o, EventArgs e) => { ((IAsyncProcessProgressMonitor)this).TaskUpdate(title, message, progressBarTotal); }));
            }
            else
            {
                this.lblTitle.Text = title;
                this.lblMessage.Text = message;

                this.pbProgress.Value = 0;
                if (progressBarTotal == -1)
                {
                    this.pbProgress.Style = ProgressBarStyle.Marquee;
                    this.pbProgress.Maximum = 25;
                }
                else
                {
                    this.pbProgress.Style = ProgressBarStyle.Continuous;
                    this.pbProgress.Maximum = progressBarTotal;
                }

                this.pbProgress.Visible = true;
                this.lblProgressDescription.Text = string.Empty;
                this.lblProgressDescription.Visible = true;
            }
        }

        /// <summary>
        /// newProgressBarValue must lie between Minimum and the Maximum set by the last
        /// three-argument TaskUpdate, or ProgressBar.Value throws ArgumentOutOfRangeException.
        /// </summary>
        void IAsyncProcessProgressMonitor.TaskUpdateProgress(int newProgressBarValue, string progressMessage)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler((object o, EventArgs e) => { ((IAsyncProcessProgressMonitor)this).TaskUpdateProgress(newProgressBarValue, progressMessage); }));
            }
            else
            {
                this.pbProgress.Value = newProgressBarValue;
                this.lblProgressDescription.Text = progressMessage;
            }
        }

        /// <summary>
        /// Returns true when the process finished and false when the user canceled; if both hold,
        /// cancel wins. The loop pumps no messages, so a Cancel click can only end it when the wait
        /// runs off the UI thread.
        /// </summary>
        bool IAsyncProcessProgressMonitor.WaitForAsyncProcessToComplete(CancelFlag cf)
        {
            while (!cf.ProcessFinished && !this.userCanceled)
                Thread.Sleep(1);

            return !this.userCanceled;
        }

        /// <summary>
        /// Returns true for "Yes"; across threads the boxed bool from Invoke is cast back, and the
        /// worker blocks until the prompt is answered.
        /// </summary>
        bool IAsyncProcessProgressMonitor.ShowErrorPrompt(string title, string message)
        {
            if (this.InvokeRequired)
            {
                return (bool)this.Invoke(new Func<bool>(() => { return ((IAsyncProcessProgressMonitor)this).ShowErrorPrompt(title, message); }));
            }
            else
            {
                return this.QuestionPromptMessageBox(message, title, "Yes", "No");
            }
        }

        /// <summary>
        /// The worker stays blocked in Invoke until the error box is dismissed.
        /// </summary>
        void IAsyncProcessProgressMonitor.ShowErrorMessage(string title, string message)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => { ((IAsyncProcessProgressMonitor)this).ShowErrorMessage(title, message); }));
            }
            else
            {
                this.ErrorMessageBox(message, title);
            }
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblMessage = new System.Windows.Forms.Label();
            this.lblProgressDescription = new System.Windows.Forms.Label();
            this.pbProgress = new System.Windows.Forms.ProgressBar();
            this.btnCancel = new Silhouette.Connect.UI.Components.NinePatchButton();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(-4, 0);
            this.lblTitle.Margin = new System.Windows.Forms.Padding(10, 20, 10, 10);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(624, 29);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Title";
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMessage.Location = new System.Drawing.Point(-3, 51);
            this.lblMessage.Margin = new System.Windows.Forms.Padding(20, 0, 20, 0);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(623, 48);
            this.lblMessage.TabIndex = 1;
            this.lblMessage.Text = "line 1 ...\r\nline 2 ...\r\n";
            // 
            // lblProgressDescription
            // 
            this.lblProgressDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblProgressDescription.Location = new System.Drawing.Point(0, 177);
            this.lblProgressDescription.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblProgressDescription.Name = "lblProgressDescription";
            this.lblProgressDescription.Size = new System.Drawing.Size(620, 51);
            this.lblProgressDescription.TabIndex = 3;
            this.lblProgressDescription.Text = "line 1 ...\r\nline 2...";
            this.lblProgressDescription.Visible = false;
            // 
            // pbProgress
            // 
            this.pbProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pbProgress.Location = new System.Drawing.Point(0, 123);
            this.pbProgress.Margin = new System.Windows.Forms.Padding(40, 0, 40, 0);
            this.pbProgress.MarqueeAnimationSpeed = 50;
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Size = new System.Drawing.Size(620, 32);
            this.pbProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.pbProgress.TabIndex = 2;
            this.pbProgress.Visible = false;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DisabledImage = global::Silhouette.Connect.Properties.Resources.icon_cancel_disabled;
            this.btnCancel.Image = global::Silhouette.Connect.Properties.Resources.icon_cancel;
            this.btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCancel.Location = new System.Drawing.Point(428, 238);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(20);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Padding = new System.Windows.Forms.Padding(12);
            this.btnCancel.PaddingImageTextSpacing = 8;
            this.btnCancel.Selected = false;
            this.btnCancel.Size = new System.Drawing.Size(192, 40);
            this.btnCancel.Style = Silhouette.Connect.UI.Components.ButtonStyle.Grey;
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // ProgressView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.pbProgress);
            this.Controls.Add(this.lblProgressDescription);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.lblTitle);
            this.Font = new System.Drawing.Font("Verdana", 11F);
            this.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.Name = "ProgressView";
            this.Size = new System.Drawing.Size(620, 278);
            this.ResumeLayout(false);

        }

      #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Label lblProgressDescription;
        private System.Windows.Forms.ProgressBar pbProgress;
        private NinePatchButton btnCancel;
    }
}
