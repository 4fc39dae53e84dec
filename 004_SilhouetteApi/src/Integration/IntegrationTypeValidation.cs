using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Integration
{
    /// <summary>
    /// Static checks on incoming integration data; each returns false and logs rather than throwing
    /// when the data is incomplete, and throws only on null arguments or a mismatched definition.
    /// </summary>
    public class IntegrationTypeValidation
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IntegrationTypeValidation));

        /// <summary>
        /// Parsing ignores case, so "patient" and "PATIENT" both match. Enum.TryParse also accepts
        /// numeric strings, so "0" succeeds even when no name matches.
        /// </summary>
        public static bool IsKnownIntegrationType(string type, out IntegrationType integrationType)
        {
            if (Enum.TryParse(type, true, out IntegrationType result))
            {
                integrationType = result;
                return true;
            }

            // Callers must check the return value, because Patient is only a placeholder when
            // parsing fails and does not mean the type was recognised.
            integrationType = IntegrationType.Patient;
            return false;
        }

        /// <summary>
        /// Determines if there is a value for each of the integration identifier notes that are defined in the assessment type.
        /// </summary>
        public static bool HasValuesForAllIntegrationIdentifiers(
            IEnumerable<AttributeType> identifierAttributeTypes,
            IReadOnlyList<NoteField> allNotes)
        {
            if (identifierAttributeTypes == null)
            {
                throw new ArgumentNullException(nameof(identifierAttributeTypes));
            }

            if (allNotes == null)
            {
                throw new ArgumentNullException(nameof(allNotes));
            }
            
            // The loop does not stop at the first failure, so every missing or blank identifier is
            // logged in one pass.
            var isValid = true;
            foreach (var attributeType in identifierAttributeTypes)
            {
                // SingleOrDefault throws if two notes share the same attribute type key, so
                // duplicate identifier notes fail with an exception instead of returning false.
                var note = allNotes.SingleOrDefault(noteField => noteField.AttributeTypeKey == attributeType.AttributeTypeKey);
                if (note == null)
                {
                    Log.Error($"Integration identifier note '{attributeType.VariableName}' was not provided.");
                    isValid = false;
                    continue;
                }
                                
                // A note that is present but empty or whitespace-only counts as missing.
                if (string.IsNullOrWhiteSpace(note.Value))
                {
                    Log.Error($"No value was provided for integration identifier note '{attributeType.VariableName}'");
                    isValid = false;
                }
            }
            
            return isValid;
        }

        /// <summary>
        /// Determines if every date field that is part of the assessment type contains a valid date format according to the ISO 8601 format.
        /// </summary>
        public static bool AreAllDateFieldsValid(
            AssessmentTypeData assessmentTypeData,
            IReadOnlyCollection<NoteField> allNotes)
        {
            if (assessmentTypeData == null)
            {
                throw new ArgumentNullException(nameof(assessmentTypeData));
            }

            if (allNotes == null)
            {
                throw new ArgumentNullException(nameof(allNotes));
            }

            var isValid = true;
            foreach (var noteField in allNotes)
            {
                // Notes whose attribute type is not in this definition are skipped instead of
                // failing validation.
                if (!assessmentTypeData.TryGetAttributeType(noteField.AttributeTypeId, out AttributeType attributeType))
                {
                    continue;
                }

                if (attributeType.DataType != AttributeTypeDataType.Date)
                {
                    continue;
                }

                // A blank date is allowed here; whether the field is required is decided
                // elsewhere.
                if (string.IsNullOrWhiteSpace(noteField.Value))
                {
                    continue;
                }

                // Only a plain ISO calendar date such as "2021-03-04" is accepted. A value with a
                // time part, or "04/03/2021", fails.
                if (!NodaTime.Text.LocalDatePattern.Iso.Parse(noteField.Value).Success)
                {
                    Log.Error($"Unable to parse date note '{noteField.Variable}' Value: '{noteField.Value}' The value must be ISO 8601 compatible.");
                    isValid = false;
                }
            }

            return isValid;
        }

        /// <summary>
        /// This check determines if a <see cref="IntegrationPatientNote"/> is valid based on the corresponding definition and notes that were provided.
        /// This involves comparing identifiers as well as the data being assigned to the note fields.
        /// The exception is thrown when the definition is not suitable for the notes provided.
        /// </summary>
        /// <param name="assessmentDefinition">The <see cref="AssessmentTypeData"/> resolved for the <see cref="IntegrationPatientNote"/> being validated.</param>
        /// <param name="patientDetailsNote">The <see cref="IntegrationPatientNote"/> being validated.</param>
        /// <exception cref="InvalidOperationException">Thrown when the definitions do not align.</exception>
        public static bool HasValidPatientIdNote(
            AssessmentTypeData assessmentDefinition, 
            IntegrationPatientNote patientDetailsNote)
        {
            if (assessmentDefinition == null)
            {
                throw new ArgumentNullException(nameof(assessmentDefinition));
            }

            if (patientDetailsNote == null)
            {
                throw new ArgumentNullException(nameof(patientDetailsNote));
            }

            // The definition must be the patient details type, and its id and version must both
            // match the note. Otherwise the attribute ids compared below would belong to a
            // different definition.
            if (assessmentDefinition.AssessmentTypeVersion.AssessmentTypeId != PatientDetailsIds.DetailsAssessmentTypeId ||
                patientDetailsNote.AssessmentTypeId != assessmentDefinition.AssessmentTypeVersion.AssessmentTypeId ||
                assessmentDefinition.AssessmentTypeVersion.DefinitionVersion != patientDetailsNote.DefinitionVersion)
            {
                throw new InvalidOperationException("Definition does not match notes");
            }

            if (!assessmentDefinition.TryGetAttributeTypeByAttributeTypeKey(PatientAttributeTypes.PatientId, out var patientIdAttributeType))
            {
                throw new InvalidOperationException("Definition does not contain PatientId attribute type");
            }

            if (patientIdAttributeType != null)
            {
                // Matches on the attribute type Id, not the key. SingleOrDefault throws if the
                // PatientId note appears twice.
                var note = patientDetailsNote.Notes.SingleOrDefault(noteField => noteField.AttributeTypeId == patientIdAttributeType.Id);
                if (note == null || string.IsNullOrWhiteSpace(note.Value))
                {
                    Log.Warn($"A note value for the patient domain Id is required. Variable name: '{patientIdAttributeType.VariableName}'");
                    return false;
                }
            }

            return true;
        }

        public static bool HasValidPatientIdentifier(
            IntegrationPatientIdentifier patientIdentifier,
            IEnumerable<AttributeType> patientIdentifierAttributeTypes)
        {
            return patientIdentifier != null && IsIntegrationIdentifierValid(patientIdentifier.SilhouettePatientId,
                patientIdentifier.PatientIdentifierNotes, patientIdentifierAttributeTypes);
        }

        /// <summary>
        /// Determines if the <see cref="IntegrationEncounterIdentifier"/> has enough information to determine whether it refers to a valid encounter.
        /// Checks if the encounter identifier has a value set for the associated silhouette Id, or a value for every identifier attribute type is supplied.
        /// </summary>
        /// <param name="encounterIdentifier">The encounter identifier to check.</param>
        /// <param name="encounterIdentifierAttributeTypes">The attribute types related to the identifiers of an encounter.</param>
        /// <returns>Boolean.</returns>
        public static bool HasValidEncounterIdentifier(
            IntegrationEncounterIdentifier encounterIdentifier,
            IEnumerable<AttributeType> encounterIdentifierAttributeTypes)
        {
            return encounterIdentifier != null && IsIntegrationIdentifierValid(encounterIdentifier.SilhouetteEncounterId,
                encounterIdentifier.EncounterIdentifierNotes, encounterIdentifierAttributeTypes);
        }

        /// <summary>
        /// A non-empty Silhouette Guid is enough on its own. Otherwise the identifier notes must
        /// supply a value for every identifier attribute type.
        /// </summary>
        private static bool IsIntegrationIdentifierValid(Guid? silhouetteId, NoteFieldCollection identifierNotes,
            IEnumerable<AttributeType> identifierAttributeTypes)
        {
            // Guid.Empty is treated the same as no id, so senders cannot identify a record with an
            // all-zero Guid.
            if (silhouetteId.HasValue && silhouetteId.Value != Guid.Empty)
            {
                return true;
            }

            // An empty note collection fails here before the per-attribute check runs, even when
            // the list of identifier attribute types is empty.
            if (identifierNotes == null || !identifierNotes.Any())
            {
                return false;
            }

            return HasValuesForAllIntegrationIdentifiers(identifierAttributeTypes, identifierNotes);
        }
    }
}
