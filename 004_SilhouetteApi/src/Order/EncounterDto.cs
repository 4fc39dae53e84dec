/*
 * API shape of an encounter, with its notes and the note that carries its domain identifier.
 */
using Silhouette.Api.Note;
using System;

namespace Silhouette.Api.Order
{
	public class EncounterDto
	{
		private NoteDto[] notes = new NoteDto[0];
		public Guid Id { get; set; }
		public Guid PatientId { get; set; }
		public int DefinitionVersion { get; set; }
		public NoteDto DomainIdentifier { get; set; }

		public NoteDto[] Notes
		{
			get => notes;
			// A null assignment becomes an empty array, so Notes is never null.
			set => notes = value ?? new NoteDto[0];
		}
	}
}
