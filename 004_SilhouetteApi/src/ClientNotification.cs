using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Silhouette.M2.Api.Dtos;
using Silhouette.M2.Api.SignalR;

namespace Silhouette.Api
{
    /// <summary>
    /// Server->Client notification service.
    /// </summary>
    public class ClientNotification : IClientNotification
    {
        /// <summary>
        /// Every method broadcasts to all connected browsers; none targets one user or group, so
        /// any browser that is connected receives patient IDs in these messages.
        /// </summary>
        private readonly IWebsiteContext browsersHub;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="browsersHub">For "broadcast" messages to ALL connected browsers.</param>
        public ClientNotification(IWebsiteContext browsersHub)
        {
            // A missing hub fails at construction rather than on the first notification.
            this.browsersHub = browsersHub ?? throw new ArgumentNullException(nameof(browsersHub));
        }

        /// <summary>
        /// Notify all browsers that an image has arrived.
        /// </summary>
        /// <param name="rawImage">Image.</param>
        public async Task ImageArrival(RawImageViewModel rawImage)
        {
            // Null is rejected before the hub call so no empty payload is broadcast; the typed hub
            // methods below get the same guard, while the dynamic calls further down pass their
            // arguments through unchecked.
            if (rawImage == null)
            {
                throw new ArgumentNullException(nameof(rawImage));
            }

            await this.browsersHub.NotifyImageCapture(rawImage);
        }

        /// <summary>
        /// Notify all browsers that an image has been deleted.
        /// </summary>
        /// <param name="rawImage">Image.</param>
        public async Task ImageDeleted(RawImageViewModel rawImage)
        {
            if (rawImage == null)
            {
                throw new ArgumentNullException(nameof(rawImage));
            }

            await this.browsersHub.NotifyImageDeleted(rawImage);
        }

        /// <summary>
        /// Notify all browsers that raw images have been returned to the bucket.
        /// </summary>
        /// <param name="images">Images returned to bucket.</param>
        public async Task ImagesReturnedToBucket(IList<RawImageViewModel> images)
        {
            // Only null is refused; an empty list is forwarded and broadcast as is.
            if (images == null)
            {
                throw new ArgumentNullException(nameof(images));
            }

            await this.browsersHub.NotifyImagesReturnedToBucket(images);
        }

        /// <summary>
        /// Notify all browsers that images have been assigned to a patient.
        /// </summary>
        /// <param name="patientId">Patient that images have been assigned to.</param>
        /// <param name="images">Images assigned to the patient.</param>
        public async Task ImagesAssigned(Guid patientId, IList<ImageCaptureIdDto> images)
        {
            if (images == null)
            {
                throw new ArgumentNullException(nameof(images));
            }

            // The patient ID and image list travel together in one DTO so each browser gets them
            // as a single argument; the list is passed on as given, and an empty list still sends
            // a notice.
            await this.browsersHub.NotifyImagesAssigned(new ImagesAssignedDto { PatientId = patientId, Images = images });
        }

        /// <summary>
        /// Notify the capture of a set ofimages has completed.
        /// </summary>
        /// <param name="patientId">Patient.</param>
        /// <param name="imageSetId">Image set identifier.</param>
        public async Task ImageSetCaptureCompleted(Guid patientId, Guid imageSetId)
        {
            // Both IDs are value types, so there is nothing to check and the call always goes
            // through.
            await this.browsersHub.NotifyImageSetCaptureCompleted(patientId, imageSetId);
        }

        /// <summary>
        /// Image feature extraction status changed.
        /// </summary>
        /// <param name="patientId">Patient.</param>
        /// <param name="imageSetId">Image set.</param>
        /// <param name="imageIndex">Index of image.</param>
        /// <param name="status">Surface modelling result status.</param>
        /// <param name="willRetry">Indicates whether the request that generated the event will be retried.</param>
        /// <param name="accepted">Indicates the image has been accepted.</param>
        public async Task ImageFeatureExtractionStatusChanged(Guid patientId, Guid imageSetId, int imageIndex, StructureFromMotion.SurfaceModellingResult status, bool willRetry, bool accepted)
        {
            // The handler name says completed, yet this fires on any status change; browsers tell
            // outcomes apart by Status, WillRetry and Accepted, so a failure that will be retried
            // still arrives here.
            var feNotification = new StructureFromMotion.ImageFeatureExtractionCompletedDto
            {
                PatientId = patientId,
                ImageSetId = imageSetId,
                ImageIndex = imageIndex,
                Status = status,
                WillRetry = willRetry,
                Accepted = accepted
            };

            // AllClients is dynamic, so the method name is bound at run time and sent as the
            // client-side handler name; a misspelling here compiles but reaches no browser
            // handler, so renames must match the browser script exactly.
            await this.browsersHub.AllClients.notifyFeatureExtractionCompleted(feNotification);
        }

        /// <summary>
        /// Image feature matching status changed.
        /// </summary>
        /// <param name="patientId">Patient.</param>
        /// <param name="imageSetId">Image set.</param>
        /// <param name="status">Surface modelling result status.</param>
        /// <param name="willRetry">Indicates whether the request that generated the event will be retried.</param>
        /// <param name="accepted">Indicates the image has been accepted.</param>
        public async Task ImageFeatureMatchingStatusChanged(Guid patientId, Guid imageSetId, StructureFromMotion.SurfaceModellingResult status, bool willRetry, bool accepted)
        {
            // Matching covers the whole image set, so unlike feature extraction no image index is
            // sent.
            var fmNotification = new StructureFromMotion.ImageFeatureMatchingCompletedDto
            {
                PatientId = patientId,
                ImageSetId = imageSetId,
                Status = status,
                WillRetry = willRetry,
                Accepted = accepted
            };

            await this.browsersHub.AllClients.notifyFeatureMatchingCompleted(fmNotification);
        }

        /// <summary>
        /// Image feature matching could not be performed in a timely manner and was cancelled.
        /// </summary>
        /// <param name="patientId">Patient.</param>
        /// <param name="imageSetId">Image set.</param>
        public async Task ImageFeatureMatchingCancelled(Guid patientId, Guid imageSetId)
        {
            // Cancellation sends the two IDs as separate arguments rather than a DTO, so the
            // browser handler takes two parameters in this order.
            await this.browsersHub.AllClients.notifyFeatureMatchingCancelled(patientId, imageSetId);
        }

        /// <summary>
        /// Notify that a new 2D raw image has been accepted.
        /// </summary>
        /// <param name="patientId">Patient.</param>
        /// <param name="imageCaptureId">Capture ID for the set of 2D images for this patient.</param>
        /// <param name="imageDataId">Image data ID for the raw 2D for this patient.</param>
        public async Task ImageMobile2DImageAccepted(Guid patientId, Guid imageCaptureId, Guid imageDataId)
        {
            // All three IDs go in one DTO, so the browser reads them by property name rather than
            // by position.
            var notification = new StructureFromMotion.ImageMobile2DImageAcceptedDto
            {
                ImageCaptureId = imageCaptureId, PatientId = patientId, ImageDataId = imageDataId
            };

            await this.browsersHub.AllClients.notifyImageMobile2DImageAccepted(notification);
        }

        /// <summary>
        /// Notify the completion of a fiducial detection process.
        /// </summary>
        /// <param name="patientId">Patient.</param>
        /// <param name="imageCaptureId">Image capture.</param>
        /// <param name="imageDataId">Image data ID for the raw 2D for this patient.</param>
        /// <param name="status">Status code indicating result of fiducial detection process.</param>
        /// <param name="accepted">Indicates the image has been accepted.</param>
        public async Task ImageFiducialDetectionComplete(Guid patientId, Guid imageCaptureId, Guid imageDataId, StructureFromMotion.FiducialDetectionResult status, bool accepted)
        {
            // Accepted is sent beside Status, so a browser does not have to work out acceptance
            // from the detection result code.
            var notification = new StructureFromMotion.ImageFiducialDetectionCompletedDto
            {
                ImageCaptureId = imageCaptureId, ImageDataId = imageDataId, PatientId = patientId, Status = status, Accepted = accepted
            };

            await this.browsersHub.AllClients.notifyFiducialDetectionCompleted(notification);
        }

        /// <summary>
        /// Notify the publish of an Assessment Type.
        /// </summary>
        /// <param name="activeAssessmentType">New Active Assessment Type.</param>
        public async Task AssessmentDefinitionPublished(AssessmentType.AssessmentTypeDto activeAssessmentType)
        {
            // The assessment type is passed through without a null check; a null value would be
            // broadcast as is.
            await this.browsersHub.AllClients.notifyAssessmentDefinitionPublished(activeAssessmentType);
        }

        /// <summary>
        /// Notify the retiring of an Assessment Type.
        /// </summary>
        /// <param name="assessmentTypeId">New retired assessment type ID.</param>
        public async Task AssessmentDefinitionRetired(Guid assessmentTypeId)
        {
            // Only the ID is sent on retirement, so browsers must already hold the definition to
            // know which one to drop.
            await this.browsersHub.AllClients.notifyAssessmentDefinitionRetired(assessmentTypeId);
        }

        /// <summary>
        /// Notify the update of an image capture state.
        /// </summary>
        /// <param name="patientId">Patient.</param>
        /// <param name="imageCaptureId">Image capture ID.</param>
        /// <param name="state">Image capture state.</param>
        public async Task ImageCaptureStateUpdated(Guid patientId, Guid imageCaptureId, DataAccess.Domain.ImageCaptureState state)
        {
            // The anonymous object is serialized with the property names patientId, imageCaptureId
            // and state, which browsers read by name; renaming these locals changes the message
            // shape.
            var eventData = new
            {
                patientId,
                imageCaptureId,
                state
            };

            // The result is awaited so a failed send reaches the caller instead of being lost.
            await this.browsersHub.AllClients.notifyImageCaptureStateUpdated(eventData);
        }
    }
}
