/*
 * Answers questions about a patient's demographic fields, such as which ones are visible, what
 * they are labelled and how the name reads, by consulting an assessment type definition.
 * Per-patient calls use the patient's details note from the note repository to choose which
 * definition version the data loader returns. Patientless calls and deleted patients use the
 * active details definition instead. Name parts that the definition hides or lacks come back as
 * null, and both name formatters then leave them out.
 */
using System;
using System.Text;

using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.DataAccess.Domain;

public class PatientDemographicService : IPatientDemographicService
{
    /// <summary>
    /// Both dependencies are required, so a null argument fails at construction rather than at
    /// first use.
    /// </summary>
    public PatientDemographicService(IAssessmentTypeDataLoader assessmentTypeDataLoader,
                                     IPatientNoteRepository patientNoteRepository)
    {
        this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
        this.patientNoteRepository = patientNoteRepository ?? throw new ArgumentNullException(nameof(patientNoteRepository));
    }

    /// <summary>
    /// A part is kept only when the definition has that attribute type and marks it visible. For
    /// example, a hidden middle name gives NameParts("Ann", null, "Lee").
    /// </summary>
    public PatientDemographicService.NameParts GetNameParts(Patient patient)
    {
        if (patient == null)
            throw new ArgumentNullException(nameof(patient));

        AssessmentTypeData detailsDefinition = GetDetailsDefinition(patient);

        string firstName = GetNamePartIfVisible(patient.FirstName, PatientAttributeTypes.FirstName, detailsDefinition);
        string middleName = GetNamePartIfVisible(patient.MiddleName, PatientAttributeTypes.MiddleName, detailsDefinition);
        string lastName = GetNamePartIfVisible(patient.LastName, PatientAttributeTypes.LastName, detailsDefinition);

        return new NameParts(firstName, middleName, lastName);
    }

    public bool IsAttributeTypeVisible(Patient patient, Guid attributeTypeKey)
    {
        if (patient == null)
            throw new ArgumentNullException(nameof(patient));

        AssessmentTypeData patientDetailsDefinition = GetDetailsDefinition(patient);

        return AttributeTypeIsVisible(patientDetailsDefinition, attributeTypeKey);
    }

    public bool IsAttributeTypeVisible(Guid attributeTypeKey)
    {
        // Patientless overload, checked against the active details definition.
        AssessmentTypeData patientDetailsDefinition = GetActiveDetailsDefinition();

        return AttributeTypeIsVisible(patientDetailsDefinition, attributeTypeKey);
    }

    public string GetAttributeLabel(Guid attributeTypeKey)
    {
        var detailsDefinition = GetActiveDetailsDefinition();

        return GetAttributeLabelFromDefinition(detailsDefinition, attributeTypeKey);
    }

    public string GetAttributeLabel(Patient patient, Guid attributeTypeKey)
    {
        if (patient == null)
            throw new ArgumentNullException(nameof(patient));

        var detailsDefinition = GetDetailsDefinition(patient);

        return GetAttributeLabelFromDefinition(detailsDefinition, attributeTypeKey);
    }

    /// <summary>
    /// The parts already have hidden fields set to null before formatting. The patient null check
    /// happens in GetNameParts.
    /// </summary>
    public string GetName(Patient patient)
    {
        PatientDemographicService.NameParts nameParts = GetNameParts(patient);
        return FormatLongName(nameParts);
    }

    private static string GetAttributeLabelFromDefinition(AssessmentTypeData definition, Guid attributeTypeKey)
    {
        // Returns the attribute type's name, or an empty string when the definition has no such
        // key.
        if (definition.TryGetAttributeTypeByAttributeTypeKey(attributeTypeKey, out AttributeType attributeType))
            return attributeType.Name;

        return string.Empty;
    }

    private AssessmentTypeData GetDetailsDefinition(Patient patient)
    {
        // We can't get the details definition for a deleted patient, so fall back to the active definition
        if (patient.IsDeleted)
            return GetActiveDetailsDefinition();

        // A patient who is not deleted must have a details note, and the note's assessment type
        // version selects which version of the definition is loaded.
        PatientNote detailsNote = GetDetailsNote(patient);
        AssessmentTypeData assessmentTypeData = assessmentTypeDataLoader.Get(detailsNote.AssessmentTypeVersionId);
        return assessmentTypeData;
    }

    private PatientNote GetDetailsNote(Patient patient)
    {
        var note = patientNoteRepository.GetByPatientAndAssessmentType(patient.Id, PatientDetailsIds.DetailsAssessmentTypeId);

        // Throws instead of returning null, so every per-patient lookup for a patient who is not
        // deleted requires this note.
        if (note == null)
            throw new ApplicationException($"Patient {patient.Id} is missing a details PatientNote");

        return note;
    }

    private static string GetNamePartIfVisible(string value, Guid attributeTypeKey, AssessmentTypeData assessmentTypeData)
    {
        // Null marks a hidden or undefined part, which FormatLongName and FileName then skip.
        return assessmentTypeData.TryGetAttributeTypeByAttributeTypeKey(attributeTypeKey, out AttributeType attributeType) && attributeType.IsVisible ? value : null;
    }

    private static string FormatLongName(NameParts nameParts)
    {
        return FormatLongName(nameParts.FirstName, nameParts.MiddleName, nameParts.LastName);
    }

    /// <summary>
    /// Joins the first name, the middle initial and the last name with single spaces. For example,
    /// ("Ann", "Marie", "Lee") gives "Ann M Lee" and (null, "Marie", "Lee") gives "M Lee".
    /// </summary>
    private static string FormatLongName(string firstName, string middleName, string lastName)
    {
        var builder = new StringBuilder();

        if (firstName != null)
        {
            builder.Append(firstName);
            builder.Append(' ');
        }

        // The middle name is checked with IsNullOrEmpty because only its first character is taken,
        // and indexing an empty string would throw.
        if (!string.IsNullOrEmpty(middleName))
        {
            builder.Append(middleName[0]);
            builder.Append(' ');
        }

        if (lastName != null)
        {
            builder.Append(lastName);
        }

        // Trim removes the trailing space left when the last name is null, and the stray space
        // when the first name is empty.
        return builder.ToString().Trim();
    }

    private static bool AttributeTypeIsVisible(AssessmentTypeData definition, Guid attributeTypeKey)
    {
        return definition.TryGetAttributeTypeByAttributeTypeKey(attributeTypeKey, out AttributeType attributeType) && attributeType.IsVisible;
    }

    private AssessmentTypeData GetActiveDetailsDefinition()
    {
        var activeDetailsDefinition = assessmentTypeDataLoader.GetActiveOrNull(PatientDetailsIds.DetailsAssessmentTypeId);
        return activeDetailsDefinition;
    }

    private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
    private readonly IPatientNoteRepository patientNoteRepository;

    /// <summary>
    /// Immutable holder of the three parts; any part may be null when the definition hides it.
    /// </summary>
    public sealed class NameParts
    {
        public NameParts(string firstName, string middleName, string lastName)
        {
            FirstName = firstName;
            MiddleName = middleName;
            LastName = lastName;
        }

        public string FirstName { get; }
        public string MiddleName { get; }
        public string LastName { get; }

        /// <summary>
        /// Builds last_first_middle with spaces turned into underscores, skips null or empty parts,
        /// and adds a separator only after existing text. For example, ("Ann", null, "Van Dyke")
        /// gives "Van_Dyke_Ann". Unlike the long name, this uses the full middle name.
        /// </summary>
        public string FileName()
        {
            StringBuilder stringBuilder = new StringBuilder();

            if (!string.IsNullOrEmpty(LastName))
            {
                stringBuilder.Append(LastName.Replace(' ', '_'));
            }

            if (!string.IsNullOrEmpty(FirstName))
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append("_");
                }
                stringBuilder.Append(FirstName.Replace(' ', '_'));
            }

            if (!string.IsNullOrEmpty(MiddleName))
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append("_");
                }
                stringBuilder.Append(MiddleName.Replace(' ', '_'));
            }

            return stringBuilder.ToString();
        }
    }
}
