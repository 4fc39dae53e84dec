/*
 * Copies patient details between assessment notes, the patient database row and API DTOs, all
 * guided by the patient-details assessment definition. Each patient attribute is found by
 * resolving an attribute key to an attribute type in that definition, through GetNoteDto when
 * writing and IsNoteVisible when reading. A key the definition lacks counts as an absent note or a
 * hidden field. MapNotesToPatientRecord writes note values onto the row. The two DTO mappers hide
 * invisible fields, and the bubble mapper also shortens names, date of birth and identifier for
 * PatientMatch access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NodaTime;
using Silhouette.Api.Note;
using Silhouette.Api.Patient.Dtos;
using Silhouette.Api.Wound;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Domain = Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Patient
{
    public static class PatientMapper
    {
        /// <summary>
        /// Every listed row field is overwritten, not merged: a field whose note is missing, or
        /// whose key is absent from the definition, is set to null. If two notes share an attribute
        /// type, SingleOrDefault in GetNoteDto throws.
        /// </summary>
        public static void MapNotesToPatientRecord(AssessmentTypeData patientDetailsDefinition, Domain.Patient patient, NoteDto[] notes)
        {
            if (patientDetailsDefinition == null)
            {
                throw new ArgumentNullException(nameof(patientDetailsDefinition));
            }

            if (patient == null)
            {
                throw new ArgumentNullException(nameof(patient));
            }

            if (notes == null)
            {
                throw new ArgumentNullException(nameof(notes));
            }

            // The null-conditional chain stops when GetNoteDto returns null, so the row field
            // receives null rather than keeping its old value.
            patient.Row.domainId = GetNoteDto(
                    patientDetailsDefinition,
                    notes,
                    PatientAttributeTypes.PatientId)
                ?.Value.DatabaseValue;

            patient.Row.firstName = GetNoteDto(
                    patientDetailsDefinition,
                    notes,
                    PatientAttributeTypes.FirstName)
                ?.Value.DatabaseValue;
            patient.Row.lastName = GetNoteDto(
                    patientDetailsDefinition,
                    notes,
                    PatientAttributeTypes.LastName)
                ?.Value.DatabaseValue;
            // The date note is a NodaTime LocalDate, converted to a DateTime at midnight with
            // Unspecified kind, so no time zone shift is applied.
            patient.Row.dateOfBirth = GetNoteDto(
                    patientDetailsDefinition,
                    notes,
                    PatientAttributeTypes.DateOfBirth)
                ?.Value.DateValue
                ?.ToDateTimeUnspecified();
            patient.Row.middleName = GetNoteDto(
                    patientDetailsDefinition,
                    notes,
                    PatientAttributeTypes.MiddleName)
                ?.Value.DatabaseValue;
            patient.Row.addressState = GetNoteDto(
                    patientDetailsDefinition,
                    notes,
                    PatientAttributeTypes.State)
                ?.Value.DatabaseValue;
            patient.Row.addressStreet = GetNoteDto(
                    patientDetailsDefinition,
                    notes,
                    PatientAttributeTypes.Street)
                ?.Value.DatabaseValue;
            patient.Row.homePhone = GetNoteDto(
                    patientDetailsDefinition,
                    notes,
                    PatientAttributeTypes.HomePhone)
                ?.Value.DatabaseValue;
            patient.Row.mobilePhone = GetNoteDto(
                    patientDetailsDefinition,
                    notes,
                    PatientAttributeTypes.MobilePhone)
                ?.Value.DatabaseValue;
            patient.Row.workPhone = GetNoteDto(
                    patientDetailsDefinition,
                    notes,
                    PatientAttributeTypes.WorkPhone)
                ?.Value.DatabaseValue;
            patient.Row.addressCity = GetNoteDto(
                    patientDetailsDefinition,
                    notes,
                    PatientAttributeTypes.City)
                ?.Value.DatabaseValue;
            patient.Row.addressCountry = GetNoteDto(
                    patientDetailsDefinition,
                    notes,
                    PatientAttributeTypes.Country)
                ?.Value.DatabaseValue;
            patient.Row.addressSuburb = GetNoteDto(
                    patientDetailsDefinition,
                    notes,
                    PatientAttributeTypes.Suburb)
                ?.Value.DatabaseValue;
            patient.Row.addressPostcode = GetNoteDto(
                    patientDetailsDefinition,
                    notes,
                    PatientAttributeTypes.PostCode)
                ?.Value.DatabaseValue;
        }

        /// <summary>
        /// Map a patient with just the basic data an other staff member can see
        /// </summary>
        public static PatientBasicDataDto MapToAssociatedPatient(AssessmentTypeData patientDetailsDefinition, Domain.Patient patient, StaffUserPatientAccessStatus accessStatus)
        {
            // Visibility flags are read from this definition, so passing any other assessment type
            // would check the wrong attributes.
            if (patientDetailsDefinition.AssessmentTypeVersion.AssessmentTypeId != PatientDetailsIds.DetailsAssessmentTypeId)
            {
                throw new ArgumentException("Must pass the patient details definition", nameof(patientDetailsDefinition));
            }

            // A field counts as hidden when its attribute type is marked invisible or its key is
            // missing from the definition.
            bool firstNameVisible = IsNoteVisible(patientDetailsDefinition, PatientAttributeTypes.FirstName);
            bool lastNameVisible = IsNoteVisible(patientDetailsDefinition, PatientAttributeTypes.LastName);
            bool dobVisible = IsNoteVisible(patientDetailsDefinition, PatientAttributeTypes.DateOfBirth);

            // Hidden names become empty strings and a hidden date of birth becomes null. Id,
            // identifier and access status are always copied.
            var patientDto = new PatientBasicDataDto
            {
                Id = patient.Id,
                Identifier = patient.DomainId,
                FirstName = firstNameVisible ? patient.FirstName : string.Empty,
                LastName = lastNameVisible ? patient.LastName : string.Empty,
                AccessStatus = accessStatus,
                DateOfBirth = dobVisible ? patient.DateOfBirth : null
            };

            return patientDto;
        }

        /// <summary>
        /// Loads the active patient-details definition itself and throws if none exists. Wounds,
        /// pinned state and access status are optional and are simply skipped when not supplied.
        /// </summary>
        public static PatientBubbleDto[] MapToPatientBubbleDto(
            IAssessmentTypeDataLoader dataLoader,
            IEnumerable<Domain.Patient> patients,
            IWoundMapper woundMapper = null,
            IReadOnlyDictionary<Guid, Domain.Wound[]> wounds = null,
            HashSet<Guid> pinnedPatients = null,
            StaffUserPatientAccessStatus? accessStatus = null)
        {
            AssessmentTypeData patientDefinition = dataLoader.GetActiveOrNull(PatientDetailsIds.DetailsAssessmentTypeId);
            if (patientDefinition == null)
            {
                throw new ApplicationException("Unable to find the PatientDetails assessment definition");
            }

            bool firstNameVisible = IsNoteVisible(patientDefinition, PatientAttributeTypes.FirstName);
            bool lastNameVisible = IsNoteVisible(patientDefinition, PatientAttributeTypes.LastName);
            bool dobVisible = IsNoteVisible(patientDefinition, PatientAttributeTypes.DateOfBirth);

            // Masking applies only to PatientMatch. A null access status leaves every visible
            // field in full.
            bool isFacilityStaff = accessStatus.HasValue && accessStatus.Value == StaffUserPatientAccessStatus.PatientMatch;

            var patientBubbles = new List<PatientBubbleDto>();
            foreach (Domain.Patient patient in patients)
            {
                // The name stays null when the first name is hidden. A visible null first name
                // becomes empty, so the concatenations below never produce the text "null".
                string name = null;
                if (firstNameVisible)
                {
                    name = patient.FirstName ?? string.Empty;
                    if (isFacilityStaff && name.Length > 0)
                    {
                        name = name.Substring(0, 1);
                    }
                }

                string lastName = patient.LastName;
                // Example: first name hidden, last name "Smith", full access gives null + "
                // Smith", trimmed below to "Smith". With PatientMatch, "Jane" and "Smith" give "J"
                // + " S" = "J S".
                if (lastNameVisible && !string.IsNullOrEmpty(lastName))
                {
                    if (isFacilityStaff && lastName.Length > 0)
                    {
                        name += " " + lastName.Substring(0, 1);
                    }
                    else
                    {
                        name += " " + lastName;
                    }
                }

                LocalDate? dob = null;
                if (dobVisible)
                {
                    dob = patient.DateOfBirth;
                    if (dob.HasValue && isFacilityStaff)
                    {
                        // Only the birth year survives, so 1984-06-15 becomes 1984-01-01.
                        dob = new LocalDate(dob.Value.Year, 1, 1);
                    }
                }

                string identifier = patient.DomainId;
                // Identifiers longer than four characters keep only their last four after three
                // dots, so "AB123456" becomes "...3456". Shorter or null identifiers pass through
                // unchanged.
                if (isFacilityStaff && identifier != null && identifier.Length > 4)
                {
                    identifier = new string('.', 3) + identifier.Substring(identifier.Length - 4);
                }

                // A null pinned set means no patient is pinned.
                var isPinned = pinnedPatients?.Contains(patient.Id) ?? false;

                var patientBubble = new PatientBubbleDto
                {
                    Id = patient.Id,
                    Identifier = identifier,
                    IsPinned = isPinned,
                    Name = name?.Trim(),
                    AccessStatus = accessStatus,
                    DateOfBirth = dob
                };

                // Wounds stay at their default unless the dictionary, the mapper and an entry for
                // this patient are all present.
                if (wounds != null && woundMapper != null && wounds.TryGetValue(patient.Id, out Domain.Wound[] patientWounds))
                {
                    // The wounds are mapped concurrently, but AsOrdered keeps the results in input
                    // order, so woundMapper.Map may run on several threads at once.
                    patientBubble.Wounds = patientWounds
                        .AsParallel()
                        .AsOrdered()
                        .Select(woundMapper.Map)
                        .ToArray();
                }

                patientBubbles.Add(patientBubble);
            }

            return patientBubbles.ToArray();
        }

        private static NoteDto GetNoteDto(AssessmentTypeData patientDetailsAssessmentData, NoteDto[] notes, Guid attributeTypeKey)
        {
            // Returns null when the key is not in the definition or when no note carries that
            // attribute type id.
            if (patientDetailsAssessmentData.TryGetAttributeTypeByAttributeTypeKey(attributeTypeKey, out AttributeType attributeType))
            {
                return notes.SingleOrDefault(noteDto => noteDto.AttributeTypeId == attributeType.Id);
            }

            return null;
        }

        private static bool IsNoteVisible(AssessmentTypeData definition, Guid attributeTypeKey)
        {
            if (definition.TryGetAttributeTypeByAttributeTypeKey(attributeTypeKey, out AttributeType attributeType))
            {
                return attributeType.IsVisible;
            }

            return false;
        }
    }
}
