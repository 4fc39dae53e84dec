using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    ///     Provides methods for accessing and maintaining the DataArchive table.
    /// </summary>
    class DataArchive_server_dataAccess : DataArchive_dataAccess, IDataArchive_dataAccess
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="DataArchive_server_dataAccess"/> class.
        /// </summary>
        /// <param name="connection">The data connection.</param>
        public DataArchive_server_dataAccess( IDataAccess connection )
            : base( connection )
        {
            // NOP
        }

        /// <summary>
        /// Returns all non-deleted data archives in the general sort order. An empty table gives an
        /// empty list.
        /// </summary>
        public IList<DataArchive_rowdata> SelectAll()
        {
            var sql = this.GetStandardSelect(false, string.Empty) + " " + this.GetGeneralOrderByString();
            using (IDbCommand command = GetCommand(sql))
            {
                return doSelectQuery(command);
            }
        }
    }
}
