/*
 * Holds one order linked to an assessment: its Guid, its external order id text and its status.
 */
using System;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.Api.Integration
{
    public class LinkedOrder
    {
        public Guid Id { get; set; }

        public string OrderId { get; set; } = string.Empty;

        public OrderStatus Status { get; set; }
    }
}
