using System;
using Silhouette.DataAccess.Domain;
using System.Collections.Generic;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Repository contract for 2D mobile image data linked to fiducial types and image captures.
    /// </summary>
    public interface IMobile2DImageDataRepository
    {
        /// <summary>
        /// Creates a new 2D image data for the given fidcial type.
        /// </summary>
        Mobile2DImageData Create(Guid fiducialTypeId);

        /// <summary>
        /// Creates a new 2D image data.
        /// </summary>
        Mobile2DImageData Create(Guid id, Guid fiducialTypeId, Guid imageCaptureId, bool acceptedByUser, Mobile2DImageStatus state, double? imageScale = null);

        /// <summary>
        /// Returns a image data by the specified id.
        /// </summary>
        Mobile2DImageData Get(Guid id);

        /// <summary>
        /// Gets a 2D image data by id, whilst preventing remote reads of the record until the calling transaction is committed.
        /// </summary>
        Mobile2DImageData GetWithExclusiveLock(Guid id);

        /// <summary>
        /// Gets a 2D image data by image capture id.
        /// </summary>
        Mobile2DImageData GetByImageCaptureId(Guid imageCaptureId);

        /// <summary>
        /// Returns all not accepted 2D Image data. Used by the Image Manager for cleanup of old image data.
        /// </summary>
        IReadOnlyList<Mobile2DImageData> SelectNotAcceptedData(DateTime olderThanDateTimeUtc);
    }
}
