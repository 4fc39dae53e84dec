/*
 * Builds the API view of a stored encounter. It loads the attribute definitions of the encounter's
 * assessment type version and maps the stored attribute rows to notes. It then adds one more note
 * holding the encounter's domain id, which is kept on the encounter row itself rather than among
 * its attributes. That same note is also exposed as DomainIdentifier.
 */
using Silhouette.Api.Note;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using System;
using System.Linq;

namespace Silhouette.Api.Order
{
    using AssessmentType = Silhouette.DataAccess.Domain.AssessmentType;

	public class EncounterMapper : IEncounterMapper
	{
		private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
		private readonly IEncounterRepository encounterRepository;

		public EncounterMapper(IAssessmentTypeDataLoader assessmentTypeDataLoader, IEncounterRepository encounterRepository)
		{
			this.assessmentTypeDataLoader = assessmentTypeDataLoader ??
				throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
			this.encounterRepository = encounterRepository ??
				throw new ArgumentNullException(nameof(encounterRepository));
		}

		public EncounterDto ToDto(Encounter encounter)
		{
			AssessmentTypeData encounterAssessmentTypeData = assessmentTypeDataLoader.Get(encounter.AssessmentTypeVersionId);
			AttributeType encounterIdAttributeType = encounterAssessmentTypeData.GetEncounterDomainIdAttributeType();
			var encounterAttributes = encounterRepository.GetAttributes(encounter.Id);
			// A row whose attribute type is not defined in this version's data maps to null and is
			// then dropped by the Where. The domain id note is appended after that filtering, so
			// it is always present.
			var encounterNotes = encounterAttributes
				.Select(note =>
				{
					if (!encounterAssessmentTypeData.TryGetAttributeType(note.attributeTypeFk, out var attributeType))
						return null;

					return NoteService.Map(note, attributeType.Row, AssessmentType.Type.Encounter);
				})
				.Where(noteDto => noteDto != null)
				.Append(new NoteDto
				{
					AttributeTypeId = encounterIdAttributeType.Id,
					Value = NoteValue.CreateByType(encounterIdAttributeType.DataType, encounter.EncounterId)
				})
				.ToArray();

			var encounterDefinitionVersion = encounterAssessmentTypeData.AssessmentTypeVersion.DefinitionVersion;

			AttributeType domainIdAttributeType = encounterAssessmentTypeData.GetEncounterDomainIdAttributeType();
			// This relies on no stored attribute carrying the domain id type, which
			// SaveEncounterNotes ensures by skipping it. A second match would make SingleOrDefault
			// throw.
			var encounterDomainIdAttribute = encounterNotes
				.SingleOrDefault(note => note.AttributeTypeId == domainIdAttributeType.Id);

			var dto = new EncounterDto
			{
				Id = encounter.Id,
				DefinitionVersion = encounterDefinitionVersion,
				PatientId = encounter.PatientId,
				Notes = encounterNotes,
				DomainIdentifier = encounterDomainIdAttribute
			};
			return dto;
		}
	}
}
