/*
 * Handles patient create, update, delete, merge and read requests that come from an integration
 * engine. Create and update share CreateOrUpdatePatient. It checks each note's assessment
 * definition, builds note DTOs and identifier search values through GetPatientData, resolves the
 * unit from the patient details note, then matches existing patients by identifier before saving
 * through the patient service. Delete and merge find patients by integration identifier, then run
 * the repository call inside a read-committed database transaction with an audit scope open, and
 * commit after that call returns. Get rebuilds just the patient details note, with every field of
 * its definition, for a stored patient.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Silhouette.Api.Admin.Configuration;
using Silhouette.Api.Assessment.Dtos;
using Silhouette.Api.Patient;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;

namespace Silhouette.Api.Integration
{
    using Patient = Silhouette.DataAccess.Domain.Patient;

    /// <summary>
    /// Results come back as IOperationResult values, so validation failures are returned rather
    /// than thrown. Both the create/update path and GetPatientData write a default AssessmentTypeId
    /// into the caller's notes when none is set.
    /// </summary>
    public class IntegrationPatientService : IIntegrationPatientService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IntegrationPatientService));
        private readonly IUnitRepository unitRepository;
        private readonly IPatientRepository patientRepository;
        private readonly IConfigurationService configurationService;
        private readonly IIntegrationEntitySearchService integrationEntitySearchService;
        private readonly IClaimsPrincipalProvider claimsPrincipalProvider;
        private readonly IAuditService auditService;
        private readonly IAssessmentTypeDataLoader dataLoader;
        private readonly IPatientService patientService;
        private readonly IPatientNotesQueryService patientNotesQueryService;

        /// <summary>
        /// Every dependency is required, and a null argument throws ArgumentNullException naming
        /// that parameter.
        /// </summary>
        public IntegrationPatientService(
            IUnitRepository unitRepository,
            IPatientRepository patientRepository,
            IConfigurationService configurationService,
            IIntegrationEntitySearchService integrationEntitySearchService,
            IClaimsPrincipalProvider claimsPrincipalProvider,
            IAuditService auditService,
            IAssessmentTypeDataLoader dataLoader,
            IPatientService patientService,
            IPatientNotesQueryService patientNotesQueryService)
        {
            this.unitRepository =
                unitRepository ?? throw new ArgumentNullException(nameof(unitRepository));
            this.patientRepository =
                patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.configurationService =
                configurationService ?? throw new ArgumentNullException(nameof(configurationService));
            this.integrationEntitySearchService = integrationEntitySearchService ??
                                                  throw new ArgumentNullException(
                                                      nameof(integrationEntitySearchService));
            this.claimsPrincipalProvider = claimsPrincipalProvider ??
                                           throw new ArgumentNullException(nameof(claimsPrincipalProvider));
            this.auditService = auditService ?? throw new ArgumentNullException(nameof(auditService));
            this.dataLoader = dataLoader ?? throw new ArgumentNullException(nameof(dataLoader));
            this.patientService = patientService ?? throw new ArgumentNullException(nameof(patientService));
            this.patientNotesQueryService = patientNotesQueryService ??
                                            throw new ArgumentNullException(nameof(patientNotesQueryService));
        }

        /// <summary>
        /// Passes isCreate as true, so the create-on-update flag is never read on this path.
        /// </summary>
        public IOperationResult<Guid> CreatePatient(IntegrationPatient integrationPatient)
        {
            return CreateOrUpdatePatient(integrationPatient, true, false);
        }

        public IOperationResult<Guid> UpdatePatient(IntegrationPatient integrationPatient)
        {
            // The configuration is read on every call, so a change to CreateOnUpdateIfNotFound
            // affects the next update without a restart of this service.
            var integrationConfiguration = configurationService.GetIntegrationConfiguration();
            var createOnUpdate = integrationConfiguration.Result.CreateOnUpdateIfNotFound;

            // With isCreate false, CreateOrUpdatePatient updates the first matching patient, or
            // creates one only when createOnUpdate is true and nothing matched.
            return CreateOrUpdatePatient(integrationPatient, false, createOnUpdate);
        }

        public async Task<IOperationResult> DeletePatient(IntegrationPatient integrationPatient)
        {
            // The found patient supplies both the id to delete and the unit recorded on the audit
            // entry.
            var patient = integrationEntitySearchService.FindSinglePatient(integrationPatient.PatientIdentifier);

            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                using (auditService.BeginAuditScope(new AuditActionDetails
                {
                    Action = AuditAction.DeletePatient,
                    ObjectId = patient.Id,
                    AuditActionUnit = AuditActionUnit.ForUnit(patient.UnitId),
                    Description = "Requested by the integration engine."
                }))
                {
                    // The audit log action id is read from AuditContext.Current while the scope
                    // opened above is active, which links the deletion to that audit action.
                    await patientRepository.Delete(patient.Id, AuditContext.Current.AuditAction.AuditLogActionId);

                    // Commit runs only after Delete has completed, so an exception from Delete
                    // leaves the using block with no commit.
                    transaction.Commit();
                }
            }

            Log.Info($"Integration successfully deleted patient '{patient.Id}'");
            return OperationResult.Ok();
        }

        /// <summary>
        /// Checks run in this order: request present, both identifiers well formed, exactly one
        /// source match, exactly one target match, and source differs from target. The merge is
        /// attempted only when every check passes, and it returns the target id.
        /// </summary>
        public async Task<IOperationResult<Guid>> MergePatients(IntegrationMergePatients mergePatients)
        {
            if (mergePatients == null)
            {
                return OperationResult<Guid>.Error(
                    OperationStatus.ApiValidation,
                    "An IntegrationMergePatients request is required.");
            }

            // The same set of identifier attribute types is used to validate both the source and
            // the target identifier.
            var patientIdentifierAttributeTypes = dataLoader.GetPatientIntegrationIdentifiers();

            if (!IntegrationTypeValidation.HasValidPatientIdentifier(
                    mergePatients.SourcePatientIdentifier,
                    patientIdentifierAttributeTypes))
            {
                Log.Error("Merge patients - source patient identifier is invalid.");
                return OperationResult<Guid>.Error(
                    OperationStatus.ApiValidation,
                    "Merge patients source patient identifier is invalid or incomplete.");
            }

            if (!IntegrationTypeValidation.HasValidPatientIdentifier(
                    mergePatients.TargetPatientIdentifier,
                    patientIdentifierAttributeTypes))
            {
                Log.Error("Merge patients - target patient identifier is invalid.");
                return OperationResult<Guid>.Error(
                    OperationStatus.ApiValidation,
                    "Merge patients target patient identifier is invalid or incomplete.");
            }

            var sourcePatients = integrationEntitySearchService.FindPatients(
                mergePatients.SourcePatientIdentifier);

            if (!sourcePatients.Any())
            {
                Log.Error("Merge patients - unable to find the source patient.");
                return OperationResult<Guid>.Error(
                    OperationStatus.NotFound,
                    "Unable to find the source patient.");
            }

            // Reached only when at least one patient matched, so this catches two or more matches.
            // For example, three matches log all three ids and return ApiLogicalValidation.
            if (sourcePatients.Count != 1)
            {
                Log.Error(
                    $"Merge patients - multiple patients matched the source patient identifiers. Patient Ids: {string.Join(",", sourcePatients.Select(p => p.Id))}");
                return OperationResult<Guid>.Error(
                    OperationStatus.ApiLogicalValidation,
                    "Multiple patients matched the source patient identifiers.");
            }

            var targetPatients = integrationEntitySearchService.FindPatients(
                mergePatients.TargetPatientIdentifier);

            if (!targetPatients.Any())
            {
                Log.Error("Merge patients - unable to find the target patient.");
                return OperationResult<Guid>.Error(
                    OperationStatus.NotFound,
                    "Unable to find the target patient.");
            }

            if (targetPatients.Count != 1)
            {
                Log.Error(
                    $"Merge patients - multiple patients matched the target patient identifiers. Patient Ids: {string.Join(",", targetPatients.Select(p => p.Id))}");
                return OperationResult<Guid>.Error(
                    OperationStatus.ApiLogicalValidation,
                    "Multiple patients matched the target patient identifiers.");
            }

            // Single cannot throw here because both counts were checked to be exactly 1.
            var source = sourcePatients.Single();
            var target = targetPatients.Single();

            // Two different identifier sets can resolve to the same record, and merging a patient
            // into itself is refused.
            if (source.Id == target.Id)
            {
                Log.Error($"Merge patients - the source and target patients cannot be the same record. Patient Id: {source.Id}");
                return OperationResult<Guid>.Error(
                    OperationStatus.ApiValidation,
                    "The source patient cannot be the same as the target patient.");
            }

            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                // The audit entry is recorded against the target patient and its unit, since the
                // target is the record that remains.
                using (auditService.BeginAuditScope(new AuditActionDetails
                       {
                           Action = AuditAction.MergePatients,
                           ObjectId = target.Id,
                           AuditActionUnit = AuditActionUnit.ForUnit(target.UnitId),
                           Description = "Requested by the integration engine."
                       }))
                {
                    await patientRepository.Merge(
                        source,
                        target,
                        AuditContext.Current.AuditAction.AuditLogActionId);

                    transaction.Commit();
                }
            }

            Log.Info($"Integration successfully merged patient '{source.Id}' into '{target.Id}'");

            // The caller gets the id of the surviving target patient.
            return OperationResult<Guid>.Ok(target.Id);
        }

        /// <summary>
        /// Returns NotFound both when the patient has no notes at all and when none of its notes
        /// belongs to the patient details assessment type. Other note types are not included in the
        /// result.
        /// </summary>
        public IOperationResult<IntegrationPatient> Get(Guid id)
        {
            var allPatientNotes = patientNotesQueryService.GetAllNotes(id);

            if (allPatientNotes.IsNullOrEmpty())
            {
                return OperationResult<IntegrationPatient>.Error(OperationStatus.NotFound);
            }

            var patientDetails =
                allPatientNotes.FirstOrDefault(pn =>
                    pn.AssessmentTypeId == PatientDetailsIds.DetailsAssessmentTypeId);

            if (patientDetails == null)
            {
                return OperationResult<IntegrationPatient>.Error(OperationStatus.NotFound);
            }

            var patient = new IntegrationPatient();
            var patientNotes = new List<IntegrationPatientNote>();

            var patientNote = new IntegrationPatientNote
            {
                AssessmentTypeId = patientDetails.AssessmentTypeId,
                DefinitionVersion = patientDetails.DefinitionVersion
            };
            
            // The definition is loaded for the version stored on the note, so the field list
            // matches the definition the note was saved with.
            var definitionVersion = patientDetails.GetAssessmentTypeVersionId();
            var assessmentTypeData = dataLoader.Get(definitionVersion);

            var noteFields = MapPatientNotes(
                patientDetails,
                assessmentTypeData);

            patientNote.Notes.AddRange(noteFields);
            patientNotes.Add(patientNote);

            patient.PatientNotes = patientNotes.ToArray();

            return OperationResult<IntegrationPatient>.Ok(patient);
        }

        /// <summary>
        /// Produces one NoteField for each attribute type in the definition, in the definition's
        /// order. Fields with no stored value are still included, with Value left unset, so the
        /// caller sees the full shape of the note.
        /// </summary>
        private List<NoteField> MapPatientNotes(
            PatientNotesDto patientDetails,
            AssessmentTypeData assessmentTypeData)
        {
            var notes = new List<NoteField>();

            foreach (var attributeType in assessmentTypeData.AttributeTypes)
            {
                var noteField = new NoteField
                {
                    AttributeTypeKey = attributeType.AttributeTypeKey,
                    AttributeTypeId = attributeType.Id,
                    Name = attributeType.Name,
                    Variable = attributeType.VariableName,
                    Type = attributeType.DataType,
                    IsRequired = attributeType.IsRequired,
                    IsIdentifier = attributeType.IsIdentifier,
                    MinLength = attributeType.MinValue,
                    MaxLength = attributeType.MaxValue
                };
                
                var noteValue = patientDetails.Notes.FirstOrDefault(
                    pdn => pdn.AttributeTypeId == attributeType.Id);

                if (noteValue != null)
                {
                    // The unit field stores the unit's Guid as text. The Guid is exposed as
                    // UnitId, and Value is replaced with the unit's name. A stored value that is
                    // not a valid Guid makes the Guid constructor throw FormatException.
                    if (attributeType.AttributeTypeKey.Equals(
                            PatientAttributeTypes.Unit))
                    {
                        noteField.UnitId = new Guid(noteValue.Value.DatabaseValue);
                        noteField.Value = Unit.Load(noteField.UnitId.Value).Name;
                    }
                    else
                    {
                        noteField.Value = noteValue.Value.DatabaseValue;
                    }
                }

                notes.Add(noteField);
            }

            return notes;
        }

        /// <summary>
        /// Validation order: patient present, at least one note, every note's definition found and
        /// not a draft, identifier and date checks in GetPatientData, a patient details note
        /// present, a known unit, and a valid patient id note. Only then are existing patients
        /// matched and the patient saved.
        /// </summary>
        private IOperationResult<Guid> CreateOrUpdatePatient(
            IntegrationPatient integrationPatient,
            bool isCreate,
            bool createOnUpdateIfNotFound)
        {
            if (integrationPatient == null)
            {
                return OperationResult<Guid>.Error(
                    OperationStatus.ApiValidation,
                    "A patient is required.");
            }

            if (integrationPatient.PatientNotes == null ||
                !integrationPatient.PatientNotes.Any())
            {
                return OperationResult<Guid>.Error(
                    OperationStatus.ApiValidation,
                    "Notes are required in order to create or update the patient.");
            }

            // A note with no AssessmentTypeId is treated as the patient details note by writing
            // that id into it. This defaulting is what lets a note without a type satisfy the
            // patient details lookup further down.
            foreach (var patientNote in integrationPatient.PatientNotes)
            {
                if (!patientNote.AssessmentTypeId.HasValue)
                {
                    patientNote.AssessmentTypeId = PatientDetailsIds.DetailsAssessmentTypeId;
                }

                var assessmentTypeVersionId = patientNote.GetAssessmentTypeVersionId();

                var (found, assessmentTypeData) = dataLoader.TryGet(assessmentTypeVersionId);

                if (!found)
                {
                    return OperationResult<Guid>.Error(
                        OperationStatus.ApiValidation,
                        $"Assessment definition not found: ${assessmentTypeVersionId}");
                }

                // Draft definitions are rejected before any data is mapped.
                if (assessmentTypeData.IsDraft())
                {
                    return OperationResult<Guid>.Error(
                        OperationStatus.ApiValidation,
                        "Cannot save data using a draft assessment definition.");
                }
            }
            
            var getPatientDataResult = GetPatientData(integrationPatient);

            // Ok never reaches GetErrorMessage, which throws for Ok.
            if (getPatientDataResult.Result != PatientDataResult.Ok)
            {
                var errorMessage = GetErrorMessage(getPatientDataResult.Result);
                return OperationResult<Guid>.Error(OperationStatus.ApiValidation, errorMessage);
            }

            var patientData = getPatientDataResult.PatientData;

            // Only the first patient details note is used for the unit and patient id checks, even
            // if more than one was sent.
            var patientDetailsNote = integrationPatient.PatientNotes.FirstOrDefault(n =>
                n.AssessmentTypeId == PatientDetailsIds.DetailsAssessmentTypeId);

            if (patientDetailsNote == null)
            {
                return OperationResult<Guid>.Error(
                    OperationStatus.ApiValidation,
                    "The Patient Details Note is Required.");
            }

            var unit = GetUnit(patientDetailsNote);

            if (unit == null)
            {
                return OperationResult<Guid>.Error(
                    OperationStatus.ApiValidation,
                    "No unit note provided or the value is missing or unknown.");
            }
            
            // Get is used here rather than TryGet because the loop above already confirmed that
            // this definition exists.
            var data = dataLoader.Get(
                patientDetailsNote.GetAssessmentTypeVersionId()
            );

            if (!IntegrationTypeValidation.HasValidPatientIdNote(
                    data,
                    patientDetailsNote))
            {
                return OperationResult<Guid>.Error(
                    OperationStatus.ApiValidation,
                    "No patient id note provided or the value is missing or unknown.");
            }

            // The search uses identifier values and attribute types gathered from all notes, not
            // only from the patient details note.
            var allMatchingPatients = integrationEntitySearchService
                .FindPatientsByIdentifierNotes(
                    patientData.IdentifierNoteValues,
                    patientData.IdentifierAttributeTypes);

            Patient patient;

            if (isCreate)
            {
                // On create, any existing match blocks the request, so duplicate identifiers
                // cannot produce a second patient.
                if (allMatchingPatients.Any())
                {
                    Log.Error(
                        $"Unable to create the patient because the following patient(s) matched the integration identifier note values. Patients: {string.Join(",", allMatchingPatients.Select(p => p.Id))}");
                    return OperationResult<Guid>.Error(
                        OperationStatus.ApiLogicalValidation,
                        "A patient with matching identifiers already exists.");
                }

                patient = Patient.CreateNew(unit.Id);
                Log.Debug($"Created patient '{patient.Id}' in unit '{unit.Id}' (on create).");
            }
            else if (!allMatchingPatients.Any())
            {
                // On update with no match, a new patient is created only when the configuration
                // allows it. Otherwise the result is NotFound.
                if (!createOnUpdateIfNotFound)
                {
                    Log.Warn(
                        "Unable to create the patient on update because setting 'create on update if not found' is disabled and no matching patients were found.");
                    return OperationResult<Guid>.Error(
                        OperationStatus.NotFound,
                        "Unable to update the patient because there were none matching the identifier notes.");
                }

                patient = Patient.CreateNew(unit.Id);
                Log.Debug($"Created patient '{patient.Id}' in unit '{unit.Id}' (on update).");
            }
            else
            {
                // When several patients match, the first in the collection's order is updated, and
                // LogPatientUpdate records all the ids that matched.
                patient = allMatchingPatients.First();
                LogPatientUpdate(allMatchingPatients, patient.Id);

                // An update also moves the patient to the unit named in the patient details note.
                patient.UnitId = unit.Id;
            }

            // The patient and all mapped note DTOs are saved together, and the new or existing
            // patient id is returned.
            patientService.SavePatientAndNotes(patient, patientData.Notes);

            return OperationResult<Guid>.Ok(patient.Id);
        }

        /// <summary>
        /// Logs at Warn level when the identifiers matched more than one patient, and at Info level
        /// for a single match. For example, two matches log both ids and the one being updated.
        /// </summary>
        private static void LogPatientUpdate(
            IReadOnlyCollection<Patient> allMatchingPatients,
            Guid selectedPatientId)
        {
            if (allMatchingPatients.Count > 1)
            {
                Log.Warn(
                    $"More than 1 patient matched the provided identifier note values. Matching patient Ids: '{string.Join(",", allMatchingPatients.Select(p => p.Id))}'  Updating patient: '{selectedPatientId}'");
            }
            else
            {
                Log.Info(
                    $"A single patient matched the provided identifier note values. Updating patient: '{selectedPatientId}'");
            }
        }

        /// <summary>
        /// Walks every note and stops at the first failure, returning null data with the reason. On
        /// success, each note adds one DTO, its identifier attribute types and its search values to
        /// the shared PatientData.
        /// </summary>
        private (PatientDataResult Result, PatientData PatientData) GetPatientData(
            IntegrationPatient integrationPatient)
        {
            var patientData = new PatientData();

            foreach (var patientNote in integrationPatient.PatientNotes)
            {
                if (!patientNote.AssessmentTypeId.HasValue)
                {
                    patientNote.AssessmentTypeId = PatientDetailsIds.DetailsAssessmentTypeId;
                }

                // Builds the version id directly from AssessmentTypeId and DefinitionVersion.
                // Value is safe to read because of the defaulting just above.
                var (found, assessmentTypeData) =
                    dataLoader.TryGet(
                        new AssessmentTypeVersionId(patientNote.AssessmentTypeId.Value,
                            patientNote.DefinitionVersion));

                if (!found)
                {
                    return (PatientDataResult.MissingAssessmentDefinition, null);
                }

                // The definition's identifier attributes become the list that must all have values
                // in this note.
                var patientIdentifierAttributeTypes =
                    assessmentTypeData.AttributeTypes.Where(type => type.IsIdentifier).ToList();

                // A definition with two identifier attributes needs values for both in this note,
                // or the whole request fails with MissingIdentifier.
                if (!IntegrationTypeValidation.HasValuesForAllIntegrationIdentifiers(
                        patientIdentifierAttributeTypes,
                        patientNote.Notes))
                {
                    return (PatientDataResult.MissingIdentifier, null);
                }

                if (!IntegrationTypeValidation.AreAllDateFieldsValid(assessmentTypeData, patientNote.Notes))
                {
                    return (PatientDataResult.InvalidDateFieldProvided, null);
                }

                var patientNoteDto = IntegrationNoteFieldMapper.MapPatientNoteToDto(
                    patientNote,
                    assessmentTypeData);
                
                patientData.Notes.Add(patientNoteDto);

                // Search values from each note are appended to the same list, so identifiers from
                // every note are pooled into a single search.
                var identifierValues = IntegrationNoteFieldMapper.MapToSearchValue(patientNote.Notes);

                patientData.IdentifierNoteValues.AddRange(identifierValues);
                patientData.IdentifierAttributeTypes.AddRange(patientIdentifierAttributeTypes);
            }

            return (PatientDataResult.Ok, patientData);
        }


        /// <summary>
        /// Returns null in four cases, each logged: the definition has no unit attribute, the note
        /// has no unit field, the unit field's value is blank or whitespace, or the repository does
        /// not know the unit. Callers treat null as a validation error.
        /// </summary>
        private Unit GetUnit(IntegrationPatientNote patientNote)
        {
            var assessmentVersionTypeId = patientNote.GetAssessmentTypeVersionId();
            var patientDetailsVariables = dataLoader.Get(assessmentVersionTypeId);

            var found = patientDetailsVariables.TryGetAttributeTypeByAttributeTypeKey(
                PatientAttributeTypes.Unit,
                out var unitAttributeType);

            if (!found)
            {
                Log.Error("Unable to get patient details unit note definition");
                return null;
            }

            var unitNote = patientNote.Notes.FirstOrDefault(note =>
                note.AttributeTypeId == unitAttributeType.Id);

            if (unitNote == null)
            {
                Log.Warn($"The unit note is missing. Expected a note with the variable '{unitAttributeType.VariableName}' to set the patient's unit.");
                return null;
            }

            if (string.IsNullOrWhiteSpace(unitNote.Value))
            {
                Log.Warn(
                    $"The provided unit note does not have a value. Variable: '{unitNote.Variable}'");
                return null;
            }

            // The unit is looked up by the raw text of the note's value.
            var unit = unitRepository.Get(unitNote.Value);

            if (unit == null)
            {
                Log.Warn($"Unit '{unitNote.Value}' is unknown.");
            }

            return unit;
        }

        /// <summary>
        /// Accumulates, across all incoming notes, the DTOs to save and the identifier attribute
        /// types and values used to search for existing patients. The lists are created empty in
        /// the constructor so GetPatientData can append to them directly.
        /// </summary>
        private class PatientData
        {
            public List<PatientNotesDto> Notes { get; }

            public List<AttributeType> IdentifierAttributeTypes { get; }

            public List<IntegrationSearchValue> IdentifierNoteValues { get; }

            public PatientData()
            {
                Notes = new List<PatientNotesDto>();
                IdentifierAttributeTypes = new List<AttributeType>();
                IdentifierNoteValues = new List<IntegrationSearchValue>();
            }
        }

        /// <summary>
        /// Maps each failure reason to its API message. Ok has no message and falls to the default
        /// case, which throws ArgumentOutOfRangeException, so this must only be called with a
        /// failure reason.
        /// </summary>
        private static string GetErrorMessage(PatientDataResult result)
        {
            switch (result)
            {
                case PatientDataResult.MissingIdentifier:
                    return "A value is required for all integration identifiers";
                case PatientDataResult.MissingAssessmentDefinition:
                    return "Unable to find the Assessment Definition";
                case PatientDataResult.InvalidDateFieldProvided:
                    return "Invalid date field provided";
                default:
                    throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }
        }

        /// <summary>
        /// Outcome of GetPatientData. Every value other than Ok needs a case in GetErrorMessage.
        /// </summary>
        private enum PatientDataResult
        {
            Ok,
            MissingIdentifier,
            MissingAssessmentDefinition,
            InvalidDateFieldProvided
        }
    }
}
