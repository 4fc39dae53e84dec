/*
 * Checks whether a role may be created, updated or deleted and returns the blocking errors; a
 * delete is checked by id.
 */
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;
using System;
using System.Collections.Generic;

namespace Silhouette.Api.Admin.Role;

public interface IRoleValidator
{
    IReadOnlyList<OperationError> CanCreate(RoleDto role);

    IReadOnlyList<OperationError> CanUpdate(RoleDto role);

    IReadOnlyList<OperationError> CanDelete(Guid id);
}
