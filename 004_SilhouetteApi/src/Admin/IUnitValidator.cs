/*
 * Checks whether a unit may be created, updated or deleted and returns the blocking errors; a
 * delete is checked by id alone.
 */
using System;
using System.Collections.Generic;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Admin;

public interface IUnitValidator
{
    IReadOnlyList<OperationError> CanUpdate(UnitDto unit);

    IReadOnlyList<OperationError> CanDelete(Guid id);

    IReadOnlyList<OperationError> CanCreate(UnitDto unit);
}
