/*
 * Builds empty integration templates from stored assessment definitions: patients, encounters,
 * orders, messages, merge requests and assessments. Each public method resolves a definition
 * through the loader or the repository and turns its attribute types into note fields whose Value
 * is an empty string. It leaves out fields that belong elsewhere in the model, such as order
 * details, message header fields or wound state. Patient and encounter identifier blocks are built
 * from attribute types marked as integration identifiers. The class holds no state beyond its two
 * injected services, so its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Integration
{
    public class IntegrationModelFactory : IIntegrationModelFactory
    {
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IAssessmentRepository assessmentRepository;

        public IntegrationModelFactory(IAssessmentTypeDataLoader assessmentTypeDataLoader, IAssessmentRepository assessmentRepository)
        {
            // Both services are required; a null one fails here with ArgumentNullException rather
            // than on first use.
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException("assessmentTypeDataLoader");
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException("assessmentRepository");
        }

        /// <summary>
        /// Returns one patient note per patient note assessment type: the requested PatientDetails
        /// version first, then every active patient note type other than PatientDetails.
        /// </summary>
        public IntegrationPatient CreatePatient(int definitionVersion)
        {
            // Looks up the exact PatientDetails version asked for. An unknown number, for example
            // 99, throws instead of falling back to the active version.
            var assessmentTypeVersion = assessmentRepository.GetAssessmentTypeVersion(new AssessmentTypeVersionId(PatientDetailsIds.DetailsAssessmentTypeId, definitionVersion));
            if (assessmentTypeVersion == null)
            {
                throw new InvalidOperationException($"Unknown PatientDetails Definition: '{definitionVersion}'");
            }

            var patientNotes = new List<IntegrationPatientNote>();

            // The local function below is called before its declaration, which C# allows; calling
            // it here places the details note first in the array.
            AddIntegrationPatientNote(assessmentTypeVersion);

            // PatientDetails is filtered out so that its note, already added above, does not
            // appear twice.
            var supportedPatientNoteAssessmentTypeVersions = assessmentRepository.GetActivePatientNoteAssessmentTypeVersions().Where(atv => atv.AssessmentTypeId != PatientDetailsIds.DetailsAssessmentTypeId);

            // Captures patientNotes; each call appends one note built from that version's full
            // attribute list.
            void AddIntegrationPatientNote(AssessmentTypeVersion assessmentTypeVersion)
            {
                var integrationPatientNote = new IntegrationPatientNote
                {
                    DefinitionVersion = assessmentTypeVersion.DefinitionVersion,
                    AssessmentTypeId = assessmentTypeVersion.AssessmentTypeId,
                    Notes = this.CreateNoteFields(assessmentTypeVersion.Id)
                };

                patientNotes.Add(integrationPatientNote);
            }

            foreach (var assessmentTypeVersionId in supportedPatientNoteAssessmentTypeVersions)
            {
                AddIntegrationPatientNote(assessmentTypeVersionId);
            }
            return new IntegrationPatient { PatientNotes = patientNotes.ToArray() };
        }

        /// <summary>
        /// Builds an encounter template for the given encounter definition version, with a patient
        /// identifier block for naming the encounter's patient.
        /// </summary>
        public IntegrationEncounter CreateEncounter(int definitionVersion)
        {
            var assessmentTypeData = GetAssessmentDefinition(DataAccessConstants.EncounterAssessmentTypeId, definitionVersion);

            return new IntegrationEncounter
            {
                Notes = CreateNoteFields(assessmentTypeData.AssessmentTypeVersion.Id),
                DefinitionVersion = assessmentTypeData.AssessmentTypeVersion.DefinitionVersion,
                PatientIdentifier = this.GetPatientIdentifier()
            };
        }

        /// <summary>
        /// With a version, this loads that exact definition; without one, it loads the active
        /// definition, which can be null. The callers here all pass an int, so they take the first
        /// branch.
        /// </summary>
        private AssessmentTypeData GetAssessmentDefinition(Guid assessmentTypeId, int? definitionVersion)
        {
            AssessmentTypeData assessmentTypeData;
            if (definitionVersion.HasValue)
            {
                var assessmentTypeVersionId = new AssessmentTypeVersionId(assessmentTypeId, definitionVersion.Value);
                assessmentTypeData = this.assessmentTypeDataLoader.Get(assessmentTypeVersionId);
            }
            else
            {
                assessmentTypeData = this.assessmentTypeDataLoader.GetActiveOrNull(assessmentTypeId);
            }

            return assessmentTypeData;
        }

        /// <summary>
        /// Fields from the order details attribute set are left out of Notes, the remaining fields
        /// become note fields, and an encounter identifier block is attached.
        /// </summary>
        public IntegrationOrder CreateOrder(int definitionVersion)
        {
            var assessmentTypeData = GetAssessmentDefinition(DataAccessConstants.OrderAssessmentTypeId, definitionVersion);
            var orderDetailsSet = assessmentTypeData.GetAttributeSetByAttributeSetKey(DataAccessConstants.OrderAttributeSetKey);

            // If the definition has no order details set, the ?. operator avoids dereferencing
            // null.
            var remainingAttributeTypes = assessmentTypeData.AttributeTypes.Where(attributeType => attributeType.AttributeSetFk != orderDetailsSet?.Id);

            return new IntegrationOrder
            {
                Notes = this.CreateNoteFields(remainingAttributeTypes),
                DefinitionVersion = assessmentTypeData.AssessmentTypeVersion.DefinitionVersion,
                EncounterIdentifier = GetEncounterIdentifier()
            };
        }

        public IntegrationMessage CreateMessage(int definitionVersion)
        {
            var assessmentTypeData = GetAssessmentDefinition(DataAccessConstants.MessageAssessmentTypeId, definitionVersion);

            // The message id, summary, creation date and status fields are excluded from the
            // template notes.
            var excludedItemsIds = new List<Guid>{ DataAccessConstants.MessageAttributeTypeKey.MessageId, DataAccessConstants.MessageAttributeTypeKey.Summary, DataAccessConstants.MessageAttributeTypeKey.CreationDate, DataAccessConstants.MessageAttributeTypeKey.Status};
            var attributeTypes = assessmentTypeData.AttributeTypes.Where(at => !excludedItemsIds.Contains(at.AttributeTypeKey));

            return new IntegrationMessage
            {
                Notes = this.CreateNoteFields(attributeTypes),
                DefinitionVersion = assessmentTypeData.AssessmentTypeVersion.DefinitionVersion,
            };
        }

        /// <summary>
        /// Source and target identifiers come from separate calls, so they are distinct objects
        /// with the same empty fields and can be filled independently.
        /// </summary>
        public IntegrationMergePatients CreateMergePatients()
        {
            return new IntegrationMergePatients
            {
                SourcePatientIdentifier = this.GetPatientIdentifier(),
                TargetPatientIdentifier = this.GetPatientIdentifier()
            };
        }

        /// <summary>
        /// Builds an assessment template: non-wound-state fields go into Notes, wound state fields
        /// into their own block, and each Quantity attribute gets a measurement entry.
        /// </summary>
        public IntegrationAssessment CreateAssessment(AssessmentTypeVersion assessmentTypeVersion)
        {
            if (assessmentTypeVersion == null)
            {
                throw new ArgumentNullException("assessmentTypeVersion");
            }

            // Loads by the exact version id passed in, not by the active version.
            var assessmentTypeData = this.assessmentTypeDataLoader.Get(assessmentTypeVersion.Id);

            // Quantity attributes are taken from the full list and are not removed from the notes.
            var selectedMeasurements = assessmentTypeData.AttributeTypes.Where(attribute => attribute.DataType == AttributeTypeDataType.Quantity).ToList();

            AttributeSet woundStateSet = null;
            if (assessmentTypeData.HasWoundState())
            {
                woundStateSet = assessmentTypeData.GetWoundStateAttributeSet();
            }
            // Attributes in the wound state set go only into the WoundState block, not into Notes.
            var remainingAttributeTypes = assessmentTypeData.AttributeTypes.Where(attributeType => attributeType.AttributeSetFk != woundStateSet?.Id);

            var noteFieldCollection = CreateNoteFields(remainingAttributeTypes);


            // WoundState and Measurements start as null and are filled only when there is data, so
            // an assessment without them carries nulls rather than empty objects. LinkedOrders
            // holds one blank order to be filled in.
            var integrationAssessment = new IntegrationAssessment
            {
                MessageDateTime = DateTime.UtcNow,
                Notes = noteFieldCollection,
                AssessmentTypeId = assessmentTypeVersion.AssessmentTypeId,
                DefinitionVersion = assessmentTypeVersion.DefinitionVersion,
                AssessmentTypeName = assessmentTypeVersion.Name,
                WoundState = null,
                Measurements = null,
                LinkedOrders = new[] { new LinkedOrder() }
            };

            if (woundStateSet != null)
            {
                integrationAssessment.WoundState = new WoundState() { Notes = CreateNoteFields(woundStateSet.AttributeTypes) };
            }

            // Each measurement carries the attribute's id, variable name and display name; for
            // example, two Quantity attributes give a two-element array.
            if (selectedMeasurements.Any())
            {
                integrationAssessment.Measurements = selectedMeasurements.Select(attribute => new Measurement { AttributeTypeId = attribute.Id, AttributeTypeVariable = attribute.VariableName, AttributeTypeName = attribute.Name }).ToArray();
            }

            return integrationAssessment;
        }


        /// <summary>
        /// Loads the definition for that version id and turns all of its attribute types into note
        /// fields.
        /// </summary>
        private NoteFieldCollection CreateNoteFields(Guid assessmentTypeVersionId)
        {
            var assessmentTypeData = this.assessmentTypeDataLoader.Get(assessmentTypeVersionId);
            return this.CreateNoteFields(assessmentTypeData.AttributeTypes);
        }

        private NoteFieldCollection CreateNoteFields(IEnumerable<AttributeType> attributeTypes)
        {
            NoteFieldCollection noteFieldCollection = new NoteFieldCollection();
            // Keeps only attribute types that pass AttributeType.IncludeInOutput and preserves
            // their input order.
            var noteFields = attributeTypes.Where(AttributeType.IncludeInOutput).Select(CreateNoteField);
            noteFieldCollection.AddRange(noteFields);

            return noteFieldCollection;
        }

        /// <summary>
        /// Copies one attribute type's metadata into a note field with an empty Value, ready for
        /// the receiver to fill in.
        /// </summary>
        private static NoteField CreateNoteField(AttributeType attributeType)
        {
            // The attribute's MinValue and MaxValue are carried over as MinLength and MaxLength.
            var noteField = new NoteField
            {
                AttributeTypeId = attributeType.Id,
                AttributeTypeKey = attributeType.AttributeTypeKey,
                Name = attributeType.Name,
                Variable = attributeType.VariableName,
                Type = attributeType.DataType,
                IsRequired = attributeType.IsRequired,
                MaxLength = attributeType.MaxValue,
                MinLength = attributeType.MinValue,
                IsIdentifier = attributeType.IsIdentifier,
                Value = string.Empty,
            };
            // Lookup options are copied as text and code pairs; an attribute with null or no
            // lookups leaves the list empty.
            if (attributeType.Lookups != null && attributeType.Lookups.Any())
            {
                foreach (var attributeLookup in attributeType.Lookups)
                {
                    var noteFieldLookup = new NoteFieldLookup { Text = attributeLookup.Text,Code = attributeLookup.Code  };
                    noteField.Lookups.Add(noteFieldLookup);
                }
            }
            return noteField;
        }
        /// <summary>
        /// Identifier fields come straight from the loader and are not filtered by IncludeInOutput,
        /// unlike the notes built by CreateNoteFields.
        /// </summary>
        private IntegrationPatientIdentifier GetPatientIdentifier()
        {
            IReadOnlyList<AttributeType> patientIdentifierTypes = this.assessmentTypeDataLoader.GetPatientIntegrationIdentifiers();
            var patientIdentifier = new IntegrationPatientIdentifier { PatientIdentifierNotes = new NoteFieldCollection() };

            foreach (var identityTypes in patientIdentifierTypes)
            {
                patientIdentifier.PatientIdentifierNotes.Add(CreateNoteField(identityTypes));
            }

            return patientIdentifier;
        }

        /// <summary>
        /// Picks the identifier fields from the active encounter definition, not from the version
        /// passed to CreateOrder.
        /// </summary>
        private IntegrationEncounterIdentifier GetEncounterIdentifier()
        {
            var assessmentTypeData = this.assessmentTypeDataLoader.GetActiveOrNull(DataAccessConstants.EncounterAssessmentTypeId);
            IReadOnlyList<AttributeType> encounterIdentifierTypes = assessmentTypeData.GetIntegrationIdentifiers();
            var encounterIdentifier = new IntegrationEncounterIdentifier { EncounterIdentifierNotes = new NoteFieldCollection() };

            foreach (var identityTypes in encounterIdentifierTypes)
            {
                encounterIdentifier.EncounterIdentifierNotes.Add(CreateNoteField(identityTypes));
            }

            return encounterIdentifier;
        }
    }
}
