/*
 * Transfer shape for a progress note revision: identity, revision number, generation time with its
 * zone id, file name, signer details, and the ids of the included patient notes and assessments.
 */
using System;
using System.Collections.Generic;
using NodaTime;

namespace Silhouette.Reports.ProgressNote
{
    public class ProgressNoteReportDto
    {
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
    }
}
