/*
 * Server-side access-group data access that passes the connection to its base class and adds
 * nothing beyond the inherited members.
 */
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Domain.Interfaces;

namespace Silhouette.DataAccess.Server.Domain
{
    internal class AccessGroup_server_dataAccess : AccessGroup_dataAccess, IAccessGroup_dataAccess
    {

        public AccessGroup_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }

    }
}
