/*
 * Adds no members of its own. It builds the server data access for default unit filters from the
 * base class and the connection.
 */
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
    class DefaultUnitFilter_server_dataAccess : DefaultUnitFilter_dataAccess, IDefaultUnitFilter_dataAccess
    {
        public DefaultUnitFilter_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }
    }
}
