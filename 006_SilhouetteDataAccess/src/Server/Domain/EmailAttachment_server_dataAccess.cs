using System;
using System.Collections.Generic;
using System.Data;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    ///     Provides methods for accessing and maintaining the EmailAttachment table.
    /// </summary>
    class EmailAttachment_server_dataAccess : EmailAttachment_dataAccess, IEmailAttachment_dataAccess
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="EmailAttachment_server_dataAccess"/> class.
        /// </summary>
        /// <param name="connection">The data connection.</param>
        public EmailAttachment_server_dataAccess( IDataAccess connection )
            : base( connection )
        {
            // NOP
        }

        /// <summary>
        /// Returns every non-deleted attachment belonging to the given email. The list is empty
        /// when the email has none.
        /// </summary>
        public IList<EmailAttachment_rowdata> SelectByEmail( Guid emailId )
        {
            var sql = this.GetStandardSelect( false, "emailFk = @emailFk" );

            using ( IDbCommand command = this.GetCommand( sql ) )
            {
                command.AddParameterWithValue( "@emailFk", DbType.Guid, emailId );

                return this.doSelectQuery( command );
            }
        }      
    }
}
