/*
 * Wraps the ImageCapture domain type and the shared Database.Instance so callers get image capture
 * records through one repository. Reads pass straight to ImageCapture's static select and load
 * methods. Writes load the record, change fields on its Row and call Save, and do nothing when the
 * load finds nothing. Create saves a new record and then reads it back. Moving an image to another
 * patient runs entirely in the sp_moveImage stored procedure.
 */
using Silhouette.DataAccess.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Silhouette.DataAccess.Framework;
using System.Data;
using System.Data.SqlClient;
using NodaTime;

namespace Silhouette.DataAccess.Repositories
{
    /// <inheritdoc/>
    public class ImageCaptureRepository : IImageCaptureRepository
    {
        /// <inheritdoc/>
        public ImageCapture Get(Guid imageCaptureId, bool includeDeleted = false)
        {
            return ImageCapture.Load(imageCaptureId, includeDeleted);
        }

        /// <inheritdoc/>
        public IReadOnlyList<ImageCapture> GetByWoundAttribute(Guid woundAttributeId)
        {
            return ImageCapture.SelectByWoundAttribute(woundAttributeId);
        }

        /// <inheritdoc/>
        public IReadOnlyList<ImageCapture> GetByAssessment(Guid assessmentId)
        {
            // SelectBySeries is queried with the assessment id, and each item it returns is passed
            // to ImageCapture.Load, so the list costs one load per image; the result is copied
            // into an array.
            return ImageCapture.SelectBySeries(assessmentId).Select(ImageCapture.Load).ToArray();
        }

        /// <inheritdoc/>
        public IReadOnlyList<ImageCapture> GetByIds(IReadOnlyCollection<Guid>  idList)
        {
            return ImageCapture.SelectByIdList(idList);
        }

        /// <inheritdoc/>
        public IReadOnlyList<ImageCapture> GetUnassignedByPatient(Guid patientId, bool isConnect)
        {
            return ImageCapture.SelectUnassignedImagesByPatientId(patientId, isConnect);
        }

        /// <inheritdoc/>
        public IReadOnlyList<ImageCapture> GetOrphanedImageCaptureRecords(DateTime olderThanOrEqualToDateTimeUtc)
        {
            return ImageCapture.SelectOrphanedImages(olderThanOrEqualToDateTimeUtc);
        }

        /// <inheritdoc/>
        public Guid? GetAssessmentImageBelongsTo(Guid imageCaptureId)
        {
            return Database.Instance.ImageCapture.GetAssessmentImageBelongsTo(imageCaptureId);
        }

        /// <inheritdoc/>
        public ImageCapture Create(Guid id, Guid patientId, Guid? woundAttributeId, Guid staffUserId, OffsetDateTime creationDate, Guid imageFormatId,
            bool isTraceable, bool showInBucket, int width, int height, bool createSoftDeleted = false, Guid? sourceImageId = null)
        {
            // The argument between height and sourceImageId is always null here. createSoftDeleted
            // is not passed to CreateNew; it is set on the row before Save instead.
            var imageCapture = ImageCapture.CreateNew(id, patientId, woundAttributeId, staffUserId, creationDate, imageFormatId, isTraceable, showInBucket, width, height, null, sourceImageId);
            imageCapture.Row.isDeleted = createSoftDeleted;
            imageCapture.Save();

            // The record is read back with includeDeleted equal to createSoftDeleted, so a record
            // saved with isDeleted set is still looked up with deleted rows included.
            return ImageCapture.Load(id, createSoftDeleted);
        }

        /// <inheritdoc/>
        public int UpdateMissingWidthOrHeight(int batchSize)
        {
            // The batch size and the returned count both pass through unchanged.
            return ImageCapture.UpdateWidthHeightWhereNotSet(batchSize);
        }

        /// <inheritdoc/>
        public ImageCapture UpdateWidthAndHeight(Guid imageCaptureId, int width, int height)
        {
            var imageCapture = ImageCapture.Load(imageCaptureId);
            // An unknown id returns null and nothing is saved.
            if (imageCapture != null)
            {
                imageCapture.Row.width = width;
                imageCapture.Row.height = height;
                imageCapture.Save();
            }
            return imageCapture;
        }

        /// <inheritdoc/>
        public void UpdateTraceable(Guid imageCaptureId, bool isTraceable)
        {
            var imageCapture = ImageCapture.Load(imageCaptureId);
            // An unknown id is ignored without an error.
            if (imageCapture != null)
            {
                imageCapture.Row.isTraceable = isTraceable;
                imageCapture.Save();
            }
        }

        /// <inheritdoc/>
        public void Delete(Guid imageCaptureId)
        {
            var image = ImageCapture.Load(imageCaptureId);

            // The null-conditional makes an unknown id a no-op.
            image?.DeleteWithAnnotations(false);
        }

        /// <inheritdoc/>
        public async Task MoveImage(Guid imageCaptureId, Guid destinationPatientId, Guid auditLogActionId)
        {
            using (SqlCommand command = new SqlCommand())
            {
                command.CommandText = "sp_moveImage";
                // The stored procedure gets 120 seconds. No connection is set on the command here;
                // it is handed as built to ExecuteNonQueryAsync.
                command.CommandTimeout = 120;
                command.CommandType = CommandType.StoredProcedure;
                command.AddParameterWithValue("@imageCaptureId", DbType.Guid, imageCaptureId);
                command.AddParameterWithValue("@destinationPatientId", DbType.Guid, destinationPatientId);
                command.AddParameterWithValue("@auditLogActionId", DbType.Guid, auditLogActionId);

                await Database.Instance.ExecuteNonQueryAsync(command);
            }
        }
    }
}
