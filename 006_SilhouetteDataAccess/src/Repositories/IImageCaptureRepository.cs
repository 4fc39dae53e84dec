using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Silhouette.DataAccess.Domain;

using NodaTime;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Repository contract for image captures; most reads leave out soft-deleted captures unless a
    /// flag or the method's summary says otherwise.
    /// </summary>
    public interface IImageCaptureRepository
    {
        /// <summary>
        /// Returns the requested ImageCapture, optionally including deleted images.
        /// </summary>
        ImageCapture Get(Guid imageCaptureId, bool includeDeleted = false);

        /// <summary>
        /// Returns all non deleted image captures for a given wound attribute
        /// </summary>
        IReadOnlyList<ImageCapture> GetByWoundAttribute(Guid woundAttributeId);

        /// <summary>
        /// Gets all non-deleted image captures for a given list of ids
        /// </summary>
        IReadOnlyList<ImageCapture> GetByIds(IReadOnlyCollection<Guid> idList);

        /// <summary>
        /// Returns all non-deleted unassigned images for a patient ordered iod the image capture id, returning transient data
        /// and excluding connect images based on the flag provided.
        /// </summary>
        IReadOnlyList<ImageCapture> GetUnassignedByPatient(Guid patientId, bool isConnect);

        /// <summary>
        /// Returns the id of the assessment that belongs to the image given
        /// </summary>
        Guid? GetAssessmentImageBelongsTo(Guid imageCaptureId);

        /// <summary>
        /// Returns all non-deleted image captures for the assessment, ordered by created date
        /// </summary>
        IReadOnlyList<ImageCapture> GetByAssessment(Guid assessmentId);

        /// <summary>
        /// Returns all image captures which do not belong to any wound, with a creation time older than the given value. Includes deleted image captures..
        /// </summary>
        IReadOnlyList<ImageCapture> GetOrphanedImageCaptureRecords(DateTime olderThanOrEqualToDateTimeUtc);

        /// <summary>
        /// Deletes the the specified image
        /// </summary>
        void Delete(Guid imageCaptureId);

        /// <summary>
        /// Moves the given image from its current patient to the destination patient. (including all 
        /// observations and associated image data)
        /// </summary>
        Task MoveImage(Guid imageCaptureId, Guid destinationPatientId, Guid auditLogActionId);

        /// <summary>
        /// Creates a mobile image capture record.
        /// </summary>
        ImageCapture Create(Guid id, Guid patientId, Guid? woundAttributeId, Guid staffUserId, OffsetDateTime creationDate, Guid imageFormatId,
                            bool isTraceable, bool showInBucket, int width, int height, bool createSoftDeleted = false, Guid? sourceImageId = null);


        /// <summary>
        /// Updates image captures in batches with a width and height derived from image data.
        /// </summary>
        /// <param name="batchSize">the number of image captures to update in a batch</param>
        /// <returns>the number of image captures processed</returns>
        int UpdateMissingWidthOrHeight(int batchSize);

        /// <summary>
        /// Updates the given image capture to have traceable property set to the value passed in
        /// Sets whether or not an image can be traced
        /// </summary>
        void UpdateTraceable(Guid imageCaptureId, bool isTraceable);

        /// <summary>
        /// Updates the given image capture to have a width and height based on image data.
        /// </summary>
        ImageCapture UpdateWidthAndHeight(Guid imageCaptureId, int width, int height);
    }
}
