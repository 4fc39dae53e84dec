/*
 * Maps domain orders, with an optional encounter, to OrderDto, and turns order search result rows
 * into search result DTOs.
 */
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.DataTypes;
using Silhouette.M2.Api.Dtos;

namespace Silhouette.Api.Order
{
    public interface IOrderMapper
    {
        OrderDto ToDto(DataAccess.Domain.Order order, DataAccess.Domain.Encounter encounter = null);
        IReadOnlyList<OrderSearchResultDto> SearchResultToDto(IReadOnlyList<OrderSearchResultRow> rows);
    }
}
