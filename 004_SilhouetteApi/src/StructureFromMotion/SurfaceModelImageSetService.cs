/*
 * Implements the image-set workflow behind the controller: creating a set, storing uploaded
 * images, confirming and cancelling. Sets and images are read and written through repositories,
 * with multi-row changes grouped in one DatabaseTransaction. Image bytes go to file storage
 * through sdrService before any database row is made. Client notifications and auxiliary file
 * cleanup run only after the database work is committed. Set state moves between Pending,
 * Confirmed, Processing, Done, Error and Cancelled depending on the order in which CreateImage,
 * ConfirmImageSet and CancelImageSet are called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using log4net;
using Silhouette.Api.Image;
using Silhouette.Api.StructureFromMotion.Helpers;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;

namespace Silhouette.Api.StructureFromMotion
{
    public class SurfaceModelImageSetService : ISurfaceModelImageSetService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SurfaceModelImageSetService));

        private readonly IMapper mapper;
        private readonly IConfigurationRepository configurationRepository;
        private readonly ISurfaceModelVersionRepository surfaceModelVersionRepository;
        private readonly IFiducialTypeRepository fiducialTypeRepository;
        private readonly ISurfaceModelImageSetRepository surfaceModelImageSetRepository;
        private readonly ISurfaceModelImageRepository surfaceModelImageRepository;
        private readonly IImageCaptureRepository imageCaptureRepository;
        private readonly IStaffUserRepository staffUserRepository;
        private readonly ISdrService sdrService;
        private readonly ISfmIoHelper sfmIoHelper;
        private readonly IBackgroundJobRunner jobRunner;
        private readonly IClientNotification clientNotification;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        private readonly ILicenseService licenseService;
        private readonly IAuthenticationCertificateRepository certificateRepository;

        /// <summary>
        /// Every dependency is null-checked, so a missing registration fails when the service is
        /// built.
        /// </summary>
        public SurfaceModelImageSetService(
            IMapper mapper,
            IConfigurationRepository configurationRepository,
            ISurfaceModelVersionRepository surfaceModelVersionRepository,
            IFiducialTypeRepository fiducialTypeRepository,
            ISurfaceModelImageSetRepository surfaceModelImageSetRepository,
            ISurfaceModelImageRepository surfaceModelImageRepository,
            IImageCaptureRepository imageCaptureRepository,
            IStaffUserRepository staffUserRepository,
            ISdrService sdrService,
            ISfmIoHelper sfmIoHelper,
            IBackgroundJobRunner jobRunner,
            IClientNotification clientNotification,
            IClaimsPrincipalProvider claimsPrincipalProvider,
            ILicenseService licenseService,
            IAuthenticationCertificateRepository certificateRepository
            )
        {
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            this.configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            this.surfaceModelVersionRepository = surfaceModelVersionRepository ?? throw new ArgumentNullException(nameof(surfaceModelVersionRepository));
            this.fiducialTypeRepository = fiducialTypeRepository ?? throw new ArgumentNullException(nameof(fiducialTypeRepository));
            this.surfaceModelImageSetRepository = surfaceModelImageSetRepository ?? throw new ArgumentNullException(nameof(surfaceModelImageSetRepository));
            this.surfaceModelImageRepository = surfaceModelImageRepository ?? throw new ArgumentNullException(nameof(surfaceModelImageRepository));
            this.imageCaptureRepository = imageCaptureRepository ?? throw new ArgumentNullException(nameof(imageCaptureRepository));
            this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
            this.sdrService = sdrService ?? throw new ArgumentNullException(nameof(sdrService));
            this.sfmIoHelper = sfmIoHelper ?? throw new ArgumentNullException(nameof(sfmIoHelper));
            this.jobRunner = jobRunner ?? throw new ArgumentNullException(nameof(jobRunner));
            this.clientNotification = clientNotification ?? throw new ArgumentNullException(nameof(clientNotification));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
            this.licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
            this.certificateRepository = certificateRepository ?? throw new ArgumentNullException(nameof(certificateRepository));
        }

        /// <summary>
        /// Returns NotFound for an unknown id and NotValid for a soft-deleted set, so deleted sets
        /// are never shown.
        /// </summary>
        public IOperationResult<SurfaceModelImageSetDto> GetImageSet(Guid id, bool includeImages = false)
        {
            var imageSet = surfaceModelImageSetRepository.Get(id);
            if (imageSet == null)
            {
                return OperationResult<SurfaceModelImageSetDto>.Error(OperationStatus.NotFound);
            }

            if (imageSet.IsDeleted)
            {
                return OperationResult<SurfaceModelImageSetDto>.Error(OperationStatus.NotValid, new OperationError("id", "The image set is deleted"));
            }

            var imageSetDto = mapper.Map<SurfaceModelImageSetDto>(imageSet);
            // The stored process result code is translated only when it is present; a set without
            // one reports null.
            imageSetDto.SurfaceModellingResult = imageSet.ProcessResultCode.HasValue ? TaskResultMapper.ToSurfaceModellingResult(imageSet.ProcessResultCode.Value) : null;

            if (includeImages)
            {
                // Images are loaded only when asked for, which costs one extra repository query.
                var images = surfaceModelImageRepository.GetBySet(id);
                var imageDtos = mapper.Map<List<SurfaceModelImageDto>>(images);
                imageSetDto.Images = imageDtos;
            }

            return OperationResult<SurfaceModelImageSetDto>.Ok(imageSetDto);
        }

        /// <summary>
        /// A new set starts in the repository's first state, under the current surface model
        /// version and the system default fiducial type.
        /// </summary>
        public IOperationResult<SurfaceModelImageSetDto> CreateImageSet()
        {
            var surfaceModelVersion = surfaceModelVersionRepository.GetLatest();
            if (surfaceModelVersion == null)
            {
                return OperationResult<SurfaceModelImageSetDto>.Error(OperationStatus.NotFound, new OperationError("surfaceModelVersion", "No current surface model version has been found"));
            }

            // If several fiducial types are enabled, undeleted system defaults, the first one in
            // GetAll order is used.
            var fiducialType = fiducialTypeRepository.GetAll().FirstOrDefault(f => f.IsSystemDefault && f.Enabled && !f.IsDeleted);
            if (fiducialType == null)
            {
                return OperationResult<SurfaceModelImageSetDto>.Error(OperationStatus.NotFound, new OperationError("fiducialType", "No default fiducial type has been found"));
            }

            // The repository creates and returns the new row, and the returned DTO is mapped from
            // it.
            var imageSet = surfaceModelImageSetRepository.Create(fiducialType.Id, surfaceModelVersion.Id);

            Log.Debug($"Image set {imageSet.Id} created");
            return OperationResult<SurfaceModelImageSetDto>.Ok(mapper.Map<SurfaceModelImageSetDto>(imageSet));
        }

        public IOperationResult CancelImageSet(Guid id)
        {
            var imageSet = surfaceModelImageSetRepository.Get(id);
            if (imageSet == null)
            {
                return OperationResult<SurfaceModelImageSetDto>.Error(OperationStatus.NotFound);
            }

            if (imageSet.IsDeleted)
            {
                return OperationResult<SurfaceModelImageSetDto>.Error(OperationStatus.NotValid, new OperationError("id", "The image set is deleted"));
            }

            // The images and the main capture are read before the transaction opens, so the
            // transaction holds only the writes.
            var images = surfaceModelImageRepository.GetBySet(id);
            var imageCapture = imageSet.MainImageId.HasValue ? imageCaptureRepository.Get(imageSet.MainImageId.Value, false) : null;

            // The set state, the capture deletion and the image states are written inside one
            // transaction and committed together at the end.
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                imageSet.State = SurfaceModelImageSetStatus.Cancelled;
                imageSet.Save(logChanges: true);

                if (imageCapture != null)
                {
                    imageCapture.Delete(hardDelete: false); // Delete the entire capture. If some images were successfully uploaded - system-cleanup process will clear them out later
                }

                foreach (var surfaceModelImage in images)
                {
                    // Only Pending images are marked Cancelled; images in any other state keep
                    // their state.
                    if (surfaceModelImage.State == SurfaceModelImageStatus.Pending)
                    {
                        surfaceModelImage.State = SurfaceModelImageStatus.Cancelled;
                        surfaceModelImage.Save(logChanges: true);
                    }
                }

                transaction.Commit();
            }

            // The notification needs the patient id from the capture, so it is skipped when the
            // set has no main image. It is sent only after the commit.
            if (imageCapture != null)
            {
                clientNotification.ImageFeatureMatchingCancelled(imageCapture.PatientId, imageSet.Id);
            }

            // Auxiliary files are removed after the database changes, whether or not a capture
            // exists.
            sfmIoHelper.DeleteAuxiliaryFiles(imageSet.Id);

            Log.Debug($"Image set {imageSet.Id} cancelled");
            return OperationResult.Ok();
        }

        public async Task<IOperationResult<SurfaceModelImageDto>> CreateImage(Guid patientId, Guid fiducialTypeId, Guid imageSetId, int imageIndex, byte[] jpgData)
        {
            // Repeats the controller's guard so that direct callers of the service are held to the
            // same rules.
            if (patientId == default(Guid) || imageSetId == default(Guid) || jpgData == null)
            {
                return OperationResult<SurfaceModelImageDto>.Error(OperationStatus.NotValid);
            }

            var imageSet = surfaceModelImageSetRepository.Get(imageSetId);
            if (imageSet == null)
            {
                return OperationResult<SurfaceModelImageDto>.Error(OperationStatus.NotFound, new OperationError("imageSetId", "The image set has not been found"));
            }

            if (imageSet.IsDeleted)
            {
                return OperationResult<SurfaceModelImageDto>.Error(OperationStatus.NotValid, new OperationError("id", "The image set is deleted"));
            }

            var surfaceModelVersion = surfaceModelVersionRepository.GetLatest();
            if (surfaceModelVersion == null || surfaceModelVersion.Id != imageSet.SurfaceModelVersionId)
            {
                // If the image is uploaded after a surface model version upgrade,
                // the State of the ImageCapture will be set to UpdateSuccessful and patient
                // will show updated after upload. This is not the right sate at this point as
                // upgrade will be done after registrations. So we will set the
                // current surface model version in this case.
                surfaceModelVersion = surfaceModelVersionRepository.Get(imageSet.SurfaceModelVersionId);
            }

            // Logged before the duplicate check, so rejected uploads still appear in the debug
            // log.
            Log.Debug($"CreateImage: Patient {patientId} - Image index: {imageIndex}");

            // Only one image may exist for each index in a set.
            if (surfaceModelImageRepository.GetBySetAndIndex(imageSetId, imageIndex) != null)
            {
                return OperationResult<SurfaceModelImageDto>.Error(OperationStatus.NotValid, new OperationError("imageIndex", "An equivalent image already exists"));
            }

            // The photo is stored with the set's files (resized to fit) before its row is made,
            // so a row never points at a missing file.
            var saveResult = await sdrService.SaveSfmImageFile(imageSetId, imageIndex, jpgData);
            // When the file save fails, its status and errors are returned unchanged and no image
            // row is created.
            if (!saveResult.Success)
            {
                Log.Error($"Failed to upload image (imageSetId: {imageSetId}, imageIndex: {imageIndex})");
                return OperationResult<SurfaceModelImageDto>.Error(saveResult.Status, saveResult.Errors.ToArray());
            }

            // Creating the image row and updating the set state share one transaction, so an image
            // is never recorded without the matching state change.
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                var image = surfaceModelImageRepository.Create(imageSetId, imageIndex);

                // A set that was already Confirmed moves to Processing; a set in any other state
                // becomes Pending. For example, if a client confirms while its last image is still
                // uploading, the set goes from Pending to Confirmed, then to Processing when that
                // image arrives.
                imageSet.State = imageSet.State == SurfaceModelImageSetStatus.Confirmed ? SurfaceModelImageSetStatus.Processing : SurfaceModelImageSetStatus.Pending;
                imageSet.Save(logChanges: true);
                transaction.Commit();

                // surfaceModelVersion can be null if the set's version row is not found, hence the
                // null-conditional access.
                Log.DebugFormat("Stored image '{0}' as '{1}' for image set '{2}' (surface model version {3})", image.Id, image.ImageIndex, imageSet.Id, surfaceModelVersion?.Id);

                var dto = mapper.Map<SurfaceModelImageDto>(image);

                return OperationResult<SurfaceModelImageDto>.Ok(dto);
            }
        }

        public IOperationResult ConfirmImageSet(Guid id, bool hasUploadError)
        {
            var imageSet = surfaceModelImageSetRepository.Get(id);
            if (imageSet == null)
            {
                return OperationResult.Error(OperationStatus.NotFound);
            }

            if (imageSet.IsDeleted)
            {
                return OperationResult.Error(OperationStatus.NotValid, new OperationError("id", "The image set is deleted"));
            }

            // AcceptedByUser is set for every state, even one that the branches below leave
            // unchanged.
            imageSet.AcceptedByUser = true;
            // Pending becomes Confirmed, or Error if an upload failed. Done stays Done, or becomes
            // Error. Any other state, such as Processing or Cancelled, is kept but still saved.
            if (imageSet.State == SurfaceModelImageSetStatus.Pending)
            {
                imageSet.State = hasUploadError ? SurfaceModelImageSetStatus.Error : SurfaceModelImageSetStatus.Confirmed;
            }
            else if (imageSet.State == SurfaceModelImageSetStatus.Done)
            {
                imageSet.State = hasUploadError ? SurfaceModelImageSetStatus.Error : SurfaceModelImageSetStatus.Done;
            }

            imageSet.Save(logChanges: true);

            // Clients are told about completion only when the set has a main image, since the
            // patient id comes from that capture.
            if (imageSet.MainImageId.HasValue)
            {
                var imageCapture = imageCaptureRepository.Get(imageSet.MainImageId.Value, false);
                clientNotification.ImageSetCaptureCompleted(imageCapture.PatientId, id);
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Returns null when the selection equals the current system default, and otherwise returns
        /// the selection. With default A, selecting A gives null and selecting B gives B. If no
        /// usable system default exists, the selection is always returned.
        /// </summary>
        private Guid? GetUserNewDefaultFiducialType(Guid selectedFiducialTypeId)
        {
            var fiducialTypes = fiducialTypeRepository.GetAll();
            var oldDefaultFiducialType = fiducialTypes.FirstOrDefault(f => f.IsSystemDefault && f.Enabled && !f.IsDeleted);

            if (oldDefaultFiducialType != null && oldDefaultFiducialType.Id == selectedFiducialTypeId)
            {
                // No need to keep the new default, system default will be selected
                return null;
            }

            // Note: selectedFiducialTypeId might have been changed from the disabled fiducial type to another one.
            // In this case, the saved default fiducial type wouldn't be accurate but it should be ok
            return selectedFiducialTypeId;
        }

        private string GetClientId()
        {
            // Reads the client code from the currently loaded license.
            return licenseService.CurrentLicense.ClientCode;
        }
    }
}
