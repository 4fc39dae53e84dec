/*
 * Groups the persistent notes of one attribute set with the date their values were set.
 */
using System;
using System.Collections.Generic;
using Silhouette.Api.Note;
using NodaTime;

namespace Silhouette.Api.Assessment.Dtos
{
    public class PersistentNoteSetDto
    {
        public Guid AttributeSetId { get; set; }

        public OffsetDateTime DateValuesSet { get; set; }

        public List<NoteDto> PersistentNotes { get; set; }
    }
}
