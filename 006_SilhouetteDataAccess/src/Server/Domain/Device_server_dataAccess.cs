/*
 * Adds nothing to the base class. It only passes the connection through to the device data access.
 */
using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Server.Domain
{
    class Device_server_dataAccess : Device_dataAccess, IDevice_dataAccess
    {
        public Device_server_dataAccess(IDataAccess connection) : base(connection)
        {
        }
    }
}
