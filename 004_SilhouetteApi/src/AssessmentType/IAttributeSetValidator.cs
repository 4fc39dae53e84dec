/*
 * Returns the errors that would block updating the given attribute set.
 */
using System.Collections.Generic;
using Silhouette.Api.AssessmentDefinitions.Dtos;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.AssessmentType;

public interface IAttributeSetValidator
{
    IReadOnlyList<OperationError> CanUpdate(AttributeSetDto attributeSetDto);
}
