using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin;

/// <summary>
/// Sync and async create both exist. Update restores a deleted action only when undelete is true.
/// Both delete methods log changes unless logChanges is false. Failures come back in the operation
/// result.
/// </summary>
public interface IAssessmentActionService
{
    /// <summary>
    /// Get an assessment action by id.
    /// </summary>
    /// <param name="id">Action id.</param>
    /// <returns>Assessment action.</returns>
    IOperationResult<AssessmentActionDto> Get(Guid id);

    /// <summary>
    /// Get all assessment actions by assessment type id.
    /// </summary>
    /// <param name="assessmentTypeId">Assessment type id.</param>
    /// <returns>List of assessment actions.</returns>
    IOperationResult<IList<AssessmentActionDto>> GetByAssessmentType(Guid assessmentTypeId);

    /// <summary>
    /// Create an assessment action.
    /// </summary>
    /// <param name="assessmentActionDto">The assessment action model to create.</param>
    /// <returns>The assessment action that was created.</returns>
    Task<IOperationResult<AssessmentActionDto>> CreateAsync(AssessmentActionDto assessmentActionDto);

    /// <summary>
    /// Create a new action.
    /// </summary>
    /// <param name="actionDto">Action.</param>
    /// <returns>Created Assessment Action.</returns>
    IOperationResult<AssessmentActionDto> Create(AssessmentActionDto actionDto);

    /// <summary>
    /// Update an assessment action.
    /// </summary>
    /// <param name="assessmentActionDto">Action.</param>
    /// <param name="undelete">If previously deleted, undelete.</param>
    /// <returns>The assessment action that was updated.</returns>
    IOperationResult<AssessmentActionDto> Update(AssessmentActionDto assessmentActionDto, bool undelete = false);

    /// <summary>
    /// Delete an assessment action by Guid.
    /// </summary>
    /// <param name="id">Id of action.</param>
    /// <param name="logChanges">Log changes.</param>
    /// <returns>Operation result.</returns>
    IOperationResult Delete(Guid id, bool logChanges = true);

    /// <summary>
    /// Delete an assessment action by assessment type id.
    /// </summary>
    /// <param name="assessmentTypeId">Id of assessment type.</param>
    /// <returns>Operation result.</returns>
    IOperationResult DeleteByAssessmentType(Guid assessmentTypeId, bool logChanges = true);
}
