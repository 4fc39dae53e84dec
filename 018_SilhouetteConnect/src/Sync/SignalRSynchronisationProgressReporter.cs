/*
 * Broadcasts sync step progress through a SignalR hub. Each public method fills in only the fields
 * it concerns, so a start carries neither progress nor result and an update carries only the
 * percentage.
 */
using System;
using Microsoft.AspNet.SignalR;

namespace Silhouette.Connect.Sync
{
    public class SignalRSynchronisationProgressReporter : ISynchronisationProgressReporter
    {
        private readonly IHubContext context;

        public SignalRSynchronisationProgressReporter(IHubContext context)
        {    
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public void TaskCompleted(SyncStep step, SyncStepResult? result, string message = null)
        {
            ReportProgress(step, null, result, message);
        }

        public void TaskStarted(SyncStep step)
        {
            ReportProgress(step, null, null);
        }

        public void TaskUpdate(SyncStep step, int progress)
        {
            // The SynchronisationProgress constructor throws ArgumentOutOfRangeException for
            // values outside 0–100.
            ReportProgress(step, progress, null);
        }

        private void ReportProgress(SyncStep step, int? progress, SyncStepResult? result, string message = null)
        {   
            var progressMessage = new SynchronisationProgress(step, progress, result, message);
            // Every connected client receives the message, not only the one that started the sync.
            context.Clients.All.SynchronisationProgress(progressMessage);
        }
    }
}
