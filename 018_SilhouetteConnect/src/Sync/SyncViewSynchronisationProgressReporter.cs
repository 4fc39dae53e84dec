using System;
using System.Linq;
using Silhouette.Common.Threading;
using Silhouette.Connect.Properties;

namespace Silhouette.Connect.Sync
{
    /// <summary>
    /// A synchronisation progress reporter that updates the progress bar on the sync main page.
    /// </summary>
    public class SyncViewSynchronisationProgressReporter : ISynchronisationProgressReporter
    {
        /// <summary>
        /// These steps give no progress updates, so the monitor shows an indeterminate bar for
        /// them.
        /// </summary>
        private static readonly SyncStep[] IndeterminateSyncSteps =
            { SyncStep.Sync, SyncStep.RestoreDatabase };

        private readonly IAsyncProcessHost processHost;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncViewSynchronisationProgressReporter" /> class.
        /// </summary>
        /// <param name="processHost">The process host.</param>
        public SyncViewSynchronisationProgressReporter(IAsyncProcessHost processHost)
        {
            this.processHost = processHost;
        }

        /// <summary>
        /// Updates the display for the given sync step.
        /// </summary>
        /// <param name="step">The sync step.</param>
        public void TaskStarted(SyncStep step)
        {
            // A maximum of -1 selects the indeterminate bar; other steps report 0 to 100.
            var maxStepValue = IndeterminateSyncSteps.Contains(step) ? -1 : 100;

            processHost.ProgressMonitor.TaskUpdate(GetTitle(step), GetMesssage(step), maxStepValue);
        }

        /// <summary>
        /// Reports an update for the current given sync step.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="progress">The percentage progress within the step to update to.</param>
        public void TaskUpdate(SyncStep step, int progress)
        {
            this.processHost.ProgressMonitor.TaskUpdateProgress(progress, GetMesssage(step));
        }

        /// <summary>
        /// Reports that the given sync step has completed.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="result">The result of the sync, or null, if the sync is ongoing.</param>
        /// <param name="message">An extra, specified message to display, if required.</param>
        public void TaskCompleted(SyncStep step, SyncStepResult? result, string? message = null)
        {
            // Not implemented currently.
        }

        private static string GetTitle(SyncStep step)
        {
            // Login and UploadFiles share the first title, so the user sees six stages for seven
            // steps.
            return step switch
            {
                SyncStep.Login or SyncStep.UploadFiles => Resources.SynchStep1,
                SyncStep.Sync => Resources.SynchStep2,
                SyncStep.DownloadDatabase => Resources.SynchStep3,
                SyncStep.RestoreDatabase => Resources.SynchStep4,
                SyncStep.DownloadFiles => Resources.SynchStep5,
                SyncStep.DownloadSystemFiles => Resources.SynchStep6,
                _ => throw new ArgumentOutOfRangeException(nameof(step), step, null),
            };
        }

        private static string GetMesssage(SyncStep step)
        {
            return step switch
            {
                SyncStep.Login or SyncStep.UploadFiles => Resources.SynchStep1Text,
                SyncStep.Sync => Resources.SynchStep2Text,
                SyncStep.DownloadDatabase => Resources.SynchStep3Text,
                SyncStep.RestoreDatabase => Resources.SynchStep4Text,
                SyncStep.DownloadFiles => Resources.SynchStep5Text,
                SyncStep.DownloadSystemFiles => Resources.SynchStep6Text,
                _ => throw new ArgumentOutOfRangeException(nameof(step), step, null),
            };
        }
    }
}
