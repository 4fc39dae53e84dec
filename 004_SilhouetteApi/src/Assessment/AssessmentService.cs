/*
 * Handles assessment reads and writes for patients and wounds: paged timeline queries, saving an
 * assessment with its attribute values, images, attached files and user lists, and deleting,
 * moving, re-dating and signing assessments, plus persistent-note lookups. A save runs through
 * validation in SaveAssessment, then a repeatable-read transaction and an audit scope, then
 * SaveAssessmentImpl. SaveAssessmentImpl writes the series row and calls SaveWoundAttributes,
 * which returns a map from attribute type to saved attribute row. Images, files and user-list
 * entries are linked to attribute rows through that map, so it must be built first. Repository
 * writes made inside an audit scope receive the action id from AuditContext.Current.
 * Persistent-note lookups read values from earlier assessments and translate select-list texts
 * onto the target definition's lookups.
 */
using Microsoft.Owin;
using NodaTime;
using Silhouette.Api.Assessment.Dtos;
using Silhouette.Api.AttributeFile;
using Silhouette.Api.Authorization;
using Silhouette.Api.Image;
using Silhouette.Api.Image.Dtos;
using Silhouette.Api.Infrastructure;
using Silhouette.Api.Note;
using Silhouette.Api.Signing;
using Silhouette.Api.Wound;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;

namespace Silhouette.Api.Assessment
{
    using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;

    public class AssessmentService : IAssessmentService
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(AssessmentService));

        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IDateTimeZoneProvider timeZoneProvider;
        private readonly IPatientRepository patientRepository;
        private readonly IWoundRepository woundRepository;
        private readonly IWoundStateService woundStateService;
        private readonly IOrderRepository orderRepository;
        private readonly IEncounterRepository encounterRepository;
        private readonly IAuthorizationService authorizationService;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        private readonly IAuditService auditService;
        private readonly IImageService imageService;
        private readonly IAttributeRepository attributeRepository;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IAssessmentMapper assessmentMapper;
        /// <summary>
        /// The constructor does not null-check this notifier; after a save, change notifications
        /// are sent only when it is set.
        /// </summary>
        private readonly IAssessmentImageChangeClientNotifier assessmentImageChangeClientNotifier;
        private readonly INotesValidator notesValidator;
        private readonly IAttributeFileService attributeFileService;
        private readonly IUserSignatureService userSignatureService;

        /// <summary>
        /// Returned by SaveWoundAttributes. It records whether any attribute or wound-state value
        /// changed, and carries the map that later steps use to link images, files and user-list
        /// entries to attribute rows.
        /// </summary>
        private sealed class SaveWoundAttributeResult
        {
            public AttributeTypeToAttributeRowMap AttributeMap { get; }
            public bool Modified { get; }

            public SaveWoundAttributeResult(bool modified, AttributeTypeToAttributeRowMap attributeMap)
            {
                Modified = modified;
                AttributeMap = attributeMap ?? throw new ArgumentNullException(nameof(attributeMap));
            }
        }

        public AssessmentService(IImageService imageService,
            IAssessmentTypeDataLoader assessmentTypeDataLoader,
            IAssessmentImageChangeClientNotifier assessmentImageChangeClientNotifier,
            IDateTimeZoneProvider timeZoneProvider,
            IPatientRepository patientRepository,
            IWoundRepository woundRepository,
            IWoundStateService woundStateService,
            IAttributeRepository attributeRepository,
            IAssessmentRepository assessmentRepository,
            IAssessmentMapper assessmentMapper,
            INotesValidator notesValidator,
            IOrderRepository orderRepository,
            IEncounterRepository encounterRepository,
            IAuthorizationService authorizationService,
            IClaimsPrincipalProvider claimsPrincipalProvider,
            IAuditService auditService,
            IAttributeFileService attributeFileService,
            IUserSignatureService userSignatureService)
        {
            this.imageService = imageService;
            this.assessmentTypeDataLoader = assessmentTypeDataLoader;
            this.assessmentImageChangeClientNotifier = assessmentImageChangeClientNotifier;
            this.timeZoneProvider = timeZoneProvider ?? throw new ArgumentNullException(nameof(timeZoneProvider));
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.woundRepository = woundRepository ?? throw new ArgumentNullException(nameof(woundRepository));
            this.woundStateService = woundStateService ?? throw new ArgumentNullException(nameof(woundStateService));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.assessmentMapper = assessmentMapper ?? throw new ArgumentNullException(nameof(assessmentMapper));
            this.attributeRepository = attributeRepository ?? throw new ArgumentNullException(nameof(attributeRepository));
            this.notesValidator = notesValidator ?? throw new ArgumentNullException(nameof(notesValidator));
            this.orderRepository = orderRepository ?? throw new ArgumentNullException(nameof(orderRepository));
            this.encounterRepository = encounterRepository ?? throw new ArgumentNullException(nameof(encounterRepository));
            this.authorizationService = authorizationService ?? throw new ArgumentNullException(nameof(authorizationService));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
            this.auditService = auditService ?? throw new ArgumentNullException(nameof(auditService));
            this.attributeFileService = attributeFileService ?? throw new ArgumentNullException(nameof(attributeFileService));
            this.userSignatureService = userSignatureService ?? throw new ArgumentNullException(nameof(userSignatureService));
        }

        /// <summary>
        /// Returns NotFound for an unknown or deleted patient, because the patient lookup excludes
        /// deleted rows. The repository applies the cursor and the filter. The mapped DTOs come
        /// back in repository order.
        /// </summary>
        public IOperationResult<CursorPagedDatasetResponse<AssessmentDto>> GetByPatient(Guid patientId, CursorPagedRequest<AssessmentCursor> cursorPagedRequest, bool includeWoundAssessments = true, TimelineFilter timelineFilter = null)
        {
            var patient = patientRepository.Get(patientId, includeDeleted: false);

            if (patient == null)
            {
                return OperationResult<CursorPagedDatasetResponse<AssessmentDto>>.Error(OperationStatus.NotFound);
            }

            var cursorPagedDataset = assessmentRepository.GetByPatient(patientId, cursorPagedRequest, includeWoundAssessments, timelineFilter);
            var assessments = assessmentMapper.ToDtos(cursorPagedDataset.Dataset).ToList();

            string encodedCursor = null;
            // The next-page cursor is built from the last DTO on this page, so the following
            // request resumes after that id and date. A null cursor tells the caller there are no
            // more pages, and an empty page never gets a cursor.
            if (cursorPagedDataset.HasMoreRecords.Value && assessments.Any())
            {
                var lastAssessment = assessments.Last();
                encodedCursor = AssessmentCursor.Encode(new AssessmentCursor(lastAssessment.Id.Value, lastAssessment.Date.ToDateTimeOffset()));
            }

            var paginatedResponse = new CursorPagedDatasetResponse<AssessmentDto>(assessments, encodedCursor);

            return OperationResult<CursorPagedDatasetResponse<AssessmentDto>>.Ok(paginatedResponse);
        }

        /// <summary>
        /// Returns all wound assessments of the patient without paging. Rows are read through
        /// Series.SelectWoundAssessments rather than the repository. They are optionally cut at
        /// fromDateTime and sorted newest first by instant.
        /// </summary>
        public IOperationResult<AssessmentDto[]> GetWoundAssessmentsByPatient(Guid patientId, Instant? fromDateTime)
        {
            var patient = patientRepository.Get(patientId, includeDeleted: false);

            if (patient == null)
            {
                return OperationResult<AssessmentDto[]>.Error(OperationStatus.NotFound);
            }

            var rowdata = Series.SelectWoundAssessments(patientId);
            var assessments = assessmentMapper.ToDtos(rowdata)
                .Where(a => 
                {
                    // The comparison uses instants, so offsets do not matter and the bound is
                    // inclusive. For example, with from = 10:00Z, an assessment dated 12:00+02:00
                    // is the same instant and is kept.
                    if (fromDateTime is { } from)
                    {
                        var fromDateTimeUtc = a.Date.ToInstant();
                        return fromDateTimeUtc >= from;
                    }

                    return true;
                })
                .OrderByDescending(assessmentDto => assessmentDto.Date, OffsetDateTime.Comparer.Instant)
                .ToArray();

            return OperationResult<AssessmentDto[]>.Ok(assessments);
        }

        /// <summary>
        /// The assessments linked to the order; an unknown order gives NotFound.
        /// </summary>
        public IOperationResult<AssessmentDto[]> GetByOrder(Guid orderId)
        {
            var order = orderRepository.Get(orderId);
            if (order == null)
            {
                return OperationResult<AssessmentDto[]>.Error(OperationStatus.NotFound);
            }

            // The order was confirmed above, so an order with no linked assessments gives Ok with
            // an empty array rather than NotFound.
            var assessments = assessmentRepository.GetByOrder(orderId);

            return OperationResult<AssessmentDto[]>.Ok(assessments.Select(assessmentMapper.ToDto).ToArray());
        }

        /// <summary>
        /// Merges the wound's own assessments with the patient-level assessments of the wound's
        /// patient. Patient-level assessments are fetched with includeWoundAssessments false, so
        /// assessments of other wounds are not included. Both queries use the same cursor, limit
        /// and filter. The merged list is sorted newest first and cut to the limit.
        /// </summary>
        public IOperationResult<CursorPagedDatasetResponse<AssessmentDto>> GetByWound(Guid woundId, CursorPagedRequest<AssessmentCursor> cursorPagedRequest, TimelineFilter timelineFilter = null)
        {
            var wound = woundRepository.Get(woundId, includeDeleted: false);

            if (wound == null)
            {
                return OperationResult<CursorPagedDatasetResponse<AssessmentDto>>.Error(OperationStatus.NotFound);
            }

            var woundAssessmentResults = assessmentRepository.GetByWound(woundId, cursorPagedRequest, timelineFilter);
            var assessments = assessmentMapper.ToDtos(woundAssessmentResults.Dataset);

            var patientAssessmentResults = assessmentRepository.GetByPatient(wound.Row.patientFk, cursorPagedRequest, includeWoundAssessments: false, timelineFilter);
            var patientAssessments = assessmentMapper.ToDtos(patientAssessmentResults.Dataset);

            // Sorting by instant interleaves the two sources correctly even when their dates carry
            // different offsets.
            var combinedDataset = assessments.Concat(patientAssessments).OrderByDescending(assessmentDto => assessmentDto.Date, OffsetDateTime.Comparer.Instant);

            var finalAssessments = combinedDataset.ToList();

            string encodedCursor = null;
            // The merged list can exceed the limit even when neither source reports more rows. For
            // example, with limit 10, 6 wound rows and 7 patient rows, 13 > 10, so the cursor is
            // taken from the 10th item and the list is cut to 10. The next call then applies that
            // one cursor to both queries.
            if (woundAssessmentResults.HasMoreRecords.Value || patientAssessmentResults.HasMoreRecords.Value || finalAssessments.Count > cursorPagedRequest.Limit.Value)
            {
                var lastAssessment = finalAssessments[cursorPagedRequest.Limit.Value -1];
                encodedCursor = AssessmentCursor.Encode(new AssessmentCursor(lastAssessment.Id.Value, lastAssessment.Date.ToDateTimeOffset()));
                finalAssessments = finalAssessments.Take(cursorPagedRequest.Limit.Value).ToList();
            }

            var paginatedResponse = new CursorPagedDatasetResponse<AssessmentDto>(finalAssessments, encodedCursor);

            return OperationResult<CursorPagedDatasetResponse<AssessmentDto>>.Ok(paginatedResponse);
        }
        /// <summary>
        /// Loads through Series.Load rather than the repository. It returns null instead of an
        /// OperationResult when nothing matches. Deleted rows are included only when the caller
        /// asks for them.
        /// </summary>
        public Silhouette.Api.Assessment.Dtos.AssessmentDto Get(Guid assessmentId, bool includeDeleted = false)
        {
            var assessment = Silhouette.DataAccess.Domain.Series.Load(assessmentId, includeDeleted);

            return assessment != null ? assessmentMapper.ToDto(assessment) : null;
        }

        /// <summary>
        /// Creates a new assessment or updates an existing one. The existing row is loaded with
        /// deleted rows included, so an edit to a deleted assessment becomes a Conflict rather than
        /// being saved as a new assessment. A DTO whose Id matches no row is treated as new and
        /// keeps that Id.
        /// </summary>
        public IOperationResult<Series> SaveAssessment(AssessmentDto assessment)
        {
            Series existingAssessment = null;

            if (assessment.Id is { } assessmentId)
            {
                existingAssessment = Series.Load(assessmentId, true);
            }

            if (existingAssessment != null && existingAssessment.IsDeleted)
            {
                Log.Warn($"Unable to update assessment '{existingAssessment.Id}' because it is deleted.");
                return OperationResult<Series>.Conflict(existingAssessment, new OperationError("assessment", "Unable to update the assessment because it has been deleted. Please refresh."));
            }

            Guid? anatomyId = null;

            // Validation runs before any transaction opens. A ValidationException that names a
            // field becomes a field-level OperationError carrying its Data; otherwise only the
            // message is returned.
            try
            {
                ValidateAssessment(assessment);
                anatomyId = GetAnatomyId(assessment);
                ValidateNotes(assessment, anatomyId);
            }
            catch (ValidationException vEx)
            {
                return string.IsNullOrEmpty(vEx.Field) ? OperationResult<Series>.Error(OperationStatus.ValidationError, vEx.Message)
                    : OperationResult<Series>.Error(OperationStatus.ValidationError, new List<OperationError> { new OperationError(vEx.Field, vEx.Message, vEx.Data) }.ToArray());
            }

            // On update, the DTO must refer to the same definition version the stored assessment
            // was created with. Answers cannot move between versions of a definition.
            if (existingAssessment != null)
            {
                var assessmentType = assessmentTypeDataLoader.Get(assessment.GetAssessmentTypeVersionId());

                if (existingAssessment.AssessmentTypeVersionId != assessmentType.AssessmentTypeVersion.Id)
                {
                    return OperationResult<Series>.Error(OperationStatus.ValidationError, "Assessment version does not match existing assessment data");
                }
            }

            using (var transaction = new DatabaseTransaction(IsolationLevel.RepeatableRead))
            {
                //We will lock the images associateds with the wounds that are being saved. This is due to the race condition in
                //the frontend when the user opens the assessment and we delete outlines and rulers before loading the assessment.
                LockImageCaptureRowsBeingAddedToTheAssessment(assessment);
                
                // This is decided from the stored row, not from the DTO Id. A client-supplied Id
                // with no stored row still counts as a create.
                var isNewAssessment = existingAssessment == null;

                var auditAction = isNewAssessment ? AuditAction.CreateAssessment : AuditAction.EditAssessment;

                // The Id is assigned before the audit scope opens, so the audit ObjectId and the
                // created row share the same id.
                if (assessment.Id == null)
                {
                    assessment.Id = Guid.NewGuid();
                }

                // Only creation records the assessment date as the audit action date; edits leave
                // it null.
                Instant? actionDate = null;

                if (isNewAssessment)
                {
                    actionDate = assessment.Date.ToInstant();
                }

                using (auditService.BeginAuditScope(
                    new AuditActionDetails
                    {
                        Action = auditAction,
                        ObjectId = assessment.Id.Value,
                        AuditActionUnit = AuditActionUnit.ForPatient(assessment.PatientId),
                        ActionDate = actionDate
                    }))
                {
                    // SaveAssessmentImpl commits the transaction itself on its success paths. Its
                    // early error returns leave this using block without a commit.
                    return SaveAssessmentImpl(assessment, existingAssessment, transaction, anatomyId);
                }
            }
        }

        /// <summary>
        /// Returns the anatomy of the DTO's wound, or null for a patient assessment. The wound is
        /// read with deleted rows included, so an assessment on a deleted wound still gets its
        /// anatomy. A wound that cannot be found is logged and yields null.
        /// </summary>
        private Guid? GetAnatomyId(AssessmentDto assessment)
        {
            if (assessment.WoundId == null)
                return null;

            var wound = woundRepository.Get(assessment.WoundId.Value, includeDeleted: true);

            if (wound == null)
            {
                Log.WarnFormat("Failed to find wound id {0}", assessment.WoundId);
                return null;
            }

            return wound.Row.anatomyFk;
        }

        /// <summary>
        /// Writes the assessment within the caller's transaction. A new series row is created, or,
        /// on an edit, the original images are captured and the signature is removed. Attributes,
        /// images, files and user lists are then saved. If the patient or wound is deleted,
        /// everything is soft deleted. Finally the row is saved if needed, the transaction is
        /// committed, and clients are notified.
        /// </summary>
        private IOperationResult<Series> SaveAssessmentImpl(AssessmentDto assessmentDto, Series dbAssessment, DatabaseTransaction transaction, Guid? anatomyId)
        {
            IReadOnlyList<ImageCapture> originalImageCaptures = Array.Empty<ImageCapture>();

            Guid patientId = assessmentDto.PatientId;
            var dbPatientStatus = patientRepository.GetObjectStatus(patientId);
            // Determines whether the assessment ends up soft deleted. Merged patients are resolved
            // to their target first, so the flag can be recomputed below.
            bool assessmentIsForDeletedPatient = dbPatientStatus.DomainObjectStatus == DomainObjectStatus.Deleted;
            var assessmentIsForDeletedWound = false;
            var isNewAssessment = dbAssessment == null;

            // Only new assessments are redirected to the patient a merged patient points to. The
            // deleted check is repeated for that target. Edits keep the patient already stored on
            // the row.
            if (isNewAssessment && dbPatientStatus.DomainObjectStatus == DomainObjectStatus.Merged)
            {
                patientId = dbPatientStatus.TargetObjectId!.Value;
                assessmentIsForDeletedPatient = patientRepository.GetObjectStatus(dbPatientStatus.TargetObjectId!.Value)
                                                    .DomainObjectStatus == DomainObjectStatus.Deleted;

                Log.Warn($"Patient '{assessmentDto.PatientId}' has been merged into patient '{dbPatientStatus.TargetObjectId!.Value}'. Adding the new assessment to patient '{dbPatientStatus.TargetObjectId.Value}'");
            }

            if (isNewAssessment)
            {
                // Converts the API date into a zoned date using the DTO's time zone id, which
                // ValidateAssessment has already checked against the provider.
                var timeZonedDate = DateHelper.FromApi(timeZoneProvider, assessmentDto.Date, assessmentDto.TimeZoneId);
                var assessmentTypeData = assessmentTypeDataLoader.Get(assessmentDto.GetAssessmentTypeVersionId());
                // The unit comes from the DTO when given, otherwise from the patient, including a
                // deleted patient. A null result means no patient row exists.
                var patientUnitId = assessmentDto.CreatedInUnitId ?? patientRepository.Get(patientId, includeDeleted: true)?.UnitId;

                if (patientUnitId == null) //The patient id does not exists.
                {

                    return OperationResult<Series>.Error(OperationStatus.ValidationError, "Invalid patient id");
                }

                // Without an Id, the type id from the DTO is passed. With an Id, the Id and the
                // version id from the loaded definition are passed instead.
                dbAssessment = assessmentDto.Id == null ? Series.CreateNew(
                        timeZonedDate, patientId, assessmentDto.WoundId, assessmentDto.AssessmentTypeId, patientUnitId.Value, anatomyId) :
                    Series.CreateNew(
                        assessmentDto.Id.Value, timeZonedDate, patientId, assessmentDto.WoundId, assessmentTypeData.AssessmentTypeVersion.Id,
                        patientUnitId.Value, anatomyId);

                // The new row is written here with change logging. The check before the final save
                // depends on this, so a live new assessment is not saved a second time.
                dbAssessment.Save(logChanges: true);
            }
            else
            {
                // The image captures as they stood before the edit. They are used to find images
                // the request dropped, to restore image attributes, and to build the change
                // notifications after commit.
                originalImageCaptures = ImageCapture.SelectBySeries(assessmentDto.Id.Value).Select(ImageCapture.Load).ToArray();

                // Any edit soft deletes the existing signature, so a saved change leaves the
                // assessment unsigned until it is signed again.
                DeleteAssessmentSignature(dbAssessment.Id);
                dbAssessment.LastSavedAnatomyId = anatomyId;
            }

            // The wound status is checked only when the patient is not already deleted, because
            // either one is enough to soft delete the assessment.
            if (!assessmentIsForDeletedPatient && dbAssessment.HasWound)
            {
                assessmentIsForDeletedWound = woundRepository.GetObjectStatus(dbAssessment.WoundFk) == DomainObjectStatus.Deleted;
            }

            bool modified;

            IReadOnlyList<ImageCapture> updatedImageCaptures;

            // Order matters here. Attributes are saved first because the image, file and user-list
            // steps look up their attribute rows in the returned map. Images the request no longer
            // lists are appended in Deleted state before the single image save call.
            try
            {
                var saveWoundAttributeResult = SaveWoundAttributes(assessmentDto, dbAssessment);
                modified = saveWoundAttributeResult.Modified;

                var imagesToSave = GetImagesToSave(assessmentDto, dbAssessment, saveWoundAttributeResult);

                var deletedImagesToDelete = GetRemovedImagesToDelete(originalImageCaptures, imagesToSave);

                imagesToSave.AddRange(deletedImagesToDelete);

                updatedImageCaptures = imageService.SaveImagesAndOutlinesAndRulers(imagesToSave);

                // Restores image attributes that were deleted while images still point at them;
                // see the method below.
                RevertPrematurelyDeletedImageWoundAttributes(originalImageCaptures, updatedImageCaptures);

                // The request entry for each saved capture is found by id. AddAssetToPortfolio is
                // recorded once, for the first capture whose requested state is Portfolio, and the
                // loop then stops.
                foreach (var modifiedImageCapture in updatedImageCaptures)
                {
                    var originalImage = imagesToSave.First(image => image.ImageDto.Id == modifiedImageCapture.Id);

                    if (originalImage.ImageDto.State == AssessmentImageState.Portfolio)
                    {
                        auditService.RecordChildAction(AuditAction.AddAssetToPortfolio, originalImage.ImageDto.Id);

                        break;
                    }
                }

                // File and user-list notes reuse the same attribute map. A note whose attribute
                // row was not saved is skipped by both.
                SaveAttributeFileNotes(assessmentDto, dbAssessment, saveWoundAttributeResult.AttributeMap, isCreatingAssessment: isNewAssessment);
                SaveUserListNotes(assessmentDto, dbAssessment, saveWoundAttributeResult.AttributeMap);
            }
            catch (ValidationException validationException)
            {
                // Only ValidationException is turned into a ValidationError result here. Other
                // exceptions, such as the ApplicationException from GetImagesToSave, propagate out
                // of this method.
                Log.Warn(validationException);
                return OperationResult<Series>.Error(OperationStatus.ValidationError, validationException.Message);
            }

            //If the patient or the wound are on the deleted state
            //Ensure the sub objects are saved as deleted and soft delete the asoptient
            //The interface will be notified that the subobjects are all deleted and it can discard it's local copy
            if (assessmentIsForDeletedPatient || assessmentIsForDeletedWound)
            {
                // The reason text names the patient when the patient is deleted, even if the wound
                // is deleted too.
                var reason = assessmentIsForDeletedPatient
                                ? $"the associated patient '{dbAssessment.Row.patientFk}' is deleted."
                                : $"the associated wound '{dbAssessment.WoundFk}' is deleted.";
                Log.Warn($"Assessment '{dbAssessment.Id}' will be saved and soft deleted because {reason}");
                // Only the row flag is set here. The save further down writes it, because a new
                // assessment that is now deleted no longer counts as already saved.
                dbAssessment.Row.isDeleted = true;
                var attributes = WoundAttribute.SelectBySeries(dbAssessment.Id);

                foreach (var attribute in attributes)
                {
                    attribute.Delete();
                }

                // For each saved capture, rulers and outlines are deleted before the capture
                // itself.
                foreach (var imageCapture in updatedImageCaptures)
                {
                    var rulers = Ruler.SelectByImageCapture(imageCapture.Id);
                    var outlines = Outline.SelectByImageCaptureId(imageCapture.Id);

                    foreach (var ruler in rulers)
                    {
                        ruler.Delete();
                    }

                    foreach (var outline in outlines)
                    {
                        outline.Delete();
                    }

                    imageCapture.Delete();
                }

                var userLists = WoundAttributeUserList.GetByAssessmentId(dbAssessment.Id);

                foreach (var userlist in userLists)
                {
                    userlist.Delete();
                }
            }

            //If the assessment was not dirty and a new element was not added wo not need to save again
            //But since in the 'deleted mode' we are changing children objects we may need to save again.

            var newAssessmentAlreadySaved = isNewAssessment && ((dbAssessment.IsDeleted == false));
            // For example, a new assessment for a live patient is never saved again here, because
            // it was written at creation. An edit that changed only an image still saves, because
            // updatedImageCaptures is not empty. An unchanged edit skips the save.
            var assessmentIsDirty = dbAssessment.IsDirty || modified || updatedImageCaptures.Any();

            if (!newAssessmentAlreadySaved && assessmentIsDirty)
            {
                dbAssessment.Save();
            }

            // Notifications go out only after the commit, so clients never hear about changes that
            // were rolled back.
            transaction.Commit();
            //Only notify after the transaction is commit which will commit the attribute saved changes in the images files.
            assessmentImageChangeClientNotifier?.SendNotifications(originalImageCaptures, updatedImageCaptures);

            if (assessmentIsForDeletedPatient || assessmentIsForDeletedWound)
            {
                // The data has already been committed in soft-deleted form. The Conflict result
                // carries the saved assessment so the caller can see its final state.
                return OperationResult<Series>.Conflict(dbAssessment,
                    new OperationError("assessmentDto", "The assessment was saved and soft deleted because either the associated patient or wound is deleted."));
            }

            return OperationResult<Series>.Ok(dbAssessment);
        }

        /// <summary>
        /// Only notes whose attribute type in the stored assessment's definition has the UserList
        /// data type are handled here. Unknown types and other data types are skipped.
        /// </summary>
        private void SaveUserListNotes(AssessmentDto assessmentDto, Series assessment, AttributeTypeToAttributeRowMap attributeRowMap)
        {
            var assessmentTypeData = assessmentTypeDataLoader.Get(assessment.AssessmentTypeVersionId);

            foreach (var note in assessmentDto.Notes)
            {
                if (!assessmentTypeData.TryGetAttributeType(note.AttributeTypeId, out var attributeType) || attributeType.DataType != AttributeTypeDataType.UserList)
                {
                    continue;
                }

                SaveUserListNote(note, attributeRowMap);
            }
        }

        /// <summary>
        /// Synchronises a user-list attribute with the request. Duplicates in the request are
        /// removed first using UserListNoteValueComparer. Stored entries absent from the request
        /// are deleted, and the rest are updated or created. For example, stored [A, B] and request
        /// [B, C, C] become [B, C]: A is deleted, B is updated and C is created.
        /// </summary>
        private void SaveUserListNote(NoteDto note, AttributeTypeToAttributeRowMap attributeRowMap)
        {
            // A missing attribute row means SaveWoundAttributes saved nothing for this type, so
            // there is nothing to attach entries to.
            if (!attributeRowMap.TryGetAttributeRowId(note.AttributeTypeId, out var woundAttributeId))
            {
                return;
            }

            var existingUserListValues = WoundAttributeUserList.GetByWoundAttributeId(woundAttributeId);

            var userListValues = note.Value.UserListValues.Distinct(new UserListNoteValueComparer()).ToList();

            var listItemsToRemove = existingUserListValues.Where(userListAttribute =>
                !userListValues.ContainsUserAttribute(userListAttribute)).ToList();

            foreach (var listItem in listItemsToRemove)
            {
                listItem.Delete();
            }

            foreach (var userListValue in userListValues)
            {
                var userListAttribute = existingUserListValues.FirstOrDefaultUserAttribute(userListValue);

                if (userListAttribute == null)
                {
                    var attribute = WoundAttributeUserList.Create(woundAttributeId, userListValue.Name, userListValue.StaffUserId);

                    userListAttribute = attribute;
                }
                else
                {
                    // A matched entry takes the request's staff user and name, then every entry is
                    // saved, whether new or existing.
                    userListAttribute.StaffUserId = userListValue.StaffUserId;
                    userListAttribute.Name = userListValue.Name;
                }

                userListAttribute.Save();
            }
        }

        /// <summary>
        /// Picks out the notes whose attribute type in the stored definition has the File data
        /// type, and synchronises each one's attached files.
        /// </summary>
        private void SaveAttributeFileNotes(
            AssessmentDto assessmentDto,
            Series assessment,
            AttributeTypeToAttributeRowMap attributeRowMap,
            bool isCreatingAssessment)
        {
            var assessmentTypeData = assessmentTypeDataLoader.Get(assessment.AssessmentTypeVersionId);

            var attributeFileNotes =
                assessmentDto.Notes.Where(n =>
                                         assessmentTypeData.TryGetAttributeType(n.AttributeTypeId, out var attributeType)
                                         && attributeType.DataType == AttributeTypeDataType.File)
                                    .ToArray();
            foreach (var note in attributeFileNotes)
            {
                SaveAttributeFileNote(note, attributeRowMap, isCreatingAssessment);
            }
        }

        /// <summary>
        /// Synchronises file links for one attribute row. Links to files the request no longer
        /// marks as attached are deleted, together with the file itself through
        /// attributeFileService. Each attached file is then re-linked or newly linked. Files whose
        /// AttributeFile row is already gone are skipped with a warning.
        /// </summary>
        private void SaveAttributeFileNote(NoteDto note, AttributeTypeToAttributeRowMap attributeRowMap, bool isCreatingAssessment)
        {
            if (!attributeRowMap.TryGetAttributeRowId(note.AttributeTypeId, out var woundAttributeId))
            {
                return;
            }

            var existingAttributeFiles = WoundAttributeAttributeFile.GetByWoundAttributeId(woundAttributeId);

            var newIds = new HashSet<Guid>(note.Value.AttributeFiles.Where(file => file.IsAttached).Select(file => file.Id));

            // For example, stored links to F1 and F2 with F2 and F3 attached in the request: F1's
            // link and file are deleted, F2's link is kept, and F3 gets a new link if its file
            // still exists.
            var attributeFiles = existingAttributeFiles.Where(attributeFile => !newIds.Contains(attributeFile.AttributeFileId)).ToArray();

            foreach (var attributeFile in attributeFiles)
            {
                attributeFile.Delete();
                // isCreatingAssessment is passed through to the file service along with the file
                // id.
                attributeFileService.Delete(attributeFile.AttributeFileId, isCreatingAssessment);
            }

            foreach (var attributeFile in note.Value.AttributeFiles.Where(file => file.IsAttached)) 
            {
                var fileExists = Silhouette.DataAccess.Domain.AttributeFile.Load(attributeFile.Id);

                if (fileExists == null)
                {
                    Log.Warn($"The file attached to the wound attribute is ignored because the associated AttributeFile was deleted already. Refer to woundAttributeId '{woundAttributeId}' and attributeFileFK '{attributeFile.Id}'.");
                    continue;
                }
                
                var attributeFileToUpdate = existingAttributeFiles.FirstOrDefault(a => a.AttributeFileId == attributeFile.Id);

                if (attributeFileToUpdate == null)
                {
                    attributeFileToUpdate = WoundAttributeAttributeFile.CreateNew(woundAttributeId, attributeFile.Id);
                }
                else
                {
                    // A reused link has its deleted flag cleared before the save, so an attachment
                    // restored by the request becomes live again.
                    attributeFileToUpdate.Row.isDeleted = false;
                }

                attributeFileToUpdate.Save();
            }
        }

        /// <summary>
        /// Runs after images are saved. Any image wound attribute left deleted, for example by
        /// SaveWoundAttributes because its note was absent, is restored when live captures still
        /// reference it. The images collected are the updated, non-deleted captures that carry an
        /// attribute reference, plus any original capture missing from the updated list.
        /// </summary>
        private static void RevertPrematurelyDeletedImageWoundAttributes(IReadOnlyList<ImageCapture> originalImageCaptures, IReadOnlyList<ImageCapture> modifiedImageCaptures)
        {
            var revertedImageCaptures = new List<ImageCapture>();

            foreach (var originalImage in originalImageCaptures)
            {
                var modifiedImage = modifiedImageCaptures.FirstOrDefault(x => x.Id == originalImage.Id);
                if (modifiedImage != null)
                {
                    if (!modifiedImage.Row.isDeleted)
                    {
                        if (modifiedImage.Row.woundAttributeFk != null)
                        {
                            revertedImageCaptures.Add(modifiedImage);
                        }
                    }
                }
                else
                {
                    //This should never happen.
                    revertedImageCaptures.Add(originalImage);
                }
            }

            // Each referenced attribute row is handled once, however many images point to it.
            var woundAttributesToRevert = revertedImageCaptures.Where(x => x.Row.woundAttributeFk != null).Select(x => x.Row.woundAttributeFk.Value).Distinct();

            foreach (var woundAttributeId in woundAttributesToRevert)
            {
                // Loaded with deleted rows included, since only deleted attributes are restored.
                var woundAttribute = WoundAttribute.Load(woundAttributeId, true);
                if (woundAttribute.isDeleted)
                {
                    // The restored value lists the image ids that reference the attribute,
                    // separated by commas. For example, captures I1 and I2 pointing at a deleted
                    // attribute W give W the value "I1,I2" and clear its deleted flag.
                    woundAttribute.Row.value = string.Join(",", revertedImageCaptures.Where(x => x.Row.woundAttributeFk == woundAttribute.id).Select(x => x.Id));
                    woundAttribute.Row.isDeleted = false;
                    woundAttribute.Save();
                }
            }
        }

        /// <summary>
        /// Collects the ids of every image in every note that has an image list, and asks the data
        /// layer to lock those image capture rows. It is called first inside SaveAssessment's
        /// repeatable-read transaction.
        /// </summary>
        private static void LockImageCaptureRowsBeingAddedToTheAssessment(AssessmentDto assessment)
        {
            // The query is lazy; it is enumerated only when LockImageCaptureRows reads it.
            var imagedIds = assessment.Notes
                .Where(note => note.Value.Images != null)
                .SelectMany(noteDto => noteDto.Value.Images)
                .Select(imageDto => imageDto.Id);

            Silhouette.DataAccess.Domain.Database.Instance.ImageCapture.LockImageCaptureRows(imagedIds);
        }

        /// <summary>
        /// Checks, in this order, that the definition exists, that it is not a draft, that the time
        /// zone is known to the provider, that the wound id matches the assessment kind, and that
        /// the date is usable. The first failure throws a ValidationException, naming the field
        /// where one applies.
        /// </summary>
        public void ValidateAssessment(AssessmentDto assessment)
        {
            var (hasValue, assessmentType) = assessmentTypeDataLoader.TryGet(assessment.GetAssessmentTypeVersionId());

            if (!hasValue)
            {
                throw new ValidationException("Assessment definition not found.");
            }


            if (assessmentType.AssessmentTypeVersion.VersionType == AssessmentTypeVersionType.Draft)
            {
                throw new ValidationException("Cannot create assessment for draft definition.");
            }

            // An empty id fails without consulting the provider; any other id must resolve to a
            // zone.
            if (string.IsNullOrEmpty(assessment.TimeZoneId) || timeZoneProvider.GetZoneOrNull(assessment.TimeZoneId) is null)
            {
                throw new ValidationException("timeZoneId", "Invalid timezone provided");
            }

            // Patient assessments must not carry a wound, and wound assessments must carry one.
            // Other assessment kinds are not checked for a wound.
            if (assessmentType.AssessmentTypeVersion.AssessmentTypeType == AssessmentType.Type.PatientAssessment)
            {
                if (assessment.WoundId != null)
                {
                    throw new ValidationException(nameof(assessment.WoundId), "Wound Id is not valid for patient assessment");
                }
            }

            if (assessmentType.AssessmentTypeVersion.AssessmentTypeType == AssessmentType.Type.WoundAssessment)
            {
                if (assessment.WoundId == null)
                {
                    throw new ValidationException(nameof(assessment.WoundId), "A wound Id must be provided for a wound assessment");
                }
            }

            // Only a date that converts to exactly DateTime.MinValue is rejected here; any other
            // past or future date passes.
            var dateUtc = assessment.Date.ToInstant().ToDateTimeUtc();
            if (dateUtc == DateTime.MinValue)
            {
                throw new ValidationException("date", "Date is invalid");
            }
        }

        /// <summary>
        /// The duplicate check runs before the definition is loaded. Per-note rules are then
        /// delegated to notesValidator, using the definition's sets and the anatomy. A null
        /// argument throws ArgumentNullException, which SaveAssessment does not catch.
        /// </summary>
        public void ValidateNotes(INoteCollectionDto assessment, Guid? anatomyId = null)
        {
            if (assessment == null)
            {
                throw new ArgumentNullException(nameof(assessment));
            }

            EnsureHaveOnlySingleValueForEachAttributeType(assessment);

            var assessmentTypeData = assessmentTypeDataLoader.Get(assessment.GetAssessmentTypeVersionId());

            notesValidator.Validate(assessment.Notes, assessmentTypeData.Sets, anatomyId);
        }

        /// <summary>
        /// The assessment and its attributes, order and encounter links and images are deleted in
        /// one transaction, under an audit action that carries the reason.
        /// </summary>
        public async System.Threading.Tasks.Task<IOperationResult> DeleteAssessment(Guid assessmentId, string reason)
        {
            // Deleted assessments are excluded, so deleting one twice gives NotFound.
            var assessment = Series.Load(assessmentId, false);
            
            if (assessment is null)
            {
                return OperationResult.NotFound();
            }

            // The assessment and what hangs off it (attributes, order and encounter links,
            // images) are deleted by the repository under the delete's audit action.
            using (var transaction = new DatabaseTransaction())
            using (auditService.BeginAuditScope(new AuditActionDetails
            {
                Action = AuditAction.DeleteAssessment,
                ObjectId = assessment.Id,
                Reason = reason,
                AuditActionUnit = AuditActionUnit.ForPatient(assessment.PatientId),
                ActionDate = assessment.Date.ToInstant()
            }))
            {
                // The audit log action id is read from the current audit context while the scope
                // above is open, so the repository's changes are tied to this delete action.
                await assessmentRepository.Delete(assessmentId, AuditContext.Current.AuditAction.AuditLogActionId);

                transaction.Commit();
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Rejects a request that gives more than one note for the same attribute type. For
        /// example, types [A, B, A] give a set of 2 against 3 notes and throw. An empty note list
        /// passes.
        /// </summary>
        private static void EnsureHaveOnlySingleValueForEachAttributeType(INoteCollectionDto assessment)
        {
            var attributeTypeIds = assessment.Notes.Select(note => note.AttributeTypeId).ToHashSet();

            if (attributeTypeIds.Count != assessment.Notes.Length)
            {
                throw new ValidationException("Duplicate note values provided");
            }
        }

        /// <summary>
        /// Builds the image save list from notes whose attribute type in the stored definition is
        /// Image and that have at least one image. Images assigned to the assessment are paired
        /// with that attribute's saved row. Other images are passed on without an attribute row.
        /// </summary>
        private List<ImageDtoToSave> GetImagesToSave(AssessmentDto assessment, Series existingAssessment, SaveWoundAttributeResult saveWoundAttributeResult)
        {
            // The definition comes from the stored row's version, not from the DTO, which matches
            // the version check in SaveAssessment.
            var definition = assessmentTypeDataLoader.Get(existingAssessment.Row.assessmentTypeVersionFk);

            var imagesToSave = new List<ImageDtoToSave>(assessment.Notes.Length);

            foreach (var note in assessment.Notes)
            {
                if (!definition.TryGetAttributeType(note.AttributeTypeId, out var attributeType) || attributeType.DataType != AttributeTypeDataType.Image || note.Value.Images == null || !note.Value.Images.Any())
                {
                    continue;
                }

                var imagesAssignedToAssessment = note.Value.Images.Where(image => image.AssignedToAssessment()).ToArray();
                
                if (imagesAssignedToAssessment.Any())
                {
                    if (saveWoundAttributeResult.AttributeMap.TryGetAttributeRowId(attributeType.Id, out var woundAttributeId))
                    {
                        imagesToSave.AddRange(imagesAssignedToAssessment.Select(imageDto => new ImageDtoToSave(imageDto, woundAttributeId)));
                    }
                    else
                    {
                        // An assigned image with no attribute row cannot be linked. This exception
                        // is not a ValidationException, so it is not converted into a validation
                        // result by SaveAssessmentImpl.
                        throw new ApplicationException($"A wound attribute was not saved for the image capture note attributetypeid {attributeType.Id}");
                    }
                }

                var remainingImagesToSave = note.Value.Images
                    .Where(image => !image.AssignedToAssessment())
                    .Select(image => new ImageDtoToSave(image));

                imagesToSave.AddRange(remainingImagesToSave);
            }

            return imagesToSave;
        }


        /// <summary>
        /// Finds original captures that the request no longer lists. Each one is turned into a DTO
        /// with no outlines or rulers and its state set to Deleted, so it goes through the same
        /// save call as the other images. For example, originals I1, I2 and I3 with request images
        /// I1 and I3 yield one Deleted entry, for I2.
        /// </summary>
        private IReadOnlyList<ImageDtoToSave> GetRemovedImagesToDelete(IReadOnlyCollection<ImageCapture> originalImageCaptures, IEnumerable<ImageDtoToSave> imagesToSave)
        {
            var imageIds = new HashSet<Guid>(imagesToSave.Select(dtoToSave => dtoToSave.ImageDto.Id));

            var deletedImagesToDelete = originalImageCaptures
                .Where(image => imageIds.Contains(image.Id) == false)
                .Select(row =>
                {
                    var imageDto = ImageMapper.MapImage(row, Array.Empty<OutlineDto>(), Array.Empty<RulerDto>());
                    imageDto.State = AssessmentImageState.Deleted;

                    return new ImageDtoToSave(imageDto);
                }).ToArray();

            return deletedImagesToDelete;
        }

        /// <summary>
        /// Saves non-image attribute values and wound state for one series, and builds the map of
        /// attribute types to their saved rows. For wound assessments, wound-state notes are split
        /// off and saved through woundStateService. Every other attribute type in the definition is
        /// compared with its stored row and saved only when needed. Stored rows with no note are
        /// deleted.
        /// </summary>
        private SaveWoundAttributeResult SaveWoundAttributes(INoteCollectionDto assessment, Series existingAssessment)
        {
            var hasNewNotes = false;
            var existingNotes = assessmentRepository.GetWoundAttributesBySeriesId(existingAssessment.Id);
            var assessmentTypeData = assessmentTypeDataLoader.Get(existingAssessment.Row.assessmentTypeVersionFk);
            var notes = assessment.Notes;
            var isModified = false;

            if (assessmentTypeData.AssessmentTypeVersion.AssessmentTypeType == AssessmentType.Type.WoundAssessment)
            {
                var woundStateAttributeTypes = assessmentTypeData.GetWoundStateAttributeSet().AttributeTypes;
                var woundStateAttributeTypeIds = new HashSet<Guid>(
                    woundStateAttributeTypes.Select(type => type.Id));

                var woundStateNotes = assessment.Notes.Where(note => woundStateAttributeTypeIds.Contains(note.AttributeTypeId)).ToList();
                notes = assessment.Notes.Where(note => !woundStateAttributeTypeIds.Contains(note.AttributeTypeId)).ToArray();

                var woundStateResult = woundStateService.SaveAssessmentWoundState(existingAssessment, woundStateNotes);
                // A wound-state change alone is enough to mark the result as modified.
                isModified = woundStateResult == WoundStateService.SaveAssessmentWoundStateResult.Modified;
            }

            var attributeTypeToAttributeRowMap = new AttributeTypeToAttributeRowMap();

            foreach (var attributeType in assessmentTypeData.GetAttributeTypesExcludingWoundState())
            {
                var note = notes.FirstOrDefault(n => n.AttributeTypeId == attributeType.Id);
                var attribute = existingNotes.FirstOrDefault(rowdata => rowdata.attributeTypeFk == attributeType.Id);

                // Guid.Empty stands for "no stored row yet" in the save call and in the checks
                // below.
                var attributeRowId = attribute?.id ?? Guid.Empty;
                
                var value = attribute is null && attributeType.IsIdAutoGenerated && !ApiSettings.IsConnect
                    ? attributeRepository.GetAttributeTypeGeneratedId(attributeType.Id)
                    : note?.Value.DatabaseValue;
                
                //If we have a new attribute and is empty (it wasn't saved yet on the client), we should not try to save it and try to get its id.
                if (attributeRowId == Guid.Empty && !string.IsNullOrEmpty(value) || attribute != null && attribute.value != value || string.IsNullOrEmpty(value) && attributeType.IsIdAutoGenerated)
                {
                    // Saved when there is no row and a non-empty value, when a stored value
                    // differs, or when the type auto-generates ids and the value is empty. For
                    // example, stored "3" and note "5" saves. Stored "3" and note "3" only records
                    // the row in the map.
                    var newAttribute = existingAssessment.SaveAndLogWoundAttribute(value, attributeType.Id, attributeRowId, true, attributeType.IsIdAutoGenerated);

                    // The save call can return null. The stored row id, if one exists, is then
                    // mapped instead, so files and images can still attach.
                    if (newAttribute != null)
                    {
                        attributeTypeToAttributeRowMap.Add(attributeType.Id, newAttribute.Id);
                    }
                    else if(attributeRowId != Guid.Empty)
                    {
                        attributeTypeToAttributeRowMap.Add(attributeType.Id, attributeRowId);
                    }

                    // Image attribute changes do not mark the result as modified. Image changes
                    // are counted through the saved captures in SaveAssessmentImpl instead.
                    if (attributeType.DataType != AttributeTypeDataType.Image)
                    {
                        hasNewNotes = true;
                    }
                }
                else if(attribute != null)
                {
                    // An unchanged stored row is still mapped, so later steps can link images,
                    // files and user-list entries to it.
                    attributeTypeToAttributeRowMap.Add(attributeType.Id, attribute.id);
                }
            }

            // Uses the notes that remain after wound-state notes were removed. A stored row whose
            // type has no such note is deleted, and the deletion counts as a change.
            var newNotesTypeIds = notes.Select(note => note.AttributeTypeId).ToList();

            var attributesToDelete =
                existingNotes.Where(note => !newNotesTypeIds.Contains(note.attributeTypeFk));

            foreach (var attribute in attributesToDelete)
            {
                attribute.Delete();
                hasNewNotes = true;
            }

            var modified = isModified || hasNewNotes;

            return new SaveWoundAttributeResult(modified, attributeTypeToAttributeRowMap);
        }

        /// <summary>
        /// Moves a live assessment to another patient and, optionally, to one of that patient's
        /// live wounds. All checks run inside the repeatable-read transaction and an audit scope
        /// recorded against the destination patient. Every error is returned before the repository
        /// call, so nothing is committed on failure.
        /// </summary>
        public async System.Threading.Tasks.Task<IOperationResult> MoveAssessment(Guid assessmentId, MoveAssessmentDto moveAssessment)
        {
            if (moveAssessment is null)
            {
                return OperationResult.Error(OperationStatus.ValidationError, "MoveAssessment is required.");
            }

            // Using declarations dispose the transaction and the scope when the method exits,
            // including on the early error returns, which never reach Commit.
            using var transaction = new DatabaseTransaction(IsolationLevel.RepeatableRead);

            using var auditScope = auditService.BeginAuditScope(new AuditActionDetails
            {
                Action = AuditAction.MoveAssessment,
                ObjectId = assessmentId,
                Reason = moveAssessment.Reason,
                AuditActionUnit = AuditActionUnit.ForPatient(moveAssessment.DestinationPatientId)
            });

            var existingAssessment = assessmentRepository.Get(assessmentId, false);

            if (existingAssessment is null)
            {
                return OperationResult.Error(OperationStatus.NotFound, "Assessment not found.");
            }

            // Moving to the current patient is rejected, even when a different wound of that
            // patient is given.
            if (existingAssessment.Row.patientFk == moveAssessment.DestinationPatientId)
            {
                return OperationResult.Error(OperationStatus.ValidationError, "Unable to move assessment to the same patient.");
            }

            var toPatient = patientRepository.Get(moveAssessment.DestinationPatientId, false);
            
            if (toPatient is null)
            {
                return OperationResult.Error(OperationStatus.ValidationError, $"No patient exists with the ID: {moveAssessment.DestinationPatientId}");
            }

            if (moveAssessment.DestinationWoundId is { } woundId)
            {
                var toWound = woundRepository.Get(woundId, false);
                
                if (toWound is null)
                {
                    return OperationResult.Error(OperationStatus.ValidationError, $"No wound exists with the ID: {woundId}");
                }

                // The destination wound must exist, must not be deleted, and must belong to the
                // destination patient.
                if (toWound.Row.patientFk != toPatient.Id)
                {
                    return OperationResult.Error(OperationStatus.ValidationError, "Wound does not belong to patient.");
                }
            }

            // A wound assessment cannot be moved without a destination wound.
            if (existingAssessment.HasWound && moveAssessment.DestinationWoundId == null)
            {
                return OperationResult.Error(OperationStatus.ValidationError, "WoundId is required.");
            }

            // The wound is set even when null, so a patient assessment keeps having no wound.
            await assessmentRepository.Move(assessmentId, moveAssessment.DestinationPatientId, moveAssessment.DestinationWoundId, AuditContext.Current.AuditAction.AuditLogActionId);

            transaction.Commit();

            return OperationResult.Ok();
        }

        /// <summary>
        /// Re-dates a live assessment. Dates more than one hour after the current instant are
        /// rejected. For example, at 12:00Z a date of 12:59Z passes and 13:01Z fails. The new
        /// instant is stored in the assessment's existing zone, so the offset in the DTO only fixes
        /// the instant.
        /// </summary>
        public async System.Threading.Tasks.Task<IOperationResult> ChangeAssessmentDate(Guid assessmentId, DateChangeDto dateChange)
        {
            if (dateChange is null)
            {
                return OperationResult.Error(OperationStatus.ValidationError, "DateChange is required.");
            }

            if (dateChange.Date.ToInstant() > SystemClock.Instance.GetCurrentInstant() + Duration.FromHours(1))
            {
                return OperationResult.Error(OperationStatus.ValidationError, "Assessment date cannot be in the future");
            }

            var newDateValue = dateChange.Date;

            using var transaction = new DatabaseTransaction(IsolationLevel.RepeatableRead);

            var existingAssessment = assessmentRepository.Get(assessmentId, false);

            if (existingAssessment is null)
            {
                return OperationResult.Error(OperationStatus.NotFound, "Assessment not found.");
            }

            var oldDateValue = existingAssessment.Date.ToOffsetDateTime();

            // OffsetDateTime equality compares both the local time and the offset. An identical
            // value returns Ok with no audit action. The same instant written with a different
            // offset is not equal, so it goes on to ChangeDate.
            if (newDateValue == oldDateValue)
            {
                return OperationResult.Ok();
            }

            // The audit scope opens only after the no-change check. An unchanged date therefore
            // leaves no audit record, while a real change records the new date as the action date.
            using var auditScope = auditService.BeginAuditScope(new AuditActionDetails
            {
                Action = AuditAction.ChangeAssessmentDate,
                ObjectId = assessmentId,
                Reason = dateChange.Reason,
                AuditActionUnit = AuditActionUnit.ForPatient(existingAssessment.PatientId),
                ActionDate = newDateValue.ToInstant(),
            });

            await assessmentRepository.ChangeDate(assessmentId, new ZonedDateTime(newDateValue.ToInstant(), existingAssessment.Date.Zone), AuditContext.Current.AuditAction.AuditLogActionId);

            transaction.Commit();

            return OperationResult.Ok();
        }

        /// <summary>
        /// Soft deletes the current signature, if there is one, and records a child action in the
        /// audit scope already open around the save.
        /// </summary>
        private void DeleteAssessmentSignature(Guid assessmentId)
        {
            var signature = assessmentRepository.GetAssessmentSignature(assessmentId);

            if (signature is not null)
            {
                signature.Delete(hardDelete: false);

                auditService.RecordChildAction(AuditAction.DeleteAssessmentSignature, objectId: assessmentId);
            }
        }

        public List<WoundAttribute> GetWoundAttributes(Guid seriesId)
        {
            return WoundAttribute.SelectBySeries(seriesId);
        }

        /// <summary>
        /// Returns earlier persistent attribute values, grouped by attribute set, for a patient or
        /// wound. Assessment kinds other than wound and patient get an empty list. Wound
        /// assessments check any given wound and fill in the patient from it. Patient assessments
        /// require an existing, unmerged, active patient.
        /// </summary>
        public IOperationResult<IList<PersistentNoteSetDto>> GetPersistentNotes(AssessmentTypeVersionId assessmentTypeVersionId, Guid? patientId, Guid? woundId)
        {
            if (patientId == null && woundId == null)
            {
                return OperationResult<IList<PersistentNoteSetDto>>.Error(OperationStatus.ValidationError, "Either a patient or a wound Id must be provided.");
            }

            var assessmentType = assessmentRepository.GetAssessmentTypeVersion(assessmentTypeVersionId);
            if (assessmentType == null)
            {
                return OperationResult<IList<PersistentNoteSetDto>>.Error(OperationStatus.NotFound, "Unknown assessment type Id");
            }

            if (!AssessmentTypeSupportsPersistentNotes(assessmentType.AssessmentTypeType))
            {
                return OperationResult<IList<PersistentNoteSetDto>>.Ok(new List<PersistentNoteSetDto>(0));
            }

            if (assessmentType.AssessmentTypeType == AssessmentType.Type.WoundAssessment)
            {
                if (woundId != null)
                {
                    var wound = woundRepository.Get(woundId.Value, includeDeleted: true);
                    if (wound == null)
                    {
                        return OperationResult<IList<PersistentNoteSetDto>>.Error(OperationStatus.NotFound, "The provided wound was not found");
                    }

                    // A deleted wound gives ForbiddenAccess rather than NotFound, which
                    // distinguishes an inactive wound from a missing one.
                    if (wound.IsDeleted)
                    {
                        return OperationResult<IList<PersistentNoteSetDto>>.Error(OperationStatus.ForbiddenAccess, "The provided wound is inactive.");
                    }

                    // A wound id alone supplies the patient. A patient id given together with a
                    // wound must match the wound's patient.
                    if (patientId == null)
                    {
                        patientId = wound.PatientId;
                    }
                    else if (patientId.Value != wound.PatientId)
                    {
                        return OperationResult<IList<PersistentNoteSetDto>>.Error(OperationStatus.ValidationError, "The wound does not belong to the provided patient");
                    }
                }
            }
            else if (assessmentType.AssessmentTypeType == AssessmentType.Type.PatientAssessment)
            {
                if (patientId == null)
                {
                    return OperationResult<IList<PersistentNoteSetDto>>.Error(OperationStatus.ValidationError, "The provided assessment type is a patient type but no patient Id was received");
                }
                var patientObjectStatus = patientRepository.GetObjectStatus(patientId.Value);

                // Statuses not listed here fall through, so the patient is treated as active and
                // the lookup continues.
                switch (patientObjectStatus.DomainObjectStatus)
                {
                    case DomainObjectStatus.None:
                        return OperationResult<IList<PersistentNoteSetDto>>.Error(OperationStatus.NotFound, "The provided patient was not found");
                    case DomainObjectStatus.Merged:
                        return OperationResult<IList<PersistentNoteSetDto>>.Error(OperationStatus.ForbiddenAccess, "The provided patient has been merged onto a different patient.");
                    case DomainObjectStatus.Deleted:
                        return OperationResult<IList<PersistentNoteSetDto>>.Error(OperationStatus.ForbiddenAccess, "The provided patient is inactive.");
                }
            }

            // Every path that reaches this line has a patient id: patient assessments check it,
            // and wound assessments have either a patient id or a wound that supplied one. A wound
            // assessment queried by patient alone passes a null wound.
            var assessmentForAttributes = assessmentRepository.GetPersistentAttributeTypesAssessmentIds(assessmentType.Id, patientId!.Value, woundId);
            var notes = GetNotesGroupedBySet(assessmentForAttributes, assessmentType);

            return OperationResult<IList<PersistentNoteSetDto>>.Ok(notes);
        }

        /// <summary>
        /// Gathers persistent notes for every patient that has assessments of this type, as
        /// returned for the user with the optional shortlist filter. Wound assessments are gathered
        /// per wound of each patient, patient assessments per patient. Patients are processed in
        /// parallel, so the returned order is not defined.
        /// </summary>
        public IOperationResult<List<PersistentNoteAssessmentDto>> GetPersistentNotesByAssessmentType(AssessmentTypeVersionId assessmentTypeVersionId, SilhouetteUserInfo user, bool applyShortlistFilter = false)
        {
            if (user is null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            var assessmentTypeVersion = assessmentRepository.GetAssessmentTypeVersion(assessmentTypeVersionId);

            if (assessmentTypeVersion is null)
            {
                return OperationResult<List<PersistentNoteAssessmentDto>>.Error(OperationStatus.NotFound, "Unknown assessment type Id");
            }

            if (!AssessmentTypeSupportsPersistentNotes(assessmentTypeVersion.AssessmentTypeType))
            {
                return OperationResult<List<PersistentNoteAssessmentDto>>.Ok(new List<PersistentNoteAssessmentDto>(0));
            }

            // Persistent attribute types are keyed by AttributeTypeKey, because keys match
            // attributes across definition versions while ids differ.
            var persistentAttributeTypes = attributeRepository.GetPersistentAttributeTypes(assessmentTypeVersion.Id)
                .ToDictionary(a => a.AttributeTypeKey);

            // A definition with no persistent attribute types yields an empty list without
            // querying any patients.
            if (persistentAttributeTypes.IsNullOrEmpty())
            {
                return OperationResult<List<PersistentNoteAssessmentDto>>.Ok(new List<PersistentNoteAssessmentDto>());
            }

            var patientsWithAssessments = patientRepository.GetPatientsWithAssessmentsForAssessmentType(assessmentTypeVersion.AssessmentTypeId, user, applyShortlistFilter);

            var isWoundAssessment = assessmentTypeVersion.AssessmentTypeType == AssessmentType.Type.WoundAssessment;

            // A ConcurrentBag is used because several Parallel.ForEach workers add to it at once.
            var persistentNoteAssessmentDtos = new ConcurrentBag<PersistentNoteAssessmentDto>();

            Parallel.ForEach(patientsWithAssessments, patientId =>
            {
                var allAssessmentsForPatient = assessmentRepository.GetAssessmentsForPatient(patientId);

                if (isWoundAssessment)
                {
                    var wounds = woundRepository.GetByPatient(patientId);
                    
                    foreach (var wound in wounds)
                    {
                        var result = GetPersistentNoteAssessmentsForPatient(assessmentTypeVersion.Id, patientId, wound.Id, persistentAttributeTypes, allAssessmentsForPatient);
                        result.ForEach(dto => persistentNoteAssessmentDtos.Add(dto));
                    }
                }
                else
                {
                    var result = GetPersistentNoteAssessmentsForPatient(assessmentTypeVersion.Id, patientId, null, persistentAttributeTypes, allAssessmentsForPatient);
                    result.ForEach(dto => persistentNoteAssessmentDtos.Add(dto));
                }
            });

            var noteSetDtos = persistentNoteAssessmentDtos.ToList();

            return OperationResult<List<PersistentNoteAssessmentDto>>.Ok(noteSetDtos);
        }

        /// <summary>
        /// For one patient, or one wound, finds assessments holding persistent values. Each value
        /// is mapped onto the attribute type of the target definition version with the same key,
        /// and the notes are grouped into one DTO per source assessment. Select-list values are
        /// translated first, and values left empty by the translation are skipped.
        /// </summary>
        private List<PersistentNoteAssessmentDto> GetPersistentNoteAssessmentsForPatient(Guid assessmentTypeVersionId, Guid patientId, Guid? woundId, Dictionary<Guid, AttributeType> persistentAttributeTypes, IList<Series> allAssessmentsForPatient)
        {
            var noteSetDtos = new List<PersistentNoteAssessmentDto>();

            var assessmentsForAttributes = assessmentRepository.GetPersistentAttributeTypesAssessmentIds(assessmentTypeVersionId, patientId, woundId);

            var assessmentIds = assessmentsForAttributes.Select(attributeTypeAssessment => attributeTypeAssessment.AssessmentId).Distinct().ToArray();

            // Each distinct assessment's attributes are loaded once and reused for all of its
            // keys.
            var woundAttributesForAssessments = new Dictionary<Guid, IList<WoundAttribute>>();

            foreach (var assessmentId in assessmentIds)
            {
                var woundAttributes = assessmentRepository.GetWoundAttributesBySeriesId(assessmentId);
                woundAttributesForAssessments.Add(assessmentId, woundAttributes);
            }

            var targetAssessmentTypeData = assessmentTypeDataLoader.Get(assessmentTypeVersionId);

            foreach (var assessmentForAttribute in assessmentsForAttributes)
            {
                Guid attributeTypeId;

                var seriesId = assessmentForAttribute.AssessmentId;

                // Single requires the series to appear exactly once among the patient's
                // assessments loaded by the caller.
                var assessment = allAssessmentsForPatient.Single(series => series.Id == seriesId);

                var assessmentTypeData = assessmentTypeDataLoader.Get(assessment.AssessmentTypeVersionId);

                // The key is resolved in the source assessment's own definition, whose attribute
                // type ids can differ from the target's.
                if (assessmentTypeData.TryGetAttributeTypeByAttributeTypeKey(assessmentForAttribute.AttributeTypeKey, out var attributeType))
                {
                    attributeTypeId = attributeType.Id;

                    var attribute =
                    woundAttributesForAssessments[seriesId].FirstOrDefault(woundAttribute => woundAttribute.attributeTypeFk == attributeTypeId);

                    // A note is produced only when the attribute row exists, the key is persistent
                    // for the target version, and the target definition has that key.
                    if (attribute != null && persistentAttributeTypes.ContainsKey(assessmentForAttribute.AttributeTypeKey)
                        && targetAssessmentTypeData.TryGetAttributeTypeByAttributeTypeKey(assessmentForAttribute.AttributeTypeKey, out var targetAttributeType))
                    {
                        if (targetAttributeType.DataType.IsSelectList())
                        {
                            EnsureCompatiblePersistentLookupValues(attribute, targetAttributeType, attributeType);

                            if (string.IsNullOrEmpty(attribute.value))
                            {
                                // Skip adding any attributes which now have no value
                                continue;
                            }
                        }

                        var noteDto = NoteService.Map(attribute, targetAttributeType.Row, AssessmentType.Type.WoundAssessment);

                        

                        // Notes are grouped by patient and assessment, so an assessment with
                        // several persistent values yields one DTO listing all of them.
                        var persistentNoteAssessmentDto = noteSetDtos.FirstOrDefault(dto => dto.PatientId == patientId && dto.AssessmentId == seriesId);

                        if (persistentNoteAssessmentDto == null)
                        {
                            // The date, zone and wound come from the source assessment. The type
                            // id and definition version come from the target definition.
                            var dto = new PersistentNoteAssessmentDto
                            {
                                AssessmentId = assessment.Id,
                                AssessmentDate = assessment.Date.ToApiOffsetDateTime(true),
                                AssessmentTimeZoneId = assessment.Date.Zone.Id,
                                AssessmentTypeId = targetAssessmentTypeData.AssessmentTypeVersion.AssessmentTypeId,
                                DefinitionVersion = targetAssessmentTypeData.AssessmentTypeVersion.DefinitionVersion,
                                PatientId = patientId,
                                WoundId = assessment.HasWound ? assessment.WoundFk : default(Guid?),
                                PersistentNotes = new List<NoteDto>() { noteDto }
                            };

                            noteSetDtos.Add(dto);
                        }
                        else
                        {
                            persistentNoteAssessmentDto.PersistentNotes.Add(noteDto);
                        }
                    }
                }
            }

            return noteSetDtos;
        }

        /// <summary>
        /// Only wound and patient assessments take part in persistent notes.
        /// </summary>
        private static bool AssessmentTypeSupportsPersistentNotes(AssessmentType.Type type)
        {
            return type == AssessmentType.Type.WoundAssessment || type == AssessmentType.Type.PatientAssessment;
        }

        /// <summary>
        /// Groups persistent values by the target attribute set. Pairs are skipped when either the
        /// target or the source definition lacks the key, or when the source assessment has no
        /// attribute row for it. Select-list values are translated, and values left empty are
        /// skipped.
        /// </summary>
        private IList<PersistentNoteSetDto> GetNotesGroupedBySet(IReadOnlyList<AttributeTypeAssessment> assessmentForAttributes, AssessmentTypeVersion targetAssessmentTypeVersion)
        {
            if (assessmentForAttributes.Count == 0)
            {
                return new List<PersistentNoteSetDto>(0);
            }

            var noteDtos = new Dictionary<Guid, PersistentNoteSetDto>();
            var assessmentIds = assessmentForAttributes.Select(attributeTypesAssessment => attributeTypesAssessment.AssessmentId).Distinct().ToList();

            var allAssessments = assessmentRepository.GetByIds(assessmentIds)
                .ToDictionary(assessment => assessment.Id);

            var targetAssessmentTypeData = assessmentTypeDataLoader.Get(targetAssessmentTypeVersion.Id);

            foreach (var assessmentForAttribute in assessmentForAttributes)
            {
                // Despite its name, targetAttributeSetId holds the target attribute type. Its
                // AttributeSetFk is the grouping key further down.
                if (!targetAssessmentTypeData.TryGetAttributeTypeByAttributeTypeKey(assessmentForAttribute.AttributeTypeKey, out var targetAttributeSetId))
                    continue;

                // The dictionary holds every assessment id from the input, so this lookup expects
                // GetByIds to return all of them.
                var assessment = allAssessments[assessmentForAttribute.AssessmentId];

                var assessmentTypeVersion = assessmentTypeDataLoader.Get(assessment.AssessmentTypeVersionId);

                if (!assessmentTypeVersion.TryGetAttributeTypeByAttributeTypeKey(assessmentForAttribute.AttributeTypeKey, out var fromAttributeType))
                    continue;

                var attribute = assessmentRepository.GetWoundAttributeBySeriesAndAttributeType(assessment.Id, fromAttributeType.Id);

                if (attribute == null)
                {
                    continue;
                }

                if (fromAttributeType.DataType.IsSelectList())
                {
                    EnsureCompatiblePersistentLookupValues(attribute, targetAttributeSetId, fromAttributeType);

                    if (string.IsNullOrEmpty(attribute.value))
                    {
                        // Skip adding any attributes which now have no value
                        continue;
                    }
                }

                var noteDto = NoteService.Map(attribute, targetAttributeSetId.Row, AssessmentType.Type.WoundAssessment);
                var setId = targetAttributeSetId.AttributeSetFk;

                // The first note added to a set fixes its DateValuesSet, using the date of that
                // note's assessment. Later notes in the same set do not change it.
                if (!noteDtos.ContainsKey(setId))
                {
                    noteDtos.Add(setId, new PersistentNoteSetDto
                    {
                        AttributeSetId = setId,
                        DateValuesSet = assessment.Date.ToOffsetDateTime(),
                        PersistentNotes = new List<NoteDto>(),
                    });
                }

                noteDtos[setId].PersistentNotes.Add(noteDto);
            }

            return noteDtos.Values.ToList();
        }

        /// <summary>
        /// Rewrites a select-list value in memory so that it uses the target type's lookup texts;
        /// this method does not save it. Each ';'-separated text is matched case-insensitively
        /// against the target lookups. Failing that, it is matched against the source lookups and
        /// then against the target by AttributeLookupKey. Texts with no match are dropped. For
        /// example, "Red;Moist" becomes "red;Wet" when "Moist" and "Wet" share a key.
        /// </summary>
        private static void EnsureCompatiblePersistentLookupValues(WoundAttribute note, AttributeType targetAttributeType, AttributeType noteAttributeType)
        {
            // The same attribute type needs no translation, so the stored value is kept as it is.
            if (targetAttributeType.Id == noteAttributeType.Id)
                return;

            var lookupTexts = new List<string>();

            var originalLookupTexts = note.value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var lookupText in originalLookupTexts)
            {
                var targetLookup =
                    targetAttributeType.Lookups.FirstOrDefault(lookup => lookupText.Equals(lookup.Text, StringComparison.OrdinalIgnoreCase));

                if (targetLookup is null)
                {
                    var originalLookup = noteAttributeType.Lookups.FirstOrDefault(lookup => lookupText.Equals(lookup.Text, StringComparison.OrdinalIgnoreCase));

                    if (originalLookup is not null)
                    {
                        targetLookup = targetAttributeType.Lookups
                            .FirstOrDefault(lookup => lookup.AttributeLookupKey == originalLookup.AttributeLookupKey);
                    }
                }

                if (targetLookup is not null)
                {
                    lookupTexts.Add(targetLookup.Text);
                }
            }

            // If no text matches, the value becomes empty, and both callers skip such a note.
            note.value = string.Join(";", lookupTexts);
        }

        /// <summary>
        /// Checks the supplied password through userSignatureService. On success it signs the
        /// assessment with a system event. Each failure kind is logged and returned as a validation
        /// error, with a bad password reported against the password field. Any result not listed
        /// throws.
        /// </summary>
        public async System.Threading.Tasks.Task<IOperationResult<AssessmentSignatureDto>> SignAssessment(SignAssessmentRequest request)
        {
            if (request is null)
            {
                return OperationResult<AssessmentSignatureDto>.Error(OperationStatus.ValidationError, "Request data is required");
            }

            var signingUser = await userSignatureService.GetSigningUser(request.Password);

            switch (signingUser.Result)
            {
                case SigningUserResult.Success:
                    return SignAssessment(request.AssessmentId, signingUser.User, true);
                case SigningUserResult.ErrorValidatingUser:
                    Log.Warn($"Unable to sign assessment '{request.AssessmentId}' as current user is not valid.");
                    return OperationResult<AssessmentSignatureDto>.Error(OperationStatus.ValidationError, "Error validating the signing user.");
                case SigningUserResult.ErrorExternalUserCannotSign:
                    Log.Warn("Unable to sign progress note as external user is not allowed to sign.");
                    return OperationResult<AssessmentSignatureDto>.Error(OperationStatus.ValidationError, "External user is not allowed to sign.");
                case SigningUserResult.ErrorValidatingPasswordInvalidApiToken:
                    Log.Warn("Unable to validate the user password. Invalid API Token.");
                    return OperationResult<AssessmentSignatureDto>.Error(OperationStatus.ValidationError, TokenServiceHttpClient.ApiAccessErrorMessage);
                case SigningUserResult.ErrorValidatingPassword:
                    Log.Warn("Unable to validate the user password.");
                    return OperationResult<AssessmentSignatureDto>.Error(OperationStatus.ValidationError, "Unable to validate the user password.");
                case SigningUserResult.InvalidPassword:
                    return OperationResult<AssessmentSignatureDto>.Error(OperationStatus.ValidationError, new OperationError("password", "Invalid password"));
                default:
                    throw new ArgumentOutOfRangeException(nameof(signingUser.Result), signingUser.Result, "Invalid signing user SigningUserResult");
            }
        }

        /// <summary>
        /// Signs several assessments inside one read-committed transaction, without per-assessment
        /// system events. It stops at the first failure and returns that result before the commit.
        /// Only after every assessment is signed is one AssessmentSigned event created for each id.
        /// </summary>
        public IOperationResult SignAssessments(IReadOnlyList<Guid> assessmentIds, StaffUser signingUser)
        {
            if (signingUser is null)
            {
                throw new ArgumentNullException(nameof(signingUser));
            }

            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                foreach (var assessmentId in assessmentIds)
                {
                    var signResult = SignAssessment(assessmentId, signingUser, false);

                    // Assessments after the failing one are not attempted.
                    if (!signResult.Success)
                    {
                        return signResult;
                    }
                }

                foreach (var assessmentId in assessmentIds)
                {
                    var systemEvent = SystemEvent.CreateNew(SilhouetteSystemEvent.AssessmentSigned, assessmentId.ToString(), assessmentId);
                    systemEvent.Save();
                }

                transaction.Commit();
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Signs one assessment. It is loaded with deleted rows included, so a missing assessment
        /// and a deleted one get different messages, though both are validation errors. The anatomy
        /// is refreshed from a live wound. An existing live signature blocks signing. The signature
        /// and the assessment are saved in their own repeatable-read transaction under a
        /// SignAssessment audit scope.
        /// </summary>
        private IOperationResult<AssessmentSignatureDto> SignAssessment(Guid assessmentId, StaffUser signingUser, bool createSystemEvent = true)
        {
            if (signingUser is null)
            {
                throw new ArgumentNullException(nameof(signingUser));
            }

            var assessment = assessmentRepository.Get(assessmentId, true);

            if (assessment == null)
            {
                Log.Warn($"Unable to sign assessment '{assessmentId}' because it was not found.");
                return OperationResult<AssessmentSignatureDto>.Error(OperationStatus.ValidationError, new OperationError("assessmentId", "Unable to sign the assessment because it was not found. Please refresh."));
            }

            if (assessment.IsDeleted)
            {
                Log.Warn($"Unable to sign assessment '{assessment.Id}' because it is deleted.");
                return OperationResult<AssessmentSignatureDto>.Error(OperationStatus.ValidationError, new OperationError("assessmentId", "Unable to sign the assessment because it has been deleted. Please refresh."));
            }

            if (assessment.HasWound)
            {
                // We may not be able to lookup the wound's anatomy if the wound is deleted
                //  but if the assessment is not deleted then it should still be able to be signed. 
                var wound = woundRepository.Get(assessment.WoundFk, includeDeleted: false);
                if (wound != null)
                {
                    // The anatomy change is written by the assessment save inside the transaction
                    // below.
                    assessment.LastSavedAnatomyId = wound.Row.anatomyFk;
                }
            }

            using (var transaction = new DatabaseTransaction(IsolationLevel.RepeatableRead))
            {
                using (auditService.BeginAuditScope(new AuditActionDetails
                {
                    Action = AuditAction.SignAssessment,
                    ObjectId = assessment.Id,
                    AuditActionUnit = AuditActionUnit.ForPatient(assessment.PatientId),
                    ActionDate = assessment.Date.ToInstant(),
                }))
                {
                    var existingAssessmentSignature = assessmentRepository.GetAssessmentSignature(assessmentId);

                    // A soft-deleted signature, such as one removed when the assessment was
                    // edited, does not block a new signature.
                    if (existingAssessmentSignature != null && !existingAssessmentSignature.IsDeleted)
                    {
                        Log.Warn($"Unable to sign assessment '{assessmentId}' because it is already signed.");
                        return OperationResult<AssessmentSignatureDto>.Error(OperationStatus.ForbiddenAccess, new OperationError("assessmentId", "Unable to sign the assessment because it has already been signed. Please refresh."));
                    }

                    var name = signingUser.GetName();
                    // The signer's name and medical credentials are copied onto the signature row
                    // at signing time.
                    var newAssessmentSignature = AssessmentSignature.CreateNew(assessmentId, signingUser.Id, name, signingUser.MedicalCredentials);
                    newAssessmentSignature.Save();

                    assessment.Save();

                    // SignAssessments passes false and creates all the events itself once every
                    // assessment is signed.
                    if (createSystemEvent)
                    {
                        var systemEvent = SystemEvent.CreateNew(SilhouetteSystemEvent.AssessmentSigned, assessmentId.ToString(), assessmentId);
                        systemEvent.Save();
                    }

                    transaction.Commit();

                    Log.InfoFormat("Assessment '{0}' signed by User '{1}'", assessmentId, signingUser.Id);

                    var dto = assessmentMapper.ToDto(newAssessmentSignature);
                    return OperationResult<AssessmentSignatureDto>.Ok(dto);
                }
            }
        }

        /// <summary>
        /// Returns the total and signed assessment counts for a live patient, optionally limited to
        /// a live wound that belongs to that patient. The repository does the counting once the ids
        /// have been checked.
        /// </summary>
        public IOperationResult<(int total, int signed)> GetAssessmentCount(Guid patientId, Guid? woundId)
        {
            var patient = patientRepository.Get(patientId, false);
            if (patient == null)
            {
                return OperationResult<(int total, int signed)>.Error(OperationStatus.NotFound, "Patient not found.");
            }

            if (woundId != null)
            {
                var wound = woundRepository.Get(woundId.Value, false);
               
                if (wound == null)
                {
                    return OperationResult<(int total, int signed)>.Error(OperationStatus.NotFound, "Wound not found.");
                }

                if (wound.PatientId != patientId)
                {
                    return OperationResult<(int total, int signed)>.Error(OperationStatus.ValidationError, "Wound does not belong to the patient.");
                }
            }
            
            var (total, signed) = assessmentRepository.GetAssessmentCount(patientId, woundId);

            return OperationResult<(int total, int signed)>.Ok((total, signed));

        }
    }
}
