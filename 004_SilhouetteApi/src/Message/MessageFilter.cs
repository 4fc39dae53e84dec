/*
 * Holds the query-string values for the message list action, which passes each property unchanged
 * to the service's paged message lookup.
 */
using Silhouette.DataAccess.DataTypes;
using System;

namespace Silhouette.Api.Message
{
    public sealed class MessageFilter
    {
        public Guid PatientId { get; set; }
        public MessageStatus Status { get; set; }
        public MessageSortField SortField { get; set; }
        public SortDirection SortDirection { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }
}
