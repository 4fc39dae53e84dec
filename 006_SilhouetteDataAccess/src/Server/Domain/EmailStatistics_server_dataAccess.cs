using System.Data;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    ///     Provides methods for accessing and maintaining the EmailStatistics table.
    /// </summary>
    class EmailStatistics_server_dataAccess : EmailStatistics_dataAccess, IEmailStatistics_dataAccess
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="EmailStatistics_server_dataAccess"/> class.
        /// </summary>
        /// <param name="connection">The data connection.</param>
        public EmailStatistics_server_dataAccess( IDataAccess connection )
            : base( connection )
        {
        }

        /// <summary>
        /// Returns a single non-deleted row with no ORDER BY, so which row comes back is not
        /// defined when several exist.
        /// </summary>
        public EmailStatistics_rowdata SelectTopRow()
        {
            string sql = this.GetBasicTopSelect(false, string.Empty, "1");
            using (IDbCommand command = GetCommand(sql))
            {
                return this.doSelectOneQuery(command);
            }
        }
    }
}
