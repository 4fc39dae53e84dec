/*
 * Adds nothing to the base class. It passes the connection and an optional clock through to the
 * custom file data access.
 */
using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;

namespace Silhouette.DataAccess.Server.Domain
{
    class CustomFile_server_dataAccess : CustomFile_dataAccess, ICustomFile_dataAccess
    {
        public CustomFile_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock)
        {
        }
    }
}
