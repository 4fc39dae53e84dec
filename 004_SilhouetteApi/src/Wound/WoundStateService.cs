/*
 * Reads, creates, updates and deletes wound state records, each made of one chosen lookup value
 * plus optional attribute values, and turns them into DTOs or note lists for callers. Every save
 * path ends in SaveWoundStateAndNotes, which resolves the lookup from the wound state note,
 * creates or updates the record, then syncs the attribute rows through SaveWoundStateAttributes.
 * The public API saves (create, update) go through Save, which picks the definition from the DTO's
 * DefinitionVersion and wraps the writes in a ReadCommitted transaction. SaveAssessmentWoundState
 * instead takes the definition from the assessment and opens no transaction of its own. Reads
 * dispatch by wound state, wound or patient id after an authorization check and compute CanDelete
 * on each DTO.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using NodaTime;
using Silhouette.Api.Authorization;
using Silhouette.Api.Note;
using Silhouette.Api.Wound.Dto;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Util;

namespace Silhouette.Api.Wound
{
    using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;

    public class WoundStateService : IWoundStateService
    {
        /// <summary>
        /// Result of SaveAssessmentWoundState, telling the caller whether the wound state record or
        /// any of its attributes were written.
        /// </summary>
        public enum SaveAssessmentWoundStateResult
        {
            Modified,
            NotModified
        }

        private readonly IDateTimeZoneProvider timeZoneProvider;
        private readonly IWoundRepository woundRepository;
        private readonly IWoundStateValidator woundStateValidator;
        private readonly IWoundMapper woundMapper;
        private readonly IPatientRepository patientRepository;
        private readonly IAuthorizationService authorizationService;
        private readonly IAuditService auditService;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;

        private static readonly ILog Log = LogManager.GetLogger(typeof(WoundStateService));

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException before any
        /// field is used.
        /// </summary>
        public WoundStateService(IWoundRepository woundRepository, 
            IDateTimeZoneProvider timeZoneProvider, 
            IWoundStateValidator woundStateValidator,
            IWoundMapper woundMapper,
            IPatientRepository patientRepository,
            IAuthorizationService authorizationService,
            IAuditService auditService,
            IAssessmentTypeDataLoader assessmentTypeDataLoader)
        {
            this.woundRepository = woundRepository ?? throw new System.ArgumentNullException(nameof(woundRepository));
            this.timeZoneProvider = timeZoneProvider ?? throw new System.ArgumentNullException(nameof(timeZoneProvider));
            this.woundStateValidator = woundStateValidator ?? throw new System.ArgumentNullException(nameof(woundStateValidator));
            this.woundMapper = woundMapper ?? throw new System.ArgumentNullException(nameof(woundMapper));
            this.patientRepository = patientRepository ?? throw new System.ArgumentNullException(nameof(patientRepository));
            this.authorizationService = authorizationService ?? throw new System.ArgumentNullException(nameof(authorizationService));
            this.auditService = auditService ?? throw new System.ArgumentNullException(nameof(auditService));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new System.ArgumentNullException(nameof(assessmentTypeDataLoader));
        }

        public List<NoteDto> GetWoundStateNoteFields(System.Guid seriesId, System.Guid woundId)
        {
            // SingleOrDefault throws if the wound has more than one state for the series; with
            // none, the overload below returns an empty list.
            var currentStateState = woundRepository.GetWoundStates(woundId, seriesId).SingleOrDefault();
            return GetWoundStateNoteFields(currentStateState);
        }

        /// <summary>
        /// Produces the wound state as notes: first the chosen lookup's text under the wound state
        /// attribute type, then one note per stored attribute. A null state yields an empty list
        /// rather than an error.
        /// </summary>
        public List<NoteDto> GetWoundStateNoteFields(WoundState woundState)
        {
            var notes = new List<NoteDto>();

            if (woundState == null)
            {
                return notes;
            }

            var woundStateVersionData = assessmentTypeDataLoader.Get(woundState.AssessmentTypeVersionId);

            var woundStateAttributeType = woundStateVersionData.GetWoundStateAttributeType();
            var woundStateAttributeLookup = woundStateVersionData.GetWoundStateAttributeLookup(woundState.AttributeLookupId);
            // The lookup lives on the wound state record itself rather than in an attribute row,
            // so the attribute type id is used as both the note id and the attribute type id.
            var lookupNoteValue = CreateNoteDto(woundStateAttributeType.Id, woundStateAttributeType.DataType, woundStateAttributeType.Id, woundStateAttributeLookup.Row.text);
            notes.Add(lookupNoteValue);

            var savedWoundStateAttributes = woundRepository.GetWoundStateAttributes(woundState.Id);
            foreach (var savedWoundStateAttribute in savedWoundStateAttributes)
            {
                // Stored attributes whose type is not in this state's definition version are
                // skipped rather than failing the read.
                if (woundStateVersionData.TryGetAttributeType(savedWoundStateAttribute.AttributeTypeId, out var attributeType))
                {
                    var noteDto = CreateNoteDto(savedWoundStateAttribute.Id, attributeType.DataType, attributeType.Id, savedWoundStateAttribute.Value);
                    notes.Add(noteDto);
                }
            }

            return notes;
        }

        /// <summary>
        /// Order matters: validation, then existence, then the deleted check, so a deleted record
        /// is reported as Outdated rather than silently rewritten.
        /// </summary>
        public IOperationResult<WoundStateDto> UpdateWoundState(WoundStateDto woundState)
        {
            var errors = woundStateValidator.CanUpdate(woundState);

            if (errors.Any())
            {
                return OperationResult<WoundStateDto>.Error(OperationStatus.ValidationErrors, errors.ToArray());
            }

            // Id.Value throws if Id is null; it is only reached after CanUpdate reports no errors.
            var existingWoundState = woundRepository.GetWoundState(woundState.Id.Value);

            if (existingWoundState == null)
            {
                return OperationResult<WoundStateDto>.Error(OperationStatus.DoesNotExist, "The wound state record could not be found.");
            }

            if (existingWoundState.IsDeleted)
            {
                Log.Warn($"Unable to update woundstate {existingWoundState.Id}, because it has been deleted");
                return OperationResult<WoundStateDto>.Error(OperationStatus.Outdated, new OperationError("woundState", "Unable to update wound state as it has been deleted. Please refresh."));
            }

            // Force is true here so that a change to attributes alone still writes a new copy of
            // the wound state record (see SaveWoundStateAndNotes).
            return Save(existingWoundState, woundState, true);
        }

        /// <summary>
        /// Unlike the API methods, bad input throws instead of returning an error result, and no
        /// transaction is opened here, so the writes join whatever transaction the caller holds.
        /// </summary>
        public SaveAssessmentWoundStateResult SaveAssessmentWoundState(Series assessment, List<NoteDto> woundStateNotes)
        {
            if (assessment == null)
            {
                throw new System.ArgumentNullException(nameof(assessment));
            }

            if (woundStateNotes == null)
            {
                throw new System.ArgumentNullException(nameof(woundStateNotes));
            }

            if (!assessment.HasWound)
            {
                throw new System.InvalidOperationException("Cannot save a wound state to a non wound assessment");
            }

            var existingWoundState = woundRepository.GetWoundStates(assessment.WoundFk, assessment.Id).SingleOrDefault();

            var woundStateDto = new WoundStateDto
            {
                AssessmentId = assessment.Id,
                Date = assessment.Row.CreationDate.ToOffsetDateTime(),
                Notes = woundStateNotes,
                TimeZoneId = assessment.Row.timeZoneId,
                WoundId = assessment.WoundFk
            };
            // The definition comes from the assessment's own type version, not from the DTO's
            // DefinitionVersion, and there is no version-mismatch check as in Save.
            var woundStateDefinition = assessmentTypeDataLoader.Get(assessment.AssessmentTypeVersionId);
            // Force is false, so an attribute-only change does not rewrite the record, yet it
            // still counts as Modified.
            var modified = SaveWoundStateAndNotes(woundStateDefinition, existingWoundState, woundStateDto, false).modified;

            if (!modified)
            {
                return SaveAssessmentWoundStateResult.NotModified;
            }

            return SaveAssessmentWoundStateResult.Modified;
        }

        /// <summary>
        /// Besides validation, the wound must exist; a deleted or merged patient, or a deleted
        /// wound, blocks the create only when the state is standalone.
        /// </summary>
        public IOperationResult<WoundStateDto> CreateWoundState(WoundStateDto woundState)
        {
            var errors = woundStateValidator.CanCreate(woundState);

            if (errors.Any())
            {
                return OperationResult<WoundStateDto>.Error(OperationStatus.ValidationErrors, errors.ToArray());
            }

            var wound = woundRepository.Get(woundState.WoundId.Value);
            if (wound == null)
            {
                return OperationResult<WoundStateDto>.Error(OperationStatus.DoesNotExist, "The associated wound could not be found.");
            }

            var patientStatus = patientRepository.GetObjectStatus(wound.PatientId).DomainObjectStatus;
            
            var isDeleted = patientStatus == DomainObjectStatus.Deleted || 
                            patientStatus == DomainObjectStatus.Merged ||
                            wound.IsDeleted;
            if (isDeleted)
            {
                // A state tied to an assessment is still saved even when its patient or wound is
                // deleted or merged.
                if (!woundState.AssessmentId.HasValue)
                {
                    return OperationResult<WoundStateDto>.Error(OperationStatus.Outdated, new OperationError("woundState", "The associated patient or wound has been deleted. Please refresh."));
                }
            }
            // With no existing record, the force flag has no effect because a new record always
            // counts as modified.
            return Save(null, woundState, false);
        }

        /// <summary>
        /// Skips the wound lookup and patient status checks of CreateWoundState and passes
        /// loadUpdatedWoundState false, so a successful result carries no DTO.
        /// </summary>
        public IOperationResult CreateWoundStateForNewWound(WoundStateDto woundState)
        {
            var errors = woundStateValidator.CanCreate(woundState);

            if (errors.Any())
            {
                return OperationResult.Error(OperationStatus.ValidationErrors, errors.ToArray());
            }

            return Save(null, woundState, false, false);
        }

        /// <summary>
        /// Checks run in order: unknown id is DoesNotExist, an already deleted state returns Ok
        /// without touching the database, and only then does the validator get a say.
        /// </summary>
        public async Task<IOperationResult> DeleteWoundState(System.Guid woundStateId, string reason)
        {
            var woundState = woundRepository.GetWoundState(woundStateId);
            if (woundState == null)
            {
                return OperationResult.Error(OperationStatus.DoesNotExist, new OperationError(nameof(woundStateId), "Unknown wound state id"));
            }

            if (woundState.IsDeleted)
            {
                Log.Warn($"Wound state '{woundState}' is already deleted - returning OK.");
                return OperationResult.Ok();
            }

            var errors = woundStateValidator.CanDelete(woundStateId);
            if (errors.Any())
            {
                return OperationResult.Error(OperationStatus.ValidationErrors, errors.ToArray());
            }


            // The audit scope is opened inside the transaction, and the audit action id is read
            // from AuditContext.Current while that scope is active so the deletion row is tied to
            // this audit entry; Description is the trimmed reason, or null when no reason is
            // given.
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            using (auditService.BeginAuditScope(new AuditActionDetails
            {
                Action = AuditAction.DeleteWoundState,
                ObjectId = woundStateId,
                AuditActionUnit = AuditActionUnit.ForWound(woundState.WoundId),
                Description = reason?.Trim(),
            }))
            {
                await woundRepository.DeleteWoundState(woundStateId, AuditContext.Current.AuditAction.AuditLogActionId);
                // If DeleteWoundState throws, Commit is never reached and the transaction is
                // disposed uncommitted.
                transaction.Commit();
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Ids are used in precedence order: WoundStateId, then WoundId, then PatientId, and only
        /// the chosen one is authorized and searched. For example a request with both WoundId and
        /// PatientId checks access to the wound alone and ignores the patient.
        /// </summary>
        public IOperationResult<List<WoundStateDto>> GetWoundStates(WoundStateSearchRequest request)
        {
            if (request == null)
            {
                return OperationResult<List<WoundStateDto>>.Error(OperationStatus.ValidationErrors,
                    "A wound state search request is required.");
            }

            if (!request.WoundStateId.HasValue && !request.WoundId.HasValue && !request.PatientId.HasValue)
            {
                return OperationResult<List<WoundStateDto>>.Error(OperationStatus.ValidationErrors,
                    "A wound state, wound or patient Id is required.");
            }

            if (request.WoundStateId.HasValue)
            {
                if (!authorizationService.HasAccessToResource(ResourceType.WoundState, request.WoundStateId.Value))
                {
                    return OperationResult<List<WoundStateDto>>.Error(OperationStatus.Forbidden,
                        Resources.HttpForbiddenErrorMessage);
                }

                return GetWoundState(request.WoundStateId.Value);
            }

            if (request.WoundId.HasValue)
            {
                if (!authorizationService.HasAccessToResource(ResourceType.Wound, request.WoundId.Value))
                {
                    return OperationResult<List<WoundStateDto>>.Error(OperationStatus.Forbidden,
                        Resources.HttpForbiddenErrorMessage);
                }

                return GetWoundStatesByWound(request.WoundId.Value);
            }
            else
            {
                // PatientId.Value cannot be null here because the earlier check required at least
                // one of the three ids and the other two are absent.
                if (!authorizationService.HasAccessToResource(ResourceType.Patient, request.PatientId.Value))
                {
                    return OperationResult<List<WoundStateDto>>.Error(OperationStatus.Forbidden,
                        Resources.HttpForbiddenErrorMessage);
                }

                return GetWoundStatesByPatient(request.PatientId.Value);
            }
        }

        private IOperationResult<List<WoundStateDto>> GetWoundStatesByPatient(System.Guid patientId)
        {
            var patientStatus = patientRepository.GetObjectStatus(patientId);
            // Unknown, Deleted and Merged patients are errors; any other status lists all wound
            // states for the patient.
            switch (patientStatus.DomainObjectStatus)
            {
                case DomainObjectStatus.Unknown:
                    return OperationResult<List<WoundStateDto>>.Error(OperationStatus.DoesNotExist,
                        new OperationError(nameof(patientId),
                            "The patient could not be found. Please refresh."));
                case DomainObjectStatus.Deleted:
                    return OperationResult<List<WoundStateDto>>.Error(OperationStatus.Outdated,
                        new OperationError(nameof(patientId),
                            "The associated patient has been deleted. Please refresh."));
                case DomainObjectStatus.Merged:
                    return OperationResult<List<WoundStateDto>>.Error(OperationStatus.Outdated,
                        new OperationError(nameof(patientId),
                            "The associated patient has been merged. Please refresh."));
                default:
                    var woundStates = woundRepository.GetWoundStatesForPatient(patientId);
                    var woundStateDtos = MapWoundStatesToDtos(woundStates);
                    return OperationResult<List<WoundStateDto>>.Ok(woundStateDtos);
            }
        }

        private IOperationResult<List<WoundStateDto>> GetWoundStatesByWound(System.Guid woundId)
        {
            // Here the repository returns the status value directly; there is no Merged case, so
            // any status other than Unknown or Deleted lists the wound's states.
            var woundState = woundRepository.GetObjectStatus(woundId);
            switch (woundState)
            {
                case DomainObjectStatus.Unknown:
                    return OperationResult<List<WoundStateDto>>.Error(OperationStatus.DoesNotExist,
                        new OperationError(nameof(woundId),
                            "The wound could not be found. Please refresh."));
                case DomainObjectStatus.Deleted:
                    return OperationResult<List<WoundStateDto>>.Error(OperationStatus.Outdated,
                        new OperationError(nameof(woundId),
                            "The associated wound has been deleted. Please refresh."));
                default:
                    
                    var woundStates = woundRepository.GetWoundStates(woundId);
                    var woundStateDtos = MapWoundStatesToDtos(woundStates);
                    return OperationResult<List<WoundStateDto>>.Ok(woundStateDtos);
            }
        }

        /// <summary>
        /// Used for a single state, so it asks the repository for the wound's initial state instead
        /// of inferring it from a list as MapWoundStatesToDtos does.
        /// </summary>
        private WoundStateDto MapWoundStateToDto(WoundState woundState)
        {
            var dto = woundMapper.Map(woundState);
            if (dto != null)
            {
                if (dto.AssessmentId.HasValue)
                {
                    // wound states associated with an assessment cannot be deleted on their own
                    dto.CanDelete = false;
                }
                else
                {
                    // wound states not associated with an assessment can only be deleted if they're not the 
                    // earliest wound state for the wound
                    var initialWoundState = woundRepository.GetInitialWoundStateForWound(woundState.WoundId);
                    // A standalone state is deletable exactly when it is not the wound's initial
                    // state.
                    dto.CanDelete = initialWoundState.Id != woundState.Id;
                }
            }
            return dto;
        }

        /// <summary>
        /// Computes CanDelete for a whole list without a query per item by walking it backwards and
        /// treating the first standalone state met for each wound as its earliest. This matches the
        /// initial-state rule only if the list is ordered newest first.
        /// </summary>
        private List<WoundStateDto> MapWoundStatesToDtos(IReadOnlyList<WoundState> woundStates)
        {
            var dtos = woundStates.Select(woundMapper.Map).ToList();
            var woundsVisited = new HashSet<System.Guid>();
            // Example for one wound with standalone states listed as [C, B, A]: A is met first,
            // gets false and marks the wound; B and C then get true.
            foreach (var dto in Enumerable.Reverse(dtos))
            {
                // Assessment-linked states, and DTOs without a wound id, are never deletable and
                // do not mark their wound as visited, so they are not counted when the earliest
                // standalone state is picked.
                if (dto.AssessmentId.HasValue || !dto.WoundId.HasValue)
                {
                    // wound states associated with an assessment cannot be deleted on their own
                    dto.CanDelete = false;
                }
                else if (woundsVisited.Contains(dto.WoundId.Value))
                {
                    // wound states not associated with an assessment can only be deleted if they're not the 
                    // earliest wound state for the wound
                    dto.CanDelete = true;
                }
                else
                {
                    dto.CanDelete = false;
                    woundsVisited.Add(dto.WoundId.Value);
                }
            }

            return dtos;
        }

        /// <summary>
        /// Wraps the single result in a one-element list so all three search paths share a return
        /// type.
        /// </summary>
        private IOperationResult<List<WoundStateDto>> GetWoundState(System.Guid woundStateId)
        {
            var woundState = woundRepository.GetWoundState(woundStateId);
            if (woundState == null)
            {
                Log.Warn($"Unknown wound state id '{woundStateId}'");
                return OperationResult<List<WoundStateDto>>.Error(
                    OperationStatus.DoesNotExist, new OperationError(nameof(woundStateId),
                        "The wound state could not be found. Please refresh."));                
            }

            if (woundState.IsDeleted)
            {
                return OperationResult<List<WoundStateDto>>.Error(
                    OperationStatus.Outdated, new OperationError(nameof(woundStateId),
                        "The wound state is deleted. Please refresh."));
            }

            WoundStateDto woundStateDto = MapWoundStateToDto(woundState);

            return OperationResult<List<WoundStateDto>>.Ok(new List<WoundStateDto>(){woundStateDto});
        }

        /// <summary>
        /// Shared by create and update: resolves the definition, rejects a version mismatch, writes
        /// in one transaction, then optionally reloads the saved state to return it. Any exception
        /// during resolution or the writes, including a missing wound state note or unknown lookup
        /// text, is logged and returned as a generic Error.
        /// </summary>
        private IOperationResult<WoundStateDto> Save(WoundState existingWoundState, WoundStateDto woundState, bool forceWoundStateSaveIfChildrenChanged, bool loadUpdatedWoundState = true)
        {
            System.Guid woundStateId;
            try
            {
                var woundStateAttributesDefinition = GetWoundStateDefinition(woundState);

                // A record saved under one definition version cannot be edited with another; for
                // example a stored version id that differs from the id resolved from the DTO's
                // DefinitionVersion is rejected before any write.
                if (existingWoundState != null && existingWoundState.AssessmentTypeVersionId != woundStateAttributesDefinition.AssessmentTypeVersion.Id)
                {
                    return OperationResult<WoundStateDto>.Error(OperationStatus.ValidationErrors, "Wound State version does not match edited wound state.");
                }

                using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
                {
                    woundStateId = SaveWoundStateAndNotes(woundStateAttributesDefinition, existingWoundState, woundState, forceWoundStateSaveIfChildrenChanged).woundStateId;
                    // Commit is reached only when every write succeeded; an exception leaves the
                    // transaction uncommitted when it is disposed.
                    transaction.Commit();
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Error saving wound state", ex);
                return OperationResult<WoundStateDto>.Error(OperationStatus.Error, "Unable to save the wound state because an error has occurred.");
            }

            WoundStateDto woundStateDto = null;
            // The reload runs after the commit and outside the try block; when skipped, Ok is
            // returned with a null DTO.
            if (loadUpdatedWoundState)
            {
                // reload wound state
                var createdWoundState = woundRepository.GetWoundState(woundStateId, false);
                woundStateDto = woundMapper.Map(createdWoundState);
            }
            return OperationResult<WoundStateDto>.Ok(woundStateDto);
        }

        private AssessmentTypeData GetWoundStateDefinition(WoundStateDto woundState)
        {
            // The definition id pairs the fixed wound state assessment type id with the version
            // the client sent.
            var woundStateDefinition = assessmentTypeDataLoader.Get(new AssessmentTypeVersionId(WoundStateConstants.WoundStateAssessmentTypeId, woundState.DefinitionVersion));
            return woundStateDefinition;
        }

        /// <summary>
        /// Splits the notes into the single wound state note and the attribute notes, saves the
        /// record and then its attributes, and returns the record id with whether anything was
        /// written.
        /// </summary>
        private (System.Guid woundStateId, bool modified) SaveWoundStateAndNotes(AssessmentTypeData woundStateDefinition, WoundState existingWoundState, WoundStateDto woundStateDto, bool forceWoundStateSaveIfChildrenChanged)
        {
            var woundStateAttributeTypes = woundStateDefinition.GetWoundStateAttributeSet()
                .AttributeTypes.Select(attributeType => attributeType.Id)
                .ToHashSet();
            
            var woundStateAttributeType = woundStateDefinition.GetWoundStateAttributeType();
            // SingleOrDefault throws if two notes carry the wound state attribute type; none at
            // all is rejected just below.
            var woundStateNote = woundStateDto.Notes.SingleOrDefault(note => note.AttributeTypeId == woundStateAttributeType.Id);
            if (woundStateNote == null)
            {
                throw new System.InvalidOperationException("No wound state note was provided");
            }

            // Attribute notes whose type is not in the definition's wound state attribute set are
            // dropped rather than saved.
            var attributeNotes = woundStateDto.Notes
                .Where(dto => dto.AttributeTypeId != woundStateAttributeType.Id && woundStateAttributeTypes.Contains(dto.AttributeTypeId))
                .ToList();
            
            var attributeLookup = GetWoundStateLookup(woundStateDefinition, woundStateNote);

            bool modified;
            System.Guid woundStateId;

            if (existingWoundState == null)
            {
                woundStateId = CreateWoundStateRecord(woundStateDto, attributeLookup.Id, woundStateDefinition.AssessmentTypeVersion.Id);
                modified = true;
            }
            else
            {
                woundStateId = existingWoundState.Id;
                modified = UpdateWoundStateRecord(existingWoundState, attributeLookup.Id);
            }

            var attributesModified = SaveWoundStateAttributes(woundStateId, attributeNotes);
            // Example: an update that changes only one attribute gives modified false and
            // attributesModified true, so with force on the record is rewritten with its unchanged
            // lookup id.
            if (forceWoundStateSaveIfChildrenChanged & attributesModified && !modified)
            {
                // To help record versioning: as a wound state attribute has been changed or removed, save a copy of the wound state record as well, with no changes, 
                // to indicate the modification along with a new date/time.
                woundRepository.UpdateWoundState(woundStateId, attributeLookup.Id);
            }

            // The caller sees true if either the record or any attribute was written.
            modified |= attributesModified;

            return (woundStateId, modified);
        }

        /// <summary>
        /// Finds the lookup whose trimmed text equals the note's database value, ignoring case; for
        /// example lookup text "Healed " matches a note value "healed". The note value itself is
        /// not trimmed.
        /// </summary>
        private AttributeLookup GetWoundStateLookup(AssessmentTypeData woundStateDefinition, NoteDto newWoundStateNote)
        {
            var lookups = woundStateDefinition.GetWoundStateAttributeLookups();

            // SingleOrDefault throws if two lookups match; no match raises ValidationException
            // below.
            var attributeLookup = lookups.SingleOrDefault(attributeLookup => string.Equals(attributeLookup.Text.Trim(), newWoundStateNote.Value.DatabaseValue, System.StringComparison.OrdinalIgnoreCase));
            if (attributeLookup == null)
            {
                throw new ValidationException($"Unable to find an attribute lookup with the text value of '{newWoundStateNote.Value.DatabaseValue}'");
            }

            return attributeLookup;
        }


        /// <summary>
        /// Syncs stored attributes to the notes by attribute type and reports whether any row was
        /// created, updated or deleted. Values are trimmed and null counts as empty. A note with a
        /// value creates or updates, an empty note deletes, and an equal value or an empty note
        /// with nothing saved does nothing.
        /// </summary>
        private bool SaveWoundStateAttributes(System.Guid woundStateId, IReadOnlyList<NoteDto> woundStateAttributeNotes)
        {
            // Read once before the loop, so every note is compared against the state before any
            // write in this call.
            var savedWoundStateAttributes = woundRepository.GetWoundStateAttributes(woundStateId);

            var anyAttributeChanged = false;
            foreach (var note in woundStateAttributeNotes)
            {
                //locate typeid in savedWoundStateAttributes
                var savedAttribute = savedWoundStateAttributes.FirstOrDefault(attribute => attribute.AttributeTypeId == note.AttributeTypeId);
                string value = (note.Value.DatabaseValue ?? string.Empty).Trim();

                bool testHasValue = !string.IsNullOrEmpty(value);

                var shouldSave = savedAttribute == null && testHasValue;
                var shouldUpdate = savedAttribute != null && testHasValue && savedAttribute.Value != value;
                var shouldDelete = savedAttribute != null && !testHasValue;

                if (shouldSave)
                {
                    woundRepository.CreateWoundStateAttribute(note.AttributeTypeId, woundStateId, value);
                    anyAttributeChanged = true;
                }
                else if (shouldUpdate)
                {
                    woundRepository.UpdateWoundStateAttribute(savedAttribute.Id, value);
                    anyAttributeChanged = true;
                }
                else if (shouldDelete)
                {
                    woundRepository.DeleteWoundStateAttribute(savedAttribute.Id);
                    anyAttributeChanged = true;
                }
            }

            var newNoteTypes = woundStateAttributeNotes.Select(attribute => attribute.AttributeTypeId);
            // Saved attributes whose type has no note at all are deleted. A type cleared by an
            // empty note is in newNoteTypes, so it is not deleted twice.
            var attributesToDelete = savedWoundStateAttributes.Where(attribute => !newNoteTypes.Contains(attribute.AttributeTypeId));
            foreach (var attributeToDelete in attributesToDelete)
            {
                woundRepository.DeleteWoundStateAttribute(attributeToDelete.Id);
                anyAttributeChanged = true;
            }

            return anyAttributeChanged;
        }

        /// <summary>
        /// Writes only when the chosen lookup differs from the stored one, and returns whether it
        /// wrote.
        /// </summary>
        private bool UpdateWoundStateRecord(WoundState existingWoundState, System.Guid woundStateLookupId)
        {
            if (existingWoundState.AttributeLookupId != woundStateLookupId)
            {
                woundRepository.UpdateWoundState(existingWoundState.Id, woundStateLookupId);
                return true;
            }

            return false;
        }

        private System.Guid CreateWoundStateRecord(WoundStateDto woundStateDto, System.Guid woundStateLookupId, System.Guid assessmentTypeVersionId)
        {
            // Converts the API date and time zone id into a zoned time for storage; AssessmentId
            // is passed as given, null for a standalone state.
            var zonedDateTime = DateHelper.FromApi(timeZoneProvider, woundStateDto.Date, woundStateDto.TimeZoneId);
            var createdWoundState = woundRepository.CreateWoundState(woundStateDto.WoundId.Value, woundStateLookupId, zonedDateTime, assessmentTypeVersionId, woundStateDto.AssessmentId);
            return createdWoundState.Id;
        }

        /// <summary>
        /// Wraps a stored string in a NoteValue of the given data type, always under the
        /// attribute-only assessment kind.
        /// </summary>
        private static NoteDto CreateNoteDto(System.Guid id, AttributeTypeDataType type, System.Guid attributeTypeId,
            string value)
        {
            NoteDto noteDto = new NoteDto
            {
                AttributeTypeId = attributeTypeId,
                Value = NoteValue.CreateFromDatabase(type, id, value,
                    AssessmentType.Type.AttributeOnlyAssessment),
            };

            return noteDto;
        }
    }
}
