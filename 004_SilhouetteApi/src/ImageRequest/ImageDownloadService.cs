/*
 * Marks an image as download requested, along with the other images of its assessment if it
 * belongs to one, inside one read-committed transaction. It then sends a client notification for
 * each image whose state changed. Notifications go out only after the commit, so a failed commit
 * notifies no one. Any exception along the way is logged and returned as InternalError instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using log4net;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.ImageRequest
{
    public class ImageDownloadService : IImageDownloadService
    {
        private readonly IImageCaptureStatusRepository imageCaptureStatusRepository;
        private readonly IImageCaptureRepository imageCaptureRepository;
        private readonly IClientNotification clientNotification;
        private static readonly ILog Log = LogManager.GetLogger(typeof(ImageDownloadService));

        public ImageDownloadService(
            IImageCaptureStatusRepository imageCaptureStatusRepository,
            IImageCaptureRepository imageCaptureRepository,
            IClientNotification clientNotification)
        {
            this.imageCaptureStatusRepository = imageCaptureStatusRepository ??
                                                throw new ArgumentNullException(nameof(imageCaptureStatusRepository));
            this.imageCaptureRepository = imageCaptureRepository ??
                                          throw new ArgumentNullException(nameof(imageCaptureRepository));
            this.clientNotification = clientNotification ??
                                      throw new ArgumentNullException(nameof(clientNotification));
        }

        public OperationResult RequestImageDownload(Guid imageCaptureId)
        {
            try
            {
                // Collects only the images whose state actually changed, so unchanged images
                // produce no notification.
                var updatedImages = new List<Guid>();

                // Declared outside the transaction block so the notification step can still use it
                // after the transaction is disposed.
                Guid patientId;
                using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
                {
                    var image = imageCaptureRepository.Get(imageCaptureId);
                    if (image == null)
                        return OperationResult.Error(OperationStatus.Forbidden);

                    if (SetStateToDownloadRequestedIfRequired(image))
                        updatedImages.Add(image.Id);

                    patientId = image.PatientId;

                    var associatedAssessmentId = imageCaptureRepository.GetAssessmentImageBelongsTo(imageCaptureId);
                    if (associatedAssessmentId.HasValue)
                    {
                        var imagesForAssessment = imageCaptureRepository.GetByAssessment(associatedAssessmentId.Value);
                        // The requested image was already handled above, so it is skipped here to
                        // avoid checking and notifying it twice.
                        foreach (var imageForAssessment in imagesForAssessment.Where(i => i.Id != imageCaptureId))
                        {
                            if (SetStateToDownloadRequestedIfRequired(imageForAssessment))
                            {
                                updatedImages.Add(imageForAssessment.Id);
                            }
                        }
                    }

                    transaction.Commit();
                }

                // A notification failure lands in the catch below, so the caller sees
                // InternalError even though the state change is already committed.
                NotifyBrowserOfUpdatedImages(
                    patientId,
                    updatedImages.Select(imageId => (imageId, ImageCaptureState.DownloadRequested)));

                return OperationResult.Ok();
            }
            catch (Exception ex)
            {
                Log.Error("Unable to request an image download", ex);
                return OperationResult.Error(OperationStatus.InternalError);
            }
        }

        private bool SetStateToDownloadRequestedIfRequired(ImageCapture image)
        {
            var currentState = imageCaptureStatusRepository.GetImageCaptureState(image.Id);
            // Only an image with no recorded state or in Downloaded moves to DownloadRequested.
            // For example, with three images in no state, Downloaded and DownloadRequested, the
            // first two change and return true, and the third returns false.
            if (currentState == null || currentState == ImageCaptureState.Downloaded)
            {
                imageCaptureStatusRepository.SetImageCaptureState(image.Id, ImageCaptureState.DownloadRequested);
                return true;
            }

            return false;
        }

        private void NotifyBrowserOfUpdatedImages(
            Guid patientId,
            IEnumerable<(Guid imageCaptureId, ImageCaptureState imageCaptureState)> updatedImageCaptureStates)
        {
            // One notification is sent per changed image, each with the same patient id and the
            // DownloadRequested state.
            foreach (var (imageCaptureId, imageCaptureState) in updatedImageCaptureStates)
            {
                this.clientNotification.ImageCaptureStateUpdated(patientId, imageCaptureId, imageCaptureState);
            }
        }
    }
}
