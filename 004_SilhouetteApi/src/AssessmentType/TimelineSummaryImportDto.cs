using System;
using System.Xml.Serialization;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.AssessmentType
{
    /// <summary>
    /// Import/export form of one timeline summary item. The field travels as its stable key, so it
    /// can be resolved in another database; the order is the order of the items in the file.
    /// </summary>
    [XmlRoot("timelineSummary")]
    public class TimelineSummaryImportDto
    {
        [XmlAttribute("attributeTypeKey")]
        public Guid AttributeTypeKey { get; set; }

        [XmlAttribute("label")]
        public string Label { get; set; }

        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public TimelineSummaryImportDto()
        {
        }

        /// <summary>
        /// Throws ValidationException when the summary's field is not in the assessment type data.
        /// </summary>
        public TimelineSummaryImportDto(DataAccess.Domain.TimelineSummary timelineSummary, AssessmentTypeData assessmentTypeData)
        {
            if (!assessmentTypeData.TryGetAttributeType(timelineSummary.AttributeTypeId, out var attributeType))
            {
                throw new ValidationException($"Failed to find the timeline summary AttributeType {timelineSummary.AttributeTypeId}");
            }

            AttributeTypeKey = attributeType.AttributeTypeKey;
            Label = timelineSummary.Label;
        }
    }
}
