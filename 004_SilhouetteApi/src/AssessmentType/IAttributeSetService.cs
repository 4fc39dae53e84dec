/*
 * Gets and updates attribute sets, and lists the sets that can be assigned to a given assessment
 * type.
 */
using System.Collections.Generic;
using Silhouette.Api.AssessmentDefinitions.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.AssessmentType;

public interface IAttributeSetService
{
    IOperationResult<AttributeSetDto> Get(System.Guid id);

    IOperationResult<List<AttributeSetDto>> GetAssignableToAssessmentType(System.Guid assessmentTypeId);

    IOperationResult<AttributeSetDto> Update(AttributeSetDto attributeSetDto);
}
