using Dapper;
using Silhouette.DataAccess.Domain;
using Silhouette.Processing.Camera;
using Silhouette.Utilities;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
#pragma warning disable 1591

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Image sets are tied to a fiducial type and a surface model version, both required by every
    /// Create overload.
    /// </summary>
    public interface ISurfaceModelImageSetRepository
    {
        /// <summary>
        /// Looks up a set by its own id.
        /// </summary>
        SurfaceModelImageSet Get(Guid id);

        /// <summary>
        /// The parameter is named imageCaptureId here but mainImageId in the fuller Create
        /// overload.
        /// </summary>
        SurfaceModelImageSet GetByMainImage(Guid imageCaptureId);

        /// <summary>
        /// Creates surface model image set requests
        /// </summary>
        /// <remarks>Don't use <see cref="DataTypes.SurfaceModellingRequestType.ConfigurationAgnostic"/></remarks>
        /// <param name="fiducialTypeId">The fiducial type that the request is being created for. Determines the number and format of markers to search for.</param>
        /// <param name="surfaceModelVersionId">The required surface model version</param>
        SurfaceModelImageSet Create(Guid fiducialTypeId, Guid surfaceModelVersionId);

        /// <summary>
        /// Builds a set from an existing main image with its result code and state already known.
        /// errorLog is null unless supplied.
        /// </summary>
        SurfaceModelImageSet Create(
            Guid mainImageId,
            Guid fiducialTypeId,
            Guid surfaceModelVersionId,
            bool acceptedByUser,
            CameraParameters.RotationDegrees mainImageRotation,
            string overriddenParameters,
            DataTypes.SurfaceModellingTaskResult processingResultCode,
            SurfaceModelImageSetStatus state,
            string errorLog = null);

        /// <summary>
        /// Reads back the camera and point-cloud JSON created through
        /// ISurfaceModelMatchingResultsRepository.Create for this set.
        /// </summary>
        SurfaceModelMatchingResults GetMatchingResults(Guid imageSetId);
        /// <summary>
        /// This method will update MainImageRotation for a given Surface Model Image Set. It will also check if this will affect the set having enough images to be accepted.
        /// If this results in an unreliable set, then set will be rejected.
        /// </summary>
        void UpdateMainImageRotation(Guid imageSetId, CameraParameters.RotationDegrees mainImageRotation);

        /// <summary>
        /// Data past the specified date that have not been accepted by a user. Results should be ordered by creation date (oldest at the front)
        /// </summary>
        /// <param name="olderThanDateTimeUtc">Utc date and time to compare the create date of the image set against. Older image sets will be included, newer one will be excluded.</param>
        IReadOnlyList<SurfaceModelImageSet> SelectNotAcceptedData(DateTime olderThanDateTimeUtc);
    }
}
