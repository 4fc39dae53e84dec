using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;

namespace Silhouette.Connect.Sync
{
    /// <summary>
    /// Represents the result of a sync (up to that point).
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501")]
    public class SyncState
    {
        /// <summary>
        /// Serialised under its field name so the requested image list survives a save and reload
        /// of the state.
        /// </summary>
        [JsonProperty]
        private List<Guid>? imagesToDownload;

        /// <summary>
        /// A new state always starts at Login with no result yet.
        /// </summary>
        public SyncState(SyncRequest request)
        {
            Request = request ?? throw new ArgumentNullException(nameof(request));

            Step = SyncStep.Login;
            SyncResult = default;
        }

        [JsonIgnore]
        public bool SyncComplete => Step == SyncStep.DownloadSystemFiles && SyncResult is not null;

        [JsonIgnore]
        public bool SyncStepFailed => SyncResult != SyncStepResult.Succeeded && SyncResult is not null;

        [JsonProperty]
        public SyncStepResult? SyncResult { get; private set; }

        [JsonProperty]
        public string? SyncCustomErrorMessage { get; private set; }

        [JsonIgnore]
        public IReadOnlyList<Guid> ImagesRequestedToDownload => (IReadOnlyList<Guid>?)imagesToDownload ?? Array.Empty<Guid>();

        [JsonProperty]
        public SyncStep Step { get; private set; }

        public SyncRequest Request { get; }

        [JsonProperty]
        public DownloadDatabaseDetails? DatabaseToDownload { get; private set; }

        [JsonProperty]
        public string? DownloadedDatabaseFile { get; private set; }

        [JsonProperty]
        public UploadedDatabaseDetails? UploadedDatabaseDetails { get; private set; }

        /// <summary>
        /// Gets whether or not a step has successfully completed
        /// </summary>
        /// <param name="step"> The sync step to check for completion.</param>
        /// <returns> Whether or not a step has successfully completed.</returns>
        public bool HasSuccessfullyCompletedStep(SyncStep step)
        {
            // The current step counts as done only if it succeeded; every earlier step is done
            // because the state only advances after success.
            if (step == Step)
            {
                return SyncResult == SyncStepResult.Succeeded;
            }

            // Relies on the SyncStep enum values being in sync order.
            return step < Step;
        }

        /// <summary>
        /// Sets the result of the current sync step, including an optional message about the failure.
        /// </summary>
        /// <param name="newResult">The new result.</param>
        /// <param name="customMessage">An optional message that gives context around the failure.</param>
        /// <returns> The sync state.</returns>
        public SyncState WithResult(SyncStepResult newResult, string? customMessage = null)
        {
            // Success goes through WithSuccess so its per-step preconditions still apply.
            if (newResult == SyncStepResult.Succeeded)
            {
                return WithSuccess();
            }

            SyncResult = newResult;
            SyncCustomErrorMessage = customMessage;

            return this;
        }

        /// <summary>
        /// Move to the next step in the sync, if possible.
        /// </summary>
        /// <returns> The sync state (moved to the next step in the sync).</returns>
        public SyncState MoveToNextStepIfPossible()
        {
            // DownloadSystemFiles is the last step, so the state never moves past it.
            if (Step == SyncStep.DownloadSystemFiles)
            {
                return this;
            }

            // Advancing clears the result, so the new step reads as not yet finished.
            if (SyncResult == SyncStepResult.Succeeded)
            {
                Step++;
                SyncResult = null;
            }

            return this;
        }

        /// <summary>
        /// Set the current sync step to Succeeded
        /// </summary>
        /// <returns> The sync state.</returns>
        /// <exception cref="InvalidOperationException">You have to set the required details for the Sync, UploadFiles and DownloadDatabase steps first.</exception>
        public SyncState WithSuccess()
        {
            // These steps need their output recorded first, because later steps and a resumed sync
            // read it from the saved state.
            if (Step == SyncStep.Sync && DatabaseToDownload == null)
            {
                throw new InvalidOperationException("Cannot complete sync step without providing database download details.");
            }

            if (Step == SyncStep.UploadFiles && UploadedDatabaseDetails == null)
            {
                throw new InvalidOperationException("Cannot complete the upload step without providing the uploaded database details.");
            }

            if (Step == SyncStep.DownloadDatabase && string.IsNullOrEmpty(DownloadedDatabaseFile))
            {
                throw new InvalidOperationException("Cannot complete the download database step without providing the downloaded filename.");
            }

            SyncResult = SyncStepResult.Succeeded;

            return this;
        }

        /// <summary>
        /// Complete the synchronization step by providing the details required to download the database.
        /// </summary>
        /// <param name="downloadDetails">The download database details.</param>
        /// <returns> The Sync State.</returns>
        /// <exception cref="InvalidOperationException">Can only set database details while in the Sync step.</exception>
        /// <exception cref="ArgumentNullException"></exception>
        public SyncState WithSuccess(DownloadDatabaseDetails downloadDetails)
        {
            if (Step != SyncStep.Sync)
            {
                throw new InvalidOperationException(
                    $"Cannot set the database download details when in step {Step}");
            }

            DatabaseToDownload = downloadDetails ?? throw new ArgumentNullException(nameof(downloadDetails));

            return WithSuccess();
        }

        /// <summary>
        /// Set the step to upload to success, providing the uploaded database file details.
        /// </summary>
        /// <param name="uploadedDatabaseDetails">The details needed to retrieve the database on the remote host.</param>
        /// <returns> The sync state.</returns>
        /// <exception cref="System.InvalidOperationException">Can only set uploaded database details while in the UploadFiles step.</exception>
        /// <exception cref="ArgumentNullException"></exception>
        public SyncState WithSuccess(UploadedDatabaseDetails uploadedDatabaseDetails)
        {
            if (Step != SyncStep.UploadFiles)
            {
                throw new InvalidOperationException(
                    $"Cannot set the uploaded database details when in step {Step}");
            }

            UploadedDatabaseDetails = uploadedDatabaseDetails ?? throw new ArgumentNullException(nameof(uploadedDatabaseDetails));

            return WithSuccess();
        }

        /// <summary>
        /// Set the step to DownloadDatabase to be success.
        /// </summary>
        /// <param name="databaseFileFullName">The full path name of the downloaded database.</param>
        /// <returns> The Sync State.</returns>
        /// <exception cref="System.InvalidOperationException">Can only set the downloaded database file while in the DownloadDatabase step.</exception>
        /// <exception cref="ArgumentNullException"></exception>
        public SyncState WithSuccess(string databaseFileFullName)
        {
            if (Step != SyncStep.DownloadDatabase)
            {
                throw new InvalidOperationException(
                    $"Cannot set the database download file when in step {Step}");
            }

            DownloadedDatabaseFile = databaseFileFullName ?? throw new ArgumentNullException(nameof(databaseFileFullName));

            return WithSuccess();
        }

        /// <summary>
        /// Specify which images to download in the case they have changed.
        /// </summary>
        /// <param name="imagesToDownload">The images to download.</param>
        /// <returns> The Sync State.</returns>
        public SyncState WithImagesToDownload(IReadOnlyList<Guid> imagesToDownload)
        {
            // The list is copied so later changes to the caller's list do not alter the state.
            this.imagesToDownload = imagesToDownload.ToList();

            return this;
        }
    }
}
