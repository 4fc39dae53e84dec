/*
 * Query-string criteria for listing orders. FilterType decides which nullable id the controller
 * requires, and the status, sort and page fields are used only for patient lookups.
 */
using System;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.Api.Order
{
    public sealed class OrderFilter
    {
        public OrderFilterType FilterType { get; set; }
        public Guid? PatientId { get; set; }
        public Guid? AssessmentId { get; set; }
        public Guid? WoundId { get; set; }
        public OrderStatus? Status { get; set; }
        public OrderSortField SortField { get; set; }
        public SortDirection SortDirection { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }
}
