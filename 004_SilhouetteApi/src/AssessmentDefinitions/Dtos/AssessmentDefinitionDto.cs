/*
 * Bundles an assessment type with its attribute sets and timeline summary items into one payload
 * that holds data but no logic.
 */
using Silhouette.Api.AssessmentType;
using Silhouette.Api.AssessmentType.TimelineSummary;
using System.Collections.Generic;

namespace Silhouette.Api.AssessmentDefinitions.Dtos
{
    public class AssessmentDefinitionDto
    {
        public AssessmentTypeDto Type { get; set; }
        public List<AttributeSetDto> Sets { get; set; }
        public List<TimelineSummaryItemDto> TimelineItems { get; set; }
    }
}
