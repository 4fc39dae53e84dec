/*
 * Starts, retries and cancels a database synchronisation, and refuses to start a new one while the
 * previous run's task is still unfinished. Synchronise builds a fresh SyncState from the request,
 * and Retry reloads the state saved in the sync data folder. Both replace the cancellation token
 * source and hand off to SynchroniseImpl, which saves the state, holds the sync lock and awaits
 * the synchroniser. The task is kept in a field so that later calls can detect a running sync and
 * cancellation can wait for it. An online-login-cancelled event triggers cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Silhouette.Connect.Authentication;
using Silhouette.Common.EventAggregation;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.License;
using Silhouette.Shared.Security;

namespace Silhouette.Connect.Sync
{
    public class SynchronisationService : ISynchronisationService,
                                          IListener<OnlineLoginCancelledEvent>
    {
        private readonly ISyncConnectionDetailsProvider connectionDetailsProvider;
        private readonly ISyncDataFolder syncDataFolder;
        private readonly IDatabaseSynchroniserV2 databaseSynchroniser;
        private readonly IPatientRepository patientRepository;
        private readonly IDeviceRepository deviceRepository;
        private readonly ISyncLock syncLock;
        private readonly IEventAggregator eventAggregator;
        private readonly IAssessmentTypeDataLoader dataLoader;

        /// <summary>
        /// Replaced before each run. CancelAndDisposeCancellationTokenSourceIfRequired cancels,
        /// disposes and nulls it, so it is null before the first run and after a cancellation.
        /// </summary>
        private CancellationTokenSource synchroniseCancellationTokenSource;
        /// <summary>
        /// Stays assigned after the run completes, so running checks inspect its status rather than
        /// relying on null.
        /// </summary>
        private Task<SyncResult> synchroniseTask;

        public SynchronisationService(IDatabaseSynchroniserV2 databaseSynchroniser,
                                      IPatientRepository patientRepository,
                                      IDeviceRepository deviceRepository,
                                      ISyncConnectionDetailsProvider connectionDetailsProvider,
                                      ISyncDataFolder syncDataFolder,
                                      ISyncLock syncLock,
                                      IEventAggregator eventAggregator,
                                      IAssessmentTypeDataLoader dataLoader)
        {
            this.syncLock = syncLock;
            this.databaseSynchroniser = databaseSynchroniser ?? throw new ArgumentNullException(nameof(databaseSynchroniser));
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.deviceRepository = deviceRepository ?? throw new ArgumentNullException(nameof(deviceRepository));
            this.connectionDetailsProvider = connectionDetailsProvider ?? throw new ArgumentNullException(nameof(connectionDetailsProvider));
            this.syncDataFolder = syncDataFolder ?? throw new ArgumentNullException(nameof(syncDataFolder));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.dataLoader = dataLoader ?? throw new ArgumentNullException(nameof(dataLoader));

            // Registers this instance so Handle below receives OnlineLoginCancelledEvent for the
            // service's whole lifetime.
            this.eventAggregator.Subscribe<OnlineLoginCancelledEvent>(this);
        }

        public bool IsSynchronizing => IsSynchroniseTaskRunning();

        public Task<SyncResult> Synchronise(ISynchronisationProgressReporter progressReporter)
        {
            // Delegates with an empty patient list and downloadRemovedPatients false. What an
            // empty list means is decided by the synchroniser.
            return Synchronise(progressReporter, new List<Guid>(), false);
        }

        public Task<SyncResult> Synchronise(ISynchronisationProgressReporter progressReporter, IReadOnlyList<Guid> patientsToSync, bool downloadRemovedPatients)
        {
            if (IsSynchroniseTaskRunning())
            {
                Log.Warn($@"A synchronisation is already in progress and must finish before another one can be started.  Synchronisation task status: {this.synchroniseTask?.Status}");
                // Returns an already completed Unsuccessful result instead of throwing, and leaves
                // the running sync untouched.
                return Task.FromResult(new SyncResult(SyncStepResult.Unsuccessful, null));
            }

            var deviceId = LicenseHelper.DeviceId;
            Guid? connectDeviceId = null;

            // The connect device is looked up only once the database is initialised. Otherwise the
            // request carries a null connect device id.
            if (DatabaseInitialiser.Initialised)
            {
                connectDeviceId = this.deviceRepository.GetConnectDevice()?.Id;
            }

            // Removes any state left by an earlier run, so it cannot be retried. SynchroniseImpl
            // recreates the folder and saves the new state.
            this.syncDataFolder.DeleteSyncFolder();

            var syncRequest = new SyncRequest(patientsToSync, downloadRemovedPatients, deviceId, connectDeviceId);

            this.CreateNewCancellationTokenSource();

            var state = new SyncState(syncRequest);

            return SynchroniseImpl(progressReporter, state);
        }

        public Task<SyncResult> Retry(ISynchronisationProgressReporter progressReporter)
        {
            if (IsSynchroniseTaskRunning())
            {
                Log.Warn($@"A synchronisation is already in progress and must finish before another one can be started.  Synchronisation task status: {this.synchroniseTask?.Status}");
                return Task.FromResult(new SyncResult(SyncStepResult.Unsuccessful, null));
            }

            // Retry reuses the SyncState that SynchroniseImpl persisted with SaveState. The folder
            // is not deleted here, so that state survives.
            var state = this.syncDataFolder.GetState();

            if (state == null)
            {
                // Happens when nothing was saved, for example after CancelSynchronization deleted
                // the folder.
                return Task.FromResult(new SyncResult(SyncStepResult.RetryDataMissing, null));
            }

            this.CreateNewCancellationTokenSource();

            return SynchroniseImpl(progressReporter, state);
        }

        public async Task CancelSynchronization()
        {
            Log.Info($@"Cancellation requested for the Connect synchronization task.");

            // The cancelled token is what the synchroniser observes. The source is then disposed
            // and nulled.
            CancelAndDisposeCancellationTokenSourceIfRequired();

            // If no run was ever started, the await below completes at once. If the run ends
            // faulted or cancelled, the await rethrows and the folder deletion below is skipped.
            var syncTask = this.synchroniseTask ?? Task.CompletedTask;

            await syncTask.ConfigureAwait(false);

            // Runs only after the sync task has stopped. A later Retry then returns
            // RetryDataMissing.
            if (DatabaseInitialiser.Initialised)
            {
                this.syncDataFolder.DeleteSyncFolder();
            }
        }

        private async Task<SyncResult> SynchroniseImpl(ISynchronisationProgressReporter progressReporter,
                                                       SyncState state)
        {
            var connectionDetails = this.connectionDetailsProvider.GetSyncConnectionDetails();

            // The state is written before the lock is taken, so an interrupted run can be resumed
            // through Retry.
            this.syncDataFolder.CreateSyncFolder();
            this.syncDataFolder.SaveState(state);

            SyncResult result;

            // The lock is held for the whole await and released by the using block even if the
            // synchroniser's task throws.
            using (syncLock.TakeSyncLock())
            {
                // Assigning the field here is what makes IsSynchroniseTaskRunning and
                // IsSynchronizing report this run.
                this.synchroniseTask = this.databaseSynchroniser.Synchronise(progressReporter,
                                                                             connectionDetails,
                                                                             state,
                                                                             this.synchroniseCancellationTokenSource.Token);
                result = await this.synchroniseTask;
            }

            // Runs only when the database is initialised. It resets the current identity's
            // authorization claims and drops cached assessment-type definitions so they are
            // reloaded from the synchronised data.
            if (DatabaseInitialiser.Initialised)
            {
                SilhouetteIdentity.Current.SetSilhouetteAuthorizationClaims();
                this.dataLoader.RemoveCachedDefinitions();
            }

            return result;
        }

        private void CreateNewCancellationTokenSource()
        {
            // Cancelling the old source before replacing it means any earlier run still holding
            // its token sees cancellation.
            CancelAndDisposeCancellationTokenSourceIfRequired();

            this.synchroniseCancellationTokenSource = new CancellationTokenSource();
        }

        private void CancelAndDisposeCancellationTokenSourceIfRequired()
        {
            if (this.synchroniseCancellationTokenSource != null)
            {
                this.synchroniseCancellationTokenSource.Cancel();
                this.synchroniseCancellationTokenSource.Dispose();
                this.synchroniseCancellationTokenSource = null;
            }
        }

        private bool IsSynchroniseTaskRunning()
        {
            if (this.synchroniseTask == null)
            {
                return false;
            }

            // IsCompleted covers RanToCompletion, Faulted and Canceled. Of the remaining statuses
            // only Created reaches the default branch and returns false.
            if (this.synchroniseTask.IsCompleted)
            {
                return false;
            }

            switch (this.synchroniseTask.Status)
            {
                case TaskStatus.Running:
                case TaskStatus.WaitingToRun:
                case TaskStatus.WaitingForActivation:
                case TaskStatus.WaitingForChildrenToComplete:
                    return true;
                default:
                    return false;
            }
        }

        public void Handle(OnlineLoginCancelledEvent receivedEvent)
        {
            // Cancellation starts only while a run is unfinished. The cancellation task is handed
            // to the event through RegisterBlockingTask rather than awaited here.
            if (IsSynchronizing && IsSynchroniseTaskRunning())
            {
                var cancellationTask = this.CancelSynchronization();

                receivedEvent.RegisterBlockingTask(cancellationTask);
            }
        }


        /// <summary>
        /// A single static logger is shared by all instances and is used for the warnings and
        /// cancellation messages above.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(SynchronisationService));
    }
}
