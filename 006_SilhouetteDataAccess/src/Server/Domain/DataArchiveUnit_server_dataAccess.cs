using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    ///     Provides methods for accessing and maintaining the DataArchiveUnit table.
    /// </summary>
    class DataArchiveUnit_server_dataAccess : DataArchiveUnit_dataAccess, IDataArchiveUnit_dataAccess
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="DataArchiveUnit_server_dataAccess"/> class.
        /// </summary>
        /// <param name="connection">The data connection.</param>
        public DataArchiveUnit_server_dataAccess( IDataAccess connection )
            : base( connection )
        {
            // NOP
        }
    }
}
