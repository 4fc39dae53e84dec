/*
 * A flat row for progress-note search results: patient id, domain id and name, plus the note's id,
 * file name, revision and signer. The generation time is an OffsetDateTime with a separate time
 * zone id, and each row also has a TotalCount field.
 */
using System;
using NodaTime;

namespace Silhouette.DataAccess.DataTypes
{
    public class ProgressNoteSearchResultRow
    {
        public int TotalCount { get; set; }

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
