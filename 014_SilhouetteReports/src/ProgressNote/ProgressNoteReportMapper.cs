/*
 * Maps a progress note revision to its transfer object. The generated date is split into an offset
 * date-time and a zone id, the file name gains a .pdf suffix, and the optional id lists are copied
 * to new lists, staying null when omitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Reports.ProgressNote
{
    public class ProgressNoteReportMapper
    {
        public static ProgressNoteReportDto ToDto(ProgressNoteRevision revision, IReadOnlyList<Guid> patientNotes = null, IReadOnlyList<Guid> assessments = null)
        {
            return new ProgressNoteReportDto
            {
                ProgressNoteId = revision.ProgressNoteId,
                PatientId = revision.PatientId,
                Revision = revision.Revision,
                GeneratedDate = revision.GeneratedDate.ToOffsetDateTime(),
                TimeZoneId = revision.GeneratedDate.Zone.Id,
                Filename = revision.FileName + ".pdf",
                SignedByUserId = revision.SignedByStaffUserId,
                SignedByName = revision.SignedByName,
                PatientNotes = patientNotes?.ToList(),
                Assessments = assessments?.ToList()
            };
        }
    }
}
