/*
 * Lists units narrowed by a UnitListFilter, fetches one unit by id, and counts units. It also
 * creates, updates and deletes units, and create and update return the resulting UnitDto.
 */
using System;
using System.Collections.Generic;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Admin;

public interface IUnitService
{
    IOperationResult<IReadOnlyList<UnitDto>> Get(UnitListFilter filter);

    IOperationResult<UnitDto> Get(Guid id);

    IOperationResult<int> Count();

    IOperationResult<UnitDto> Create(UnitDto unitDto);

    IOperationResult<UnitDto> Update(UnitDto unitDto);

    IOperationResult Delete(Guid id);
}
