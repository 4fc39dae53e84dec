/*
 * Carries the timeline summary items of one assessment type version; each item's list position
 * becomes its order index when saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.AssessmentType.TimelineSummary
{
    public class TimelineSummaryDto
    {
        public Guid AssessmentTypeId { get; set; }
        public int DefinitionVersion { get; set; }
        public List<TimelineSummaryItemDto> Items { get; set; }
    }
}
