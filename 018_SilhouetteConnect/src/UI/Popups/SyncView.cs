/*
 * Shows a progress popup that runs a patient synchronisation, or a retry of an earlier one, and
 * hands the resulting SyncResult back to the previous view. OnDisplayedToUser runs DoSync on a
 * background thread inside a Windsor scope and waits on its task. DoSync resolves the sync
 * service, links the view's cancellation token to the service's own cancel call, and turns
 * exceptions into result codes. After any outcome except an incorrect login, a SettingsChanged
 * event is broadcast through the shell before navigating back.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Silhouette.Api.Note;
using Silhouette.Connect.Sync;
using Silhouette.Connect.UI.Views;
using Castle.MicroKernel.Lifestyle;
using Silhouette.Connect.Properties;
using Silhouette.Shared.Security;

namespace Silhouette.Connect.UI.Popups
{
    public class SyncView : ProgressView
    {
        public SyncView(Guid[] patientIds, bool downloadRemovedPatients, bool retry = false)
            : base(Resources.SyncViewInitialTitle, Resources.SyncViewInitialMessage, string.Empty)
        {
            this.patientIds = patientIds;
            this.downloadRemovedPatients = downloadRemovedPatients;
            Title = Resources.SyncViewTitle;
            this.retry = retry;
        }

        protected override void OnDisplayedToUser()
        {
            // Starts as Unsuccessful with no data, so this is the value navigation receives if the
            // background delegate never assigns it.
            var result = new SyncResult(SyncStepResult.Unsuccessful, null);
            ExecuteProcessOnBackgroundThread(() =>
            {
                // Components with a scoped lifestyle that are resolved during the sync live only
                // until this scope is disposed.
                using (Program.WindsorContainer.BeginScope())
                {
                    // .Result blocks the background thread until DoSync completes; DoSync catches
                    // its own exceptions, so failures normally arrive here as a result value.
                    result = DoSync().Result;
                }
            });

            // An incorrect login goes straight back with the result and skips the SettingsChanged
            // broadcast.
            if (result.SyncStepResult == SyncStepResult.IncorrectLogin)
            {
                Shell.MoveToPreviousView(result);
                return;
            }

            // Fires SettingsChanged so ShellViews that handle it can refresh; this happens after
            // both successful and unsuccessful syncs.
            FormExtensions.GetShell(this).FireEvent(new ShellEventDetails(ShellEventType.SettingsChanged, null));
            Shell.MoveToPreviousView(result);
        }

        private async Task<SyncResult> DoSync()
        {
            var progressReporter = new SyncViewSynchronisationProgressReporter(this);
            var synchronisationService = Program.WindsorContainer.Resolve<ISynchronisationService>();

            // Cancelling the view passes through to the service's own cancellation.
            CancellationToken.Register(() =>
            {
                synchronisationService.CancelSynchronization();
            });

            try
            {
                // A retry ignores patientIds and downloadRemovedPatients.
                if (retry)
                {
                    return await synchronisationService.Retry(progressReporter);
                }

                var result = await synchronisationService.Synchronise(progressReporter, patientIds, downloadRemovedPatients);
                if (result.SyncStepResult == SyncStepResult.Succeeded)
                {
                    // Reset attribute type cache so eConnect changes to the Note Types that may have been
                    // downloaded by sync get picked up
                    AttributeTypeTypeCache.Instance.Reset();
                }

                return result;

            }
            catch (InvalidAuthenticatedUserException authException)
            {
                // An authentication failure is reported as IncorrectLogin, which OnDisplayedToUser
                // handles separately.
                Log.Error("Error setting authorization claims", authException);
                return new SyncResult(SyncStepResult.IncorrectLogin, null);
            }
            catch (Exception e)
            {
                // Any other exception becomes Unsuccessful, so the view always gets a result
                // rather than a faulted task.
                Log.Error("Unhandled error processing sync", e);
                return new SyncResult(SyncStepResult.Unsuccessful, null);
            }
            finally
            {
                // Returns the resolved service to the container on every exit path: success, retry
                // or exception.
                Program.WindsorContainer.Release(synchronisationService);
            }
        }

        /// <summary>
        /// Patients passed to Synchronise; not used when retrying.
        /// </summary>
        private readonly Guid[] patientIds;
        private readonly bool downloadRemovedPatients;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(SyncView));
        private readonly bool retry;
    }
}
