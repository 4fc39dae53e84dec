/*
 * Coordinates image-capture work for the API: saving edited outlines and rulers with fresh
 * measurements, measuring an image without saving, reading details, deleting, moving an image to
 * another patient and replicating it. The save path builds one ImageDataToSave per edited image
 * through GetImageDataToSave. That step changes the capture row, measures the desired outlines and
 * rulers, and flags stored ones that were dropped. SaveImageData then writes every capture first
 * and the dependent records afterwards, grouped by kind. Delete, move and replicate do their
 * repository work inside a DatabaseTransaction and call the optional client notification only
 * after that block ends. Measurement results are paired with DTO outlines and rulers by array
 * position throughout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Galtetec.Geometry;
using Silhouette.Api.Authorization;
using Silhouette.Api.Image.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.Common.Util;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Processing.SurfaceModelling;
using Silhouette.Shared.Security;


namespace Silhouette.Api.Image
{
    public class ImageService : IImageService
    {
        /// <summary>
        /// Inclusive bounds for ReplicateImage's Count. For example, 0 or 21 is rejected, while 1
        /// and 20 are accepted.
        /// </summary>
        const int MaxReplicationCount = 20;
        const int MinReplicationCount = 1;

        /// <summary>
        /// Holds one image capture and the dependent records to write for it, filled by
        /// GetImageDataToSave and the Flag methods and consumed by SaveImageData. The collection
        /// getters return an empty array when nothing was assigned, so callers enumerate without
        /// null checks.
        /// </summary>
        private class ImageDataToSave
        {
            public ImageDataToSave(ImageCapture imageCapture)
            {
                ImageCapture = imageCapture ?? throw new ArgumentNullException(nameof(imageCapture));
            }

            private IReadOnlyCollection<Outline> outlines;
            private IReadOnlyCollection<Ruler> rulers;
            private IReadOnlyCollection<SurfaceModelImage> surfaceModelImage;

            /// <summary>
            /// The capture whose row GetImageDataToSave has already changed in memory; the
            /// constructor rejects null.
            /// </summary>
            public ImageCapture ImageCapture { get; }

            public IReadOnlyCollection<Outline> Outlines
            {
                get => outlines ?? Array.Empty<Outline>();
                set => outlines = value;
            }

            public IReadOnlyCollection<Ruler> Rulers
            {
                get => rulers ?? Array.Empty<Ruler>();
                set => rulers = value;
            }

            /// <summary>
            /// Assigned only by FlagSurfaceModelDeleted, together with the set's images, fiducial
            /// and matching results, all with their rows flagged deleted.
            /// </summary>
            public SurfaceModelImageSet SurfaceModelImageSet { get; set; }
            public IReadOnlyCollection<SurfaceModelImage> SurfaceModelImages
            {
                get => surfaceModelImage ?? Array.Empty<SurfaceModelImage>();
                set => surfaceModelImage = value;
            }
            /// <summary>
            /// Assigned only by FlagMobile2DDeleted, with its row already flagged deleted.
            /// </summary>
            public Mobile2DImageData Mobile2DImageData { get; set; }
            /// <summary>
            /// Both Flag methods can assign this. When both find data, the second assignment
            /// replaces the first with the result of the same lookup by capture id.
            /// </summary>
            public DetectedFiducial DetectedFiducial { get; set; }
            public SurfaceModelMatchingResults SurfaceModelMatchingResults { get; set; }
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ImageService));
        /// <summary>
        /// May be null; the Notify methods use a null-conditional call, so a null value turns
        /// notifications off.
        /// </summary>
        private readonly IClientNotification clientNotification;
        private readonly IImageCaptureRepository imageCaptureRepository;
        private readonly IDetectedFiducialRepository detectedFiducialRepository;
        private readonly IImageValidator imageValidator;
        private readonly IMeasurementService measurementService;
        private readonly IPatientRepository patientRepository;
        private readonly IAuthorizationService authorizationService;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        private readonly ISurfaceModelImageSetRepository surfaceModelImageSetRepository;
        private readonly ISurfaceModelImageRepository surfaceModelImageRepository;
        private readonly IMobile2DImageDataRepository mobile2DImageDataRepository;
        private readonly IScanDataRecordRepository scanDataRecordRepository;
        private readonly IAuditService auditService;
        private readonly ISurfaceModelMatchingResultsRepository surfaceModelMatchingResultsRepository;

        /// <summary>
        /// Each dependency passed through the ?? throw pattern is required and raises
        /// ArgumentNullException when null. clientNotification defaults to null.
        /// </summary>
        public ImageService(
            IScanDataRecordRepository scanDataRecordRepository,
            IImageValidator imageValidator,
            IMeasurementService measurementService,
            IImageCaptureRepository imageCaptureRepository,
            IDetectedFiducialRepository detectedFiducialRepository,
            IPatientRepository patientRepository,
            IAuthorizationService authorizationService,
            IClaimsPrincipalProvider claimsPrincipalProvider,
            ISurfaceModelImageSetRepository surfaceModelImageSetRepository,
            ISurfaceModelImageRepository surfaceModelImageRepository,
            IMobile2DImageDataRepository mobile2DImageDataRepository,
            IAuditService auditService, 
            ISurfaceModelMatchingResultsRepository surfaceModelMatchingResultsRepository,
            IClientNotification clientNotification = null)
        {
            this.imageValidator = imageValidator ?? throw new ArgumentNullException(nameof(imageValidator));
            this.scanDataRecordRepository = scanDataRecordRepository ?? throw new ArgumentNullException(nameof(scanDataRecordRepository));
            this.imageCaptureRepository = imageCaptureRepository ?? throw new ArgumentNullException(nameof(imageCaptureRepository));
            this.detectedFiducialRepository = detectedFiducialRepository ?? throw new ArgumentNullException(nameof(detectedFiducialRepository));
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.authorizationService = authorizationService ?? throw new ArgumentNullException(nameof(authorizationService));
            this.claimsPrincipalProvider = claimsPrincipalProvider;
            this.surfaceModelImageSetRepository = surfaceModelImageSetRepository ?? throw new ArgumentNullException(nameof(surfaceModelImageSetRepository));
            this.surfaceModelImageRepository = surfaceModelImageRepository ?? throw new ArgumentNullException(nameof(surfaceModelImageRepository));
            this.mobile2DImageDataRepository = mobile2DImageDataRepository ?? throw new ArgumentNullException(nameof(mobile2DImageDataRepository));
            this.measurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
            this.clientNotification = clientNotification;
            this.auditService = auditService ?? throw new ArgumentNullException(nameof(auditService));
            this.surfaceModelMatchingResultsRepository = surfaceModelMatchingResultsRepository;
        }

        /// <summary>
        /// A null or empty input returns an empty list without touching storage. All images are
        /// prepared before any Save call, so a ValidationException or InvalidOperationException
        /// from GetImageDataToSave stops the batch before anything is written. Images that are
        /// missing, conflict outside an assessment, or have nothing to change come back null and
        /// are filtered out, so the result can be shorter than the input.
        /// </summary>
        public IReadOnlyList<ImageCapture> SaveImagesAndOutlinesAndRulers(IReadOnlyCollection<ImageDtoToSave> images)
        {
            if (images == null || !images.Any())
            {
                return new List<ImageCapture>();
            }

            var imagesToSave = images.Select(i => GetImageDataToSave(i.ImageDto, i.WoundAttributeId))
                .Where(i => i != null)
                .ToArray();

            SaveImageData(imagesToSave);

            // Records one TracingSave audit entry per distinct image that had outlines or rulers
            // written, skipping images now flagged deleted. For example, an image with two
            // outlines and one ruler yields a single entry. An image saved only because its
            // capture row changed has no outlines or rulers here and gets no entry.
            var auditedImageGuids = imagesToSave
                .Where(i => !i.ImageCapture.IsDeleted)
                .SelectMany(i => i.Outlines.Select(o => o.ImageCaptureFk).Concat(i.Rulers.Select(r => r.ImageCaptureFk))).Distinct().ToList();
            foreach (var imageGuid in auditedImageGuids)
            {
                auditService.RecordChildAction(AuditAction.TracingSave, imageGuid);
            }

            var savedImages = imagesToSave.Select(i => i.ImageCapture).ToArray();

            return savedImages;
        }

        /// <summary>
        /// Measures an image without saving anything. Both the DTO and the stored capture go to the
        /// validator, and any validation errors are returned together as Invalid. A failed
        /// measurement passes its own status and message through. On success the DTO is built from
        /// the stored capture plus the measured outline and ruler DTOs.
        /// </summary>
        public IOperationResult<ImageDto> CalculateMeasurementsForSingleImage(ImageDto image)
        {
            if (image == null)
            {
                return OperationResult<ImageDto>.Error(OperationStatus.Invalid, "Invalid request");
            }

            var domainImage = imageCaptureRepository.Get(image.Id);

            var imageValidationErrors = imageValidator.CanCalculateMeasurement(image, domainImage);

            if (imageValidationErrors.Any())
            {
                return OperationResult<ImageDto>.Error(OperationStatus.Invalid, imageValidationErrors.ToArray());
            }
            
            var measurementResult = measurementService.MeasureImage(image.Id, image.Outlines, image.Rulers);

            if (!measurementResult.Success)
            {
                return OperationResult<ImageDto>.Error(measurementResult.Status, measurementResult.Message);
            }

            // The measurement service's arrays are read by the index of the request's outlines and
            // rulers, so their order must follow the request.
            var outlineDtos = CreateMeasuredOutlineDtos(image, measurementResult.Result.Outlines);
            var rulerDtos = CreateMeasuredRulerDtos(image, measurementResult.Result.Rulers);

            var result = ImageMapper.MapImage(domainImage, outlineDtos, rulerDtos);

            return OperationResult<ImageDto>.Ok(result);
        }

        /// <summary>
        /// An image that is already deleted returns Ok before the version check, so repeating a
        /// delete succeeds. Otherwise the stored Version must equal the request's version or a
        /// Conflict carrying the id is returned. When imageDelete is null, the comparison is made
        /// against null.
        /// </summary>
        public IOperationResult DeleteImage(Guid id, DeleteImageDto imageDelete)
        {
            Log.Info($"Deleting SDR image: '{id}'");

            var imageCapture = imageCaptureRepository.Get(id, true);

            if (imageCapture == null)
            {
                Log.Warn($"Unable to delete image {id} because it failed to load.");
                return OperationResult.Error(OperationStatus.NoDataExists);
            }

            if (imageCapture.IsDeleted)
            {
                return OperationResult.Ok();
            }

            if (imageCapture.Version != imageDelete?.Version)
            {
                Log.Warn($"Version difference when deleting image '{id}'.");
                return OperationResult<Guid>.Conflict(id);
            }

            // Deletes the capture and its dependents by image type in one transaction. RGB and
            // RGBW remove matching results, fiducial, surface model images and the set. Mobile2D
            // and Mobile2DW remove the mobile data and fiducial. Any other type removes only the
            // capture. The deletion notice is sent after the using block.
            using (var transaction = new DatabaseTransaction())
            {
                imageCaptureRepository.Delete(imageCapture.Id);

                if (imageCapture.ImageType == ImageType.RGB || imageCapture.ImageType == ImageType.RGBW)
                {
                    var surfaceModelImageSet = surfaceModelImageSetRepository.GetByMainImage(imageCapture.Id);
                    // Matching results are found through the set's id, so they are looked up only
                    // when a set with this main image exists.
                    var surfaceModelMatchingResults = surfaceModelImageSet == null
                        ? null
                        : surfaceModelImageSetRepository.GetMatchingResults(surfaceModelImageSet.Id);

                    surfaceModelMatchingResults?.Delete();

                    var detectedFiducial = detectedFiducialRepository.GetByImageCaptureId(imageCapture.Id);
                    detectedFiducial?.Delete();

                    if (surfaceModelImageSet != null)
                    {
                        var surfaceModelImages = surfaceModelImageRepository.GetBySet(surfaceModelImageSet.Id);

                        foreach (var surfaceModelImage in surfaceModelImages)
                        {
                            surfaceModelImage.Delete();
                        }

                        surfaceModelImageSet.Delete();
                    }
                }
                else if (imageCapture.ImageType == ImageType.Mobile2D || imageCapture.ImageType == ImageType.Mobile2DW)
                {
                    var mobile2D = mobile2DImageDataRepository.GetByImageCaptureId(imageCapture.Id);
                    mobile2D?.Delete();

                    var detectedFiducial = detectedFiducialRepository.GetByImageCaptureId(imageCapture.Id);
                    detectedFiducial?.Delete();
                }

                transaction.Commit();
            }

            NotifyImageDeleted(imageCapture);
            return OperationResult.Ok();
        }

        /// <summary>
        /// Returns NoDataExists when the capture is not found. Outlines and rulers come from static
        /// domain lookups by capture id rather than from a repository.
        /// </summary>
        public IOperationResult<ImageDto> GetImageDetails(Guid imageId)
        {
            var image = imageCaptureRepository.Get(imageId);

            if (image == null)
            {
                return OperationResult<ImageDto>.Error(OperationStatus.NoDataExists);
            }

            var outlines = Outline.SelectByImageCaptureId(imageId);
            var rulers = Ruler.SelectByImageCapture(imageId);

            var imageDto = ImageMapper.MapImage(image, outlines, rulers);

            return OperationResult<ImageDto>.Ok(imageDto);
        }

        /// <summary>
        /// A missing source image returns NoDataExists before any transaction is opened. After
        /// commit the capture is read again, so the arrival notice reflects the stored state after
        /// the move.
        /// </summary>
        public async Task<IOperationResult> MoveImage(Guid imageId, MoveImageDto imageMove)
        {
            const AuditAction moveAction = AuditAction.MoveImageCapture;

            var sourceImage = imageCaptureRepository.Get(imageId);
            if (sourceImage == null)
            {
                return new OperationError(OperationStatus.NoDataExists, $"ImageId not found: {imageId}").ToResult();
            }

            // The image moves to the destination patient under the move's audit action, which
            // carries the reason.
            using (var transaction = new DatabaseTransaction())
            using (auditService.BeginAuditScope(new AuditActionDetails
            {
                Action = moveAction,
                ObjectId = imageId,
                Reason = imageMove.Reason,
                AuditActionUnit = AuditActionUnit.ForPatient(sourceImage.PatientId)
            }))
            {
                // The move takes its audit log id from AuditContext.Current, which depends on the
                // scope begun in the using statement above still being the current one.
                await imageCaptureRepository.MoveImage(imageId, imageMove.DestinationPatientId, AuditContext.Current.AuditAction.AuditLogActionId);
                transaction.Commit();
            }

            //Notification
            NotifyImageArrival(imageCaptureRepository.Get(imageId));

            return OperationResult.Ok();
        }

        /// <summary>
        /// Makes Count copies of the image's records, each created with the source as its source
        /// image; a failed copy removes the copies already made.
        /// </summary>
        public IOperationResult<ImageReplicationResponse> ReplicateImage(Guid id, ImageReplicationRequest replicationDto)
        {
            // The count is checked before any lookup, so an out-of-range request touches no
            // storage and reports the Count member in its error.
            if (replicationDto.Count < MinReplicationCount || replicationDto.Count > MaxReplicationCount)
            {
                return OperationResult<ImageReplicationResponse>.Error(OperationStatus.ErrorValidation,
                    new OperationError(nameof(replicationDto.Count), $"Invalid replication count: {replicationDto.Count}. Must be between {MinReplicationCount} and {MaxReplicationCount}."));
            }

            var sourceImage = imageCaptureRepository.Get(id);
            if (sourceImage == null)
            {
                return OperationResult<ImageReplicationResponse>.Error(OperationStatus.NoDataExists, $"ImageId not found: {id}");
            }

            // When the principal carries no staff user id, Guid.Empty is recorded as the creator
            // of every copy.
            var currentUserId = claimsPrincipalProvider.CurrentClaimsPrincipal.GetStaffUserId() ?? Guid.Empty;

            // Holds the ids of copies created so far. It feeds both the cleanup on failure and the
            // response.
            var replicatedIds = new List<Guid>();
            using (var transaction = new DatabaseTransaction())
            {
                // Every iteration copies from the same source image, so copies are siblings rather
                // than copies of copies.
                for (int i = 0; i < replicationDto.Count; i++)
                {
                    try
                    {
                        replicatedIds.Add(ReplicateDatabaseRecords(sourceImage, currentUserId));
                    }
                    catch (Exception ex)
                    {
                        // On the first failure the copies already made go to CleanFiles and an
                        // Exception status with the message is returned. Commit is not reached and
                        // no notifications are sent.
                        Log.Error($"Error duplicating SDR for imageId: {id}", ex);

                        CleanFiles(replicatedIds);
                        return OperationResult<ImageReplicationResponse>.Error(OperationStatus.Exception, ex.Message);
                    }
                }


                transaction.Commit();
            }

            // Notifications are sent only after commit, reloading each copy so the notice is built
            // from the stored capture.
            foreach (var replicatedId in replicatedIds)
            {
                NotifyImageArrival(imageCaptureRepository.Get(replicatedId));
            }

            return OperationResult<ImageReplicationResponse>.Ok(new ImageReplicationResponse
            {
                SourceImageId = sourceImage.Id,
                ReplicatedImageIds = replicatedIds
            });
        }

        /// <summary>
        /// Builds ruler DTOs whose Length is measurements[i] for image.Rulers[i]. The loop runs
        /// over the DTO rulers, so measurements needs at least that many entries. For example,
        /// rulers r0 and r1 with measurements 12.5 and 3.0 give r0 a length of 12.5 and r1 a length
        /// of 3.0.
        /// </summary>
        private static RulerDto[] CreateMeasuredRulerDtos(ImageDto image, double[] measurements)
        {
            var rulerDtos = new List<RulerDto>();

            for (var i = 0; i < image.Rulers.Length; i++)
            {
                var ruler = image.Rulers[i];
                var measuredRuler = new RulerDto
                {
                    Id = ruler.Id,
                    End = ruler.End,
                    Start = ruler.Start,
                    Length = measurements[i]
                };
                rulerDtos.Add(measuredRuler);
            }

            return rulerDtos.ToArray();
        }
        /// <summary>
        /// Pairs each DTO outline with the measurement result at the same index. Points and ids are
        /// taken from the request and every measured value from the result, including both axes
        /// built through CreateAxis.
        /// </summary>
        private static OutlineDto[] CreateMeasuredOutlineDtos(
            ImageDto image,
            IReadOnlyList<OutlineMeasurementResult> measurementsResults)
        {
            var outlineDtos = new List<OutlineDto>();

            for (var i = 0; i < image.Outlines.Length; i++)
            {
                var outline = image.Outlines[i];
                var outlineMeasurement = measurementsResults[i];
                var dto = new OutlineWithMeasurementsDto()
                {
                    Id = outline.Id,
                    Points = outline.Points,
                    Area = outlineMeasurement.Area,
                    IsIsland = outlineMeasurement.IsIsland,
                    MaxDepth = outlineMeasurement.MaxDepth,
                    MeanDepth = outlineMeasurement.MeanDepth,
                    Perimeter = outlineMeasurement.Perimeter,
                    Volume = outlineMeasurement.Volume,
                    Length = CreateAxis(outlineMeasurement.LengthAxisLength, outlineMeasurement.LengthAxisLocation),
                    Width = CreateAxis(outlineMeasurement.WidthAxisLength, outlineMeasurement.WidthAxisLocation),
                    AxisExtentMethod = outlineMeasurement.AxisExtentMethod,
                };
                outlineDtos.Add(dto);
            }

            return outlineDtos.ToArray();
        }

        /// <summary>
        /// An axis exists only when a length is present and the location has exactly two points,
        /// used as start and end. For example, a length of 4.2 with a one-point location returns
        /// null, and so does a null length with two points.
        /// </summary>
        private static AxisDto CreateAxis(double? length, vector[] location)
        {
            if (length.HasValue && location != null && location.Length == 2)
            {
                return new AxisDto
                {
                    Start = new IcPoint(location[0]),
                    End = new IcPoint(location[1]),
                    Length = length.Value
                };
            }
            return null;
        }

        /// <summary>
        /// Prepares one edited image for saving, or returns null when the capture is missing, a
        /// non-assessment image has a version conflict, or nothing would be written. It throws for
        /// a version conflict in an assessment, a missing wound attribute for an assessment image,
        /// an unknown state, validation errors or a failed measurement. All changes here stay in
        /// memory until SaveImageData runs.
        /// </summary>
        private ImageDataToSave GetImageDataToSave(ImageDto editedImage, Guid? assignToWoundAttributeId)
        {
            var image = imageCaptureRepository.Get(editedImage.Id, true);
            if (image == null)
            {
                Log.Warn($"No image capture found with id: {editedImage.Id}");
                return null;
            }

            // A DTO with no Version skips the conflict check entirely.
            if (editedImage.Version.HasValue && editedImage.Version.Value != image.Version)
            {
                if (editedImage.State == AssessmentImageState.Assessment)
                {
                    // The exception carries the wound attribute id, or an empty string when there
                    // is none, together with the conflicting image id.
                    throw new ValidationException(assignToWoundAttributeId?.ToString() ?? string.Empty,
                        "Image edited or assigned by another user. Please remove it from your assessment.",
                        new [] { editedImage.Id });
                }
                else
                {
                    // Image edited by other user while we were doing something
                    return null;
                }
            }

            // Applies the requested state to the capture row. Assessment links the image to the
            // wound attribute, clears the device link and shows the image in the bucket. Portfolio
            // unlinks it and shows it in the bucket. Deleted only sets the deleted flag.
            switch (editedImage.State)
            {
                case AssessmentImageState.Assessment:
                    {
                        if (!assignToWoundAttributeId.HasValue)
                        {
                            throw new InvalidOperationException(
                                $"An image capture that is part of the assessment must be assigned to a note");
                        }

                        image.Row.woundAttributeFk = assignToWoundAttributeId;
                        if (image.Row.deviceFk != null)
                            image.Row.deviceFk = null;
                        image.Row.showInBucket = true;
                        break;
                    }

                case AssessmentImageState.Deleted:
                    {
                        image.Row.isDeleted = true;
                        break;
                    }
                    
                case AssessmentImageState.Portfolio:
                    {
                        image.Row.woundAttributeFk = null;
                        image.Row.showInBucket = true;
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }

            var imageDataToSave = new ImageDataToSave(image);

            // Validation runs after the state change and throws a generic ValidationException; the
            // individual errors are not included.
            var imageValidationErrors = imageValidator.CanCalculateMeasurement(editedImage, image);
            if (imageValidationErrors.Any())
            {
                throw new ValidationException("One or more images failed validation.");
            }

            var desiredOutlines = editedImage.Outlines;
            var desiredRulers = editedImage.Rulers;

            // Deleting replaces the desired lists with empty ones, so every stored outline and
            // ruler is flagged deleted below. Related surface model or mobile 2D records are
            // flagged on the same holder.
            if (editedImage.State == AssessmentImageState.Deleted)
            {
                desiredRulers = new RulerDto[] { };
                desiredOutlines = new OutlineDto[] { };

                FlagSurfaceModelDeleted(imageDataToSave);
                FlagMobile2DDeleted(imageDataToSave);
            }

            // Computed from stored records before measuring: any stored outline or ruler whose id
            // is absent from the desired list is flagged deleted.
            var outlinesToDelete = GetOutlinesToDelete(image.Id, desiredOutlines);
            var rulersToDelete = GetRulersToDelete(image.Id, desiredRulers);

            // Measurement runs even for a deleted image with empty lists, and any failure throws,
            // which aborts the whole batch in SaveImagesAndOutlinesAndRulers.
            var measurementResult = measurementService.MeasureImage(image.Id, desiredOutlines, desiredRulers);

            if (!measurementResult.Success)
            {
                throw new ValidationException($"Error measuring image '{image.Id}': '{measurementResult.Message}'");
            }

            var (rulerChanged, rulers) = UpdateDomainRulers(image.Id, desiredRulers, measurementResult);

            var (outlineChanged, outlines) = UpdateDomainOutlines(image.Id, desiredOutlines, measurementResult);

            // When nothing changed, the holder's lists stay empty, so re-measured but unchanged
            // outlines and rulers are not saved. When anything changed, every desired record is
            // saved along with the flagged ones.
            var anyDomainChanged =
                rulersToDelete.Any() ||
                outlinesToDelete.Any() ||
                rulerChanged ||
                outlineChanged;

            if (anyDomainChanged)
            {
                imageDataToSave.Outlines = outlines.Concat(outlinesToDelete).ToArray();
                imageDataToSave.Rulers = rulers.Concat(rulersToDelete).ToArray();
            }

            // Returned when the capture row is dirty or there are outlines or rulers to write;
            // otherwise null tells the caller to skip the image.
            if (image.IsDirty || imageDataToSave.Outlines.Any() || imageDataToSave.Rulers.Any())
            {
                return imageDataToSave;
            }

            return null;
        }

        /// <summary>
        /// Walks the measurement results and takes the DTO at the same index. A non-empty id
        /// reloads the stored outline; an empty id, or one not found, creates a new outline
        /// carrying the measured island flag. An outline counts as changed when it is new, its
        /// points differ, or it was flagged deleted. Measured values are written to every outline
        /// either way. A failed result yields false and an empty list.
        /// </summary>
        private (bool, IReadOnlyCollection<Outline>) UpdateDomainOutlines(
            Guid imageCaptureId,
            OutlineDto[] outlineDtos,
            IOperationResult<ImageMeasurementResult> measurementResult)
        {
            var outlines = new List<Outline>();

            var anyChanged = false;
            if (measurementResult.Success)
            {
                var measurements = measurementResult.Result.Outlines;
                for (var i = 0; i < measurements.Length; i++)
                {
                    var outlineResult = measurements[i];
                    var outline = outlineDtos[i];
                    Outline domainOutline = null;

                    if (outline.Id != Guid.Empty)
                    {
                        domainOutline = Outline.Load(outline.Id, true);
                    }

                    if (domainOutline == null)
                    {
                        domainOutline = Outline.CreateNew(imageCaptureId, outlineResult.IsIsland);
                    }

                    // Converted to PointF so the points can be compared with the stored ones and
                    // then stored as they are.
                    var points = outline.Points.ToPointF().ToList();
                    var dtoChanged = domainOutline.IsNew
                        || !PointFListComparer.Equal(points, domainOutline.Points)
                        || domainOutline.Row.isDeleted;

                    InitialiseOutlineFromModel(domainOutline, outlineResult, points);
                    outlines.Add(domainOutline);
                    anyChanged |= dtoChanged;
                }
            }

            return (anyChanged, outlines);
        }

        /// <summary>
        /// Mirrors UpdateDomainOutlines for rulers. Each ruler's length comes from the measurement
        /// at the same index, and its deleted flag is cleared, which restores a ruler that had been
        /// flagged.
        /// </summary>
        private (bool, IReadOnlyCollection<Ruler>) UpdateDomainRulers(
            Guid imageCaptureId,
            RulerDto[] rulerDtos,
            IOperationResult<ImageMeasurementResult> measurementResult)
        {
            var rulers = new List<Ruler>();

            var anyChanged = false;

            if (measurementResult.Success)
            {
                var measurements = measurementResult.Result.Rulers;
                for (var i = 0; i < measurements.Length; i++)
                {
                    var rulerMeasurement = measurements[i];
                    var ruler = rulerDtos[i];
                    Ruler domainRuler = null;

                    if (ruler.Id != Guid.Empty)
                    {
                        domainRuler = Ruler.Load(ruler.Id, true);
                    }

                    if (domainRuler == null)
                    {
                        domainRuler = Ruler.CreateNew(imageCaptureId);
                    }

                    // A ruler is stored as a two-point list, start then end, and compared in that
                    // order. Swapping start and end therefore counts as a change.
                    var points = new List<PointF>
                    {
                        ruler.Start.ToPointF(),
                        ruler.End.ToPointF()
                    };
                    var dtoChanged = domainRuler.IsNew
                        || !PointFListComparer.Equal(points, domainRuler.Points)
                        || domainRuler.Row.isDeleted;

                    domainRuler.Points = points;
                    domainRuler.Row.length = rulerMeasurement;
                    domainRuler.Row.isDeleted = false;
                    rulers.Add(domainRuler);

                    anyChanged |= dtoChanged;
                }
            }

            return (anyChanged, rulers);
        }

        /// <summary>
        /// A null list flags nothing, while an empty list flags every stored ruler. For example,
        /// stored A, B and C with desired A and C flags only B. SingleOrDefault throws if two
        /// desired rulers share a stored ruler's id.
        /// </summary>
        private IReadOnlyCollection<Ruler> GetRulersToDelete(
            Guid id,
            RulerDto[] desiredRulers)
        {
            var rulersToProcess = new List<Ruler>();

            if (desiredRulers != null)
            {
                // Take all given ruler files. Set all image capture rulers not in the given list to deleted.
                var currentRulers = Ruler.SelectByImageCapture(id);

                var rulersNotInDtos = currentRulers.Where(currentRuler =>
                    desiredRulers.SingleOrDefault(b => b.Id == currentRuler.Id) == null);

                foreach (var ruler in rulersNotInDtos)
                {
                    ruler.Row.isDeleted = true;
                    rulersToProcess.Add(ruler);
                }
            }

            return rulersToProcess;
        }

        /// <summary>
        /// Same rule as GetRulersToDelete for outlines: null flags nothing, an empty list flags
        /// all, and a repeated id that matches a stored outline makes SingleOrDefault throw.
        /// </summary>
        private IReadOnlyCollection<Outline> GetOutlinesToDelete(Guid id, OutlineDto[] desiredOutlines)
        {
            var outlinesToProcess = new List<Outline>();

            if (desiredOutlines != null)
            {
                // Take all given outlines. Set all image capture outlines not in the given list to deleted.
                var currentOutlines = Outline.SelectByImageCaptureId(id);

                var outlinesNotInDtos = currentOutlines.Where(currentOutline =>
                    desiredOutlines.SingleOrDefault(b => b.Id == currentOutline.Id) == null);

                foreach (var outline in outlinesNotInDtos)
                {
                    outline.Row.isDeleted = true;
                    outlinesToProcess.Add(outline);
                }
            }

            return outlinesToProcess;
        }

        /// <summary>
        /// Does nothing when no set has this image as its main image. Otherwise it flags the set,
        /// its fiducial, its matching results and all its images deleted on the holder. It only
        /// changes rows; SaveImageData persists them.
        /// </summary>
        private void FlagSurfaceModelDeleted(ImageDataToSave imageDataToSave)
        {
            var smSet = surfaceModelImageSetRepository.GetByMainImage(imageDataToSave.ImageCapture.Id);

            if (smSet != null)
            {
                imageDataToSave.SurfaceModelImageSet = smSet;
                imageDataToSave.SurfaceModelImageSet.Row.isDeleted = true;

                imageDataToSave.DetectedFiducial = detectedFiducialRepository.GetByImageCaptureId(imageDataToSave.ImageCapture.Id);
                if (imageDataToSave.DetectedFiducial != null)
                {
                    imageDataToSave.DetectedFiducial.Row.isDeleted = true;
                }
                imageDataToSave.SurfaceModelMatchingResults = surfaceModelImageSetRepository.GetMatchingResults(smSet.Id);
                if (imageDataToSave.SurfaceModelMatchingResults != null)
                {
                    imageDataToSave.SurfaceModelMatchingResults.Row.isDeleted = true;
                }

                var surfaceModelImages = surfaceModelImageRepository.GetBySet(smSet.Id).ToList();

                foreach (var surfaceModelImage in surfaceModelImages)
                {
                    surfaceModelImage.Row.isDeleted = true;
                }

                imageDataToSave.SurfaceModelImages = surfaceModelImages;
            }
        }

        /// <summary>
        /// Flags the capture's mobile 2D data and fiducial deleted. The fiducial is looked up only
        /// when mobile data exists.
        /// </summary>
        private void FlagMobile2DDeleted(ImageDataToSave imageDataToSave)
        {
            var mobile2d = mobile2DImageDataRepository.GetByImageCaptureId(imageDataToSave.ImageCapture.Id);

            if (mobile2d != null)
            {
                imageDataToSave.Mobile2DImageData = mobile2d;
                imageDataToSave.Mobile2DImageData.Row.isDeleted = true;
                imageDataToSave.DetectedFiducial = detectedFiducialRepository.GetByImageCaptureId(imageDataToSave.ImageCapture.Id);
                if (imageDataToSave.DetectedFiducial != null)
                {
                    imageDataToSave.DetectedFiducial.Row.isDeleted = true;
                }
            }
        }

        /// <summary>
        /// Copies every measured value onto the outline row, serialises the axis locations to
        /// bytes, clears the deleted flag and sets the points. A null outline or result leaves the
        /// outline untouched.
        /// </summary>
        private static void InitialiseOutlineFromModel(
            Outline outline,
            OutlineMeasurementResult outlineResult,
            List<PointF> points)
        {
            if (outline == null || outlineResult == null)
            {
                return;
            }

            outline.Row.island = outlineResult.IsIsland;
            outline.Row.perimeter = outlineResult.Perimeter;
            outline.Row.area = outlineResult.Area;
            outline.Row.maxDepth = outlineResult.MaxDepth;
            outline.Row.avgDepth = outlineResult.MeanDepth;
            outline.Row.volume = outlineResult.Volume;
            outline.Row.lengthAxis_length = outlineResult.LengthAxisLength;
            outline.Row.lengthAxis_location = Converter.GetBytesFromFloatPointList(outlineResult.LengthAxisLocation);
            outline.Row.widthAxis_length = outlineResult.WidthAxisLength;
            outline.Row.widthAxis_location = Converter.GetBytesFromFloatPointList(outlineResult.WidthAxisLocation);
            // The extent method enum is stored in the row as a nullable short.
            outline.Row.axisExtentMethod = (short?)outlineResult.AxisExtentMethod;
            outline.Row.isDeleted = false;
            outline.Points = points;
        }

        /// <summary>
        /// Saves in passes by kind across all images: captures first, then outlines, rulers, mobile
        /// 2D data, surface model sets, fiducials, matching results and surface model images. Each
        /// pass finishes for every image before the next kind starts.
        /// </summary>
        private void SaveImageData(IReadOnlyCollection<ImageDataToSave> imageDataToSave)
        {
            // save image captures
            foreach (var imageData in imageDataToSave)
            {
                imageData.ImageCapture.Save();
            }

            // save outlines
            foreach (var imageData in imageDataToSave)
            {
                foreach (var outline in imageData.Outlines)
                {
                    outline.Save();
                }
            }

            // save rulers
            foreach (var imageData in imageDataToSave)
            {
                foreach (var ruler in imageData.Rulers)
                {
                    ruler.Save();
                }
            }

            // save 2DMobileImageData
            foreach (var imageData in imageDataToSave)
            {
                imageData.Mobile2DImageData?.Save();
            }

            // save SurfaceModelImageSets
            foreach (var imageData in imageDataToSave)
            {
                imageData.SurfaceModelImageSet?.Save();
            }

            // save DetectedFiducials
            foreach (var imageData in imageDataToSave)
            {
                imageData.DetectedFiducial?.Save();
            }

            // save SurfaceModelMatchinResults
            foreach (var imageData in imageDataToSave)
            {
                imageData.SurfaceModelMatchingResults?.Save();
            }

            // save SurfaceModelImages
            foreach (var imageData in imageDataToSave)
            {
                foreach (var smImage in imageData.SurfaceModelImages)
                {
                    smImage.Save();
                }
            }
        }

        /// <summary>
        /// Deletes each replicated record by id. A failure is logged as a warning and does not stop
        /// the remaining deletions.
        /// </summary>
        private void CleanFiles(IEnumerable<Guid> filesToClean)
        {
            foreach (var id in filesToClean)
            {
                try
                {
                    scanDataRecordRepository.Delete(id);
                }
                catch (Exception ex)
                {
                    Log.WarnFormat("Error removing replicated file {0}. {1}", id, ex.Message);
                }
            }
        }

        /// <summary>
        /// Creates a new capture with a fresh id for the same patient, with the given staff user,
        /// the current UTC time, the source's format, tracing flag and dimensions, and the source
        /// id as the last argument. Mobile2D types also copy the mobile data. RGB types copy the
        /// surface model set, its images and any matching results. Missing mobile data or a missing
        /// set throws InvalidOperationException, which ReplicateImage catches. Outlines and rulers
        /// are not copied.
        /// </summary>
        private Guid ReplicateDatabaseRecords(ImageCapture sourceImage, Guid staffUserId)
        {
            Guid replicatedId = Guid.NewGuid();

            var replicatedImage = imageCaptureRepository.Create(
                replicatedId,
                sourceImage.PatientId,
                null,
                staffUserId,
                NodaTime.OffsetDateTime.FromDateTimeOffset(DateTimeOffset.UtcNow),
                sourceImage.Format.Id,
                sourceImage.AllowTracing,
                false,
                sourceImage.Width,
                sourceImage.Height,
                false,
                sourceImage.Id);

            if (sourceImage.ImageType == ImageType.Mobile2D ||
                sourceImage.ImageType == ImageType.Mobile2DW)
            {
                var sourceM2D = mobile2DImageDataRepository.GetByImageCaptureId(sourceImage.Id);
                if (sourceM2D == null)
                {
                    throw new InvalidOperationException($"Mobile2DImageData not found with ImageCaptureFk: {sourceImage.Id}");
                }

                mobile2DImageDataRepository.Create(
                    Guid.NewGuid(),
                    sourceM2D.FiducialTypeId,
                    replicatedImage.Id,
                    sourceM2D.AcceptedByUser,
                    sourceM2D.Status,
                    sourceM2D.ImageScale);
            }

            if (sourceImage.ImageType == ImageType.RGB ||
                sourceImage.ImageType == ImageType.RGBW)
            {
                var sourceSMIS = surfaceModelImageSetRepository.GetByMainImage(sourceImage.Id);
                if (sourceSMIS == null)
                {
                    throw new InvalidOperationException($"SurfaceModelImageSet not found with ImageCaptureFk: {sourceImage.Id}");
                }

                var sourceSMImages = surfaceModelImageRepository.GetBySet(sourceSMIS.Id);
                var sourceMatchingResults = surfaceModelImageSetRepository.GetMatchingResults(sourceSMIS.Id);
                // The copied set receives replicatedId as its first argument, the same value given
                // to the new capture. Each copied surface model image keeps its index and state,
                // and matching results are copied only when the source has them.
                var replicatedSetImage = surfaceModelImageSetRepository.Create(
                    replicatedId,
                    sourceSMIS.FiducialTypeId,
                    sourceSMIS.SurfaceModelVersionId,
                    sourceSMIS.AcceptedByUser,
                    sourceSMIS.MainImageRotation,
                    sourceSMIS.Row.overridenParameters,
                    sourceSMIS.ProcessResultCode.Value,
                    sourceSMIS.State,
                    sourceSMIS.ErrorLog);

                if (sourceSMImages != null)
                {
                    foreach (var sourceSMImage in sourceSMImages)
                    {
                        surfaceModelImageRepository.Create(
                            replicatedSetImage.Id,
                            sourceSMImage.ImageIndex,
                            sourceSMImage.State);
                    }
                }

                if (sourceMatchingResults != null)
                {
                    surfaceModelMatchingResultsRepository.Create(
                        replicatedSetImage.Id,
                        sourceMatchingResults.Camera,
                        sourceMatchingResults.PointCloud);
                }
            }

            return replicatedId;
        }

        #region Notifications
        /// <summary>
        /// Both notifications map the capture to its raw form and are skipped when no
        /// clientNotification was supplied.
        /// </summary>
        private void NotifyImageDeleted(ImageCapture image)
        {
            clientNotification?.ImageDeleted(ImageMapper.MapImageToRawImage(image));
        }

        private void NotifyImageArrival(ImageCapture image)
        {
            clientNotification?.ImageArrival(ImageMapper.MapImageToRawImage(image));
        }
        #endregion
    }
}
