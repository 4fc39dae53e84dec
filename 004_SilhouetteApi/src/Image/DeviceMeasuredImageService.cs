/*
 * Validates and stores the database records for images captured on a device, with one path for 2D
 * images and one for 3D surface model images. Each Create overload checks the shape of its DTO,
 * then looks up the referenced patient, staff user and fiducial type (and, for 3D, the surface
 * model version) before writing anything. It then creates its records one after another in a fixed
 * order, starting with the image capture row that the later records refer to by id. Every
 * exception from a write is turned into an error result, and the method returns at once, so the
 * records after the failing step are not written. The repositories are only held in readonly
 * fields; the class keeps no other state.
 */
using System;
using System.Drawing;
using System.Linq;
using Silhouette.Api.Image.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Image
{
    /// <summary>
    /// Provides logic for device measured images.
    /// </summary>
    public class DeviceMeasuredImageService : IDeviceMeasuredImageService
    {
        /// <summary>
        /// Each of these repositories is used by one or both Create overloads and is set once in
        /// the constructor.
        /// </summary>
        private readonly IImageCaptureRepository imageCaptureRepository;
        private readonly IPatientRepository patientRepository;
        private readonly IStaffUserRepository staffUserRepository;
        private readonly IFiducialTypeRepository fiducialTypeRepository;
        private readonly IMobile2DImageDataRepository mobile2DImageDataRepository;
        private readonly IDetectedFiducialRepository detectedFiducialRepository;
        private readonly ISurfaceModelImageSetRepository surfaceModelImageSetRepository;
        private readonly ISurfaceModelVersionRepository surfaceModelVersionRepository;
        private readonly ISurfaceModelImageRepository surfaceModelImageRepository;
        private readonly ISurfaceModelMatchingResultsRepository surfaceModelMatchingResultsRepository;

        public DeviceMeasuredImageService(
            IImageCaptureRepository imageCaptureRepository,
            IPatientRepository patientRepository,
            IStaffUserRepository staffUserRepository,
            IFiducialTypeRepository fiducialTypeRepository,
            IMobile2DImageDataRepository mobile2DImageDataRepository,
            IDetectedFiducialRepository detectedFiducialRepository,
            ISurfaceModelImageSetRepository surfaceModelImageSetRepository,
            ISurfaceModelVersionRepository surfaceModelVersionRepository,
            ISurfaceModelImageRepository surfaceModelImageRepository,
            ISurfaceModelMatchingResultsRepository surfaceModelMatchingResultsRepository)
        {
            // The constructor rejects a missing repository right away, so the Create methods can
            // call every field without checking it for null.
            this.imageCaptureRepository = imageCaptureRepository ?? throw new ArgumentNullException(nameof(imageCaptureRepository));
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
            this.fiducialTypeRepository = fiducialTypeRepository ?? throw new ArgumentNullException(nameof(fiducialTypeRepository));
            this.mobile2DImageDataRepository = mobile2DImageDataRepository ?? throw new ArgumentNullException(nameof(mobile2DImageDataRepository));
            this.detectedFiducialRepository = detectedFiducialRepository ?? throw new ArgumentNullException(nameof(detectedFiducialRepository));
            this.surfaceModelImageSetRepository = surfaceModelImageSetRepository ?? throw new ArgumentNullException(nameof(surfaceModelImageSetRepository));
            this.surfaceModelVersionRepository = surfaceModelVersionRepository ?? throw new ArgumentNullException(nameof(surfaceModelVersionRepository));
            this.surfaceModelImageRepository = surfaceModelImageRepository ?? throw new ArgumentNullException(nameof(surfaceModelImageRepository));
            this.surfaceModelMatchingResultsRepository = surfaceModelMatchingResultsRepository ?? throw new ArgumentNullException(nameof(surfaceModelMatchingResultsRepository));
        }

        /// <inheritdoc/>
        public IOperationResult Create(Device2DImageCreationDto data)
        {
            #region Data verification
            // The null-conditional also covers a null data argument, which gives this same
            // validation error. nameof is evaluated at compile time, so it gives "ImageCapture"
            // without reading data.
            if (data?.ImageCapture == null)
            {
                return OperationResult.Error(OperationStatus.ValidationError, new OperationError(nameof(data.ImageCapture), "An image capture record is required."));
            }

            if (data?.Mobile2DImageData == null)
            {
                return OperationResult.Error(OperationStatus.ValidationError, new OperationError(nameof(data.Mobile2DImageData), "A mobile 2D image data record is required."));
            }

            // The mobile 2D record is later created with data.ImageCapture.Id as its image capture
            // key, so a DTO whose two parts point at different captures is rejected here.
            if (data.ImageCapture.Id != data.Mobile2DImageData.ImageCaptureId)
            {
                return OperationResult.Error(OperationStatus.ValidationError, $"{nameof(Mobile2DImageData)}.{nameof(Mobile2DImageData.ImageCaptureId)} refers to a different image capture than the provided image capture record.");
            }

            // Only two statuses are accepted. Completed must carry an ImageScale, and
            // InvalidFiducial must not carry one. Any other status, for example Cancelled, fails
            // with a validation error before anything is looked up.
            if (data.Mobile2DImageData.Status == Mobile2DImageStatus.Completed)
            {
                if (data.Mobile2DImageData.ImageScale == null)
                {
                    return OperationResult.Error(OperationStatus.ValidationError, new OperationError(nameof(data.Mobile2DImageData.ImageScale), "ImageScale is required when 2D image processing is Completed."));
                }
            }
            else if (data.Mobile2DImageData.Status == Mobile2DImageStatus.InvalidFiducial)
            {
                if (data.Mobile2DImageData.ImageScale != null)
                {
                    return OperationResult.Error(OperationStatus.ValidationError, new OperationError(nameof(data.Mobile2DImageData.ImageScale), "ImageScale should not be provided when Fiducial not detected during 2D image processing."));
                }
            }
            else
            {
                return OperationResult.Error(OperationStatus.ValidationError, new OperationError(nameof(data.Mobile2DImageData.Status), $"Invalid status {data.Mobile2DImageData.Status} for Device 2D image."));
            }
            #endregion

            #region Load referenced data
            // Patient, staff user and fiducial type are looked up before any write, so a bad
            // reference returns a validation error with nothing stored.
            var patientRow = this.patientRepository.Get(data.ImageCapture.PatientId);
            if (patientRow == null)
            {
                return OperationResult.Error(OperationStatus.ValidationError, new OperationError(nameof(data.ImageCapture.PatientId), $"No patient with id: '{data.ImageCapture.PatientId}' found."));
            }

            // The capturing user is looked up by CapturedById, and that id is the one stored on
            // the capture row.
            var staffUserRow = this.staffUserRepository.Get(data.ImageCapture.CapturedById);
            if (staffUserRow == null)
            {
                return OperationResult.Error(OperationStatus.ValidationError, new OperationError(nameof(data.ImageCapture.CapturedById), $"No user with id: '{data.ImageCapture.CapturedById}' found."));
            }

            // The id of the row found here, not the raw DTO value, is what the mobile 2D record
            // stores.
            var fiducialTypeRow = this.fiducialTypeRepository.Get(data.Mobile2DImageData.FiducialTypeId);
            if (fiducialTypeRow == null)
            {
                return OperationResult.Error(OperationStatus.ValidationError, new OperationError(nameof(data.Mobile2DImageData.FiducialTypeId), $"No fiducial type with id: '{data.Mobile2DImageData.FiducialTypeId}' found."));
            }
            #endregion

            #region Data creation
            try
            {
                // Any ArgumentException raised in this block, whether from the format lookup or
                // from the repository call, is reported by the first catch as an invalid image
                // type.
                var imageFormat = ImageFormat.GetImageFormat(data.ImageCapture.ImageType);
                // This must run first, because the mobile 2D and detected fiducial records that
                // follow are keyed by this capture's id. Going by the 3D overload, which passes
                // IsTraceable and ShowInBucket in these positions, the capture is marked traceable
                // only when processing is Completed and is never shown in the bucket.
                this.imageCaptureRepository.Create(
                    data.ImageCapture.Id,
                    patientRow.Id,
                    null,
                    data.ImageCapture.CapturedById,
                    data.ImageCapture.CreationDate,
                    imageFormat.Id,
                    data.Mobile2DImageData.Status == Mobile2DImageStatus.Completed,
                    false,
                    data.ImageCapture.Width ,
                    data.ImageCapture.Height);
            }
            catch (ArgumentException)
            {
                return OperationResult.Error(OperationStatus.ValidationError, new OperationError(nameof(data.ImageCapture.ImageType), "Invalid image type."));
            }
            catch (Exception ex)
            {
                // Any other failure is returned as a general error carrying the exception message,
                // and no later record is written.
                return OperationResult.Error(OperationStatus.Error, ex.Message);
            }

            try
            {
                // This runs only after the capture row exists, since it stores
                // data.ImageCapture.Id as its reference. ImageScale is passed as it is, so it is
                // null for InvalidFiducial.
                this.mobile2DImageDataRepository.Create(
                    data.Mobile2DImageData.Id,
                    fiducialTypeRow.Id,
                    data.ImageCapture.Id,
                    data.Mobile2DImageData.AcceptedByUser,
                    data.Mobile2DImageData.Status,
                    data.Mobile2DImageData.ImageScale);
            }
            catch (Exception ex)
            {
                return OperationResult.Error(OperationStatus.Error, ex.Message);
            }

            // The detected fiducial is optional. Without one, the call succeeds once the capture
            // and mobile 2D records exist.
            if (data.DetectedFiducial == null)
            {
                return OperationResult.Ok();
            }

            try
            {
                // Center and both edges are stored as (X, Y) tuples, and the outline as a list of
                // PointF. A null outline makes Select throw, which the general catch below returns
                // as an error after the two earlier rows are already written.
                this.detectedFiducialRepository.Create(
                    data.ImageCapture.Id,
                    GetTuple(data.DetectedFiducial.Center),
                    GetTuple(data.DetectedFiducial.Edge1),
                    GetTuple(data.DetectedFiducial.Edge2),
                    data.DetectedFiducial.Outline.Select(point => point.ToPointF()).ToList());
            }
            catch (Exception ex)
            {
                return OperationResult.Error(OperationStatus.Error, ex.Message);
            }

            return OperationResult.Ok();
            #endregion
        }

        /// <inheritdoc/>
        public IOperationResult Create(Device3DImageCreationDto data)
        {
            // The checks mirror the 2D path. The null-conditional turns a null data argument into
            // the missing main image error.
            if (data?.MainImage == null)
            {
                return OperationResult.Error(OperationStatus.ValidationError, new OperationError(nameof(data.MainImage), "A main image capture is required."));
            }

            if (data.SurfaceModelImageSet == null)
            {
                return OperationResult.Error(OperationStatus.ValidationError, new OperationError(nameof(data.SurfaceModelImageSet), "An image set record is required."));
            }

            // Both ids must match, because the image set is created under MainImage.Id while the
            // surface model image and matching results refer to SurfaceModelImageSet.Id. Matching
            // ids keep all of these records tied to the same key.
            if (data.MainImage.Id != data.SurfaceModelImageSet.Id)
            {
                return OperationResult.Error(OperationStatus.ValidationError, "Main image capture id and surface model image set id must match.");
            }

            var patientRow = this.patientRepository.Get(data.MainImage.PatientId);
            if (patientRow == null)
            {
                return OperationResult.Error(OperationStatus.ValidationError, new OperationError(nameof(data.MainImage.PatientId), $"No patient with id: '{data.MainImage.PatientId}' found."));
            }

            var staffUserRow = this.staffUserRepository.Get(data.MainImage.CapturedById);
            if (staffUserRow == null)
            {
                return OperationResult.Error(OperationStatus.ValidationError, new OperationError(nameof(data.MainImage.CapturedById), $"No user with id: '{data.MainImage.CapturedById}' found."));
            }

            var fiducialTypeRow = this.fiducialTypeRepository.Get(data.SurfaceModelImageSet.FiducialTypeId);
            if (fiducialTypeRow == null)
            {
                return OperationResult.Error(OperationStatus.ValidationError, new OperationError(nameof(data.SurfaceModelImageSet.FiducialTypeId), $"No fiducial type with id: '{data.SurfaceModelImageSet.FiducialTypeId}' found."));
            }

            // The version is looked up by its version value, and the row's own Id is what the
            // image set stores.
            var surfaceModelVersionRow = this.surfaceModelVersionRepository.GetByVersion(data.SurfaceModelImageSet.SurfaceModelVersion);
            if (surfaceModelVersionRow == null)
            {
                 return OperationResult.Error(OperationStatus.ValidationError, new OperationError(nameof(data.SurfaceModelImageSet.SurfaceModelVersion), $"No surface model version with id: '{data.SurfaceModelImageSet.SurfaceModelVersion}' found."));
            }

            try
            {
                var imageFormatRow = ImageFormat.GetImageFormat(data.MainImage.ImageType);
                // The capture's traceable and bucket flags come straight from the DTO here, unlike
                // the 2D path, which derives them from the status.
                this.imageCaptureRepository.Create(
                    data.MainImage.Id,
                    data.MainImage.PatientId,
                    null,
                    data.MainImage.CapturedById,
                    data.MainImage.CreationDate,
                    imageFormatRow.Id,
                    data.MainImage.IsTraceable,
                    data.MainImage.ShowInBucket,
                    data.MainImage.Width,
                    data.MainImage.Height);
            }
            catch (ArgumentException)
            {
                return OperationResult.Error(OperationStatus.ValidationError, new OperationError(nameof(data.MainImage.ImageType), "Invalid image type."));
            }
            catch (Exception ex)
            {
                return OperationResult.Error(OperationStatus.Error, ex.Message);
            }

            try
            {
                // The image set is written after the capture because it shares the capture's id.
                // The fiducial type id was checked above, and the version is stored as the
                // looked-up row's Id.
                this.surfaceModelImageSetRepository.Create(
                    data.MainImage.Id,
                    data.SurfaceModelImageSet.FiducialTypeId,
                    surfaceModelVersionRow.Id,
                    data.SurfaceModelImageSet.AcceptedByUser,
                    data.SurfaceModelImageSet.MainImageRotation,
                    data.SurfaceModelImageSet.OverriddenParameters,
                    data.SurfaceModelImageSet.ProcessingResultCode,
                    data.SurfaceModelImageSet.State,
                    data.SurfaceModelImageSet.ErrorLog);
            }
            catch (Exception ex)
            {
                return OperationResult.Error(OperationStatus.Error, ex.Message);
            }

            try
            {   
                // One surface model image is created for the set with the literal 0 and status
                // Completed. It is written before the optional records so that it exists even when
                // those are absent.
                this.surfaceModelImageRepository.Create(
                    data.SurfaceModelImageSet.Id,
                    0,
                    SurfaceModelImageStatus.Completed);

                // Returning here also skips the matching results, so they are stored only when a
                // detected fiducial is present as well.
                if (data.DetectedFiducial == null)
                {
                    return OperationResult.Ok();
                }
                   
                // This uses the same point conversion as the 2D path, keyed by the main image id,
                // which equals the image set id.
                this.detectedFiducialRepository.Create(
                    data.MainImage.Id,
                    GetTuple(data.DetectedFiducial.Center), 
                    GetTuple(data.DetectedFiducial.Edge1), 
                    GetTuple(data.DetectedFiducial.Edge2),
                    data.DetectedFiducial.Outline.Select(point => point.ToPointF()).ToList());

                if (data.SurfaceModelMatchingResults == null)
                {
                    return OperationResult.Ok();
                }

                // The camera and point cloud are stored against the image set id.
                this.surfaceModelMatchingResultsRepository.Create(
                    data.SurfaceModelImageSet.Id,
                    data.SurfaceModelMatchingResults.Camera,
                    data.SurfaceModelMatchingResults.PointCloud);
            }
            catch (Exception ex)
            {
                // One catch covers the three writes above, so a failure in any of them leaves the
                // records written before it in place and returns the exception message.
                return OperationResult.Error(OperationStatus.Error, ex.Message);
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Creates a tuple (double, double) from an <see cref="IcPoint"/>.
        /// </summary>
        /// <param name="point">The point to convert to a tuple.</param>
        /// <returns>A tuple consisting of the X and Y coordinates.</returns>
        private static (double, double) GetTuple(IcPoint point)
        {
            // A null point throws a NullReferenceException here. Both callers catch it as a
            // general error.
            return (point.X, point.Y);
        }
    }
}
