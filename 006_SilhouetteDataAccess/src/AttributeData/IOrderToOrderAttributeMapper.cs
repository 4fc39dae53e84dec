/*
 * Turns one order into attribute rows; OrderToOrderAttributeMapper returns an empty collection for
 * a null order.
 */
using System.Collections.Generic;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.AttributeData
{
    public interface IOrderToOrderAttributeMapper
    {
        IReadOnlyCollection<OrderAttribute_rowdata> MapOrderToAttributes(Order order);
    }
}
