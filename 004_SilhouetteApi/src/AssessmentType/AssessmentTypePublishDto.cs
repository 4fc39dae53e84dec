/*
 * Request body naming the assessment type to publish by its Id.
 */
using System;

namespace Silhouette.Api.AssessmentType
{
    public sealed class AssessmentTypePublishDto
    {
        public Guid AssessmentTypeId { get; set; }
    }
}
