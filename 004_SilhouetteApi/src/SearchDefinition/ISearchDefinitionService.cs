/*
 * Lists search definitions of a given type. It also saves or reads a user's default unit filter
 * for patient search, keyed by user id.
 */
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.DataTypes;
using System;
using System.Collections.Generic;

namespace Silhouette.Api.SearchDefinition
{
    public interface ISearchDefinitionService
    {
        IOperationResult<IReadOnlyList<SearchDefinitionDto>> GetBySearchType(SearchDefinitionType searchDefinitionType);
        IOperationResult SavePatientSearchUnitFilterDefaults(Guid userId, DefaultUnitFilterDto filter);
        IOperationResult<DefaultUnitFilterDto> GetPatientSearchUnitFilterDefaults(Guid userId);
    }
}
