namespace Silhouette.Api.Integration {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Silhouette.Api.Assessment.Dtos;
    using Silhouette.Api.Note;
    using Silhouette.DataAccess.AttributeData;
    using Silhouette.DataAccess.DataTypes;
    using Silhouette.DataAccess.Domain;

    public static class IntegrationNoteFieldMapper {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(IntegrationNoteFieldMapper));

        /// <summary>
        /// PatientId is left empty here for the caller to fill in; AssessmentTypeId must have a
        /// value or .Value throws.
        /// </summary>
        public static PatientNotesDto MapPatientNoteToDto(IntegrationPatientNote patientNote, AssessmentTypeData assessmentTypeData) {
            var dto = new PatientNotesDto {
                DefinitionVersion = patientNote.DefinitionVersion,
                AssessmentTypeId = patientNote.AssessmentTypeId.Value,
                PatientId = Guid.Empty,
                Notes = MapToNoteDtos(patientNote.Notes, assessmentTypeData)
            };

            return dto;
        }

        public static NoteDto[] MapToNoteDtos(
            IEnumerable<NoteField> allNotes,
            IReadOnlyCollection<AttributeType> attributeTypes) {

            if (allNotes == null) throw new ArgumentNullException(nameof(allNotes));
            if (attributeTypes == null) throw new ArgumentNullException(nameof(attributeTypes));

            // Looks up by linear search, so each note costs a scan of attributeTypes.
            return MapToNoteDtos(allNotes, attributeTypeId => attributeTypes
                .FirstOrDefault(attributeType => attributeType.Id == attributeTypeId));
        }

        public static List<IntegrationSearchValue> MapToSearchValue(IEnumerable<NoteField> allNotes) {
            return allNotes.Select(MapToSearchValue).ToList();
        }

        public static IntegrationSearchValue MapToSearchValue(NoteField note) {
            return new IntegrationSearchValue {
                AttributeTypeKey = note.AttributeTypeKey,
                Value = note.Value
            };
        }

        public static NoteDto[] MapToNoteDtos(
            IEnumerable<NoteField> allNotes,
            AssessmentTypeData assessmentTypeData) {

            if (allNotes == null) throw new ArgumentNullException(nameof(allNotes));
            if (assessmentTypeData == null) throw new ArgumentNullException(nameof(assessmentTypeData));

            // TryGetAttributeType leaves attributeType null when the id is not found, and the
            // shared mapper then skips that note.
            return MapToNoteDtos(allNotes, attributeTypeId => {
                assessmentTypeData.TryGetAttributeType(attributeTypeId, out var attributeType);
                return attributeType;
            });
        }

        /// <summary>
        /// Unknown attribute types and Image Capture fields are logged and dropped rather than
        /// failing the whole message, so the output can be shorter than the input.
        /// </summary>
        private static NoteDto[] MapToNoteDtos(
            IEnumerable<NoteField> allNotes,
            Func<Guid, AttributeType> getAttributeType) {

            var list = new List<NoteDto>();

            foreach (var note in allNotes) {
                var attributeType = getAttributeType(note.AttributeTypeId);
                if (attributeType == null) {
                    Log.Warn($"Unable to find an attribute with the Id of '{note.AttributeTypeId}'. Variable: '{note.Variable}'. This note field will be ignored.");
                    continue;
                }

                if (attributeType.DataType == AttributeTypeDataType.ImageCapture) {
                    Log.Warn($"Note fields of type Image Capture are not supported. Variable: '{note.Variable}'. This note field will be ignored.");
                    continue;
                }

                NoteDto noteDto = null;

                // Dates must be ISO yyyy-MM-dd; Parse(...).Value throws on any other format, so
                // callers should validate dates before mapping. Blank values become a null date.
                if (attributeType.DataType == AttributeTypeDataType.Date) {
                    object isoDate = null;
                    if (!string.IsNullOrWhiteSpace(note.Value)) {
                        isoDate = NodaTime.Text.LocalDatePattern.Iso.Parse(note.Value).Value;
                    }

                    noteDto = new NoteDto {
                        AttributeTypeId = attributeType.Id,
                        Value = NoteValue.CreateByType(AttributeTypeDataType.Date, isoDate)
                    };
                } else {
                    // Lookup values arrive in their stored database form and are parsed back into
                    // a lookup value; other types pass the raw string through.
                    var noteValue = attributeType.DataType == AttributeTypeDataType.Lookup
                        ? NoteValue.CreateByType(attributeType.DataType, LookupNoteValue.FromDatabaseValue(note.Value))
                        : NoteValue.CreateByType(attributeType.DataType, note.Value);

                    noteDto = new NoteDto {
                        AttributeTypeId = attributeType.Id,
                        Value = noteValue
                    };
                }

                list.Add(noteDto);
            }

            return list.ToArray();
        }
    }
}
