/*
 * Validates assessment action creation, update and deletion, returning read-only error lists.
 * Update can be asked to allow undeleting, and delete is checked by id.
 */
using System;
using System.Collections.Generic;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared;

namespace Silhouette.Api.Admin;

public interface IAssessmentActionValidator
{
    IReadOnlyList<OperationError> CanCreate(AssessmentActionDto dto);
    IReadOnlyList<OperationError> CanUpdate(AssessmentActionDto dto, bool undelete = false);
    IReadOnlyList<OperationError> CanDelete(Guid id);
}
