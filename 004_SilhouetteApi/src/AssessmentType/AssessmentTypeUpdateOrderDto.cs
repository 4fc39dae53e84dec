/*
 * Carries a requested order-update type and the assessment type ids it applies to.
 */
using System;

namespace Silhouette.Api.AssessmentType
{
    public class AssessmentTypeUpdateOrderDto
    {
        public AssessmentTypeUpdateOrderType Type { get; set; }

        public Guid[] AssessmentTypeIds { get; set; }
    }
}
