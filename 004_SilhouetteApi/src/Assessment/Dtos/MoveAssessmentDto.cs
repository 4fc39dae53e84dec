/*
 * Request body for moving an assessment to another patient, and optionally a wound, with a reason.
 */
using System;

namespace Silhouette.Api.Assessment.Dtos
{
    public class MoveAssessmentDto
    {
        public Guid DestinationPatientId { get; set; }

        public Guid? DestinationWoundId { get; set; }

        public string Reason { get; set; }
    }
}
