/*
 * Request body for merging two patients, giving source and target ids plus a reason of at most 256
 * characters.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Silhouette.Api.Patient
{
    public class MergePatientRequest
    {
        [StringLength(256)]
        public string Reason { get; set; }

        public Guid SourcePatientId { get; set; }
        public Guid TargetPatientId { get; set; }
    }
}
