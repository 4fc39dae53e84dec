/*
 * Serves patient records to the API: it lists patients visible to a user, creates and updates
 * patients from notes DTOs checked against assessment definitions, deletes and merges patients,
 * and runs the home-user access-code flow. Create and Update run their own checks, then share
 * SavePatient, which validates and settles the unit before SavePatientAndNotes writes everything
 * in one transaction. Each notes DTO passes through SavePatientNote, whose attribute row map then
 * feeds SaveAttributeFileNotes and SaveUserListNotes, so those two must run after it.
 * DeletePatient and MergePatients open an audit scope and hand AuditContext.Current's action id to
 * the repository, so the repository call must stay inside that scope.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Silhouette.Api.Assessment;
using Silhouette.Api.Assessment.Dtos;
using Silhouette.Api.AttributeFile;
using Silhouette.Api.Authorization;
using Silhouette.Api.Config;
using Silhouette.Api.Image;
using Silhouette.Api.Image.Dtos;
using Silhouette.Api.Note;
using Silhouette.Api.Patient.Dtos;
using Silhouette.Api.Wound;
using Silhouette.Api.Wound.Dto;
using Silhouette.Common.OperationHandling;
using Silhouette.Common.Util;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;
using Domain = Silhouette.DataAccess.Domain;

using NodaTime;
using log4net;

namespace Silhouette.Api.Patient
{
    public partial class PatientService : IPatientService
    {
        /// <summary>
        /// One logger shared by all instances; it receives the timing wrapper's output, the
        /// warnings about skipped creates and missing files, and the access-attempt messages.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(PatientService));

        private static readonly LocalDate MinDob = new LocalDate(1800, 01, 01);

        private readonly IAuthorizationService authorizationService;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        private readonly IAuditService auditService;

        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IPatientNoteRepository patientNoteRepository;
        private readonly IImageCaptureRepository imageCaptureRepository;
        private readonly IAttributeRepository attributeRepository;
        private readonly IAssessmentService assessmentService;
        private readonly IPatientRepository patientRepository;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly ISystemEventRepository systemEventRepository;
        private readonly IClock clock;
        private readonly IWoundMapper woundMapper;
        private readonly IApplicationSettings applicationSettings;
        private readonly IStaffUserRepository staffUserRepository;
        private readonly IAttributeFileService attributeFileService;

        /// <summary>
        /// Every dependency is required: a null argument throws ArgumentNullException naming that
        /// parameter, so a wiring mistake fails when the service is built rather than on first use.
        /// </summary>
        public PatientService(IImageCaptureRepository imageCaptureRepository, IAssessmentService assessmentService, IPatientRepository patientRepository, IAssessmentRepository assessmentRepository, IClock clock, IWoundMapper woundMapper, IApplicationSettings applicationSettings, IStaffUserRepository staffUserRepository, IAuthorizationService authorizationService, IClaimsPrincipalProvider claimsPrincipalProvider, IAuditService auditService, IAssessmentTypeDataLoader assessmentTypeDataLoader, IPatientNoteRepository patientNoteRepository, IAttributeFileService attributeFileService, ISystemEventRepository systemEventRepository, IAttributeRepository attributeRepository)
        {
            this.imageCaptureRepository = imageCaptureRepository ?? throw new ArgumentNullException(nameof(imageCaptureRepository));
            this.assessmentService = assessmentService ?? throw new ArgumentNullException(nameof(assessmentService));
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
            this.woundMapper = woundMapper ?? throw new ArgumentNullException(nameof(woundMapper));
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
            this.authorizationService = authorizationService ?? throw new ArgumentNullException(nameof(authorizationService));
            this.claimsPrincipalProvider = claimsPrincipalProvider ?? throw new ArgumentNullException(nameof(claimsPrincipalProvider));
            this.auditService = auditService ?? throw new ArgumentNullException(nameof(auditService));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
            this.patientNoteRepository = patientNoteRepository ?? throw new ArgumentNullException(nameof(patientNoteRepository));
            this.attributeFileService = attributeFileService ?? throw new ArgumentNullException(nameof(attributeFileService));
            this.staffUserRepository = staffUserRepository ?? throw new ArgumentNullException(nameof(staffUserRepository));
            this.systemEventRepository = systemEventRepository ?? throw new ArgumentNullException(nameof(systemEventRepository));
            this.attributeRepository = attributeRepository ?? throw new ArgumentNullException(nameof(attributeRepository));
        }

        /// <summary>
        /// Returns one page of patient bubbles in a single pass: patients are selected first, then
        /// wounds for that whole page in one batched query when loadWounds is set, then pin flags
        /// for clinical users. The wound dictionary and pin set stay null when not loaded, and the
        /// mapper receives them as null.
        /// </summary>
        public PatientBubbleDto[] PatientList(PageRows pageRows, string query, SilhouetteUserInfo user, bool applyShortlistFilter = false, bool loadWounds = false, IEnumerable<Guid> units = null, LocalDate? dob = null)
        {
            using (new StopwatchWrapper($"GET Patient List. Load Wounds: {loadWounds}  Start Row: {pageRows.StartRow}  End Row: {pageRows.EndRow}", Log, ignoreExceptions: false))
            {
                // units stays null when not supplied rather than becoming an empty array, and the
                // page bounds come straight from pageRows.
                var allPatients = Domain.Patient.SelectAllVisibleToUser(query, pageRows.StartRow, pageRows.EndRow, user, applyShortlistFilter, units?.ToArray(), false, dob);

                Dictionary<Guid, Domain.Wound[]> woundsDictionary = null;
                if (loadWounds)
                {
                    var allWounds = Domain.Wound.SelectWoundsForPatients(allPatients.Select(p => p.Id).ToList());
                    // Each patient's wounds are keyed by patient id and ordered by woundIndex,
                    // with a missing index sorted last through int.MaxValue and ties broken by
                    // serverChangeDate. For example, indexes 2, null, 1 give the order 1, 2, null.
                    // Patients with no wounds get no key at all.
                    woundsDictionary = allWounds.GroupBy(wound => wound.Row.patientFk)
                        .ToDictionary(grouping => grouping.Key,
                            grouping => grouping.OrderBy(w => w.Row.woundIndex ?? int.MaxValue).ThenBy(w => w.Row.serverChangeDate).ToArray());
                }

                HashSet<Guid> pinnedPatients = null;
                // Pins are loaded only for a clinical user who also has a staff user id; in every
                // other case pinnedPatients remains null.
                if (user.IsClinicalUser)
                {
                    if (user.StaffUserId != null)
                    {
                        pinnedPatients = Domain.StaffUserPatientShortlistPin.SelectByUser((Guid)user.StaffUserId).Select(p => p.PatientId).ToHashSet();
                    }
                }

                return MapToPatientBubbleDto(allPatients, woundsDictionary, pinnedPatients);
            }
        }

        /// <summary>
        /// Deletes inside a Serializable transaction so that two requests for the same patient are
        /// handled one after the other; the later one finds IsDeleted set and returns Ok. An
        /// unknown id gives NotFound. If the repository delete throws, Commit is never reached.
        /// </summary>
        public async Task<IOperationResult> DeletePatient(Guid patientId, string reason)
        {
            using (DatabaseTransaction transaction = new DatabaseTransaction(IsolationLevel.Serializable))
            {
                Domain.Patient patient = patientRepository.Get(patientId, true);

                if (patient == null)
                {
                    return OperationResult.Error(OperationStatus.NotFound);
                }

                // Prevent duplicate calls
                if (patient.IsDeleted)
                {
                    return OperationResult.Ok(); // hit when the second request goes through
                }

                // The patient and what hangs off it are deleted by the repository under the
                // delete's audit action, which carries the reason.
                using (auditService.BeginAuditScope(new AuditActionDetails
                {
                    Action = AuditAction.DeletePatient,
                    ObjectId = patient.Id,
                    Reason = reason,
                    AuditActionUnit = AuditActionUnit.ForUnit(patient.UnitId)
                }))
                {
                    // AuditContext.Current is read inside the using block so that it holds the
                    // scope just begun; the repository records its work under that action id,
                    // which also carries the reason.
                    await patientRepository.Delete(patientId, AuditContext.Current.AuditAction.AuditLogActionId);
                }

                // Commit runs after the audit scope has been disposed and only after the awaited
                // delete has completed.
                transaction.Commit();
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Checks run in this order: DTO present, definition found, definition not a draft, and
        /// assessment type equal to the patient details type. A supplied PatientId that already
        /// exists returns Ok with that id and saves none of the notes, so a repeated create does
        /// not duplicate the patient. A unit id is required before a patient is built.
        /// </summary>
        public IOperationResult<Guid> Create(PatientNotesDto patientNote)
        {
            if (patientNote == null)
            {
                return OperationResult<Guid>.Error(OperationStatus.BadRequest, "A patient notes DTO is required.");
            }

            var (exists, assessmentTypeData) = assessmentTypeDataLoader.TryGet(patientNote.GetAssessmentTypeVersionId());
            if (!exists)
            {
                return OperationResult<Guid>.Error(OperationStatus.BadRequest, $"Unable to load assessment definition: {patientNote.GetAssessmentTypeVersionId()}");
            }

            if (assessmentTypeData.IsDraft())
            {
                return OperationResult<Guid>.Error(OperationStatus.BadRequest, "Cannot save data using a draft assessment definition.");
            }

            if (patientNote.AssessmentTypeId != PatientDetailsIds.DetailsAssessmentTypeId)
            {
                var msg = $"Incorrect assessment type ID ({patientNote.AssessmentTypeId}) provided for new patient.";
                return OperationResult<Guid>.Error(OperationStatus.BadRequest, msg);
            }

            // Guid.Empty means the caller chose no id, so no lookup is made and a new id is
            // generated below.
            var patient = patientNote.PatientId != Guid.Empty ? patientRepository.Get(patientNote.PatientId) : null;
            if (patient != null)
            {
                Log.Warn($"Patient '{patientNote.PatientId}' already exists and will not be created again.");
                return OperationResult<Guid>.Ok(patient.Id);
            }

            var unitId = GetUnitId(patientNote);
            if (!unitId.HasValue)
            {
                return OperationResult<Guid>.Error(OperationStatus.BadRequest, "A unit ID is required.");
            }

            // A caller-supplied id is kept for the new patient; otherwise CreateNew assigns one.
            patient = patientNote.PatientId != Guid.Empty ? Domain.Patient.CreateNew(patientNote.PatientId, unitId.Value) : Domain.Patient.CreateNew(unitId.Value);

            // The DTO is given the final id so that it matches the patient record when it is
            // saved.
            patientNote.PatientId = patient.Id;

            return SavePatient(patient, patientNote);
        }

        /// <summary>
        /// Unlike Create, Update accepts any assessment type, but it needs a non-empty patient id
        /// and resource access. Access is checked before the definition or the patient is loaded,
        /// so an unauthorized caller gets Forbidden even for an id that does not exist. A deleted
        /// patient returns Conflict carrying its id.
        /// </summary>
        public IOperationResult<Guid> Update(PatientNotesDto patientNote)
        {
            if (patientNote == null)
            {
                return OperationResult<Guid>.Error(OperationStatus.BadRequest, "A patient notes DTO is required.");
            }

            // Check if patient note ID is at least not an empty guid
            if (patientNote.PatientId == Guid.Empty)
            {
                return OperationResult<Guid>.Error(OperationStatus.BadRequest, "A patient ID is required.");
            }

            // Check if user has access to this resource
            if (!authorizationService.HasAccessToResource(ResourceType.Patient, patientNote.PatientId))
            {
                return OperationResult<Guid>.Error(OperationStatus.Forbidden, Resources.HttpForbiddenErrorMessage);
            }

            var (exists, assessmentTypeData) = assessmentTypeDataLoader.TryGet(patientNote.GetAssessmentTypeVersionId());
            if (!exists)
            {
                return OperationResult<Guid>.Error(OperationStatus.BadRequest, $"Unable to load assessment definition: {patientNote.GetAssessmentTypeVersionId()}");
            }

            if (assessmentTypeData.IsDraft())
            {
                return OperationResult<Guid>.Error(OperationStatus.BadRequest, "Cannot save data using a draft assessment definition.");
            }

            var patient = patientRepository.Get(patientNote.PatientId);
            if (patient == null)
            {
                return OperationResult<Guid>.Error(OperationStatus.NotFound);
            }

            if (patient.IsDeleted)
            {
                return OperationResult<Guid>.Conflict(patient.Id);
            }

            return SavePatient(patient, patientNote);
        }

        /// <summary>
        /// Shared tail of Create and Update. A ValidationException from ValidateNotes becomes
        /// BadRequest with its message, and other exceptions propagate. For details notes the unit
        /// id is read again and written to patient.UnitId, so an update can move a patient to
        /// another unit. Notes of other types leave the unit unchanged.
        /// </summary>
        private IOperationResult<Guid> SavePatient(Domain.Patient patient, PatientNotesDto patientNote)
        {
            try
            {
                ValidateNotes(patientNote);
            }
            catch (ValidationException e)
            {
                return OperationResult<Guid>.Error(OperationStatus.BadRequest, e.Message);
            }

            if (patientNote.AssessmentTypeId == PatientDetailsIds.DetailsAssessmentTypeId)
            {
                var unitId = GetUnitId(patientNote);
                if (!unitId.HasValue)
                {
                    return OperationResult<Guid>.Error(OperationStatus.BadRequest, "A unit ID is required.");
                }

                patient.UnitId = unitId.Value;
            }

            // Wraps the single DTO in an array because SavePatientAndNotes handles any number of
            // note sets in one transaction.
            SavePatientAndNotes(patient, new[] {patientNote});

            return OperationResult<Guid>.Ok(patient.Id);
        }

        /// <summary>
        /// Writes a patient and several note sets in one ReadCommitted transaction that is
        /// committed only at the end. A new patient needs exactly one details DTO: none throws
        /// InvalidOperationException here, and more than one makes Single throw. The new patient
        /// row is mapped, given a generated domain id when configured, and saved before any note
        /// references it. Existing patients are saved only if something changed.
        /// </summary>
        public void SavePatientAndNotes(Domain.Patient patient, IReadOnlyList<PatientNotesDto> patientNotesDtos)
        {
            if (patient == null)
            {
                throw new ArgumentNullException(nameof(patient));
            }

            if (patientNotesDtos == null)
            {
                throw new ArgumentNullException(nameof(patientNotesDtos));
            }

            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                // Records the state on entry, because the branches below need to know whether the
                // patient started out new after it has already been saved.
                var isNewPatient = patient.IsNew;

                // New patients must have the Patient Details Assessment Type
                if (patient.IsNew)
                {
                    // Without a details DTO a new patient would have no fields mapped onto its
                    // record, so the call is refused.
                    if (patientNotesDtos.All(patientNotesDto => patientNotesDto.AssessmentTypeId != PatientDetailsIds.DetailsAssessmentTypeId))
                    {
                        throw new InvalidOperationException("Cannot create a new patient without providing the Details Assessment Type PatientNote");
                    }

                    var patientNotesDto = patientNotesDtos.Where(pn => pn.AssessmentTypeId == PatientDetailsIds.DetailsAssessmentTypeId).Single();
                    var detailsAssessmentTypeData = assessmentTypeDataLoader.Get(patientNotesDto.GetAssessmentTypeVersionId());

                    PatientMapper.MapNotesToPatientRecord(detailsAssessmentTypeData, patient, patientNotesDto.Notes);

                    GenerateIdForDomainId(patient, detailsAssessmentTypeData);

                    patientRepository.Save(patient, true);
                }

                var hasPatientChanges = false;
                foreach (var patientNotesDto in patientNotesDtos)
                {
                    var saveResult = SavePatientNote(patient, patientNotesDto);

                    // Any one DTO that reports a change marks the whole patient as changed.
                    hasPatientChanges = hasPatientChanges || saveResult.Modified;

                    // Both child savers run after SavePatientNote because they look up the
                    // attribute row ids it has just recorded in saveResult.
                    SaveAttributeFileNotes(patientNotesDto, saveResult);
                    SaveUserListNotes(patientNotesDto, saveResult);
                }

                var generateIdsForOtherPatientNotes = false;
                if (isNewPatient)
                {
                    generateIdsForOtherPatientNotes = GenerateIdsForOtherPatientNotes(patient);
                }

                hasPatientChanges = hasPatientChanges || generateIdsForOtherPatientNotes;

                // A new patient was already saved above. An existing one is saved once, and only
                // when some note changed or its own fields are dirty, for example after details
                // mapping or a unit change.
                if (!isNewPatient)
                {
                    if (hasPatientChanges || patient.IsDirty)
                    {
                        patientRepository.Save(patient, true);
                    }
                }

                transaction.Commit();
            }
        }

        private void GenerateIdForDomainId(Domain.Patient patient, AssessmentTypeData assessmentTypeData)
        {
            if (!ApiSettings.IsConnect)
            {
                var attributeType = assessmentTypeData?.AttributeTypes?.FirstOrDefault(at => at.AttributeTypeKey == PatientAttributeTypes.PatientId);
                if (attributeType?.IsIdAutoGenerated == true)
                {
                    patient.Row.domainId = attributeRepository.GetAttributeTypeGeneratedId(attributeType.Id);
                }
            }
        }

        private bool GenerateIdsForOtherPatientNotes(Domain.Patient patient)
        {
            var patientAttributeWasCreated = false;
            var patientNoteAssessmentTypeVersions = assessmentRepository.GetActivePatientNoteAssessmentTypeVersions();
            foreach (var assessmentTypeVersion in patientNoteAssessmentTypeVersions)
            {
                var attributeTypes = assessmentTypeDataLoader.Get(assessmentTypeVersion.Id).AttributeTypes;

                // find the patient note by assessment type
                var patientNote = patientNoteRepository.GetByPatientAndAssessmentType(patient.Id, assessmentTypeVersion.AssessmentTypeId);

                foreach (var attributeType in attributeTypes)
                {
                    if (attributeType.IsIdAutoGenerated && attributeType.AttributeTypeKey != PatientAttributeTypes.PatientId)
                    {
                        // A note is created lazily, at most once per version, and then reused for
                        // the remaining attribute types of that version.
                        patientNote = patientNote ?? patientNoteRepository.CreatePatientNote(patient.Id, assessmentTypeVersion.Id);
                        // An attribute that already exists for this note and type is left as it is
                        // and never overwritten.
                        var attribute = Domain.PatientAttribute.SelectByPatientNote(patientNote.Id).Where(pa => pa.attributeTypeFk == attributeType.Id).FirstOrDefault();
                        // Get the attribute by patient note and attribute Id and set it if required
                        if (attribute is null)
                        {
                            var newPatientAttribute = Domain.PatientAttribute.CreateNew(patientNote.Id, attributeType.Id);
                            newPatientAttribute.value = !ApiSettings.IsConnect ? attributeRepository.GetAttributeTypeGeneratedId(attributeType.Id) : string.Empty;
                            patientAttributeWasCreated = true;
                            newPatientAttribute.Save(true);
                        }
                    }
                }
            }

            return patientAttributeWasCreated;
        }

        /// <summary>
        /// Handles only notes whose attribute type is in the definition and has the UserList data
        /// type; all other notes are skipped.
        /// </summary>
        private void SaveUserListNotes(PatientNotesDto patientNotesDto, SavePatientNoteResult saveResult)
        {
            var assessmentTypeData = assessmentTypeDataLoader.Get(patientNotesDto.GetAssessmentTypeVersionId());

            foreach (var note in patientNotesDto.Notes)
            {
                if (assessmentTypeData.TryGetAttributeType(note.AttributeTypeId, out var attributeType) && attributeType.DataType == AttributeTypeDataType.UserList)
                {
                    SaveUserListNote(note, saveResult.AttributeRowMap);
                }
            }
        }

        /// <summary>
        /// Brings the stored user-list rows for one attribute into line with the note: rows not
        /// matched are deleted, matched rows are updated, and new entries are created. It returns
        /// early when the map holds no row id for the attribute type, meaning SavePatientNote
        /// recorded no row for it, for example when the value was empty.
        /// </summary>
        private void SaveUserListNote(NoteDto note, AttributeTypeToAttributeRowMap attributeRowMap)
        {
            if (!attributeRowMap.TryGetAttributeRowId(note.AttributeTypeId, out var attributeRowId))
            {
                // Nothing to save
                return;
            }

            // Cleanup all user attributes

            var existingUserList = Domain.PatientAttributeUserList.GetByPatientAttributeId(attributeRowId);
            // Duplicates in the incoming list are removed first, as judged by
            // UserListNoteValueComparer, so a repeated entry does not create two rows.
            var userListValues = note.Value.UserListValues.Distinct(new UserListNoteValueComparer()).ToList();

            // Existing rows that match no incoming value are the ones to delete; the match is done
            // by ContainsUserAttribute.
            var notUserList = existingUserList.Where(userListAttribute => !userListValues.ContainsUserAttribute(userListAttribute)).ToList();
            foreach (var userAttributeToRemove in notUserList)
            {
                userAttributeToRemove.Delete();
            }

            // Create and/or update user attributes

            foreach (var userList in userListValues)
            {
                var userAttribute = existingUserList.FirstOrDefaultUserAttribute(userList);
                if (userAttribute == null)
                {
                    userAttribute = Domain.PatientAttributeUserList.Create(attributeRowId, userList.Name, userList.StaffUserId);
                }
                else
                {
                    // A matched row keeps its identity, and only its staff user id and name are
                    // overwritten from the note.
                    userAttribute.StaffUserId = userList.StaffUserId;
                    userAttribute.Name = userList.Name;
                }
                userAttribute.Save();
            }
        }

        /// <summary>
        /// Same filter as SaveUserListNotes, applied to the AttributeFile data type.
        /// </summary>
        private void SaveAttributeFileNotes(PatientNotesDto patientNotesDto, SavePatientNoteResult saveResult)
        {
            var assessmentTypeData = assessmentTypeDataLoader.Get(patientNotesDto.GetAssessmentTypeVersionId());

            foreach (var note in patientNotesDto.Notes)
            {
                if (assessmentTypeData.TryGetAttributeType(note.AttributeTypeId, out var attributeType) && attributeType.DataType == AttributeTypeDataType.AttributeFile)
                {
                    SaveAttributeFileNote(note, saveResult.AttributeRowMap);
                }
            }
        }

        /// <summary>
        /// Brings one attribute's file associations into line with the files the note marks as
        /// attached. Files that are not attached count as removed.
        /// </summary>
        private void SaveAttributeFileNote(NoteDto note, AttributeTypeToAttributeRowMap attributeRowMap)
        {
            if (!attributeRowMap.TryGetAttributeRowId(note.AttributeTypeId, out var attributeRowId))
            {
                // Nothing to save
                return;
            }

            // Only files flagged IsAttached count; a file present but not attached is treated as
            // removed and is cleaned up below.
            var newIds = new HashSet<Guid>(note.Value.AttributeFiles.Where(file=>file.IsAttached).Select(file => file.Id));

            // Cleanup PatientAttributeAttributeFile where the AttributeFileDto is no longer in the new note value.
            // Also delete the associated Silhouette.DataAccess.Domain.AttributeFile because it will exist on the device
            // and if a file is only attached to removed patient attributes we don't need to continue to persist it.
            var existingNotAttached = Domain.PatientAttributeAttributeFile.GetByPatientAttributeId(attributeRowId);
            // The fetched associations can include rows flagged isDeleted, since the loop below
            // clears that flag when a file is attached again.
            var attributeFilesToRemove = existingNotAttached.Where(attributeFile => !newIds.Contains(attributeFile.AttributeFileId)).ToArray();
            foreach (var attributeFile in attributeFilesToRemove)
            {
                attributeFile.Delete();
                // Removing an association also deletes the stored file, including from the file
                // system.
                attributeFileService.Delete(attributeFile.AttributeFileId, deleteFromFileSystem: true);
            }

            // Ensure all rows exist and are up-to-date
            foreach (var attributeFile in note.Value.AttributeFiles.Where(file=>file.IsAttached))
            {
                var storedFile = Domain.AttributeFile.Load(attributeFile.Id);
                // A file that is gone from storage is logged and skipped, so no association points
                // at a missing AttributeFile.
                if (storedFile == null)
                {
                    Log.Warn($"The file attached to the patient notes is ignored because the associated AttributeFile was deleted already. Refer to patientAttributeId '{attributeRowId}' and attributeFileFK '{attributeFile.Id}'.");
                    continue;
                }

                var existing = existingNotAttached.FirstOrDefault(a => a.AttributeFileId == attributeFile.Id);
                if (existing == null)
                {
                    // Create a new record for this association
                    existing = Domain.PatientAttributeAttributeFile.CreateNew(attributeRowId, attributeFile.Id);
                }
                else
                {
                    // The attribute was previously detached, set it as attached.
                    existing.Row.isDeleted = false;
                }
                // Saves either the new association or the restored one.
                existing.Save();
            }
        }

        /// <summary>
        /// Returns null, which callers turn into BadRequest, when there is no note for the unit
        /// attribute, its value is blank, it is not a GUID, or it is Guid.Empty. For example, "abc"
        /// gives null. A definition without a unit attribute throws instead, and two unit notes
        /// make SingleOrDefault throw.
        /// </summary>
        private Guid? GetUnitId(PatientNotesDto patientNote)
        {
            var unitAttribute = GetUnitAttribute(patientNote);
            var unitIdNote = patientNote.Notes.SingleOrDefault(noteDto => noteDto.AttributeTypeId == unitAttribute.Id);
            if (unitIdNote == null)
            {
                return null;
            }
            var unitIdValue = unitIdNote.Value?.DatabaseValue;
            if (string.IsNullOrWhiteSpace(unitIdValue))
            {
                return null;
            }

            if (!Guid.TryParse(unitIdValue, out var unitId) || unitId == Guid.Empty)
            {
                return null;
            }

            return unitId;
        }

        /// <summary>
        /// Looks the unit attribute up by key in the note's definition; its absence is a definition
        /// error and throws InvalidOperationException rather than returning null.
        /// </summary>
        private AttributeType GetUnitAttribute(PatientNotesDto patientNote)
        {
            var assessmentTypeData = assessmentTypeDataLoader.Get(patientNote.GetAssessmentTypeVersionId());
            if (assessmentTypeData.TryGetAttributeTypeByAttributeTypeKey(PatientAttributeTypes.Unit, out var unitAttribute))
            {
                return unitAttribute;
            }

            throw new InvalidOperationException("Missing Unit Attribute From assessment Definition");
        }

        /// <summary>
        /// Runs the assessment service's general note validation, then passes the date-of-birth
        /// value to ValidateDateOfBirthRange when the definition has a DOB attribute. If there is
        /// no DOB note, null is passed.
        /// </summary>
        private void ValidateNotes(PatientNotesDto assessment)
        {
            var assessmentTypeData = assessmentTypeDataLoader.Get(assessment.GetAssessmentTypeVersionId());

            // Patients do not have groups just pass in a null
            this.assessmentService.ValidateNotes(assessment);

            // DOB additional validation
            var hasDobAttribute = assessmentTypeData.TryGetAttributeTypeByAttributeTypeKey(PatientAttributeTypes.DateOfBirth, out var dobAttributeType);

            if (hasDobAttribute)
            {
                // SingleOrDefault throws if the DTO carries two notes for the DOB attribute.
                var dobNote = assessment.Notes.SingleOrDefault(n => n.AttributeTypeId == dobAttributeType.Id);
                ValidateDateOfBirthRange(dobNote?.Value.DateValue);
            }
        }

        /// <summary>
        /// Saves one notes DTO as a patient note and its attribute rows, and returns whether
        /// anything changed. Details fields go to the patient record first. A note stored under
        /// another definition version has its old attributes deleted and is moved to the new
        /// version; a missing note is created. The attribute map records every row written or
        /// deleted for the child savers.
        /// </summary>
        private SavePatientNoteResult SavePatientNote(Domain.Patient patient, PatientNotesDto patientNotesDto)
        {
            var assessmentTypeData = assessmentTypeDataLoader.Get(patientNotesDto.GetAssessmentTypeVersionId());
            if (patientNotesDto.AssessmentTypeId == PatientDetailsIds.DetailsAssessmentTypeId)
            {
                PatientMapper.MapNotesToPatientRecord(assessmentTypeData, patient, patientNotesDto.Notes);
            }

            var patientNote = patientNoteRepository.GetByPatientAndAssessmentType(patient.Id, patientNotesDto.AssessmentTypeId);

            var modified = false;
            IReadOnlyList<PatientAttribute> existingAttributes = new List<PatientAttribute>();
            if (patientNote != null)
            {
                existingAttributes = patientNoteRepository.GetPatientAttributes(patientNote.Id);

                // After a version change the old rows may not fit the new definition, so they are
                // all removed and recreated from the DTO.
                if (patientNote.AssessmentTypeVersionId != assessmentTypeData.AssessmentTypeVersion.Id)
                {
                    // Delete the old attributes with the other note type. We will recreate them.
                    DeletePatientNoteAttributes(patientNote.AssessmentTypeVersionId, existingAttributes);
                    existingAttributes = new List<PatientAttribute>();
                    patientNote.AssessmentTypeVersionId = assessmentTypeData.AssessmentTypeVersion.Id;
                    patientNote.Save();
                    modified = true;
                }
            }
            else
            {
                modified = true;
                patientNote = patientNoteRepository.CreatePatientNote(patient.Id, assessmentTypeData.AssessmentTypeVersion.Id);
            }

            var attributeMap = new AttributeTypeToAttributeRowMap();

            foreach (var note in patientNotesDto.Notes)
            {
                // Attribute types missing from the definition are ignored, and patient-table
                // attributes are skipped because MapNotesToPatientRecord has already written them
                // to the patient row.
                if (!assessmentTypeData.TryGetAttributeType(note.AttributeTypeId, out var attributeType) || PatientAttributeTypes.IsPatientTableAttribute(attributeType.AttributeTypeKey))
                {
                    continue;
                }

                var existingAttribute = existingAttributes.FirstOrDefault(attribute => attribute.attributeTypeFk == note.AttributeTypeId);

                // Do not save patient attributes empty value
                var noteValue = note.Value.DatabaseValue?.Trim();
                // Values are trimmed, and empty or whitespace-only ones are not stored. Such a
                // type also stays out of the map, so an existing row for it is deleted below. For
                // example, a stored "A" followed by a note of "  " removes the row.
                var shouldSaveAttribute = !string.IsNullOrEmpty(noteValue);
                if (!shouldSaveAttribute)
                {
                    continue;
                }

                if (existingAttribute != null)
                {
                    // If the patient already has a note with this attribute, overwrite it with the new value.
                    existingAttribute.value = noteValue;
                    attributeMap.Add(note.AttributeTypeId, existingAttribute.Id);
                    // The row is saved only when the assignment left it dirty, so an unchanged
                    // value does not count as a modification.
                    if (existingAttribute.IsDirty)
                    {
                        modified = true;
                        existingAttribute.Save(true);
                    }
                }
                else
                {
                    modified = true;
                    var newRow = Domain.PatientAttribute.CreateNew(patientNote.Id, note.AttributeTypeId);
                    newRow.value = noteValue;
                    newRow.Save(true);
                    attributeMap.Add(note.AttributeTypeId, newRow.Id);
                }
            }

            // Delete any attributes in the database that aren't in the dto note list
            var attributesToDelete = existingAttributes.Where(attr => !attributeMap.TryGetAttributeRowId(attr.attributeTypeFk, out _));
            foreach (var attr in attributesToDelete)
            {
                modified = true;
                attr.Delete(false);
                // Deleted rows are still recorded in the returned map.
                attributeMap.Add(attr.attributeTypeFk, attr.Id);
            }

            return new SavePatientNoteResult(patientNote, modified, attributeMap);
        }

        /// <summary>
        /// Uses the old version's definition to learn each attribute's data type, removes file
        /// associations or user-list rows first, and then deletes the attribute itself. Attributes
        /// whose type is not in that definition are still deleted. Unlike SaveAttributeFileNote,
        /// this path does not call attributeFileService to delete the stored files.
        /// </summary>
        private void DeletePatientNoteAttributes(Guid assessmentTypeVersionId, IReadOnlyList<PatientAttribute> existingAttributes)
        {
            var assessmentTypeData = assessmentTypeDataLoader.Get(assessmentTypeVersionId);
            foreach (var existingAttribute in existingAttributes)
            {
                if (assessmentTypeData.TryGetAttributeType(existingAttribute.attributeTypeFk, out var at))
                {
                    if (at.DataType == AttributeTypeDataType.AttributeFile)
                    {
                        var attributeFiles = Domain.PatientAttributeAttributeFile.GetByPatientAttributeId(existingAttribute.Id);
                        foreach (var attachment in attributeFiles)
                        {
                            attachment.Delete();
                        }
                    }
                    else if (at.DataType == AttributeTypeDataType.UserList)
                    {
                        var userAttributes = Domain.PatientAttributeUserList.GetByPatientAttributeId(existingAttribute.Id);
                        foreach (var userAttribute in userAttributes)
                        {
                            userAttribute.Delete();
                        }
                    }
                }
                existingAttribute.Delete(false);
            }
        }

        /// <summary>
        /// Carries SavePatientNote's outcome: the note, whether anything changed, and the
        /// attribute-type-to-row map the child savers read.
        /// </summary>
        private sealed class SavePatientNoteResult
        {
            public Domain.PatientNote PatientNote { get; }
            public AttributeTypeToAttributeRowMap AttributeRowMap { get; }
            public bool Modified { get; }

            public SavePatientNoteResult(Domain.PatientNote patientNote, bool modified, AttributeTypeToAttributeRowMap attributeRowMap)
            {
                PatientNote = patientNote;
                Modified = modified;
                AttributeRowMap = attributeRowMap;
            }
        }

        /// <summary>
        /// Maps every wound of the patient with woundMapper.Map; GetAllWoundsForExport does the
        /// same with MapForExport.
        /// </summary>
        public WoundDto[] GetAllWounds(Guid patientId)
        {
            var wounds = Domain.Wound.SelectByPatient(patientId);
            return wounds.Select(woundMapper.Map).ToArray();
        }

        public WoundCreateDto[] GetAllWoundsForExport(Guid patientId)
        {
            var wounds = Domain.Wound.SelectByPatient(patientId);
            return wounds.Select(woundMapper.MapForExport).ToArray();
        }

        /// <summary>
        /// Returns the patient's unassigned images, each mapped with its outlines and rulers, which
        /// costs two extra queries per image. IOS3d images are kept only when the user accepted the
        /// image set, and Mobile2D only when AcceptedByUser is true, so missing Mobile2D data drops
        /// the image. All other types pass.
        /// </summary>
        public ImageDto[] GetAllRawImages(Guid patientId)
        {
            var images = imageCaptureRepository.GetUnassignedByPatient(patientId, applicationSettings.IsConnect());
            var dtos = images.Select(image => ImageMapper.MapImage(image, Domain.Outline.SelectByImageCaptureId(image.Id), Domain.Ruler.SelectByImageCapture(image.Id))).ToArray();
            // Front end doesn't seem to be able to handle processing these and also typically they don't want to view these 2 image types.
            var filteredDtos = dtos.Where(img => (img.ImageType != ImageType.IOS3d || img.StructureFromMotionData.ImageSetAcceptedByUser) && (img.ImageType != ImageType.Mobile2D || img.Mobile2DImageData?.AcceptedByUser == true));
            return filteredDtos.ToArray();
        }

        /// <summary>
        /// Merges the source patient into the target in one transaction with default isolation. A
        /// missing source or target throws KeyNotFoundException instead of returning an error
        /// result. Commit runs inside the audit scope and only after the awaited merge succeeds,
        /// and the target id is returned.
        /// </summary>
        public async Task<IOperationResult<Guid>> MergePatients(MergePatientRequest request)
        {
            using var transaction = new DatabaseTransaction();
            var source = patientRepository.Get(request.SourcePatientId);

            if (source == null)
            {
                throw new KeyNotFoundException($"Patient does not exist with Id '{request.SourcePatientId}'");
            }

            var target = patientRepository.Get(request.TargetPatientId);
            if (target == null)
            {
                throw new KeyNotFoundException($"Patient does not exist with Id '{request.TargetPatientId}'");
            }

            Log.Debug($"Merging patient '{request.SourcePatientId}' into patient '{request.TargetPatientId}'");
            // The audit entry is recorded against the target, the record that survives and whose
            // id is returned.
            using (auditService.BeginAuditScope(new AuditActionDetails
            {
                Action = AuditAction.MergePatients,
                ObjectId = target.Id,
                Reason = request.Reason,
                AuditActionUnit = AuditActionUnit.ForUnit(target.UnitId)
            }))
            {
                await patientRepository.Merge(source, target, AuditContext.Current.AuditAction.AuditLogActionId);

                transaction.Commit();
            }

            return OperationResult<Guid>.Ok(target.Id);
        }

        /// <summary>
        /// Returns null when the patient does not exist.
        /// </summary>
        public string GetAccessCode(Guid patientId)
        {
            return patientRepository.Get(patientId, false)?.AccessCode;
        }

        /// <summary>
        /// Checks resource access, then the patient's status: missing gives NotFound, and deleted
        /// or merged gives Conflict. Any other status generates and returns a new code.
        /// </summary>
        public IOperationResult<string> GenerateAccessCode(Guid id)
        {
            if (!authorizationService.HasAccessToResource(ResourceType.Patient, id))
            {
                return OperationResult<string>.Error(OperationStatus.Forbidden, new OperationError(nameof(id), "You do not have access to this patient. Please refresh."));
            }

            var patientStatus = patientRepository.GetObjectStatus(id);

            switch (patientStatus.DomainObjectStatus)
            {
                case DomainObjectStatus.ExistingMissing:
                    return OperationResult<string>.Error(OperationStatus.NotFound, new OperationError(nameof(id), "The patient was not found. Please refresh."));
                case DomainObjectStatus.ExistingDeleted:
                    return OperationResult<string>.Error(OperationStatus.Conflict, new OperationError(nameof(id), "The patient is deleted. Please refresh."));
                case DomainObjectStatus.ExistingMerged:
                    return OperationResult<string>.Error(OperationStatus.Conflict, new OperationError(nameof(id), "The patient is merged. Please refresh."));
                default:
                    return OperationResult<string>.Ok(patientRepository.GenerateAccessCode(id));
            }
        }

        /// <summary>
        /// Rejects the Revoked status and non-home users with BadRequest, then maps the
        /// repository's patients with the requested access status attached. Both errors name
        /// accessStatus.
        /// </summary>
        public IOperationResult<PatientBubbleDto[]> GetPatientsForHomeUser(SilhouetteUserInfo user, StaffUserPatientAccessStatus accessStatus, string query = null)
        {
            if (accessStatus == StaffUserPatientAccessStatus.Revoked)
            {
                return OperationResult<PatientBubbleDto[]>.Error(OperationStatus.BadRequest, new OperationError(nameof(accessStatus), "Patients with revoked access cannot be requested."));
            }
            if (!user.IsHomeUser)
            {
                return OperationResult<PatientBubbleDto[]>.Error(OperationStatus.BadRequest, new OperationError(nameof(accessStatus), "Requesting user was not a home user."));
            }

            var patients = patientRepository.GetPatientsForHomeUser(user, accessStatus, query);

            return OperationResult<PatientBubbleDto[]>.Ok(MapToPatientBubbleDto(patients, accessStatus: accessStatus));
        }

        /// <summary>
        /// Returns a bubble only for a patient that exists, is not deleted or merged, and has an
        /// association with this home user that is neither Granted nor Revoked. A missing
        /// association gives NotFound. SingleOrDefault throws if the user has two associations with
        /// the same patient.
        /// </summary>
        public IOperationResult<PatientBubbleDto> GetPendingAccessPatientForHomeUser(Guid homeUserId, Guid patientId)
        {
            var patientStatus = patientRepository.GetObjectStatus(patientId);

            switch (patientStatus.DomainObjectStatus)
            {
                case DomainObjectStatus.ExistingMissing:
                    return OperationResult<PatientBubbleDto>.Error(OperationStatus.NotFound, new OperationError(nameof(patientId), "The patient was not found. Please refresh."));
                case DomainObjectStatus.ExistingDeleted:
                    return OperationResult<PatientBubbleDto>.Error(OperationStatus.Conflict, new OperationError(nameof(patientId), "The patient is deleted. Please refresh."));
                case DomainObjectStatus.ExistingMerged:
                    return OperationResult<PatientBubbleDto>.Error(OperationStatus.Conflict, new OperationError(nameof(patientId), "The patient is merged. Please refresh."));
            }

            var staffPatientAssociation = staffUserRepository.GetByAssociatedUser(homeUserId)
                .SingleOrDefault(patient => patient.PatientId == patientId);

            if (staffPatientAssociation == null)
            {
                return OperationResult<PatientBubbleDto>.Error(OperationStatus.NotFound, new OperationError(nameof(patientId), "The patient was not found. Please refresh."));
            }

            if (staffPatientAssociation.AccessStatus == StaffUserPatientAccessStatus.Granted)
            {
                return OperationResult<PatientBubbleDto>.Error(OperationStatus.Conflict, new OperationError(nameof(patientId), "Access to the patient has already been granted. Please refresh."));
            }

            if (staffPatientAssociation.AccessStatus == StaffUserPatientAccessStatus.Revoked)
            {
                return OperationResult<PatientBubbleDto>.Error(OperationStatus.Conflict, new OperationError(nameof(patientId), "Access to the patient has been revoked. Please refresh."));
            }

            // Get the patient by Id to avoid unblinding the patient.
            var patient = patientRepository.Get(patientId, false);
            // The single-element array reuses the list mapper, and First takes its only result.
            return OperationResult<PatientBubbleDto>.Ok(MapToPatientBubbleDto(new[] { patient }, accessStatus: StaffUserPatientAccessStatus.Pending).First());
        }

        /// <summary>
        /// A blank code gives BadRequest, and the pending-access checks are reused with their
        /// status and errors passed through. The code is trimmed and compared case-insensitively,
        /// so " abc12 " matches "ABC12". A wrong code records an attempt, and the attempt that
        /// reaches MaximumPatientAccessAttempts revokes access. Both outcomes return Ok, with
        /// Granted false and CanRetry telling the caller whether another try is allowed.
        /// </summary>
        public IOperationResult<RequestPatientAccessResponse> RequestPatientAccess(Guid homeUserId, Guid patientId, string accessCode)
        {
            if (string.IsNullOrWhiteSpace(accessCode))
            {
                return OperationResult<RequestPatientAccessResponse>.Error(OperationStatus.BadRequest, new OperationError(nameof(accessCode), "An access code must be provided."));
            }

            var patientStatus = GetPendingAccessPatientForHomeUser(homeUserId, patientId);
            if (!patientStatus.Success)
            {
                return OperationResult<RequestPatientAccessResponse>.Error(patientStatus.Status, patientStatus.Errors.ToArray());
            }

            var patient = patientRepository.Get(patientId, false);
            if (string.Equals(patient.AccessCode, accessCode.Trim(), StringComparison.InvariantCultureIgnoreCase))
            {
                staffUserRepository.UpdateAssociatePatientAccessStatus(homeUserId, patientId, StaffUserPatientAccessStatus.Granted);
                Log.Info($"Staff user {homeUserId} has successfully entered the access code for patient {patientId}.");
                return OperationResult<RequestPatientAccessResponse>.Ok(new RequestPatientAccessResponse { Granted = true });
            }

            // RecordInvalidAccessAttempt returns the running count of failed attempts, which is
            // compared with the limit below.
            var attempts = staffUserRepository.RecordInvalidAccessAttempt(homeUserId, patientId);

            var accessRevoked = attempts >= Constants.MaximumPatientAccessAttempts;
            if (accessRevoked)
            {
                Log.Warn($"Staff user {homeUserId} has exceeded the maximum attempts at accessing patient {patientId}. The patient access has been revoked.");
                staffUserRepository.UpdateAssociatePatientAccessStatus(homeUserId, patientId, StaffUserPatientAccessStatus.Revoked);
            }

            return OperationResult<RequestPatientAccessResponse>.Ok(new RequestPatientAccessResponse { Granted = false, CanRetry = !accessRevoked });
        }

        /// <summary>
        /// Forwards to PatientMapper along with the assessment loader and wound mapper. Wounds,
        /// pins and access status are optional and are passed through as null when not given.
        /// </summary>
        private PatientBubbleDto[] MapToPatientBubbleDto(IEnumerable<Domain.Patient> patients, IReadOnlyDictionary<Guid, Domain.Wound[]> wounds = null, HashSet<Guid> pinnedPatients = null, StaffUserPatientAccessStatus? accessStatus = null)
        {
            return PatientMapper.MapToPatientBubbleDto(assessmentTypeDataLoader, patients, woundMapper, wounds, pinnedPatients, accessStatus);
        }
    }
}
