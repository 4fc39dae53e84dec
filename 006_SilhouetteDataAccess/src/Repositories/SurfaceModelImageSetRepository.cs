using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.DataTypes;
using static Silhouette.Processing.Camera.CameraParameters;


namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Thin layer over the SurfaceModelImageSet domain type: each method checks its IDs, then
    /// delegates loading and saving to that type.
    /// </summary>
    public class SurfaceModelImageSetRepository : ISurfaceModelImageSetRepository
    {
        /// <summary>
        /// Gets an image set given its ID.
        /// </summary>
        /// <param name="id">The ID of the surface model image set to fetch.</param>
        /// <exception cref="ArgumentNullException"/>
        /// <returns></returns>
        public SurfaceModelImageSet Get(Guid id)
        {
            // Guid.Empty is rejected as a missing ID, reported as ArgumentNullException although a
            // Guid cannot be null.
            if (id == Guid.Empty)
            {
                throw new ArgumentNullException("id", "An image set ID is required.");
            }
            return SurfaceModelImageSet.Load(id);
        }

        /// <summary>
        /// Returns an image set by the main image's ID.
        /// </summary>
        /// <param name="imageCaptureId">The ID of the image set's main image.</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <returns></returns>
        public SurfaceModelImageSet GetByMainImage(Guid imageCaptureId)
        {
            if (imageCaptureId == Guid.Empty)
                throw new ArgumentNullException("imageCaptureId", "An image capture ID is required.");

            return SurfaceModelImageSet.GetByMainImage(imageCaptureId);
        }

        /// <summary>
        /// Creates a new surface modelling image set.
        /// </summary>
        /// <param name="fiducialTypeId">The type of the fiducial.</param>
        /// <param name="surfaceModelVersionId"></param>
        /// <exception cref="ArgumentNullException"/>
        /// <returns></returns>
        public SurfaceModelImageSet Create(Guid fiducialTypeId, Guid surfaceModelVersionId)
        {
            // default(Guid) equals Guid.Empty, so this is the same missing-ID check written
            // another way.
            if (fiducialTypeId == default(Guid))
                throw new ArgumentNullException(nameof(fiducialTypeId));

            if (surfaceModelVersionId == default(Guid))
                throw new ArgumentNullException(nameof(surfaceModelVersionId));

            // A set made here always starts in the Capturing state, with no main image yet.
            SurfaceModelImageSet data = SurfaceModelImageSet.CreateNew(fiducialTypeId, surfaceModelVersionId, SurfaceModelImageSetStatus.Capturing);
            // The set is saved before it is returned, so callers get a persisted record.
            data.Save(true);
            return data;
        }

        /// <summary>
        /// Creates a new surface modelling image set where there is no main image data available. Such as importing a completed surface model job from an external source into Silhouette.
        /// </summary>
        /// <param name="fiducialTypeId">The type of the fiducial.</param>
        /// <param name="surfaceModelVersionId">The surface model version that was used to create the data.</param>
        /// <param name="acceptedByUser">Has the results been accepted by the user.</param>
        /// <param name="mainImageRotation">The rotation applied to the main image to make it easier for clinicians to identify the scaring.</param>
        /// <param name="overriddenParameters">The Json formatted "SurfaceModelParameters" that were manually applied by the user.</param>
        /// <param name="processingResultCode"></param>
        /// <param name="state">The state of the image set.</param>
        /// <param name="errorLog">An optional error log that was generated when running the surface modelling process.</param>
        /// <returns></returns>
        public SurfaceModelImageSet Create(Guid mainImageId, Guid fiducialTypeId, Guid surfaceModelVersionId, bool acceptedByUser, RotationDegrees mainImageRotation, string overriddenParameters, SurfaceModellingTaskResult processingResultCode, SurfaceModelImageSetStatus state, string errorLog = null)
        {
            // Unlike the other overload, this one needs the main image ID up front, because the
            // data arrives already complete.
            if (mainImageId == default(Guid))
                throw new ArgumentNullException(nameof(mainImageId));

            if (fiducialTypeId == default(Guid))
                throw new ArgumentNullException(nameof(fiducialTypeId));

            if (surfaceModelVersionId == default(Guid))
                throw new ArgumentNullException(nameof(surfaceModelVersionId));

            // The caller supplies the state and the result code, so no Capturing state is forced
            // here.
            SurfaceModelImageSet data = SurfaceModelImageSet.CreateNew(mainImageId, fiducialTypeId, surfaceModelVersionId, acceptedByUser, mainImageRotation, overriddenParameters, processingResultCode, state, errorLog);
            data.Save(true);
            return data;
        }

        /// <summary>
        /// Gets the surface model matching results associated with the image set.
        /// </summary>
        /// <param name="imageSetId"></param>
        /// <exception cref="ArgumentNullException"/>
        /// <returns></returns>
        public SurfaceModelMatchingResults GetMatchingResults(Guid imageSetId)
        {
            if (imageSetId == Guid.Empty)
            {
                throw new ArgumentNullException("imageSetId", "An image set ID is required.");
            }

            return SurfaceModelMatchingResults.GetByImageSet(imageSetId);
        }

        /// <summary>
        /// Updates the rotation property of an image set.
        /// </summary>
        /// <param name="imageSetId"></param>
        /// <param name="mainImageRotation"></param>
        /// <exception cref="InvalidOperationException"/>
        public void UpdateMainImageRotation(Guid imageSetId, RotationDegrees mainImageRotation)
        {
            // No empty-ID guard is applied here, so an unknown or empty ID only fails when the
            // load returns null.
            SurfaceModelImageSet imageSet = SurfaceModelImageSet.Load(imageSetId);
            if (imageSet == null)
            {
                throw new InvalidOperationException("Invalid imageSetId");
            }
            // The save is skipped when the rotation is unchanged, so setting the same value twice
            // writes nothing.
            if (imageSet.MainImageRotation != mainImageRotation)
            {
                imageSet.MainImageRotation = mainImageRotation;
                imageSet.Save(true);
            }
        }

        /// <summary>
        /// The date is taken as UTC, as the parameter name says; a local time would shift the
        /// cutoff by the zone offset.
        /// </summary>
        public IReadOnlyList<SurfaceModelImageSet> SelectNotAcceptedData(DateTime olderThanDateTimeUtc)
        {
            return SurfaceModelImageSet.SelectNotAcceptedData(olderThanDateTimeUtc);
        }
    }
}
