/*
 * Carries an order id together with the status to set on that order.
 */
using Silhouette.DataAccess.DataTypes;
using System;

namespace Silhouette.Api.Order
{
    public class UpdateOrderStatusDto
    {
        public Guid OrderId { get; set; }

        public OrderStatus Status { get; set; }
    }
}
