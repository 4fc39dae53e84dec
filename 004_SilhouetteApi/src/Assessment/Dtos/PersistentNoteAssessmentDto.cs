using System;
using System.Collections.Generic;
using Silhouette.Api.Note;
using NodaTime;

namespace Silhouette.Api.Assessment.Dtos
{
    /// <summary>
    /// Notes carried forward from an assessment, with the date and time zone it was recorded in.
    /// </summary>
    public class PersistentNoteAssessmentDto
    {
        public Guid AssessmentId { get; set; }

        /// <summary>
        /// Gets or sets the assessment date
        /// </summary>
        public OffsetDateTime AssessmentDate { get; set; }

        /// <summary>
        /// Gets or sets the time zone in which the assessment was recorded
        /// </summary>
        public string AssessmentTimeZoneId { get; set; }

        public Guid PatientId { get; set; }
        
        public Guid? WoundId { get; set; }

        public Guid AssessmentTypeId { get; set; }

        public int DefinitionVersion { get; set; }
        
        public List<NoteDto> PersistentNotes { get; set; }
    }
}
