/*
 * Describes one timeline summary entry as the attribute type it shows and the label displayed for
 * it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.AssessmentType.TimelineSummary
{
    public class TimelineSummaryItemDto
    {
        public Guid AttributeTypeId { get; set; }
        [Required]
        [MaxLength(255)]
        public string Label { get; set; }

        /// <summary>
        /// Copies only AttributeTypeId and Label from the stored entry; its Id, Version and order
        /// index are not carried over.
        /// </summary>
        public static TimelineSummaryItemDto Map(DataAccess.Domain.TimelineSummary timelineSummary)
        {
            return new TimelineSummaryItemDto
            {
                AttributeTypeId = timelineSummary.AttributeTypeId,
                Label = timelineSummary.Label
            };
        }
    }
}
