using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Data-access contract for e-mail attachment rows.
    /// </summary>
    public interface IEmailAttachment_dataAccess : IDataAccessBase<EmailAttachment_rowdata>
    {
        /// <summary>
        /// Gets the attachments for an email id.
        /// </summary>
        /// <param name="emailId">The email identifier.</param>
        IList<EmailAttachment_rowdata> SelectByEmail(Guid emailId);
    }
}
