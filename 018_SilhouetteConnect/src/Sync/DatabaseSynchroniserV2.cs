/*
 * Drives a synchronisation between the local database and a remote central service as a sequence
 * of steps held in a SyncState. Synchronise checks its arguments and hands off to
 * PerformSyncSteps. That method loops: PerformSyncStep dispatches on state.Step to one step
 * method, CompleteStep logs, saves and reports the result, and SyncState picks the next step.
 * Exceptions from any step are turned into a SyncStepResult instead of escaping. Steps pass data
 * to later steps through the state: upload details go to Sync, download details to
 * DownloadDatabase, the downloaded file to RestoreDatabase, and image ids to DownloadFiles. The
 * three injected services are the only shared fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Silhouette.Api.ColorCorrection;
using Silhouette.Api.IdGeneration;
using Silhouette.Common;
using Silhouette.Common.Sync;
using Silhouette.Connect.Sync.SoapServices;
using Silhouette.DataAccess.Framework;
using Silhouette.Synchronisation.DataTypes;
using Silhouette.Synchronisation.Implementation;

namespace Silhouette.Connect.Sync
{
    public partial class DatabaseSynchroniserV2 : IDatabaseSynchroniserV2
    {
        private readonly ISyncLocalService localConnectService;
        private readonly ISyncDataFolder syncDataFolder;
        private readonly ISyncRemoteService remoteCentralService;

        public DatabaseSynchroniserV2(
            ISyncRemoteService remoteService,
            ISyncLocalService localService, 
            ISyncDataFolder syncDataFolder)
        {
            remoteCentralService = remoteService ?? throw new ArgumentNullException(nameof(remoteService));
            localConnectService = localService ?? throw new ArgumentNullException(nameof(localService));
            this.syncDataFolder = syncDataFolder ?? throw new ArgumentNullException(nameof(syncDataFolder));
        }

        public async Task<SyncResult> Synchronise(
            ISynchronisationProgressReporter progressReporter,
            SyncConnectionDetails connectionDetails,
            SyncState state,
            CancellationToken cancellationToken)
        {
            if (connectionDetails == null)
            {
                throw new ArgumentNullException(nameof(connectionDetails));
            }
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            var stateAfterSyncSteps = await PerformSyncSteps(connectionDetails, state, progressReporter, cancellationToken);

            // SyncResult is nullable. A state that never recorded a result is reported as
            // GenericError rather than being treated as success.
            var result = stateAfterSyncSteps.SyncResult.GetValueOrDefault(SyncStepResult.GenericError);

            if (result == SyncStepResult.Succeeded || result == SyncStepResult.UserCanceled)
            {
                // Success and user cancel both mean sync folder is no-longer needed
                syncDataFolder.DeleteSyncFolder();
            }

            // Should always run after sync
            ColorCorrectionLoader.Init();
            
            // The message comes from whichever step last set one, for example the CustomMessage
            // returned by Login.
            return new SyncResult(result, stateAfterSyncSteps.SyncCustomErrorMessage);
        }
        
        /// <summary>
        /// The reporter is optional. Every use goes through ?. so a null reporter just skips
        /// notifications.
        /// </summary>
        private void StartStep(SyncState state, ISynchronisationProgressReporter progressReporter)
        {
            Log.InfoFormat("Sync starting step {0}", state.Step);
            progressReporter?.TaskStarted(state.Step);
        }

        /// <summary>
        /// Runs after every step, including failed ones. Failures are logged as errors with the
        /// result and any custom message, and the state is persisted through SaveState before the
        /// reporter hears of it. It returns the same state so the catch blocks can return it
        /// directly.
        /// </summary>
        private SyncState CompleteStep(SyncState state, ISynchronisationProgressReporter progressReporter)
        {
            var result = state.SyncResult;
            
            if (result == SyncStepResult.Succeeded)
            {
                Log.InfoFormat("Sync step {0} succeeded.", state.Step);
            }
            else
            {
                Log.ErrorFormat("Sync step {0} failed {1} {2}", state.Step, result, state.SyncCustomErrorMessage);
            }
            syncDataFolder.SaveState(state);
            progressReporter?.TaskCompleted(state.Step, result, state.SyncCustomErrorMessage);
            return state;
        }
        
        /// <summary>
        /// The loop body runs at least once and ends when the state reports SyncComplete or
        /// SyncStepFailed. Each catch records a specific result for one exception type, and the
        /// general Exception catch comes last as the fallback.
        /// </summary>
        private async Task<SyncState> PerformSyncSteps(
            SyncConnectionDetails connectionDetails, 
            SyncState state, 
            ISynchronisationProgressReporter progressReporter,
            CancellationToken cancellationToken)
        {
            try
            {
                do
                {
                    // If the step throws, this assignment never happens. The catch blocks
                    // therefore see the state as it was when the step began, so the failure is
                    // recorded against the step that failed.
                    state = await PerformSyncStep(connectionDetails, state, progressReporter, cancellationToken);
                    state.MoveToNextStepIfPossible();
                } while (!state.SyncComplete && !state.SyncStepFailed);
            }
            catch (RestoreDatabaseException stillHasDatabaseException)
            {
                // RestoreDatabaseException.HasDatabase decides which restore failure is reported.
                // true gives RestoreFailedKeptCurrent; false gives RestoreFailedCurrentLost.
                var syncResult =
                    stillHasDatabaseException.HasDatabase
                        ? SyncStepResult.RestoreFailedKeptCurrent
                        : SyncStepResult.RestoreFailedCurrentLost;
                return CompleteStep(state.WithResult(syncResult), progressReporter);
            }
            catch (DatabaseVersionException ex)
            {
                Log.ErrorFormat("Sync failed with incompatible database version: '{0}'", ex.Message);
                return CompleteStep(state.WithResult(SyncStepResult.UpgradeRequired), progressReporter);
            }
            catch (FileTransferException ex)
            {
                Log.ErrorFormat("Sync failed with file transfer error: '{0}'", ex.Message);
                return CompleteStep(state.WithResult(SyncStepResult.Unsuccessful), progressReporter);
            }
            catch (OperationCanceledException)
            {
                Log.Info("Sync was cancelled by the user");
                return CompleteStep(state.WithResult(SyncStepResult.UserCanceled), progressReporter);
            }
            catch (Exception exception)
            {
                Log.Error("Sync failed:", exception);
                return CompleteStep(state.WithResult(SyncStepResult.Unsuccessful), progressReporter);
            }
            // On a normal exit, CompleteStep has already run for the last step inside
            // PerformSyncStep.
            return state;
        }

        private async Task<SyncState> PerformSyncStep(
            SyncConnectionDetails connectionDetails, 
            SyncState state, 
            ISynchronisationProgressReporter progressReporter,
            CancellationToken cancellationToken)
        {
            // Checked before every step. A cancel between steps therefore surfaces as
            // OperationCanceledException and ends the sync as UserCanceled.
            cancellationToken.ThrowIfCancellationRequested();
            
            StartStep(state, progressReporter);

            switch (state.Step)
            {
                case SyncStep.Login:
                    state = await Login(connectionDetails, state, cancellationToken);
                    break;
                case SyncStep.UploadFiles:
                    // Each callback is bound to the current step, so reporter updates name the
                    // step that produced them.
                    state = await UploadDatabaseAndFiles(connectionDetails, state, ProgressCallback(progressReporter, state.Step), cancellationToken);
                    break;
                case SyncStep.Sync:
                    state = await SyncDatabase(connectionDetails, state, cancellationToken);
                    break;
                case SyncStep.DownloadDatabase:
                    state = await DownloadDatabase(connectionDetails, state, ProgressCallback(progressReporter, state.Step), cancellationToken);
                    break;
                case SyncStep.RestoreDatabase:
                    state = RestoreDatabase(state);
                    break;
                case SyncStep.DownloadFiles:
                    state = await DownloadFiles(connectionDetails, state, ProgressCallback(progressReporter, state.Step), cancellationToken);
                    break;
                case SyncStep.DownloadSystemFiles:
                    state = await DownloadSystemFiles(connectionDetails, state, ProgressCallback(progressReporter, state.Step), cancellationToken);
                    break;
                // An unhandled step value is caught by the general handler and ends the sync as
                // Unsuccessful.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // A step that returns a failure result without throwing is still completed and saved
            // here.
            CompleteStep(state, progressReporter);
            return state;
        }

        /// <summary>
        /// Needs both the file path stored by DownloadDatabase and the new name from SyncDatabase's
        /// details. It can only work once those steps have filled the state.
        /// </summary>
        private SyncState RestoreDatabase(SyncState state)
        {
            localConnectService.ReplaceDatabase(state.DownloadedDatabaseFile, state.DatabaseToDownload.NewDatabaseName);
            return state.WithSuccess();
        }

        /// <summary>
        /// A rejected login comes back as a result and optional message on the state, not as an
        /// exception.
        /// </summary>
        private async Task<SyncState> Login(SyncConnectionDetails connectionDetails, SyncState state, CancellationToken cancellationToken)
        {
            var loginResult = await remoteCentralService.Login(connectionDetails, state.Request.SoftwareVersion, cancellationToken);
            return state.WithResult(loginResult.Result, loginResult.CustomMessage);
        }

        /// <summary>
        /// Every exception is caught here, including cancellation. A cancel during the download is
        /// therefore reported as DownloadDatabaseFailed, not UserCanceled. On success, the file's
        /// full path is kept for RestoreDatabase.
        /// </summary>
        private async Task<SyncState> DownloadDatabase(SyncConnectionDetails connectionDetails, SyncState state, ProgressUpdate progressUpdate, CancellationToken cancellationToken)
        {
            try
            {
                var downloadedDatabaseFile = await remoteCentralService.DownloadDatabase(connectionDetails, state.DatabaseToDownload, progressUpdate, cancellationToken);
                return state.WithSuccess(downloadedDatabaseFile.FullName);
            }
            catch (Exception ex)
            {
                Log.Error("Error downloading database", ex);
                return state.WithResult(SyncStepResult.DownloadDatabaseFailed);
            }
        }

        /// <summary>
        /// Patient notes are processed before assessment notes, one after the other.
        /// </summary>
        private async Task SetAutoGeneratedIdValues(CancellationToken cancellationToken)
        {
            await SetAutogeneratedPatientNotes(cancellationToken);
            await SetAutogeneratedAssessmentNotes(cancellationToken);
        }

        /// <summary>
        /// The same collection is passed to the remote call and then to the local update; no other
        /// value links the two calls.
        /// </summary>
        private async Task SetAutogeneratedPatientNotes(CancellationToken cancellationToken)
        {
            var patientNotes = localConnectService.GetPatientNotesToAutoGenerate();

            await remoteCentralService.GetAutoGeneratedIDs(patientNotes, cancellationToken);

            localConnectService.UpdatePatientNotesGeneratedIds(patientNotes);
        }

        private async Task SetAutogeneratedAssessmentNotes(CancellationToken cancellationToken)
        {
            var assessmentNotes = localConnectService.GetAssessmentNotesToAutogenerate();

            await remoteCentralService.GetAutoGeneratedIDs(assessmentNotes, cancellationToken);

            localConnectService.UpdateAssessmentNotesGeneratedIds(assessmentNotes);
        }

        /// <summary>
        /// IDs are generated before the backup is taken. The images requested for download are read
        /// here and carried in the state to DownloadFiles.
        /// </summary>
        private async Task<SyncState> UploadDatabaseAndFiles(SyncConnectionDetails connectionDetails, SyncState state, ProgressUpdate progressUpdate, CancellationToken cancellationToken)
        {
            await SetAutoGeneratedIdValues(cancellationToken);

            IReadOnlyList<Guid> imagesToDownload = localConnectService.GetImagesRequestedForDownload();

            var fullFilePath = localConnectService.BackupAndCompressClientDatabaseToTempFilePath();

            var filesToUpload = localConnectService.GetFilesToUpload();

            // Only the first entry of type Database is used. Without one, NoDatabaseToUpload is
            // sent to the Sync step. The hash is taken from that entry's local file, while the
            // backup path from BackupAndCompressClientDatabaseToTempFilePath is stored alongside
            // it.
            var databaseUpload = filesToUpload.FirstOrDefault(file => file.Type == FileTransferType.Database);
            UploadedDatabaseDetails uploadDetails;
            if (databaseUpload != null)
            {
                var hash = FileUtil.CalculateSHA256HashOfFileContents(databaseUpload.LocalFilename);
                uploadDetails = new UploadedDatabaseDetails(databaseUpload.ServerFilename, hash, fullFilePath);
            }
            else
            {
                uploadDetails = UploadedDatabaseDetails.NoDatabaseToUpload;
            }

            // This is the last cancellation check before the upload, which itself receives the
            // token.
            cancellationToken.ThrowIfCancellationRequested();
            Log.InfoFormat("Uploading {0} files", filesToUpload.Count);
            await remoteCentralService.UploadFiles(connectionDetails, filesToUpload, progressUpdate, cancellationToken);

            return state
                .WithImagesToDownload(imagesToDownload)
                .WithSuccess(uploadDetails);
        }

        /// <summary>
        /// The server's reply decides what to download next. Only a Succeeded result yields
        /// DownloadDatabaseDetails; any other result is stored as-is.
        /// </summary>
        private async Task<SyncState> SyncDatabase(SyncConnectionDetails connectionDetails, SyncState state, CancellationToken cancellationToken)
        {
            var syncResult = await remoteCentralService.SyncDatabase(connectionDetails, state.Request, state.UploadedDatabaseDetails, cancellationToken);
            if (syncResult.Result == SyncStepResult.Succeeded)
            {
                // A response of another type throws InvalidCastException, which ends the sync as
                // Unsuccessful.
                var databaseToDownload = new DownloadDatabaseDetails((SyncResponseMessage)syncResult.ResponseMessage);
                return state.WithSuccess(databaseToDownload);
            }
            
            return state.WithResult(syncResult.Result);
        }
        
        private async Task<SyncState> DownloadFiles(SyncConnectionDetails connectionDetails, SyncState state,
            ProgressUpdate progressUpdate, CancellationToken cancellationToken)
        {
            // The image ids collected during UploadFiles narrow which files the local service
            // lists for download.
            var downloadFileList = localConnectService.GetFilesToDownload(state.ImagesRequestedToDownload.ToHashSet());

            cancellationToken.ThrowIfCancellationRequested();
            Log.InfoFormat("Downloading {0} files", downloadFileList.Count);
            var result = await remoteCentralService.DownloadFiles(connectionDetails, downloadFileList,
                progressUpdate, cancellationToken);
            if (result != SyncStepResult.Succeeded)
            {
                return state.WithResult(result);
            }

            // Failing to remove surplus files only produces a warning. The step still succeeds,
            // because the downloads themselves completed.
            try
            {
                await localConnectService.RemoveSurplusFiles(cancellationToken);
            }
            catch (Exception e)
            {
                Log.Warn("Error cleaning up the surplus files", e);
            }

            // Forces the reported progress to 100 even if the transfer's own updates stopped
            // short. progressUpdate is never null here, because ProgressCallback always returns a
            // delegate.
            progressUpdate.Invoke(100);
            return state.WithSuccess();
        }

        private async Task<SyncState> DownloadSystemFiles(SyncConnectionDetails connectionDetails, SyncState state,
            ProgressUpdate progressUpdate, CancellationToken cancellationToken)
        {
            // Previously synced system files are deleted before the new list is fetched.
            localConnectService.DeleteSyncedSystemFiles();

            var fileList = await GetSystemFilesToDownload(connectionDetails, state.Request.SoftwareVersion, cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();
            // null means the remote list request itself failed. An empty list means nothing needs
            // downloading, so the remote download is skipped and the step succeeds.
            if (fileList == null)
            {
                return state.WithResult(SyncStepResult.Unsuccessful);
            }

            var filesToDownload  = fileList.Where(localConnectService.ShouldDownloadFile).ToList();

            if (filesToDownload.Count > 0)
            {
                var syncStepResult = await remoteCentralService.DownloadSystemFiles(connectionDetails, filesToDownload,
                    progressUpdate, cancellationToken);
                if (syncStepResult != SyncStepResult.Succeeded)
                {
                    Log.Error("Step download system files: Some files missing");
                    return state.WithResult(SyncStepResult.Unsuccessful);
                }
            }

            // Files are saved only after the whole batch downloaded successfully. A failed batch
            // returns earlier and records none of them.
            foreach (var file in filesToDownload)
            {
                localConnectService.SaveSystemFile(file.Type, file.FileUrl, file.LocalFilename);
            }

            return state.WithSuccess();
        }

        /// <summary>
        /// Returns null for a failed request, which lets DownloadSystemFiles tell it apart from an
        /// empty list. The response is cast to FileTransferListResponseMessage.
        /// </summary>
        private async Task<IReadOnlyList<FileDownloadDetails>> GetSystemFilesToDownload(
            SyncConnectionDetails connectionDetails, Version softwareVersion, CancellationToken cancellationToken)
        {
            var fileListResult = await remoteCentralService.GetSystemFilesToDownload(connectionDetails, softwareVersion, cancellationToken);

            if (fileListResult.Result != SyncStepResult.Succeeded)
            {
                return null;
            }
            var fileList = ExtractFileDownloadList((FileTransferListResponseMessage)fileListResult.ResponseMessage);
            
            return fileList;
        }
        
        /// <summary>
        /// The returned delegate ignores updates when the reporter is null.
        /// </summary>
        private static ProgressUpdate ProgressCallback(ISynchronisationProgressReporter progressReporter, SyncStep step)
        {
            return progress => progressReporter?.TaskUpdate(step, progress);
        }

        /// <summary>
        /// A null response yields an empty list. A file is listed only if no system file with the
        /// same type, URL and hash is present locally. Each listed file gets a new temporary file
        /// as its local target.
        /// </summary>
        private IReadOnlyList<FileDownloadDetails> ExtractFileDownloadList(FileTransferListResponseMessage fileResponse)
        {
            var downloadList = new List<FileDownloadDetails>();
            if (fileResponse != null)
            {
                foreach (var file in fileResponse.FileTransferList)
                {
                    if (!localConnectService.IsSystemFilePresent(file.FileType, file.ServerUrl, file.FileHash))
                    {
                        var download =
                            new FileDownloadDetails(file.FileType, file.ServerUrl, FileUtil.GetTempFileName());
                        downloadList.Add(download);
                    }
                }
            }

            return downloadList;
        }
    }
}
