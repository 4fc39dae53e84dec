/*
 * Finds patients and encounters from integration identifier values. The lookup for each identifier
 * attribute type runs on its own through a repository callback. Only entities present in every one
 * of these result lists are returned, which gives an AND across all identifiers. A patient lookup
 * first tries a direct Silhouette patient id and falls back to identifier notes when that id is
 * absent or not found. Null arguments throw, while a missing or unmatched identifier value yields
 * an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Integration
{
    using Patient = Silhouette.DataAccess.Domain.Patient;

    public class IntegrationEntitySearchService : IIntegrationEntitySearchService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IntegrationEntitySearchService));

        private readonly IPatientRepository patientRepository;
        private readonly IEncounterRepository encounterRepository;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;

        public IntegrationEntitySearchService(IPatientRepository patientRepository, IEncounterRepository encounterRepository, IAssessmentTypeDataLoader assessmentTypeDataLoader)
        {
            this.patientRepository = patientRepository ?? throw new ArgumentNullException(nameof(patientRepository));
            this.encounterRepository = encounterRepository ?? throw new ArgumentNullException(nameof(encounterRepository));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
        }

        public List<Patient> FindPatientsByIdentifierNotes(IReadOnlyCollection<IntegrationSearchValue> notes, IEnumerable<AttributeType> identifierAttributeTypes)
        {
            if (notes == null)
            {
                throw new ArgumentNullException(nameof(notes));
            }

            if (identifierAttributeTypes == null)
            {
                throw new ArgumentNullException(nameof(identifierAttributeTypes));
            }

            List<List<Patient>> matches = Find(notes, identifierAttributeTypes, (attributeTypeKey, value) =>
                this.patientRepository.FindPatientsWithValueForAttributeTypeKey(attributeTypeKey, value));

            // The intersection keeps each entry of the first list that appears in every list. For
            // example, [A,B] and [B,C] give [B]. With no identifier types, Find returns no lists,
            // FirstOrDefault is null, and an empty list comes back.
            return matches.FirstOrDefault()?.Where(patient => IsDomainIdInAllLists(patient.Id, matches)).ToList()
                ?? new List<Patient>();
        }

        public List<Encounter> FindEncountersByIdentifierNotes(IReadOnlyCollection<IntegrationSearchValue> notes, IEnumerable<AttributeType> identifierAttributeTypes)
        {
            if (notes == null)
            {
                throw new ArgumentNullException(nameof(notes));
            }

            if (identifierAttributeTypes == null)
            {
                throw new ArgumentNullException(nameof(identifierAttributeTypes));
            }

            List<List<Encounter>> matches = Find(notes, identifierAttributeTypes, (attributeTypeKey, value) =>
                this.encounterRepository.FindEncountersWithValueForAttributeTypeKey(attributeTypeKey, value));

            // The intersection here works the same way as for patients, but uses the encounter
            // lists.
            return matches.FirstOrDefault()?.Where(encounter => IsDomainIdInAllLists(encounter.Id, matches)).ToList()
                ?? new List<Encounter>();
        }

        /// <summary>
        /// Unlike a merge, which answers an error result, a missing or ambiguous patient here
        /// throws, naming the matches.
        /// </summary>
        public Patient FindSinglePatient(IntegrationPatientIdentifier patientIdentifier)
        {
            List<Patient> patients = FindPatients(patientIdentifier);
            // Zero matches also throw, so callers get exactly one patient or an exception.
            if (patients.Count != 1)
            {
                throw new InvalidOperationException($"The patient identifier matched {patients.Count} patients: {string.Join(",", patients.Select(p => p.Id))}");
            }

            return patients[0];
        }

        public List<Patient> FindPatients(IntegrationPatientIdentifier patientIdentifier)
        {
            if (patientIdentifier == null)
            {
                throw new ArgumentNullException(nameof(patientIdentifier));
            }

            // A direct id that resolves wins outright, and the identifier notes are then ignored.
            if (patientIdentifier.SilhouettePatientId.HasValue)
            {
                Patient patient = this.patientRepository.Get(patientIdentifier.SilhouettePatientId.Value, false);

                if (patient != null)
                {
                    return new List<Patient> { patient };
                }

                // An unknown direct id is only logged, and the search falls through to the
                // identifier notes.
                Log.Warn($"Unable to find a patient with Silhouette patient Id '{patientIdentifier.SilhouettePatientId.Value}'");
            }

            // With no notes to search, the result is an empty list instead of an error.
            if (patientIdentifier.PatientIdentifierNotes == null || !patientIdentifier.PatientIdentifierNotes.Any())
            {
                Log.Warn("No patient identifier notes provided. Unable to search for patients.");
                return new List<Patient>();
            }

            // The identifier types come from configuration, not from the request, so every
            // configured patient identifier must have a value or nothing matches.
            IReadOnlyList<AttributeType> patientIntegrationIdentifierAttributeTypes = this.assessmentTypeDataLoader.GetPatientIntegrationIdentifiers();
            List<IntegrationSearchValue> searchValues = IntegrationNoteFieldMapper.MapToSearchValue(patientIdentifier.PatientIdentifierNotes);

            return this.FindPatientsByIdentifierNotes(searchValues, patientIntegrationIdentifierAttributeTypes);
        }

        /// <summary>
        /// Returns one match list per identifier attribute type, in the order the types are given.
        /// As soon as one type lacks a value or finds nothing, an empty outer list is returned
        /// instead, because no entity could then be in every list.
        /// </summary>
        private static List<List<T>> Find<T>(IReadOnlyCollection<IntegrationSearchValue> notes,
            IEnumerable<AttributeType> identifierAttributeTypes,
            Func<Guid, string, List<T>> getDomainObjectsWithMatchingAttributeValue)
            where T : IDomainObject
        {
            var foundMatches = new List<List<T>>();

            foreach (AttributeType attributeType in identifierAttributeTypes)
            {
                // SingleOrDefault throws an InvalidOperationException if two notes share the same
                // attribute type key.
                IntegrationSearchValue note = notes.SingleOrDefault(note => note.AttributeTypeKey == attributeType.AttributeTypeKey);

                if (note != null && !string.IsNullOrEmpty(note.Value))
                {
                    List<T> matches = getDomainObjectsWithMatchingAttributeValue(attributeType.AttributeTypeKey, note.Value);

                    if (matches == null || !matches.Any())
                    {
                        return new List<List<T>>();
                    }

                    foundMatches.Add(matches);
                }
                else
                {
                    // An empty value is treated the same as a missing note.
                    return new List<List<T>>();
                }
            }

            return foundMatches;
        }

        private static bool IsDomainIdInAllLists<T>(Guid domainId, IEnumerable<IEnumerable<T>> listsOfDomainObjects) where T : IDomainObject
        {
            // For each candidate, this scans every list; it answers true for an empty set of
            // lists, but the callers only reach it when at least one list exists.
            return listsOfDomainObjects.Select(domainObjects => domainObjects.Any(domainObject => domainObject.Id == domainId)).All(containsDomainId => containsDomainId);
        }
    }
}
