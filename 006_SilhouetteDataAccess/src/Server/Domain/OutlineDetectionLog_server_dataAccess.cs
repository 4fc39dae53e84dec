namespace Silhouette.DataAccess.Server.Domain
{
    using DataAccess.Server.Domain;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    /// <summary>
    /// Server-side data access for outline detection log rows. It declares no queries and forwards
    /// the connection to its base class.
    /// </summary>
    internal class OutlineDetectionLog_server_dataAccess : OutlineDetectionLog_dataAccess, IOutlineDetectionLog_dataAccess
    {
        public OutlineDetectionLog_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }
    }
}
