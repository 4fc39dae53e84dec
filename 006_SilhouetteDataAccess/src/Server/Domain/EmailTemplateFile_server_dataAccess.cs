using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Server.Domain
{
    /// <summary>
    ///     Provides methods for accessing and maintaining the EmailTemplateFile table.
    /// </summary>
    class EmailTemplateFile_server_dataAccess : EmailTemplateFile_dataAccess, IEmailTemplateFile_dataAccess
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="EmailTemplateFile_server_dataAccess"/> class.
        /// </summary>
        /// <param name="connection">The data connection.</param>
        public EmailTemplateFile_server_dataAccess( IDataAccess connection )
            : base( connection )
        {
        }
    }
}
