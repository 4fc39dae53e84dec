/*
 * Validates an incoming integration encounter and then either creates a new stored encounter or
 * updates one that is matched by its identifier notes. Both public entry points pass into
 * SaveEncounter, which runs these steps in order: resolve the encounter definition, check the
 * patient identifier, find the patients, validate the notes, and search for existing encounters.
 * It then chooses between create, update and an error result. Input problems come back as
 * BadParameter, ItemConflict or NotFound results, but a missing domain id note during creation
 * throws instead. Each write runs inside a ReadCommitted DatabaseTransaction that covers the
 * encounter and its notes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using log4net;
using Silhouette.Api.Admin.Configuration;
using Silhouette.Api.Note;
using Silhouette.Api.Order;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Integration
{
    using Patient = Silhouette.DataAccess.Domain.Patient;

    public class IntegrationEncounterService : IIntegrationEncounterService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IntegrationEncounterService));

        private readonly IConfigurationService configurationService;
        private readonly IEncounterRepository encounterRepository;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IIntegrationEntitySearchService integrationEntitySearchService;
        private readonly IEncounterService encounterService;

        public IntegrationEncounterService(
            IConfigurationService configurationService,
            IEncounterRepository encounterRepository,
            IIntegrationEntitySearchService integrationEntitySearchService,
            IEncounterService encounterService,
            IAssessmentTypeDataLoader assessmentTypeDataLoader)
        {
            // Every dependency is checked here, so a missing registration fails when the service
            // is built rather than partway through a save.
            this.configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
            this.encounterRepository = encounterRepository ?? throw new ArgumentNullException(nameof(encounterRepository));
            this.integrationEntitySearchService = integrationEntitySearchService ?? throw new ArgumentNullException(nameof(integrationEntitySearchService));
            this.encounterService = encounterService ?? throw new ArgumentNullException(nameof(encounterService));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
        }

        public IOperationResult<Guid> CreateEncounter(IntegrationEncounter integrationEncounter)
        {
            // Creation never falls back, because the flag only matters in the update branch of
            // SaveEncounter.
            return this.SaveEncounter(integrationEncounter, isCreate: true, createOnUpdateIfNotFound: false);
        }

        public IOperationResult<Guid> UpdateEncounter(IntegrationEncounter integrationEncounter)
        {
            // When CreateOnUpdateIfNotFound is true, an update that matches no encounter creates
            // one instead of answering NotFound.
            bool createOnUpdateIfNotFound = this.configurationService.GetIntegrationConfiguration().Result.CreateOnUpdateIfNotFound;
            return this.SaveEncounter(integrationEncounter, isCreate: false, createOnUpdateIfNotFound: createOnUpdateIfNotFound);
        }

        private IOperationResult<Guid> SaveEncounter(
            IntegrationEncounter integrationEncounter,
            bool isCreate,
            bool createOnUpdateIfNotFound)
        {
            // A null request gives an error result rather than an exception, like every other
            // validation failure below.
            if (integrationEncounter == null)
            {
                return OperationResult<Guid>.Error(OperationStatus.BadParameter, "An integration encounter is required.");
            }

            (bool success, AssessmentTypeData assessmentTypeData) = this.GetEncounterAssessmentTypeData(integrationEncounter);

            // TryGet fails when no encounter definition exists for the DefinitionVersion the
            // caller supplied.
            if (!success)
            {
                return OperationResult<Guid>.Error(OperationStatus.BadParameter, "Assessment definition not found.");
            }

            if (assessmentTypeData.IsDraft())
            {
                return OperationResult<Guid>.Error(OperationStatus.BadParameter, "Cannot save data using a draft assessment definition.");
            }

            IReadOnlyList<AttributeType> patientIntegrationAttributeTypes = assessmentTypeDataLoader.GetPatientIntegrationIdentifiers();

            // The patient identifier is checked against the configured patient integration
            // attribute types before any patient search is run.
            if (!IntegrationTypeValidation.HasValidPatientIdentifier(integrationEncounter.PatientIdentifier, patientIntegrationAttributeTypes))
            {
                return OperationResult<Guid>.Error(OperationStatus.BadParameter, "A Silhouette Patient Id or Patient Identifier Notes are required.");
            }

            // An empty list ends the save here, so the patients.First() call further down always
            // has an element to return.
            IReadOnlyList<Patient> patients = this.integrationEntitySearchService.FindPatients(integrationEncounter.PatientIdentifier);

            if (!patients.Any())
            {
                return OperationResult<Guid>.Error(OperationStatus.BadParameter, "Unable to find a patient to link to the encounter.");
            }

            IReadOnlyList<AttributeType> encounterIntegrationIdentifierAttributeTypes = assessmentTypeData.GetIntegrationIdentifiers();

            // This check is needed before the search. The search returns no encounters whenever an
            // identifier value is missing, so without it a create would wrongly see no conflict
            // and an update would wrongly see no match.
            if (!IntegrationTypeValidation.HasValuesForAllIntegrationIdentifiers(encounterIntegrationIdentifierAttributeTypes, integrationEncounter.Notes))
            {
                return OperationResult<Guid>.Error(OperationStatus.BadParameter, "Note values must be provided for all integration identifier notes.");
            }

            if (!IntegrationTypeValidation.AreAllDateFieldsValid(assessmentTypeData, integrationEncounter.Notes))
            {
                return OperationResult<Guid>.Error(OperationStatus.BadParameter, "Invalid date note values provided.");
            }

            List<IntegrationSearchValue> searchValues = IntegrationNoteFieldMapper.MapToSearchValue(integrationEncounter.Notes);

            // Only encounters that carry every identifier value are returned. For example,
            // identifiers X and Y only match encounters that hold both values.
            List<Encounter> allMatchingEncounters = this.integrationEntitySearchService.FindEncountersByIdentifierNotes(
                searchValues, encounterIntegrationIdentifierAttributeTypes);

            NoteDto[] encounterNotes = IntegrationNoteFieldMapper.MapToNoteDtos(integrationEncounter.Notes, assessmentTypeData);

            // When several patients match, the first one in search order is used for creation and
            // for the log lines.
            Patient patient = patients.First();

            Encounter encounter;

            if (isCreate)
            {
                // Any existing match blocks a create. The matched ids are logged and an
                // ItemConflict result is returned, so repeating a create never makes a duplicate.
                if (allMatchingEncounters.Any())
                {
                    Log.Error($"Unable to create the encounter because the following encounters(s) matched the integration identifier note values. " +
                        $"Encounters: {string.Join(",", allMatchingEncounters.Select(e => e.Id))}");
                    return OperationResult<Guid>.Error(OperationStatus.ItemConflict, "An encounter with matching identifiers already exists.");
                }

                // Several matching patients are not rejected; the ambiguity is only logged as a
                // warning.
                if (patients.Count > 1)
                {
                    LogSelectPatient(patients, patient);
                }

                encounter = this.CreateEncounter(patient.Id, encounterNotes, assessmentTypeData.AssessmentTypeVersion.Id);
                Log.Debug($"Created encounter '{encounter.Id}' for patient '{patient.Id}' in unit '{patient.UnitId}' (on create).");
            }
            else
            {
                // An update that finds no match either stops with NotFound or creates a new
                // encounter, depending on the configuration flag.
                if (!allMatchingEncounters.Any())
                {
                    if (!createOnUpdateIfNotFound)
                    {
                        Log.Warn("Unable to create the encounter on update because setting 'create on update if not found' is disabled and no matching encounters were found.");
                        return OperationResult<Guid>.Error(OperationStatus.NotFound, "Unable to update the encounter because there were none matching the identifier notes.");
                    }

                    if (patients.Count > 1)
                    {
                        LogSelectPatient(patients, patient);
                    }

                    encounter = this.CreateEncounter(patient.Id, encounterNotes, assessmentTypeData.AssessmentTypeVersion.Id);
                    Log.Debug($"Created encounter '{encounter.Id}' for patient '{patient.Id}' in unit '{patient.UnitId}' (on update).");
                }
                else
                {
                    // With several matching encounters, the first one is updated and the others
                    // stay unchanged. LogSelectedEncounter warns about this choice.
                    encounter = allMatchingEncounters.First();
                    LogSelectedEncounter(allMatchingEncounters, encounter);
                    this.UpdateEncounter(encounter, patients, encounterNotes, assessmentTypeData.AssessmentTypeVersion.Id);
                    // The patient named here is the first patient found, which may differ from the
                    // encounter's own patient, because UpdateEncounter never relinks it.
                    Log.Debug($"Updated encounter '{encounter.Id}' for patient '{patient.Id}' in unit '{patient.UnitId}'");
                }
            }

            return OperationResult<Guid>.Ok(encounter.Id);
        }

        private (bool success, AssessmentTypeData assessmentTypeData) GetEncounterAssessmentTypeData(IntegrationEncounter encounter)
        {
            // The definition id pairs the fixed encounter assessment type with the version taken
            // from the request.
            AssessmentTypeVersionId encounterAssessmentTypeVersionId = new AssessmentTypeVersionId(
                DataAccessConstants.EncounterAssessmentTypeId,
                encounter.DefinitionVersion);

            return assessmentTypeDataLoader.TryGet(encounterAssessmentTypeVersionId);
        }

        /// <summary>
        /// Loads the definition again by version id and takes the domain id from the note of its
        /// domain identifier attribute type. Unlike SaveEncounter's checks, a failure here throws a
        /// ValidationException, which reaches the caller of CreateEncounter or UpdateEncounter.
        /// </summary>
        private Encounter CreateEncounter(Guid patientId, NoteDto[] encounterNotes, Guid assessmentTypeVersionId)
        {
            AssessmentTypeData assessmentTypeData = assessmentTypeDataLoader.Get(assessmentTypeVersionId);
            AttributeType encounterIdAttributeType = assessmentTypeData.GetEncounterDomainIdAttributeType();

            if (encounterIdAttributeType == null)
            {
                Log.Error("The encounter assessment type did not contain a domain identifier attribute type.");
                throw new ValidationException("An encounter domain id is required.");
            }

            var domainIdNote = encounterNotes.FirstOrDefault(note => note.AttributeTypeId == encounterIdAttributeType.Id);
            string encounterIdNoteValue = domainIdNote?.Value?.DatabaseValue;

            // A missing note, a null value or a whitespace-only value all count as having no
            // domain id.
            if (string.IsNullOrWhiteSpace(encounterIdNoteValue))
            {
                Log.Error("The encounter notes did not contain a domain identifier note.");
                throw new ValidationException("An encounter domain id is required.");
            }

            // The encounter and its notes share one transaction. If SaveEncounterNotes throws,
            // Commit is not reached.
            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                // The value of the domain id note becomes the encounter's domain identifier.
                Encounter encounter = this.encounterRepository.Create(patientId, assessmentTypeVersionId, encounterIdNoteValue);

                this.encounterService.SaveEncounterNotes(encounter.Id, encounterNotes, assessmentTypeVersionId);

                transaction.Commit();

                return encounter;
            }
        }

        private void UpdateEncounter(Encounter encounter, IReadOnlyList<Patient> patients, NoteDto[] encounterNotes, Guid assessmentTypeVersionId)
        {
            // This warns whenever any matched patient differs from the encounter's patient. For
            // example, with patients A and B and an encounter on A, B triggers the warning.
            IEnumerable<Patient> patientDifferentFromEncounters = patients.Where(patient => patient.Id != encounter.PatientId);
            if (patientDifferentFromEncounters.Any())
            {
                Log.Warn($"Moving the encounter to a different patient is currently not supported. The encounter will remain linked to patient '{encounter.PatientId}'");
            }

            using (var transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
            {
                // Only the notes are written; no repository call here changes the encounter
                // itself.
                this.encounterService.SaveEncounterNotes(encounter.Id, encounterNotes, assessmentTypeVersionId);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Called only when more than one patient matched; the message names the first patient,
        /// which is the one chosen.
        /// </summary>
        private static void LogSelectPatient(IReadOnlyCollection<Patient> allMatchingPatients, Patient selectedPatient)
        {
            Log.Warn("More than 1 patient matched the provided identifier note values. "
                + $"Matching patient Ids: '{string.Join(",", allMatchingPatients.Select(p => p.Id))}' "
                + $"Creating the encounter for patient '{selectedPatient.Id}'");
        }

        private static void LogSelectedEncounter(IReadOnlyCollection<Encounter> allMatchingEncounters, Encounter selectedEncounter)
        {
            // Callers pass a non-empty list, so a single match is logged at info level and any
            // more at warn level.
            if (allMatchingEncounters.Count > 1)
            {
                Log.Warn($"More than 1 encounter matched the provided identifier note values. "
                    + $"Matching encounter Ids: '{string.Join(",", allMatchingEncounters.Select(e => e.Id))}' "
                    + $" Updating encounter: '{selectedEncounter.Id}'");
            }
            else
            {
                Log.Info($"A single encounter matched the provided identifier note values. Updating encounter: '{selectedEncounter.Id}'");
            }
        }
    }
}
