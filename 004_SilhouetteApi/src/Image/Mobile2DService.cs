/*
 * Handles the records that track a mobile 2D image and its fiducial type through create, read,
 * confirm and cancel, with results wrapped in OperationResult and mapped to DTOs. Confirmation in
 * ConfirmImageData and inside SaveMobile2DImage follows the same sequence. It locks the record in
 * a ReadCommitted transaction, checks the status, sets AcceptedByUser and commits, and only then
 * notifies clients through the linked image capture. SaveMobile2DImage runs that sequence on the
 * thread pool while the SDR service stores the image bytes. Once both finish, it may store the
 * chosen fiducial type as the current staff user's preference.
 */
using AutoMapper;

using Silhouette.Api.Image.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;

using Drawing = System.Drawing;

using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Drawing;

namespace Silhouette.Api.Image
{
    public class Mobile2DService: IMobile2DService
    {
        private readonly IMapper mapper;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        private readonly IBackgroundJobRunner jobRunner;
        private readonly IMobile2DImageDataRepository mobile2DImageDataRepository;
        private readonly IFiducialTypeRepository fiducialTypeRepository;
        private readonly IImageCaptureRepository imageCaptureRepository;
        private readonly IClientNotification clientNotification;
        private readonly ISdrService sdrService;
        private readonly IStaffUserRepository staffUserRepository;

        /// <summary>
        /// Every dependency is required, and a null one throws ArgumentNullException at
        /// construction.
        /// </summary>
        public Mobile2DService(
            IMobile2DImageDataRepository mobile2DImageDataRepository,
            IFiducialTypeRepository fiducialTypeRepository,
            IClientNotification clientNotification,
            IImageCaptureRepository imageCaptureRepository,
            ISdrService sdrService,
            IStaffUserRepository staffUserRepository,
            IMapper mapper,
            IClaimsPrincipalProvider claimsPrincipalProvider,
            IBackgroundJobRunner jobRunner)
        {
            this.mobile2DImageDataRepository = mobile2DImageDataRepository ?? throw new ArgumentNullException(nameof(mobile2DImageDataRepository));
            this.fiducialTypeRepository = fiducialTypeRepository ?? throw new ArgumentNullException(nameof(fiducialTypeRepository));
            this.imageCaptureRepository = imageCaptureRepository ?? throw new ArgumentNullException(nameof(imageCaptureRepository));
            this.clientNotification = clientNotification ?? throw new ArgumentNullException(nameof(clientNotification));
            this.sdrService = sdrService ?? throw new ArgumentNullException(nameof(sdrService));
            this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));

            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
            this.jobRunner = jobRunner ?? throw new ArgumentNullException(nameof(jobRunner));
        }

        /// <summary>
        /// The new record measures with the system's default fiducial type until the capture says
        /// otherwise.
        /// </summary>
        public IOperationResult<Mobile2DImageDataDto> CreateImageData()
        {
            // Takes the first type flagged IsSystemDefault, with no Enabled or IsDeleted filter,
            // so if several are flagged the order from GetAll decides which one is used.
            var fiducialType = fiducialTypeRepository.GetAll().FirstOrDefault(type => type.IsSystemDefault);
            if (fiducialType == null)
            {
                // The error is keyed on "fiducialTypeId" even though this overload takes no
                // arguments.
                return OperationResult<Mobile2DImageDataDto>.Error(OperationStatus.UnprocessableInput, new[]
                {
                    new OperationError("fiducialTypeId", "There is no default Fiducial Type.")
                });
            }

            // Only the fiducial type is supplied, so every other field of the new record is left
            // to the repository's Create.
            var result = mobile2DImageDataRepository.Create(fiducialType.Id);
            return OperationResult<Mobile2DImageDataDto>.Ok(mapper.Map<Mobile2DImageDataDto>(result));
        }

        /// <summary>
        /// Both referenced records must exist before anything is written. The record's own id comes
        /// from the caller and is not checked here.
        /// </summary>
        public IOperationResult<Mobile2DImageDataDto> CreateImageData(Guid id, Guid imageCaptureId, Guid fiducialTypeId, Mobile2DImageStatus status, bool isAccepted, double? imageScale)
        {
            var imageCapture = imageCaptureRepository.Get(imageCaptureId, true);
            if (imageCapture == null)
            {
                // A missing referenced record is reported as UnprocessableInput, while
                // GetImageData reports a missing target record as NotFound.
                return OperationResult<Mobile2DImageDataDto>.Error(OperationStatus.UnprocessableInput, new[]
                {
                    new OperationError(nameof(imageCaptureId), $"Could not find Image Capture with id: '{imageCaptureId}'.")
                });
            }

            var fiducialType = fiducialTypeRepository.Get(fiducialTypeId);
            if (fiducialType == null)
            {
                return OperationResult<Mobile2DImageDataDto>.Error(OperationStatus.UnprocessableInput, new[]
                {
                    new OperationError(nameof(fiducialTypeId), $"Could not find Fiducial Type with id: '{fiducialTypeId}'.")
                });
            }

            // Arguments go in the repository's order, with fiducialTypeId before imageCaptureId,
            // which differs from this method's parameter order.
            var result = mobile2DImageDataRepository.Create(id, fiducialTypeId, imageCaptureId, isAccepted, status, imageScale);
            return OperationResult<Mobile2DImageDataDto>.Ok(mapper.Map<Mobile2DImageDataDto>(result));
        }

        public IOperationResult<Mobile2DImageDataDto> GetImageData(Guid id)
        {
            var imageData = mobile2DImageDataRepository.Get(id);
            if (imageData == null)
            {
                return OperationResult<Mobile2DImageDataDto>.Error(OperationStatus.NotFound, new[]
                    {
                        new OperationError(nameof(id), "Image data record not found.")
                    }
                );
            }

            return OperationResult<Mobile2DImageDataDto>.Ok(this.mapper.Map<Mobile2DImageDataDto>(imageData));
        }

        public async Task<IOperationResult<ImageDto>> SaveMobile2DImage(Guid patientId, Guid imageDataId, Guid fiducialTypeId, byte[] imageContent)
        {
            // Acceptance runs on the thread pool so it overlaps with the SDR save started below.
            // Its OperationResult is only read after both tasks complete.
            var imageDataTask = Task.Run(() =>
            {
                Mobile2DImageData imageData;

                // The exclusive lock holds the row until the scope ends, so concurrent confirm or
                // cancel calls on the same record wait for each other. The early returns leave the
                // scope without calling Commit.
                using (var dbScope = new DatabaseTransaction(IsolationLevel.ReadCommitted))
                {
                    imageData = this.mobile2DImageDataRepository.GetWithExclusiveLock(imageDataId);
                    if (imageData == null)
                    {
                        return OperationResult<Mobile2DImageDataDto>.Error(OperationStatus.NotFound, new[]
                            {
                                new OperationError(nameof (imageDataId), "Image data record not found.")
                            }
                        );
                    }

                    // Whether a record may be accepted is decided solely by its current Status.
                    if (!imageData.Status.CanBeAccepted())
                    {
                        return OperationResult<Mobile2DImageDataDto>.Error(OperationStatus.UnprocessableInput,
                            $"Status '{imageData.Status}' cannot be confirmed.");
                    }

                    imageData.AcceptedByUser = true;
                    imageData.Save(true);

                    dbScope.Commit();
                }

                // The notification is sent after the commit, so clients hear of the acceptance
                // only once it is stored. It is skipped when the record has no capture id or the
                // capture is not found.
                if (imageData.ImageCaptureId != null)
                {
                    var imageCapture = imageCaptureRepository.Get(imageData.ImageCaptureId.Value);

                    if (imageCapture != null)
                    {
                        clientNotification.ImageMobile2DImageAccepted(imageCapture.PatientId, imageCapture.Id, imageData.Id);
                    }
                }

                return OperationResult<Mobile2DImageDataDto>.Ok(mapper.Map<Mobile2DImageDataDto>(imageData));
            });

            // The image is stored with no image id whether or not acceptance succeeds, because
            // both tasks are started before either result is checked.
            var imageTask = sdrService.SaveImageSdr(patientId, null, imageContent);

            // If either task throws, the await rethrows and the preference step and return below
            // do not run.
            await Task.WhenAll(imageDataTask, imageTask).ConfigureAwait(false);

            // Only the acceptance result gates the preference update; the SDR result is not
            // inspected here.
            if (imageDataTask.Result.Success)
            {
                // If the selected id is the enabled, non-deleted system default, this returns null
                // and the preference is left alone. Any other id comes back unchanged.
                var newDefaultFiducialTypeId = GetUserNewDefaultFiducialType(fiducialTypeId);

                if (newDefaultFiducialTypeId.HasValue)
                {
                    // Try to set the user's default (preferred) fiducial type.
                    var staffUser = staffUserRepository.GetLocalUser(claimsPrincipalProvider.CurrentClaimsPrincipal.Identity.Name);
                    // Writing is skipped when the user is unknown or already prefers this type,
                    // which avoids a needless settings save.
                    if (staffUser != null && newDefaultFiducialTypeId != staffUser.PreferredFiducialTypeId)
                    {
                        // The preference lives in the user's settings, so the settings are saved.
                        staffUser.PreferredFiducialTypeId = newDefaultFiducialTypeId;
                        staffUser.Settings.Save(true);
                    }
                }
            }

            // The caller receives only the SDR save outcome. A failed acceptance changes nothing
            // here except that the preference step is skipped.
            return imageTask.Result;
        }

        /// <summary>
        /// Returns the id to store as the user's preference, or null when the selection adds
        /// nothing over the system default.
        /// </summary>
        private Guid? GetUserNewDefaultFiducialType(Guid selectedFiducialTypeId)
        {
            var allFiducialTypes = this.fiducialTypeRepository.GetAll();
            // Unlike CreateImageData, the default counts here only if it is also enabled and not
            // deleted.
            var currentDefaultFiducialType = allFiducialTypes.FirstOrDefault(f => f.IsSystemDefault && f.Enabled && !f.IsDeleted);

            if (currentDefaultFiducialType != null && currentDefaultFiducialType.Id == selectedFiducialTypeId)
            {
                // Ignore selections that are already the system default, so that the preference works as expected if this is changed.
                return null;
            }

            // The id is returned without checking that it appears in allFiducialTypes.
            return selectedFiducialTypeId;
        }

        /// <summary>
        /// Runs the same lock, check, accept and commit sequence as SaveMobile2DImage,
        /// synchronously and without storing an image.
        /// </summary>
        public IOperationResult<Mobile2DImageDataDto> ConfirmImageData(Guid id)
        {
            Mobile2DImageData imageData;
            using (var dbScope = new DatabaseTransaction(IsolationLevel.ReadCommitted))            
            {
                imageData = this.mobile2DImageDataRepository.GetWithExclusiveLock(id);
                if (imageData == null)
                {
                    return OperationResult<Mobile2DImageDataDto>.Error(OperationStatus.NotFound, new[]
                        {
                            new OperationError(nameof (id), "Image data record not found.")
                        }
                    );
                }

                if (!imageData.Status.CanBeAccepted())
                {
                    return OperationResult<Mobile2DImageDataDto>.Error(OperationStatus.UnprocessableInput,
                        $"Status '{imageData.Status}' cannot be confirmed.");
                }

                imageData.AcceptedByUser = true;
                imageData.Save(true);

                dbScope.Commit();
            }


            // Notification happens outside the transaction, after the lock has been released.
            if (imageData.ImageCaptureId != null)
            {
                var imageCapture = imageCaptureRepository.Get(imageData.ImageCaptureId.Value);

                if (imageCapture != null)
                {
                    clientNotification.ImageMobile2DImageAccepted(imageCapture.PatientId, imageCapture.Id, imageData.Id);
                }
            }

            return OperationResult<Mobile2DImageDataDto>.Ok(mapper.Map<Mobile2DImageDataDto>(imageData));
        }

        /// <summary>
        /// Marks a record Cancelled and deletes its linked image capture in one transaction, so
        /// both changes commit together or neither does.
        /// </summary>
        public IOperationResult<Mobile2DImageDataDto> CancelImageData(Guid id)
        {
            Mobile2DImageData imageData;
            using (var dbScope = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                imageData = this.mobile2DImageDataRepository.GetWithExclusiveLock(id);
                if (imageData == null)
                {
                    return OperationResult<Mobile2DImageDataDto>.Error(OperationStatus.NotFound, new[]
                        {
                            new OperationError(nameof(id), "Image data record not found.")
                        }
                    );
                }

                // Unlike confirmation, the Status is not checked, so any record not yet accepted
                // can be cancelled, including one already cancelled.
                if (imageData.AcceptedByUser)
                {
                    return OperationResult<Mobile2DImageDataDto>.Error(OperationStatus.UnprocessableInput, "Accepted images cannot be cancelled.");
                }

                // The capture is loaded inside the transaction so that its deletion below belongs
                // to the same commit.
                var originalImage = imageData.ImageCaptureId.HasValue ? imageCaptureRepository.Get(imageData.ImageCaptureId.Value) : null;

                imageData.AcceptedByUser = false;
                imageData.Status = Mobile2DImageStatus.Cancelled;
                imageData.Save(true);

                if (originalImage != null)
                {
                    // A record whose capture id points to a missing capture is still cancelled,
                    // and there is simply nothing to delete.
                    originalImage.Delete();
                }

                dbScope.Commit();
            }

            return OperationResult<Mobile2DImageDataDto>.Ok(mapper.Map<Mobile2DImageDataDto>(imageData));
        }
    }
}
