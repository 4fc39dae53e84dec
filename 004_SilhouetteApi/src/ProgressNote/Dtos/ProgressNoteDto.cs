/*
 * Shared shape of progress note data, listing the patient notes and assessments a note includes.
 */
using NodaTime;
using System;
using System.Collections.Generic;

namespace Silhouette.Api.ProgressNote.Dtos
{
    public class ProgressNoteDto
    {
        /// <summary>
        /// Null or Guid.Empty marks a new note. Any other value must name an existing note of the
        /// same patient and unit, as ProgressNoteValidator checks.
        /// </summary>
        public Guid? ProgressNoteId { get; set; }
        public Guid PatientId { get; set; }
        public int? Revision { get; set; }
        public OffsetDateTime GeneratedDate { get; set; }
        public string TimeZoneId { get; set; }
        public string Filename { get; set; }
        public Guid? SignedByUserId { get; set; }
        public string SignedByName { get; set; }
        public List<Guid> PatientNotes { get; set; }
        public List<Guid> Assessments { get; set; }
        public Guid CreatedInUnitId { get; set; }
    }
}
