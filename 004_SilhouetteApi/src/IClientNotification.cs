/*
 * Declares asynchronous notifications about image arrival, deletion, return to the bucket and
 * assignment, and image-set capture completion. They also cover feature extraction and matching
 * progress, Mobile 2D acceptance and fiducial detection, plus assessment definition publishing and
 * retirement, and capture state changes. Every method returns a Task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Silhouette.Api.AssessmentType;
using Silhouette.Api.StructureFromMotion;
using Silhouette.DataAccess.Domain;
using Silhouette.M2.Api.Dtos;

namespace Silhouette.Api;

public interface IClientNotification
{
    Task ImageArrival(RawImageViewModel rawImage);

    Task ImageDeleted(RawImageViewModel rawImage);

    Task ImagesReturnedToBucket(IList<RawImageViewModel> images);

    Task ImagesAssigned(Guid patientId, IList<ImageCaptureIdDto> images);

    Task ImageSetCaptureCompleted(Guid patientId, Guid imageSetId);

    Task ImageFeatureMatchingCancelled(Guid patientId, Guid imageSetId);

    /// <summary>
    /// Reported per image, by its index within the set, with the status, whether a retry will
    /// follow and whether the result was accepted.
    /// </summary>
    Task ImageFeatureExtractionStatusChanged(
        Guid patientId,
        Guid imageSetId,
        int imageIndex,
        SurfaceModellingResult status,
        bool willRetry,
        bool accepted);

    /// <summary>
    /// The set-level counterpart of extraction status, with the same retry and accepted flags but
    /// no image index.
    /// </summary>
    Task ImageFeatureMatchingStatusChanged(
        Guid patientId,
        Guid imageSetId,
        SurfaceModellingResult status,
        bool willRetry,
        bool accepted);

    Task ImageMobile2DImageAccepted(Guid patientId, Guid imageCaptureId, Guid imageDataId);

    Task ImageFiducialDetectionComplete(
        Guid patientId,
        Guid imageCaptureId,
        Guid imageDataId,
        FiducialDetectionResult status,
        bool accepted);

    Task AssessmentDefinitionPublished(AssessmentTypeDto activeAssessmentType);

    Task AssessmentDefinitionRetired(Guid assessmentTypeId);

    Task ImageCaptureStateUpdated(Guid patientId, Guid imageCaptureId, ImageCaptureState state);
}
