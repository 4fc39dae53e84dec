/*
 * Holds one set-level validation rule: its expression, error message, optional display attribute
 * type id and evaluation order.
 */
using System;

namespace Silhouette.Api.AssessmentDefinitions.Dtos
{
    public class AttributeSetValidationDto
    {
        public Guid Id { get; set; }
        public string ValidationExpression { get; set; }
        public string ValidationErrorMessage { get; set; }
        public Guid? DisplayAttributeTypeId { get; set; }
        public int EvaluationOrder { get; set; }
    }
}
