using System.Data;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    ///     Provides methods for accessing and maintaining the Configuration table.
    /// </summary>
    class Configuration_server_dataAccess : Configuration_dataAccess, IConfiguration_dataAccess
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="Configuration_server_dataAccess"/> class.
        /// </summary>
        /// <param name="connection">The data connection.</param>
        public Configuration_server_dataAccess( IDataAccess connection ) : base( connection )
        {
            // NOP
        }

        /// <summary>
        ///     Selects the configuration row associated with the specified name.
        /// </summary>
        /// <param name="name">The name of the configuration record.</param>
        /// <returns>A Configuration_rowdata object.</returns>
        public Configuration_rowdata GetByName( string name )
        {
            // Looks up a non-deleted configuration row by name. When several rows match, the
            // result depends on doSelectOneQuery.
            string sql = this.GetStandardSelect( false, "name = @name" );

            using ( IDbCommand command = this.GetCommand( sql ) )
            {
                command.AddParameterWithValue( "@name", DbType.String, name );

                return this.doSelectOneQuery( command );
            }
        }
    }
}
