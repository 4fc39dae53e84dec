/*
 * One row of a progress note search result. It combines the patient's id, domain id and names with
 * the note's id, file name, revision, signer, and generation time with its time zone.
 */
using NodaTime;
using System;

namespace Silhouette.Api.ProgressNote.Dtos
{
    public class ProgressNoteSearchResultDto
    {
        public Guid PatientId { get; set; }
        public string DomainId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Guid ProgressNoteId { get; set; }
        public string FileName { get; set; }
        public int Revision { get; set; }
        public string SignedByName { get; set; }
        public OffsetDateTime GeneratedDate { get; set; }
        public string TimeZoneId { get; set; }
    }
}
