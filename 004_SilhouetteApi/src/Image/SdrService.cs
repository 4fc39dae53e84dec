/*
 * Turns uploaded image bytes into scan data records (SDRs) and the image capture rows that go with
 * them, for several image sources. Each public save method decodes the bytes with
 * ReadImageFromStream and fills an SdrDto with ids, type and staff user. It then re-encodes the
 * picture through one of the Create*Sdr builders and passes a write delegate to SaveSdrImpl.
 * SaveSdrImpl resolves the patient, writes the file, reloads it and creates or updates the image
 * capture record inside a transaction and an audit scope. SaveSfmImageFile and
 * SaveDevice3DImageFile write files without going through that record step.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galtetec.Compression.SdrZip;
using log4net;
using Silhouette.Api.Admin.Configuration;
using Silhouette.Api.Image.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.Common.Util;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.M2.Api.Dtos;
using Silhouette.Processing.ImageProcessing;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Image;

using Image = System.Drawing.Image;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

/// <summary>
/// Every dependency is required: the constructor throws ArgumentNullException for any null one. The
/// only shared state is the static logger; there is no per-request state.
/// </summary>
public class SdrService : ISdrService
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(SdrService));
    private readonly IImageCaptureRepository imageCaptureRepository;
    private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
    private readonly IPatientRepository patientRepository;
    private readonly IConfigurationService configurationService;
    private readonly ISurfaceModelImageSetRepository surfaceModelImageSetRepository;
    private readonly IAuditService auditService;
    private readonly IScanDataRecordRepository scanDataRecordRepository;

    public SdrService(
        IScanDataRecordRepository scanDataRecordRepository,
        IPatientRepository patientRepository,
        IImageCaptureRepository imageCaptureRepository,
        IClaimsPrincipalProvider claimsPrincipalProvider,
        IConfigurationService configurationService,
        ISurfaceModelImageSetRepository surfaceModelImageSetRepository,
        IAuditService auditService
    )
    {
        this.scanDataRecordRepository = scanDataRecordRepository ?? throw new ArgumentNullException(nameof(scanDataRecordRepository));
        this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
        this.imageCaptureRepository = imageCaptureRepository ?? throw new ArgumentNullException(nameof(imageCaptureRepository));
        this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
        this.configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
        this.surfaceModelImageSetRepository = surfaceModelImageSetRepository ?? throw new ArgumentNullException(nameof(surfaceModelImageSetRepository));
        this.auditService = auditService ?? throw new ArgumentNullException(nameof(auditService));
    }

    /// <summary>
    /// The sdrId is optional and a new sequential Guid is generated when it is null. Only images
    /// whose decoded RawFormat is JPEG or PNG are accepted; anything else, or bytes that fail to
    /// decode, gives BadRequest.
    /// </summary>
    public async Task<IOperationResult<ImageDto>> SaveImageSdr(Guid patient, Guid? sdrId, byte[] jpgData)
    {
        // The stream is declared before the image, so it is disposed after the image. GDI+
        // requires the source stream to stay open for the whole life of an image read from it.
        using var imageStream = new MemoryStream(jpgData);
        using var image = ReadImageFromStream(imageStream);
        if (image == null || !Equals(image.RawFormat, ImageFormat.Jpeg) && !Equals(image.RawFormat, ImageFormat.Png))
        {
            return OperationResult<ImageDto>.Error(OperationStatus.BadRequest, "Invalid image.");
        }

        var claims = claimsPrincipalProvider.CurrentClaimsPrincipal;
        // When there is no current claims principal, StaffUserId becomes Guid.Empty rather than
        // failing.
        var sdrDto = new SdrDto
        {
            SdrId = sdrId ?? GuidSequential.NewGuid(),
            CreationDate = DateTime.UtcNow,
            ImageType = ImageType.Image,
            PatientId = patient,
            StaffUserId = claims?.GetStaffUserId() ?? Guid.Empty,
        };
        var imageMetaData = CreateImageSdrMetaData(sdrDto);
        // The image is resized and re-encoded here, before SaveSdrImpl runs its patient checks. A
        // request for an unknown patient therefore still pays the encoding cost before it is
        // rejected.
        using var sdr = CreateImageSdr(imageMetaData, image);
        // The repository save is synchronous, so it is wrapped in a completed task to fit the
        // Func<Task> shape that SaveSdrImpl expects. The delegate captures the record built above.
        var saveResult = await SaveSdrImpl(sdrDto, new Func<Task>(() =>
        {
            scanDataRecordRepository.Save(sdr);
            return Task.CompletedTask;
        }));
        // Convert carries an error status through unchanged; on success the capture is mapped to
        // an ImageDto with empty outline and ruler lists.
        return saveResult.Convert(imageCapture => MapImageCaptureToImageDto(imageCapture));
    }

    /// <summary>
    /// The record bytes are written exactly as received, with no decoding or re-encoding. Null
    /// arguments throw before the try block. Any exception from SaveSdrImpl is logged and returned
    /// as InternalServerError.
    /// </summary>
    public async Task<IOperationResult<ImageCapture>> SaveSdr(SdrDto sdrMetaData, byte[] sdrData)
    {
        if (sdrMetaData == null)
        {
            throw new ArgumentNullException(nameof(sdrMetaData));
        }

        if (sdrData == null)
        {
            throw new ArgumentNullException(nameof(sdrData));
        }

        try
        {
            return await SaveSdrImpl(sdrMetaData,
                async () => { await scanDataRecordRepository.WriteSdrAsync(sdrMetaData.SdrId, sdrData); });
        }
        catch (Exception ex)
        {
            Log.Error("Error saving sdr", ex);
        }

        return OperationResult<ImageCapture>.Error(OperationStatus.InternalServerError, "Error saving SDR");
    }

    /// <summary>
    /// The image set id becomes the record id. Unlike the other image paths, any format that GDI+
    /// can decode is accepted here.
    /// </summary>
    public async Task<IOperationResult<ImageDto>> SaveSfmSdr(Guid imageSetId, Guid patientId, byte[] jpgData)
    {
        using var imageStream = new MemoryStream(jpgData);
        using var image = ReadImageFromStream(imageStream);
        if (image == null)
        {
            return OperationResult<ImageDto>.Error(OperationStatus.BadRequest, "Invalid image.");
        }

        var claims = claimsPrincipalProvider.CurrentClaimsPrincipal;
        var sdrDto = new SdrDto
        {
            SdrId = imageSetId,
            CreationDate = DateTime.UtcNow,
            ImageType = ImageType.Structure,
            PatientId = patientId,
            StaffUserId = claims?.GetStaffUserId() ?? Guid.Empty,
        };
        var imageMetaData = CreateSfmSdrMetaData(sdrDto);
        using var sdr = CreateSfmSdr(imageMetaData, image);
        var saveResult = await SaveSdrImpl(sdrDto, new Func<Task>(() =>
        {
            scanDataRecordRepository.Save(sdr);
            return Task.CompletedTask;
        }));
        return saveResult.Convert(imageCapture => MapImageCaptureToImageDto(imageCapture));
    }

    /// <summary>
    /// Saves a structure from motion 2D source image (tile) to its image set
    /// </summary>
    public async Task<IOperationResult> SaveSfmImageFile(Guid imageSetId, int imageIndex, byte[] jpgData)
    {
        // Only the file is written: no SdrDto is built and no image capture row is touched.
        // Decoding is still done first, so bytes that are not a readable image give BadRequest.
        using var imageStream = new MemoryStream(jpgData);
        using var image = ReadImageFromStream(imageStream);
        if (image == null)
        {
            return OperationResult.Error(OperationStatus.BadRequest, "Invalid image.");
        }

        // The returned stream is owned and disposed here; the image is re-encoded at its original
        // size.
        using var resizedToFitStream = SfmImageToStream(image);

        await scanDataRecordRepository.WriteSfmImageFileAsync(imageSetId, imageIndex, resizedToFitStream);
        return OperationResult.Ok();
    }

    /// <summary>
    /// Changes the passed image in place and returns that same instance. Every property item whose
    /// id is at or below 0x001F is removed and all other metadata is kept. The list is copied first
    /// because removing items while walking the live PropertyItems collection would change it
    /// underfoot.
    /// </summary>
    private static Image RemoveGpsExifInfo(Image image)
    {
        var propertyItems = image.PropertyItems.ToList();
        foreach (var item in propertyItems)
        {
            if (item.Id <= 0x001F)
            {
                image.RemovePropertyItem(item.Id);
            }
        }
        return image;
    }

    /// <summary>
    /// Blocks on the configuration task through Result and uses its JpegQuality. The position is
    /// reset to 0 so the repository reads the encoded bytes from the start instead of from the end.
    /// </summary>
    private MemoryStream SfmImageToStream(Image image)
    {
        var memoryStream = new MemoryStream();
        ImageUtilities.SaveAsJpeg(image, memoryStream, configurationService.GetMobile3DConfiguration().Result.JpegQuality);
        memoryStream.Position = 0;
        return memoryStream;
    }

    /// <summary>
    /// Saves a 2d image dto as a SDR file
    /// </summary>
    /// <returns>A Result containing the saved image id</returns>
    public async Task<IOperationResult<ImageDto>> SaveMobile2DSdr(Guid patientId, byte[] imageData)
    {
        // Always gets a fresh sequential id and the ScaledImage type; the rest of the work is
        // shared with SaveDevice2DImageFile through Save2DSdr.
        var claimsPrincipal = claimsPrincipalProvider.CurrentClaimsPrincipal;
        var sdrDto = new SdrDto
        {
            SdrId = GuidSequential.NewGuid(),
            CreationDate = DateTime.UtcNow,
            ImageType = ImageType.ScaledImage,
            PatientId = patientId,
            StaffUserId = claimsPrincipal?.GetStaffUserId() ?? Guid.Empty,
        };

        return await Save2DSdr(imageData, sdrDto);
    }

    /// <summary>
    /// Shared by the mobile and device 2D paths. JPEG or PNG only. Any exception from decoding,
    /// encoding, the repository or SaveSdrImpl is logged and turned into InternalServerError, while
    /// the validation failures return their own status.
    /// </summary>
    private async Task<IOperationResult<ImageDto>> Save2DSdr(byte[] imageData, SdrDto metaData)
    {
        try
        {
            Log.InfoFormat("2DSdr uploaded. Id: {0}, PatientId: {1}, StaffUserId: {2}, ImageType: {3}", metaData.SdrId, metaData.PatientId, metaData.StaffUserId, metaData.ImageType);
            using var imageStream = new MemoryStream(imageData);
            using var image = ReadImageFromStream(imageStream);
            // This is the same format rule as SaveImageSdr, so an image that fails to decode
            // (null) and a readable GIF are both rejected as BadRequest.
            if (image == null || (!Equals(image.RawFormat, ImageFormat.Jpeg) && !Equals(image.RawFormat, ImageFormat.Png)))
            {
                return OperationResult<ImageDto>.Error(OperationStatus.BadRequest, "Invalid image.");
            }

            var imageSdrMetaData = CreateMobile2DSdrMetaData(metaData);
            using var sdr = CreateMobile2DSdr(imageSdrMetaData, image);
            var saveResult = await SaveSdrImpl(metaData, new Func<Task>(() =>
            {
                scanDataRecordRepository.Save(sdr);
                return Task.CompletedTask;
            }));
            return saveResult.Convert(imageCapture => MapImageCaptureToImageDto(imageCapture));
        }
        catch (Exception ex)
        {
            Log.Error("Error saving sdr.", ex);
        }

        return OperationResult<ImageDto>.Error(OperationStatus.InternalServerError, "Error saving SDR.");
    }

    /// <summary>
    /// Saves a jpeg file corresponding to a 2D mobile image.
    /// </summary>
    /// <param name="imageCaptureId">The corresponding image capture id.</param>
    /// <param name="jpgData">The 2D image data.</param>
    /// <returns>An <see cref="IOperationResult"/> result to inform whether the upload was succesfull.</returns>
    public async Task<IOperationResult> SaveDevice2DImageFile(Guid imageCaptureId, byte[] jpgData)
    {
        // Null and empty data are rejected before any repository call.
        if (jpgData.IsNullOrEmpty())
        {
            return OperationResult.Error(OperationStatus.BadRequest, new OperationError("jpgData", "Image data is required"));
        }

        // The capture must already exist; its date, patient, id and staff user are copied into the
        // metadata. This way the SDR keeps the original capture's identity instead of getting a
        // new one.
        var imageCapture = imageCaptureRepository.Get(imageCaptureId, true);
        if (imageCapture == null)
        {
            return OperationResult.Error(OperationStatus.BadRequest, new OperationError("imageCaptureId", $"ImageCapture with id: '{imageCaptureId}' not found."));
        }

        // The Mobile2D type matters: SaveSdrImpl only writes the file for an existing capture when
        // the type is Mobile2D, and then updates the stored width and height from the reloaded
        // file.
        var sdrMetaData = new SdrDto
        {
            CreationDate = imageCapture.Date,
            ImageType = ImageType.Mobile2D,
            PatientId = imageCapture.PatientId,
            SdrId = imageCapture.Id,
            StaffUserId = imageCapture.CapturedByStaffUserId,
        };
        return await Save2DSdr(jpgData, sdrMetaData);
    }

    /// <summary>
    /// Saves a jpeg file corresponding to a 3D mobile image.
    /// </summary>
    /// <param name="imageCaptureId">The corresponding image capture id.</param>
    /// <param name="jpgData">The 3D image data.</param>
    /// <returns>An <see cref="IOperationResult"/> result to inform whether the upload was succesfull.</returns>
    public IOperationResult SaveDevice3DImageFile(Guid imageCaptureId, byte[] jpgData)
    {
        // This method runs synchronously and never calls SaveSdrImpl. It writes the record file
        // directly, and no image capture row is created or resized.
        if (jpgData.IsNullOrEmpty())
        {
            return OperationResult.Error(OperationStatus.BadRequest, new OperationError("jpgData", "Image data is required."));
        }

        var imageCapture = imageCaptureRepository.Get(imageCaptureId, true);
        if (imageCapture == null)
        {
            return OperationResult.Error(OperationStatus.BadRequest, new OperationError("imageCaptureId", $"ImageCapture with id: '{imageCaptureId}' not found."));
        }

        // The metadata takes its identity from the existing capture and is marked Mobile3D. That
        // type is only logged here, because the metadata object passed on has no type field.
        var sdrMetaData = new SdrDto
        {
            CreationDate = imageCapture.Date,
            ImageType = ImageType.Mobile3D,
            PatientId = imageCapture.PatientId,
            SdrId = imageCapture.Id,
            StaffUserId = imageCapture.CapturedByStaffUserId,
        };
        try
        {
            Log.InfoFormat("Device3DSdr uploaded. Id: {0}, PatientId: {1}, StaffUserId: {2}", sdrMetaData.SdrId, sdrMetaData.PatientId, sdrMetaData.StaffUserId);
            using var imageStream = new MemoryStream(jpgData);
            using var image = ReadImageFromStream(imageStream);
            // This path is stricter than the 2D ones: only JPEG is accepted, and PNG is rejected.
            if (image == null || !Equals(image.RawFormat, ImageFormat.Jpeg))
            {
                return OperationResult.Error(OperationStatus.BadRequest, "Invalid image.");
            }

            // The scaled-image builder is reused, so the image is orientation-normalised and
            // encoded at the Mobile 2D JPEG quality.
            var imageSdrMetaData = CreateMobile2DSdrMetaData(sdrMetaData);
            using var sdr = CreateMobile2DSdr(imageSdrMetaData, image);
            // Any failure here or above inside the try is returned as InternalServerError with the
            // raw exception message.
            scanDataRecordRepository.Save(sdr);
            return OperationResult.Ok();
        }
        catch (Exception ex)
        {
            return OperationResult.Error(OperationStatus.InternalServerError, ex.Message);
        }
    }

    /// <summary>
    /// Any decode failure is logged as a warning and turned into null instead of being thrown, and
    /// each caller maps null to BadRequest.
    /// </summary>
    private static Image ReadImageFromStream(
        Stream imageData
    )
    {
        try
        {
            return Image.FromStream(imageData);
        }
        catch (Exception ex)
        {
            Log.Warn("Invalid image uploaded", ex);
            return null;
        }
    }

    /// <summary>
    /// Shared save pipeline. It resolves the patient and runs saveSdrFile at most once. It then
    /// reloads the written record and creates or updates the image capture row from it. A deleted
    /// patient gives Conflict that still carries the capture.
    /// </summary>
    private async Task<IOperationResult<ImageCapture>> SaveSdrImpl(
        SdrDto sdrMetaData,
        Func<Task> saveSdrFile
    )
    {
        // Of the callers here, only SaveSdr passes metadata it did not build itself, so this is
        // where a missing patient id from an external SdrDto is caught.
        if (!sdrMetaData.PatientId.HasValue)
        {
            return OperationResult<ImageCapture>.Error(OperationStatus.BadRequest, "A patient id is required");
        }

        var patientId = sdrMetaData.PatientId.Value;
        // The repository returns both a status and, for merged patients, the target object id that
        // is used below.
        var actualPatientStatus = patientRepository.GetObjectStatus(patientId);
        var patientStatus = actualPatientStatus.DomainObjectStatus;
        if (patientStatus == DomainObjectStatus.Unknown)
        {
            return OperationResult<ImageCapture>.Error(OperationStatus.BadRequest,
                $"Unknown Patient Id '{patientId}'");
        }

        // Only one merge hop is followed. The target's own status is read but not followed again,
        // so a target that was itself merged is used as is.
        if (patientStatus == DomainObjectStatus.Merged)
        {
            patientId = actualPatientStatus.TargetObjectId!.Value;
            patientStatus = patientRepository.GetObjectStatus(actualPatientStatus.TargetObjectId.Value)
                .DomainObjectStatus;
            Log.Info(
                $"Patient '{sdrMetaData.PatientId.Value}' has been merged into patient '{actualPatientStatus.TargetObjectId.Value}'. Assigning the image to patient '{actualPatientStatus.TargetObjectId.Value}'");
        }

        // This lookup runs before the file write. The early return for non-Mobile2D types means a
        // repeated upload of the same SdrId returns the existing capture without overwriting the
        // stored file.
        var existingImageCapture = imageCaptureRepository.Get(sdrMetaData.SdrId, false);
        if (sdrMetaData.ImageType != ImageType.Mobile2D && existingImageCapture != null)
        {
            // In all other cases we can exit as the image capture should have been created earlier
            return OperationResult<ImageCapture>.Ok(existingImageCapture);
        }

        // The file is written before any database change. If the write throws, no image capture is
        // created, and the exception reaches the caller's catch or goes up unhandled.
        await saveSdrFile();

        // reload the sdr
        var loadResult = Get(sdrMetaData.SdrId);
        // The record is read back from storage rather than taken from the caller, so resolution
        // and CanBeMeasured come from the bytes that were actually persisted. A failed load keeps
        // its status (NotFound or InternalServerError) but converts to a result with no capture.
        if (!loadResult.Success)
        {
            return loadResult.Convert<IScanDataRecord, ImageCapture>(null);
        }

        var sdr = loadResult.Result;
        // The format row decides allowTracing for new captures; it is looked up by image type, so
        // each ImageType needs a matching format.
        var imageFormat = DataAccess.Domain.ImageFormat.GetImageFormat(sdrMetaData.ImageType);
        Log.Debug($"Saving SDR {sdrMetaData.SdrId} to the database");
        ImageCapture imageCapture;
        // Reached only for Mobile2D uploads against an existing capture. The row is updated only
        // when a dimension differs; for example, a stored 800x600 against a reloaded 1600x1200
        // triggers the update.
        if (existingImageCapture != null)
        {
            imageCapture = existingImageCapture;
            if (existingImageCapture.Width != sdr.Resolution.Width ||
                existingImageCapture.Height != sdr.Resolution.Height)
            {
                Log.Info(
                    $"Updating Image Width to {sdr.Resolution.Width} and Height to {sdr.Resolution.Height} for ImageCapture {existingImageCapture.Id}.");
                imageCapture = imageCaptureRepository.UpdateWidthAndHeight(
                    existingImageCapture.Id,
                    sdr.Resolution.Width,
                    sdr.Resolution.Height);
            }
        }
        else
        {
            // A capture is traceable only when the format allows tracing and the record itself
            // reports it can be measured.
            var isTraceable = imageFormat.Row.allowTracing && sdr.CanBeMeasured;
            // Saving to a deleted patient still creates the row, but it is created already soft
            // deleted.
            var softDeleteImageCaptureRecord = patientStatus == DomainObjectStatus.Deleted;
            imageCapture = SaveImageCaptureRecord(sdrMetaData, sdr.Resolution, isTraceable,
                softDeleteImageCaptureRecord, patientId);

            // A null result is only recovered by a second lookup when the row was meant to be soft
            // deleted. A null result in other cases is passed on unchanged.
            if (imageCapture == null && softDeleteImageCaptureRecord)
            {
                // when 2D image can not be deleted due to external references, then no new ImageCapture is created
                imageCapture = imageCaptureRepository.Get(sdrMetaData.SdrId, true);
            }
        }

        // The status uses the patient's final status after any merge hop, so an image for a merged
        // patient whose target is deleted also gives Conflict.
        return patientStatus == DomainObjectStatus.Deleted
            ? OperationResult<ImageCapture>.Conflict(imageCapture)
            : OperationResult<ImageCapture>.Ok(imageCapture);
    }

    /// <summary>
    /// Distinguishes three outcomes: no record gives NotFound, BadReadException gives a
    /// corrupt-file message, and any other exception gives a generic read error. The two error
    /// cases both use InternalServerError.
    /// </summary>
    private IOperationResult<IScanDataRecord> Get(Guid sdrId)
    {
        try
        {
            var sdr = scanDataRecordRepository.Load(sdrId);
            if (sdr == null)
            {
                return OperationResult<IScanDataRecord>.Error(OperationStatus.NotFound);
            }

            return OperationResult<IScanDataRecord>.Ok(sdr);
        }
        catch (BadReadException)
        {
            Log.ErrorFormat("SDR '{0}' file is corrupt.", sdrId);
            return OperationResult<IScanDataRecord>.Error(OperationStatus.InternalServerError,
                "SDR file is corrupt");
        }
        catch (Exception ex)
        {
            Log.ErrorFormat("Unable to load sdr {0}. {1}", sdrId, ex);
            return OperationResult<IScanDataRecord>.Error(OperationStatus.InternalServerError,
                "Error reading SDR file");
        }
    }

    /// <summary>
    /// All three metadata builders pass the record id, the creation date and the same fixed string
    /// literal. The plain image metadata also takes an extra empty string.
    /// </summary>
    private static ScanDataRecordImageMetaData CreateImageSdrMetaData(SdrDto sdrDto)
    {
        return new ScanDataRecordImageMetaData(sdrDto.SdrId, sdrDto.CreationDate, "4.20.28.0",
            string.Empty);
    }

    private static ScanDataRecordScaledImageMetaData CreateMobile2DSdrMetaData(SdrDto sdrDto)
    {
        return new ScanDataRecordScaledImageMetaData(sdrDto.SdrId, sdrDto.CreationDate,
            "4.20.28.0");
    }

    private static ScanDataRecordStructureFromMotionMetaData CreateSfmSdrMetaData(SdrDto sdrDto)
    {
        return new ScanDataRecordStructureFromMotionMetaData(sdrDto.SdrId, sdrDto.CreationDate,
            "4.20.28.0");
    }

    /// <summary>
    /// Creates the image capture row with the already-resolved patient id, which may be a merge
    /// target. The audit action and unit are still built from the original metadata.
    /// </summary>
    private ImageCapture SaveImageCaptureRecord(
        SdrDto sdrMetaData,
        Size resolution,
        bool isTraceable,
        bool softDeleteImageCaptureRecord,
        Guid patientId
    )
    {
        if (sdrMetaData == null)
        {
            throw new ArgumentNullException(nameof(sdrMetaData));
        }

        var imageFormat = DataAccess.Domain.ImageFormat.GetImageFormat(sdrMetaData.ImageType);

        if (softDeleteImageCaptureRecord)
        {
            Log.Warn(
                $"The Image Capture record for SDR '{sdrMetaData.SdrId}' will be saved and soft deleted because the associated patient '{patientId}' is deleted.");
        }

        // SDR Image Capture table should have a unique index on (SdrID, Version); but just wrapping in a transaction as there is no guarantee - at this stage - that this will always be enforced
        using var databaseTransaction = new DatabaseTransaction(System.Data.IsolationLevel.ReadCommitted);
        // The audit scope opens inside the transaction and, with using var, is disposed before it.
        // If Create throws, the transaction is disposed without a commit.
        using var auditActionScope = BeginAuditActionScope(sdrMetaData);

        var imageCapture = imageCaptureRepository.Create(
            sdrMetaData.SdrId, patientId, null, sdrMetaData.StaffUserId,
            sdrMetaData.CreationDate.ToOffsetDateTimeInUtc(),
            imageFormat.Id, isTraceable, imageFormat.ShowInBucket, resolution.Width, resolution.Height,
            softDeleteImageCaptureRecord);
        // The commit only happens after Create returns.
        databaseTransaction.Commit();

        return imageCapture;
    }

    private IDisposable BeginAuditActionScope(SdrDto sdrMetaData)
    {
        return auditService.BeginAuditScope(new AuditActionDetails
        {
            Action = GetAuditAction(sdrMetaData.ImageType),
            ObjectId = sdrMetaData.SdrId,
            AuditActionUnit = GetAuditActionUnit(sdrMetaData),
            User = GetAuditActionUser(sdrMetaData),
            ActionDate = sdrMetaData.CreationDate.ToInstantFromUtc(),
        });
    }

    /// <summary>
    /// Only the Image, Structure and TrueDepth types get a staff audit user; every other type,
    /// including Mobile2D and ScaledImage, gets null. For Image, the client name depends on
    /// ApiSettings.IsConnect.
    /// </summary>
    private static AuditLogUser GetAuditActionUser(SdrDto sdrMetaData)
    {
        return sdrMetaData.ImageType switch
        {
            ImageType.Image => AuditLogUser.StaffUser(sdrMetaData.StaffUserId, ApiSettings.IsConnect ? "silhouette_connect" : "silhouette_central"),
            ImageType.Structure => AuditLogUser.StaffUser(sdrMetaData.StaffUserId, "silhouette_lite"),
            ImageType.TrueDepth => AuditLogUser.StaffUser(sdrMetaData.StaffUserId, "silhouette_lite_plus"),
            _ => null,
        };
    }

    /// <summary>
    /// Uses the patient id as supplied, not the merge target. Without a patient id the audit unit
    /// is None, although SaveSdrImpl has already rejected that case before any audit scope is
    /// opened.
    /// </summary>
    private static AuditActionUnit GetAuditActionUnit(SdrDto sdrMetaData)
    {
        if (sdrMetaData.PatientId != null)
        {
            return AuditActionUnit.ForPatient(sdrMetaData.PatientId.Value);
        }

        return AuditActionUnit.None;
    }

    /// <summary>
    /// The mapping is one to one for the eight listed image types.
    /// </summary>
    private static AuditAction GetAuditAction(ImageType imageType)
    {
        switch (imageType)
        {
            case ImageType.Image:
                return AuditAction.AddedImage;
            case ImageType.Structure:
                return AuditAction.AddedStructure;
            case ImageType.TrueDepth:
                return AuditAction.AddedTrueDepth;
            case ImageType.SilhouetteRecord:
                return AuditAction.AddedSilhouetteRecord;
            case ImageType.ScaledImage:
                return AuditAction.AddedScaledImage;
            case ImageType.Anonymised:
                return AuditAction.AddedAnonymised;
            case ImageType.Mobile3D:
                return AuditAction.AddedMobile3D;
            case ImageType.Mobile2D:
                return AuditAction.AddedMobile2D;
            // Any other image type throws here, which aborts SaveImageCaptureRecord before the row
            // is created.
            default:
                throw new ArgumentOutOfRangeException(nameof(imageType), imageType, null);
        }
    }

    /// <summary>
    /// New captures have no outlines or rulers yet, so empty arrays are passed.
    /// </summary>
    private static ImageDto MapImageCaptureToImageDto(ImageCapture imageCapture)
    {
        return ImageMapper.MapImage(imageCapture, Array.Empty<OutlineDto>(), Array.Empty<RulerDto>());
    }

    /// <summary>
    /// Unlike the Mobile 2D and 3D builders, this one does not check for a failed configuration
    /// result. It mutates the input image's orientation, then caps the pixel count at MaxPixelCount
    /// and re-encodes as JPEG.
    /// </summary>
    private IScanDataRecord CreateImageSdr(ScanDataRecordImageMetaData metaData, Image image)
    {
        var imageSdrConfiguration = configurationService.GetImageSdrConfiguration();

        // If image was rotated, rotate it back to original position before saving
        image.NormalizeOrientation();

        // The resized image is always a separate object (a copy when no resize is needed), so
        // disposing it here leaves the caller's image untouched.
        using var resizedImage = GetResizedImageIfRequired(image, imageSdrConfiguration.MaxPixelCount);
        using var ms = new MemoryStream();
        resizedImage.SaveAsJpeg(ms, imageSdrConfiguration.JpegQuality);
        var jpgData = ms.ToArray();

        return new ScanDataRecordImage(metaData, jpgData);
    }

    /// <summary>
    /// Returns null when the Mobile 2D configuration cannot be loaded. Otherwise it normalises
    /// orientation and re-encodes at full size, because int.MaxValue as the cap never triggers a
    /// resize.
    /// </summary>
    private IScanDataRecord CreateMobile2DSdr(ScanDataRecordScaledImageMetaData metaData, Image image)
    {
        var mobile2DConfiguration = configurationService.GetMobile2DConfiguration();
        if (!mobile2DConfiguration.Success)
        {
            return null;
        }

        // If image was rotated, rotate it back to original position before saving
        image.NormalizeOrientation();

        using var resizedImage = GetResizedImageIfRequired(image, int.MaxValue);
        using var ms = new MemoryStream();
        resizedImage.SaveAsJpeg(ms, mobile2DConfiguration.Result.JpegQuality);
        var jpgData = ms.ToArray();

        return new ScanDataRecordScaledImage(metaData, jpgData);
    }

    /// <summary>
    /// Returns null when the Mobile 3D configuration cannot be loaded. Otherwise it keeps the
    /// original size and orientation, strips the low-id property items from the caller's image in
    /// place, and re-encodes it.
    /// </summary>
    private IScanDataRecord CreateSfmSdr(ScanDataRecordStructureFromMotionMetaData metaData, Image image)
    {
        var configuration = configurationService.GetMobile3DConfiguration();
        if (!configuration.Success)
        {
            return null;
        }

        // Do not resize nor rotate images
        using var imageStream = new MemoryStream();
        var imageToSave = RemoveGpsExifInfo(image);
        imageToSave.SaveAsJpeg(imageStream, configuration.Result.JpegQuality);
        var jpgData = imageStream.ToArray();

        return new ScanDataRecordStructureFromMotion(metaData, jpgData);
    }

    /// <summary>
    /// The caller owns the returned image in both branches.
    /// </summary>
    private Image GetResizedImageIfRequired(Image image, int maxPixelCount)
    {
        // The check compares the total pixel count, not either side. For example, 3000x2000
        // (6,000,000 pixels) against a cap of 4,000,000 is resized, while 2000x2000 is kept.
        var pixelCount = image.Width * image.Height;
        if (pixelCount > maxPixelCount)
        {
            var reducedSize = CalculateImageSdrReducedImageSize(image.Size, maxPixelCount);
            Log.DebugFormat("Resizing image to: {0}px x {1}px", reducedSize.Width, reducedSize.Height);
            return image.Resize(reducedSize);
        }

        Log.DebugFormat("Keeping original image size: {0}px x {1}px", image.Width, image.Height);
        // A plain copy is returned so the caller's using never disposes the image it passed in.
        return new Bitmap(image);
    }

    /// <summary>
    /// Solves width*height ≈ maxPixelCount at the original aspect ratio, then rounds the height
    /// down to a multiple of 16. For example, 4000x3000 with a cap of 4,000,000 gives ratio 1.333,
    /// height round(sqrt(3,000,000)) = 1732, trimmed to 1728, and width round(1728*1.333) = 2304,
    /// which is 3,981,312 pixels.
    /// </summary>
    private Size CalculateImageSdrReducedImageSize(Size originalSize, int maxPixelCount)
    {
        // Keep ratio
        var ratio = (double)originalSize.Width / originalSize.Height;
        // Rounding the square root can push the height slightly up, but the later trim to a
        // multiple of 16 removes up to 15 rows.
        var height = (int)Math.Round(Math.Sqrt(maxPixelCount / ratio));
        // Some image viewers doesn't work well with edge sizes - ie 320 x 223. Let's be safe and make size divisible by 16
        height -= height % 16;
        // The width is derived from the trimmed height, so the ratio is kept; the width itself is
        // not forced to a multiple of 16.
        var width = (int)Math.Round(height * ratio);
        return new Size(width, height);
    }
}
