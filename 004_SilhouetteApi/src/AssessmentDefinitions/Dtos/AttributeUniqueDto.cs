/*
 * Input for UniqueAttributeValueCheck, naming the assessment type, attribute key, value and entity
 * id to check.
 */
using System;

namespace Silhouette.Api.AssessmentDefinitions.Dtos
{
    public class AttributeUniqueDto
    {
        public Guid EntityId { get; set; }
        public Guid AssessmentTypeId { get; set; }
        public Guid AttributeTypeKey { get; set; }
        public string Value { get; set; }
    }
}
