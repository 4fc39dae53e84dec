/*
 * Converts a stored progress note revision into its API DTO. It copies identifiers and signer
 * details, splits the zoned generation date into an offset date and a zone id, and attaches the
 * optional lists of linked patient notes and assessments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Api.ProgressNote.Dtos;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.ProgressNote
{
    public class ProgressNoteMapper {

        public static ProgressNoteDto ToDto(
            ProgressNoteRevision revision,
            IReadOnlyList<Guid> patientNotes = null,
            IReadOnlyList<Guid> assessments = null)
        {
            var dto = new ProgressNoteDto
            {
                ProgressNoteId = revision.ProgressNoteId,
                PatientId = revision.PatientId,
                Revision = revision.Revision,
                GeneratedDate = revision.GeneratedDate.ToOffsetDateTime(),
                TimeZoneId = revision.GeneratedDate.Zone.Id,
                Filename = revision.FileName + ".pdf",
                SignedByUserId = revision.SignedByStaffUserId,
                SignedByName = revision.SignedByName,
                PatientNotes= patientNotes?.ToList(),
                Assessments = assessments?.ToList(),
                CreatedInUnitId = revision.CreatedInUnitId,
            };
            return dto;
        }
    }
}
