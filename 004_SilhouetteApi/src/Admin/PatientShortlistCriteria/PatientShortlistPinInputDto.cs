/*
 * Request shape for pinning or unpinning one patient, with an optional UTC time for the change.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Silhouette.Api.Admin.PatientShortlistCriteria
{
    public class PatientShortlistPinInputDto
    {
        public Guid PatientId { get; set; }

        public bool Pinned { get; set; }

        public DateTime? ChangedDateUtc { get; set; }
    }
}
