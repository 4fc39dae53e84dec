/*
 * Adds no queries of its own. The server data access for background table sync is built from the
 * base class and the connection it receives.
 */
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
    class BackgroundTableSync_server_dataAccess : BackgroundTableSync_dataAccess, IBackgroundTableSync_dataAccess
    {
        public BackgroundTableSync_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }
    }
}
