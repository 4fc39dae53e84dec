/*
 * Runs a two-stage background pipeline for a surface model image set: feature extraction for each
 * image, then one feature matching pass for the whole set, each calling a remote modelling API
 * through apiCaller. An extraction job checks the image and set state, sends the image file, and
 * saves the returned archive; for image index 0 it also stores the detected fiducial. After an
 * extraction succeeds, the job re-reads the set under a static lock and enqueues matching once
 * every image has been processed. Matching sends the db and fiducial files, saves point cloud and
 * camera data, and marks the main capture traceable. Failures go through shared handlers that
 * write state and the error log, notify clients, and rethrow so the job runner can retry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Silhouette.Api.Image.Dtos;
using Silhouette.Api.StructureFromMotion.AzureSurfaceModellingAPI;
using Silhouette.Api.StructureFromMotion.Helpers;
using Silhouette.Api.StructureFromMotion.SurfaceModellingAPI;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Microsoft.AspNet.SignalR.Hubs;
using Hangfire.Server;
using Silhouette.Api.Infrastructure;

namespace Silhouette.Api.StructureFromMotion
{
    /// <summary>
    /// Each public job method takes an optional PerformContext, which supplies the retry count used
    /// to decide whether a failure is reported as retryable.
    /// </summary>
    public class SfmJob : ISfmJob
    {
        private readonly ISfmApiCaller apiCaller;
        private readonly IClientNotification clientNotification;
        private readonly ISurfaceModelVersionRepository surfaceModelVersionRepository;
        private readonly IFiducialTypeRepository fiducialTypeRepository;
        private readonly ISurfaceModelImageSetRepository surfaceModelImageSetRepository;
        private readonly ISurfaceModelImageRepository surfaceModelImageRepository;
        private readonly ITaskResultExtractor taskResultExtractor;
        private readonly ISfmIoHelper sfmIoHelper;
        private readonly IBackgroundJobRunner jobRunner;
        private readonly IImageCaptureRepository imageCaptureRepository;
        private readonly IConfigurationRepository configurationRepository;

        private static readonly ILog Log = LogManager.GetLogger(typeof(SfmJob));
        /// <summary>
        /// Static, so one lock is shared by every SfmJob instance in the process. It serializes the
        /// check-and-enqueue of feature matching, so two extraction jobs finishing together cannot
        /// both see an empty FeatureMatchingJobId and enqueue twice.
        /// </summary>
        private static readonly object FeatureMatchingLockObject = new object();

        public SfmJob(
            ISfmApiCaller apiCaller,
            IClientNotification clientNotification,
            ISfmIoHelper sfmIoHelper,
            IBackgroundJobRunner jobRunner,
            IImageCaptureRepository imageCaptureRepository,
            ISurfaceModelVersionRepository surfaceModelVersionRepository,
            IFiducialTypeRepository fiducialTypeRepository,
            ISurfaceModelImageSetRepository surfaceModelImageSetRepository,
            ISurfaceModelImageRepository surfaceModelImageRepository,
            ITaskResultExtractor taskResultExtractor,
            IConfigurationRepository configurationRepository)
        {
            // Every dependency is required; a null one fails at construction instead of inside a
            // running background job.
            this.apiCaller = apiCaller ?? throw new ArgumentNullException(nameof(apiCaller));
            this.clientNotification = clientNotification ?? throw new ArgumentNullException(nameof(clientNotification));
            this.surfaceModelVersionRepository = surfaceModelVersionRepository ?? throw new ArgumentNullException(nameof(surfaceModelVersionRepository));
            this.fiducialTypeRepository = fiducialTypeRepository ?? throw new ArgumentNullException(nameof(fiducialTypeRepository));
            this.surfaceModelImageSetRepository = surfaceModelImageSetRepository ?? throw new ArgumentNullException(nameof(surfaceModelImageSetRepository));
            this.surfaceModelImageRepository = surfaceModelImageRepository ?? throw new ArgumentNullException(nameof(surfaceModelImageRepository));
            this.taskResultExtractor = taskResultExtractor ?? throw new ArgumentNullException(nameof(taskResultExtractor));
            this.sfmIoHelper = sfmIoHelper ?? throw new ArgumentNullException(nameof(sfmIoHelper));
            this.jobRunner = jobRunner ?? throw new ArgumentNullException(nameof(jobRunner));
            this.imageCaptureRepository = imageCaptureRepository ?? throw new ArgumentNullException(nameof(imageCaptureRepository));
            this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        }


        public async Task<PingResult> TestAzureServiceConnection()
        {
            // Passes straight through to apiCaller.Ping and touches no stored state.
            return await apiCaller.Ping();
        }

        /// <summary>
        /// Returns null when the configuration entry is missing or its value is empty or
        /// whitespace, so callers pass null rather than a blank string to the API and to the stored
        /// rows.
        /// </summary>
        private string GetProcessingOverridesAsJson()
        {
            string processingOverridesAsJson = null;

            var processingOverridesAsJsonConfig = configurationRepository.GetByName("3d-mobile.processing-overrides.all-as-json");
            if (!string.IsNullOrWhiteSpace(processingOverridesAsJsonConfig?.Value))
            {
                processingOverridesAsJson = processingOverridesAsJsonConfig.Value;
            }
            return processingOverridesAsJson;
        }

        /// <summary>
        /// Processes one image of a set. When the image or set may not be processed, or the capture
        /// was deleted, it returns without throwing. A retryable failure propagates so the job
        /// runner schedules another attempt.
        /// </summary>
        public async Task ExtractImageFeatures(string clientId, Guid patientId, Guid imageSetId, int imageIndex, PerformContext context = null)
        {
            var imageIdentityInfo = $"Image Set Id: {imageSetId}, Image Index: {imageIndex}";
            string startMessage = $"Starting Feature Extraction. clientId: {clientId}, {imageIdentityInfo}.";

            // Without a context, such as a direct call, the count is 0, meaning a first attempt.
            // With NumRetries at 3, retryCount 2 gives willRetry true in the catches below, and
            // retryCount 3 gives false.
            var retryCount = context?.GetJobParameter<int>("RetryCount") ?? 0;
            if (retryCount > 0)
            {
                startMessage += $" Retry number: {retryCount}";
            }

            Log.Info(startMessage);
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            var imageSet = surfaceModelImageSetRepository.Get(imageSetId);
            var image = surfaceModelImageRepository.GetBySetAndIndex(imageSetId, imageIndex);

            // The skipped job's record is deleted and a non-retry error is recorded. Returning
            // normally, instead of throwing, keeps the runner from retrying it.
            if (!CanProcessImage(imageSet, image))
            {
                DeleteFeatureExtractionJob(patientId, image, imageSet, "Exited due to image status");
                return;
            }

            // The set is saved as SurfaceDeleted first. DeleteFeatureExtractionJob then reloads it
            // and records the error, so later jobs for this set find a state that
            // CanProcessImageSet rejects.
            if (!ImageCaptureIsActive(imageSet))
            {
                // Mark the image set as deleted
                imageSet.State = SurfaceModelImageSetStatus.SurfaceDeleted;
                imageSet.Save();

                DeleteFeatureExtractionJob(patientId, image, imageSet, "Exited due to image capture being deleted");
                return;
            }

            try
            {
                // Overrides are read on every attempt, so a configuration change applies to the
                // next run. They are stored on the image row as the parameters that were sent.
                var processingOverridesAsJson = GetProcessingOverridesAsJson();

                var imageFile = await sfmIoHelper.GetSfmImageFile(imageSetId, imageIndex).ConfigureAwait(false);
                // Saved before the remote call. CanProcessImage accepts PendingIssueToSfm, so a
                // later attempt after an interrupted call can still run.
                image.State = SurfaceModelImageStatus.PendingIssueToSfm;
                image.Row.overridenParameters = processingOverridesAsJson;
                image.Save();

                var callResult = await apiCaller.CallFeatureExtraction(clientId, imageSetId, imageIndex, imageFile, processingOverridesAsJson);
                // A non-success status is turned into a parsed task result and thrown as
                // SurfaceModellingException, so the matching catch decides on retry.
                if (!callResult.IsSuccessStatusCode)
                {
                    var taskResult = await GetTaskResult(callResult, $"Feature Extraction {imageIdentityInfo}.");
                    throw new SurfaceModellingException(callResult.StatusCode,
                        taskResult,
                        $"Feature Extraction {imageIdentityInfo}.");
                }

                // Results are saved before the image is marked ProcessedSuccessfully. If saving
                // throws, the generic catch records a retryable error instead of success.
                await SaveFeatureExtractionResults(callResult.Content, imageSet.MainImageId, imageSetId, imageIndex).ConfigureAwait(false);

                image.State = SurfaceModelImageStatus.ProcessedSuccessfully;
                image.Save();

                // Reloaded so the notification carries the current AcceptedByUser value, not the
                // one read at the start.
                imageSet = surfaceModelImageSetRepository.Get(imageSetId);

                var surfaceModellingResult = SurfaceModellingResult.Success;
                clientNotification.ImageFeatureExtractionStatusChanged(patientId, imageSetId, imageIndex, surfaceModellingResult, false, imageSet.AcceptedByUser);

                stopwatch.Stop();
                Log.Info($"Feature Extraction completed. clientId: {clientId}, {imageIdentityInfo}. Time to complete: {stopwatch.ElapsedMilliseconds / 1000} seconds.");

                // initiate Feature Matching when Feature Extraction on all images is done for the image set
                lock (FeatureMatchingLockObject)
                {
                    // Re-read inside the lock so a FeatureMatchingJobId saved by another
                    // extraction job that held the lock first is seen here.
                    imageSet = surfaceModelImageSetRepository.Get(imageSetId); // get the latest image set
                    var canStartFeatureMatching = CanStartFeatureMatching(imageSet);
                    if (canStartFeatureMatching)
                    {
                        // The job id is saved on the set before the lock is released, which makes
                        // CanStartFeatureMatching return false for every later finishing image.
                        var featureMatchingJobId = jobRunner.Enqueue<ISfmJob>(job => job.MatchImageFeatures(clientId, patientId, imageSetId, null));
                        imageSet.FeatureMatchingJobId = featureMatchingJobId;
                        imageSet.Save();
                    }
                }

            }
            catch (SurfaceModellingException surfaceModellingException)
            {
                // willRetry needs both remaining attempts and a retryable result, but the rethrow
                // depends only on IsRetryable. A retryable result on the last attempt is therefore
                // recorded as not recoverable and still propagates. A non-retryable result is
                // swallowed, so the job ends without error.
                var surfaceModellingResult = TaskResultMapper.ToSurfaceModellingResult(surfaceModellingException.SurfaceModellingTaskResult);

                var willRetry = retryCount < SfmAutomaticRetryPolicyAttribute.NumRetries && TaskResultMapper.IsRetryable(surfaceModellingException.SurfaceModellingTaskResult);
                HandleFeatureExtractionErrorResult(patientId, imageSet.Id, image, surfaceModellingResult, willRetry, surfaceModellingException.Message, surfaceModellingException.SurfaceModellingTaskResult);

                if (TaskResultMapper.IsRetryable(surfaceModellingException.SurfaceModellingTaskResult))
                {
                    throw;
                }
            }
            catch (TokenException tokenException)
            {
                // A token failure counts as retryable until the retry limit is reached, and it is
                // always rethrown.
                var willRetry = retryCount < SfmAutomaticRetryPolicyAttribute.NumRetries;
                var errorMsg = $"Feature extraction {imageIdentityInfo}. Unable to get an access token.";

                HandleFeatureExtractionErrorResult(patientId, imageSet.Id, image, SurfaceModellingResult.ErrorRetrievingToken, willRetry, errorMsg, SurfaceModellingTaskResult.TokenRetrievalFailure);
                throw;
            }
            catch (Exception exception)
            {
                // Any other exception, including the InvalidOperationException from
                // SaveFeatureExtractionResults, is recorded as ErrorOther and rethrown.
                var willRetry = retryCount < SfmAutomaticRetryPolicyAttribute.NumRetries;
                HandleFeatureExtractionErrorResult(patientId, imageSet.Id, image, SurfaceModellingResult.ErrorOther, willRetry,
                    $"Feature extraction {imageIdentityInfo}. Generic error.", exception: exception);
                throw;
            }
        }


        /// <summary>
        /// Does nothing when either the set or the image was not found. Otherwise it deletes the
        /// job by the id stored on the image and records a non-retry ErrorOther whose message says
        /// whether the deletion succeeded.
        /// </summary>
        private void DeleteFeatureExtractionJob(Guid patientId, SurfaceModelImage image, SurfaceModelImageSet imageSet, string errorMsg)
        {
            if (imageSet == null || image == null)
            {
                return;
            }

            var imageIdentityInfo = $"Image Set Id: {imageSet.Id}, Image Index: {image.ImageIndex}";

            var isJobDeleted = jobRunner.Delete(image.FeatureExtractionJobId);
            HandleFeatureExtractionErrorResult(patientId, imageSet.Id, image, SurfaceModellingResult.ErrorOther, false,
                $"Feature extraction Job {image.FeatureExtractionJobId} Deleted: {isJobDeleted}. {imageIdentityInfo} {errorMsg}.");
        }

        /// <summary>
        /// Processes the whole set once extraction has finished. It follows the same pattern as
        /// extraction: the same state gates, an early return that deletes the job, and the same
        /// catch and retry rules.
        /// </summary>
        public async Task MatchImageFeatures(string clientId, Guid patientId, Guid imageSetId, PerformContext context = null)
        {
            var imageSetIdentityInfo = $"Image Set Id: {imageSetId}";
            string startMessage = $"Starting Feature Matching. clientId: {clientId}, {imageSetIdentityInfo}.";

            var retryCount = context?.GetJobParameter<int>("RetryCount") ?? 0;
            if (retryCount > 0)
            {
                startMessage += $" Retry number: {retryCount}";
            }

            Log.Info(startMessage);
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            var imageSet = surfaceModelImageSetRepository.Get(imageSetId);
            // CanProcessImageSet handles a null set, and DeleteFeatureMatchingJob then does
            // nothing.
            if (!CanProcessImageSet(imageSet))
            {
                DeleteFeatureMatchingJob(patientId, imageSet, "Exit due to image set status");
                return;
            }

            if (!ImageCaptureIsActive(imageSet))
            {
                // Mark the image set as deleted
                imageSet.State = SurfaceModelImageSetStatus.SurfaceDeleted;
                imageSet.Save();

                DeleteFeatureMatchingJob(patientId, imageSet, "exit due to image capture being deleted. Image set cancelled");
                return;
            }


            try
            {
                var processingOverridesAsJson = GetProcessingOverridesAsJson();

                // A set already in ProcessingFailedWillRetry keeps that state during the retry
                // attempt instead of returning to PendingIssueToSfm. CanProcessImageSet accepts
                // both states.
                if (imageSet.State != SurfaceModelImageSetStatus.ProcessingFailedWillRetry)
                {
                    imageSet.State = SurfaceModelImageSetStatus.PendingIssueToSfm;
                }
                imageSet.Row.overridenParameters = processingOverridesAsJson;
                imageSet.Save();

                var dbFiles = await sfmIoHelper.GetDbFiles(imageSetId).ConfigureAwait(false);
                var fiducialFile = await sfmIoHelper.GetFiducialFile(imageSetId).ConfigureAwait(false);

                // The fiducial type's diameter and the main image rotation are sent together with
                // the files.
                var fiducialType = fiducialTypeRepository.Get(imageSet.FiducialTypeId);
                var callResult = await apiCaller.CallFeatureMatching(clientId, imageSetId, fiducialType.Diameter,
                                                                     fiducialFile, imageSet.MainImageRotation, dbFiles, processingOverridesAsJson);

                if (!callResult.IsSuccessStatusCode)
                {
                    var taskResult = await GetTaskResult(callResult, $"Feature Matching {imageSetIdentityInfo}.");
                    throw new SurfaceModellingException(callResult.StatusCode,
                        taskResult,
                        $"Feature Matching {imageSetIdentityInfo}.");
                }

                await SaveFeatureMatchingResults(callResult.Content, imageSetId).ConfigureAwait(false);

                // Reloaded after the results are saved, because the set may have been marked
                // SurfaceDeleted while the call ran. In that case the results stay stored, but the
                // capture is not marked traceable, the state is left alone, and no notification is
                // sent.
                imageSet = surfaceModelImageSetRepository.Get(imageSetId);
                if (imageSet.State != SurfaceModelImageSetStatus.SurfaceDeleted) // this is executed only if the surface model was not deleted
                {
                    // MainImageId must be set here; reading Value on a null id throws, and the
                    // generic catch records it.
                    imageCaptureRepository.UpdateTraceable(imageSet.MainImageId.Value, true); // Mark Traceable to true when matching completes

                    imageSet.State = SurfaceModelImageSetStatus.ProcessedSuccessfully;
                    imageSet.ProcessResultCode = SurfaceModellingTaskResult.Success;
                    imageSet.Save();

                    clientNotification.ImageFeatureMatchingStatusChanged(patientId, imageSetId, SurfaceModellingResult.Success, false,
                        imageSet.AcceptedByUser);
                }

                // Runs only on the success path, so a failed attempt leaves the files in place for
                // the next one.
                sfmIoHelper.DeleteAuxiliaryFiles(imageSetId);

                stopwatch.Stop();
                Log.Info($"Feature Matching completed. clientId: {clientId}, {imageSetIdentityInfo}. Time to complete: {stopwatch.ElapsedMilliseconds / 1000} seconds.");
            }
            catch (SurfaceModellingException surfaceModellingException)
            {
                // The same retry and rethrow rules as in extraction apply here.
                var surfaceModellingResult = TaskResultMapper.ToSurfaceModellingResult(surfaceModellingException.SurfaceModellingTaskResult);
                var willRetry = retryCount < SfmAutomaticRetryPolicyAttribute.NumRetries && TaskResultMapper.IsRetryable(surfaceModellingException.SurfaceModellingTaskResult);
                HandleFeatureMatchingErrorResult(patientId, imageSet.Id, surfaceModellingResult, willRetry, surfaceModellingException.Message,
                    surfaceModellingException.SurfaceModellingTaskResult);

                if (TaskResultMapper.IsRetryable(surfaceModellingException.SurfaceModellingTaskResult))
                {
                    throw;
                }
            }
            catch (TokenException tokenException)
            {
                var willRetry = retryCount < SfmAutomaticRetryPolicyAttribute.NumRetries;
                var errorMsg = $"Feature Matching {imageSetIdentityInfo}. Unable to get an access token.";

                HandleFeatureMatchingErrorResult(patientId, imageSet.Id, SurfaceModellingResult.ErrorRetrievingToken, willRetry,
                    errorMsg, SurfaceModellingTaskResult.TokenRetrievalFailure);
                throw;
            }
            catch (Exception exception)
            {
                var willRetry = retryCount < SfmAutomaticRetryPolicyAttribute.NumRetries;
                HandleFeatureMatchingErrorResult(patientId, imageSet.Id, SurfaceModellingResult.ErrorOther, willRetry,
                    $"Feature Matching {imageSetIdentityInfo}. Generic error.", exception: exception);
                throw;
            }
        }

        /// <summary>
        /// Does nothing for a null set. Otherwise it deletes the job by the set's
        /// FeatureMatchingJobId and records a non-retry ErrorOther.
        /// </summary>
        private void DeleteFeatureMatchingJob(Guid patientId, SurfaceModelImageSet imageSet, string errorMsg)
        {
            if (imageSet == null)
            {
                return;
            }

            var imageSetIdentityInfo = $"Image Set Id: {imageSet.Id}";

            var isJobDeleted = jobRunner.Delete(imageSet.FeatureMatchingJobId);
            HandleFeatureMatchingErrorResult(patientId, imageSet.Id, SurfaceModellingResult.ErrorOther, false,
                $"Feature extraction Job {imageSet.FeatureMatchingJobId} Deleted: {isJobDeleted}. {imageSetIdentityInfo} {errorMsg}.");
        }

        /// <summary>
        /// Every image's archive is saved. Only index 0 goes on to read the fiducial file and store
        /// a DetectedFiducial linked to the main image capture. A set without MainImageId therefore
        /// fails here only on image 0.
        /// </summary>
        private async Task SaveFeatureExtractionResults(HttpContent zipFileContent, Guid? imageCaptureId, Guid imageSetId, int imageIndex)
        {
            await sfmIoHelper.SaveFeatureExtractionContentResults(zipFileContent, imageSetId).ConfigureAwait(false);

            //we only save the fiducial detection if it's the first image
            if (imageIndex != 0)
            {
                return;
            }

            if (!imageCaptureId.HasValue)
            {
                throw new InvalidOperationException($"No MainImageId set for ImageSet {imageSetId}");
            }

            var fiducialFileContent = await sfmIoHelper.GetFiducialFileAsJsonString(imageSetId).ConfigureAwait(false);
            var fiducialResult = JsonConvert.DeserializeObject<DetectedFiducialDto>(fiducialFileContent);
            // The outline is copied point by point into PointF values, while the center and the
            // two edges are passed as tuples.
            var outlines = new List<PointF>(fiducialResult.Outline.Length);
            foreach (var outlinePoint in fiducialResult.Outline)
            {
                outlines.Add(new PointF(outlinePoint.X, outlinePoint.Y));
            }

            var detectedFiducial = DetectedFiducial.CreateNew(
                imageCaptureId.Value,
                (fiducialResult.Center.X, fiducialResult.Center.Y),
                (fiducialResult.Edge1.X, fiducialResult.Edge1.Y),
                (fiducialResult.Edge2.X, fiducialResult.Edge2.Y),
                outlines);

            detectedFiducial.Save();
        }

        private async Task SaveFeatureMatchingResults(HttpContent zipFileContent, Guid imageSetId)
        {
            // The archive is saved first, because the two files below are then read by set id.
            await sfmIoHelper.SaveFeatureMatchingContentResults(zipFileContent, imageSetId).ConfigureAwait(false);

            //save pointcloud and camera information
            var tasks = new[]
            {
                sfmIoHelper.GetPointcloudFileAsJsonString(imageSetId),
                sfmIoHelper.GetCameraFileAsJsonString(imageSetId)
            };

            // WhenAll keeps input order, so results[0] is the point cloud and results[1] the
            // camera data. CreateNew takes the camera data before the point cloud, hence the
            // swapped indexes.
            var results = await Task.WhenAll(tasks).ConfigureAwait(false);

            var matchingResults = SurfaceModelMatchingResults.CreateNew(imageSetId, results[1], results[0]);
            matchingResults.Save();
        }

        private Task<SurfaceModellingTaskResult> GetTaskResult(HttpResponseMessage httpResponse, string identityInfo)
        {
            return taskResultExtractor.GetSurfaceModellingTaskResultFromHttpResponse(httpResponse, identityInfo);
        }

        /// <summary>
        /// Logs the error, then reloads the set. A Cancelled set keeps its state; any other state
        /// becomes WillRetry or NotRecoverable according to willRetry. The set and the image are
        /// written in one ReadCommitted transaction so both rows change together, and the client is
        /// notified only after the commit.
        /// </summary>
        private void HandleFeatureExtractionErrorResult(Guid patientId, Guid imageSetId, SurfaceModelImage image, SurfaceModellingResult surfaceModellingResult,
            bool willRetry, string errorMessage, SurfaceModellingTaskResult? surfaceModellingTaskResult = null, Exception exception = null)
        {
            var willRetryMessage = willRetry ? "Will Retry." : "Failed.";
            var fullErrorMessage = errorMessage + (exception != null ? $" - Exception: {exception.Message}." : string.Empty);
            Log.Error($"{fullErrorMessage} {willRetryMessage}");

            var imageSet = surfaceModelImageSetRepository.Get(imageSetId);
            var imageSetState = imageSet.State;
            if (imageSetState != SurfaceModelImageSetStatus.Cancelled)
            {
                imageSetState = willRetry ? SurfaceModelImageSetStatus.ProcessingFailedWillRetry : SurfaceModelImageSetStatus.ProcessingFailedNotRecoverable;
            }

            using (var transaction = new DatabaseTransaction(isolationLevel: System.Data.IsolationLevel.ReadCommitted))
            {
                imageSet.State = imageSetState;
                imageSet.ErrorLog = fullErrorMessage;
                // With no task result, for example on a generic exception, the stored result code
                // is kept.
                imageSet.ProcessResultCode = surfaceModellingTaskResult ?? imageSet.ProcessResultCode;
                imageSet.Save();

                image.State = willRetry ? SurfaceModelImageStatus.ErrorRetryUpload : SurfaceModelImageStatus.ErrorNotRecoverable;
                image.ErrorLog = fullErrorMessage;
                image.Save();

                transaction.Commit();
            }

            clientNotification.ImageFeatureExtractionStatusChanged(patientId, image.SurfaceModelImageSetId, image.ImageIndex,
                                                            surfaceModellingResult, willRetry, imageSet.AcceptedByUser);
        }

        /// <summary>
        /// Unlike the extraction handler, this one has no Cancelled check and no transaction. It
        /// always overwrites ProcessResultCode, with null when no task result is given.
        /// </summary>
        private void HandleFeatureMatchingErrorResult(Guid patientId, Guid imageSetId, SurfaceModellingResult surfaceModellingResult, bool willRetry, string errorMessage, SurfaceModellingTaskResult? surfaceModellingTaskResult = null, Exception exception = null)
        {
            var willRetryMessage = willRetry ? "Will Retry." : "Failed.";
            var fullErrorMessage = errorMessage + (exception != null ? $" - Exception: {exception.Message}" : string.Empty);
            Log.Error($"{fullErrorMessage} {willRetryMessage}");

            var imageSet = surfaceModelImageSetRepository.Get(imageSetId);
            imageSet.State = willRetry ? SurfaceModelImageSetStatus.ProcessingFailedWillRetry : SurfaceModelImageSetStatus.ProcessingFailedNotRecoverable;
            imageSet.ErrorLog = fullErrorMessage;
            imageSet.ProcessResultCode = surfaceModellingTaskResult;
            imageSet.Save();

            clientNotification.ImageFeatureMatchingStatusChanged(patientId, imageSet.Id, surfaceModellingResult, willRetry, imageSet.AcceptedByUser);
        }

        /// <summary>
        /// Checks the set first. Images already finished, Submitted, or failed for good are
        /// skipped. Any state not listed throws NotSupportedException, which is raised before the
        /// caller's try and so is not recorded by the error handlers.
        /// </summary>
        private bool CanProcessImage(SurfaceModelImageSet imageSet, SurfaceModelImage image)
        {
            var canProcessImageSet = CanProcessImageSet(imageSet);
            if (!canProcessImageSet)
            {
                return false;
            }

            switch (image.State)
            {
                case SurfaceModelImageStatus.ProcessedSuccessfully:
                case SurfaceModelImageStatus.Submitted:
                case SurfaceModelImageStatus.ErrorNotRecoverable:
                    return false;

                case SurfaceModelImageStatus.NotSubmitted:
                case SurfaceModelImageStatus.PendingIssueToSfm:
                case SurfaceModelImageStatus.ErrorRetryUpload:
                    return true;

                default:
                    throw new NotSupportedException($"CanProcessImage - SurfaceModelImageStatus {image.State} not supported.");
            }
        }

        /// <summary>
        /// A Cancelled set can still be processed. Deleted, finished, and unrecoverable sets
        /// cannot.
        /// </summary>
        private bool CanProcessImageSet(SurfaceModelImageSet imageSet)
        {
            if (imageSet == null)
            {
                return false;
            }

            // can't process a deleted image set
            if (imageSet.IsDeleted)
            {
                return false;
            }

            switch (imageSet.State)
            {
                case SurfaceModelImageSetStatus.ProcessedSuccessfully:
                case SurfaceModelImageSetStatus.SurfaceDeleted:
                case SurfaceModelImageSetStatus.ProcessingFailedNotRecoverable:
                    return false;

                case SurfaceModelImageSetStatus.NotSubmitted:
                case SurfaceModelImageSetStatus.PendingIssueToSfm:
                case SurfaceModelImageSetStatus.ProcessingFailedWillRetry:
                case SurfaceModelImageSetStatus.Cancelled:
                    return true;

                default:
                    throw new NotSupportedException($"CanProcessImageSet - SurfaceModelImageSetStatus {imageSet.State} not supported.");
            }
        }

        /// <summary>
        /// A set without a main image counts as active, and so does a capture id with no row. Only
        /// an existing capture flagged IsDeleted makes this false.
        /// </summary>
        private bool ImageCaptureIsActive(SurfaceModelImageSet imageSet)
        {
            if (!imageSet.MainImageId.HasValue)
            {
                return true;
            }

            var imageCapture = imageCaptureRepository.Get(imageSet.MainImageId.Value, true);
            return imageCapture == null || !imageCapture.IsDeleted;
        }

        /// <summary>
        /// Returns true only when at least one image exists, every image is ProcessedSuccessfully,
        /// no matching job id is stored, and the image count equals the version's ImageCount.
        /// </summary>
        private bool CanStartFeatureMatching(SurfaceModelImageSet imageSet)
        {
            var imagesInSet = surfaceModelImageRepository.GetBySet(imageSet.Id);

            if (!imagesInSet.Any() || imagesInSet.Any(img => img.State != SurfaceModelImageStatus.ProcessedSuccessfully))
            {
                return false;
            }

            // the image set already has quality report/feature matching job associated with it
            // this can happen for two reasons:
            // 1. A previous (complete) feature matching has already been done and all images were processed.
            // 2. A new feature matching job has been triggered, the images are resubmiited one by one
            //    when the second resubmitted image processing completes the first call will be delayed.
            if (!string.IsNullOrEmpty(imageSet.FeatureMatchingJobId))
            {
                return false;
            }

            // For example, with ImageCount 5 and four stored images all processed successfully,
            // the result is false. The job that finishes the fifth image gets true.
            var surfaceModelVersion = surfaceModelVersionRepository.Get(imageSet.SurfaceModelVersionId);

            // we can start the feature matching if all images were completed
            return imagesInSet.Count == surfaceModelVersion.ImageCount;
        }
    }
}
