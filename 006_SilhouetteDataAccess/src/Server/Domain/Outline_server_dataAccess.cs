namespace Silhouette.DataAccess.Server.Domain
{
    using DataAccess.Server.Domain;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    /// <summary>
    /// Server-side data access for outlines. It adds no queries and passes the connection to its
    /// base class.
    /// </summary>
    internal class Outline_server_dataAccess : Outline_dataAccess, IOutline_dataAccess
    {
        public Outline_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }
    }
}
