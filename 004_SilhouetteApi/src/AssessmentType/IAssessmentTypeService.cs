/*
 * Manages assessment types. It lists them, gets one by version id or by type id with a filter, and
 * creates, updates, deletes, publishes, retires and reorders them.
 */
using System;
using System.Collections.Generic;
using Silhouette.Api.AssessmentDefinitions.Dtos;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.AssessmentType;

public interface IAssessmentTypeService
{
    /// <summary>
    /// The version type picks which versions to list, and includeStatistics decides whether
    /// statistics are added.
    /// </summary>
    IOperationResult<IList<AssessmentTypeDto>> GetAll(
        AssessmentTypeVersionType versionType,
        bool includeStatistics);

    IOperationResult<IList<AssessmentTypeDto>> GetForAttributeSet(Guid attributeSetId);

    IOperationResult<AssessmentTypeDto> Get(AssessmentTypeVersionId assessmentTypeVersionId);

    IOperationResult<AssessmentTypeDto> Get(Guid assessmentTypeId, GetAssessmentTypeFilter filter);

    IOperationResult<AssessmentTypeDto> Update(AssessmentTypeDto assessmentTypeDto);

    IOperationResult<AssessmentTypeDto> Create(AssessmentTypeDto assessmentTypeDto);

    IOperationResult Delete(Guid id);

    IOperationResult<PublishResultDto> Publish(Guid assessmentTypeId);

    /// <summary>
    /// Returns a plain int with no operation result, and takes the domain AssessmentType.Type
    /// rather than a DTO.
    /// </summary>
    int GetNextOrderIndex(Silhouette.DataAccess.Domain.AssessmentType.Type type);

    IOperationResult<IList<AssessmentTypeDto>> GetByAssessmentTypeId(Guid assessmentTypeId);

    IOperationResult Retire(Guid assessmentTypeId);

    IOperationResult UpdateOrder(AssessmentTypeUpdateOrderDto updateUpdateOrderDto);
}
