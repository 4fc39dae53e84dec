/*
 * Reports, inside an operation result, whether an attribute value is unique.
 */
using Silhouette.Api.AssessmentDefinitions.Dtos;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.AssessmentDefinitions;

public interface IUniqueAttributeValueCheck
{
    OperationResult<bool> IsAttributeValueUnique(AttributeUniqueDto attributeValue);
}
