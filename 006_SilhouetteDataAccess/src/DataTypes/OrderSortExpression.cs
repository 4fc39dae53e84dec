/*
 * The sort key for orders; AttributeTypeId is optional and null by default.
 */
using System;

namespace Silhouette.DataAccess.DataTypes
{
    public struct OrderSortExpression
    {
        public OrderSortField Field;

        public SortDirection Direction;

        public Guid? AttributeTypeId;
    }
}
