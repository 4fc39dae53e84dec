namespace Silhouette.DataAccess.Server.Domain
{
    using DataAccess.Server.Domain;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    /// <summary>
    /// Server-side data access for order series rows. It adds no queries and passes the connection
    /// to its base class.
    /// </summary>
    internal class OrderSeries_server_dataAccess : OrderSeries_dataAccess, IOrderSeries_dataAccess
    {
        public OrderSeries_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }
    }
}
