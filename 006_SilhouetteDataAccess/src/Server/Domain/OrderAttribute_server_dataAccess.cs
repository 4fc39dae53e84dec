namespace Silhouette.DataAccess.Server.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using DataAccess.Framework;
    using DataAccess.Server.Domain;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    /// <summary>
    /// Reads the attribute rows of one order through the base class's standard select, with an
    /// optional includeDeleted switch.
    /// </summary>
    internal class OrderAttribute_server_dataAccess : OrderAttribute_dataAccess, IOrderAttribute_dataAccess
    {
        public OrderAttribute_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }

        public List<OrderAttribute_rowdata> SelectByOrder(Guid orderId, bool includeDeleted = false)
        {
            // The filter matches the orderFk foreign key against the order's Guid id.
            string sql = GetStandardSelect(includeDeleted, "orderFk = @orderId");
            using (var cmd = GetCommand(sql))
            {
                cmd.AddParameterWithValue("@orderId", DbType.Guid, orderId);

                return doSelectQuery(cmd);
            }
        }
    }
}
