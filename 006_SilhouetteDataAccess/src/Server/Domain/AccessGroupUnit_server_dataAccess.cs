/*
 * Exposes the inherited access-group-unit data access under its interface for server code and adds
 * no members of its own.
 */
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;

namespace Silhouette.DataAccess.Server.Domain
{
    internal class AccessGroupUnit_server_dataAccess : AccessGroupUnit_dataAccess, IAccessGroupUnit_dataAccess
    {
        public AccessGroupUnit_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }
    }

}
