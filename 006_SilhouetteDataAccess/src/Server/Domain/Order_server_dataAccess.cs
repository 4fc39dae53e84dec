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
    /// Reads the orders that match both an encounter and an order identifier string.
    /// </summary>
    internal class Order_server_dataAccess : Order_dataAccess, IOrder_dataAccess
    {
        public Order_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }

        public List<Order_rowdata> SelectByEncounterAndOrderId(Guid encounterId, string orderId, bool includeDeleted)
        {
            // Both conditions must hold. The string orderId column is separate from the row's Guid
            // key, and because nothing here makes the pair unique, a list is returned.
            // includeDeleted has no default, so every caller has to choose.
            string sql = GetStandardSelect(includeDeleted, "encounterFk = @encounterId AND orderId = @orderId");
            using (var cmd = GetCommand(sql))
            {
                cmd.AddParameterWithValue("@encounterId", DbType.Guid, encounterId);
                cmd.AddParameterWithValue("@orderId", DbType.String, orderId);

                return doSelectQuery(cmd);
            }
        }
    }
}
