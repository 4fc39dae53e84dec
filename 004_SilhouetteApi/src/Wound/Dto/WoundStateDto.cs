/*
 * Wound state for create or update. WoundStateValidator requires WoundId, rejects AssessmentId,
 * needs a wound-state note in Notes, and loads the definition for DefinitionVersion.
 */
using System;
using System.Collections.Generic;

using NodaTime;

namespace Silhouette.Api.Wound.Dto
{
	using Note;

	public class WoundStateDto
	{
		public Guid? Id { get; set; }

		public OffsetDateTime Date { get; set; }

		public string TimeZoneId { get; set; }

		public Guid AssessmentTypeId { get; set; }

		public int DefinitionVersion { get; set; }

		public Guid? AssessmentId { get; set; }

		public Guid? WoundId { get; set; }

		public List<NoteDto> Notes { get; set; }

		public bool CanDelete { get; set; }
	}
}
