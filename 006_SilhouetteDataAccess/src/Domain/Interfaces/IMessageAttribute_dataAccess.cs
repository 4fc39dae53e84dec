using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Data-access contract for message attribute rows. Deleted rows are excluded by default.
    /// </summary>
    public interface IMessageAttribute_dataAccess : IDataAccessBase<MessageAttribute_rowdata>
    {
        /// <summary>
        /// Gets the Message Attributes by message identifier.
        /// </summary>
        /// <param name="messageId">The message identifier.</param>
        /// <param name="includeDeleted"><c>true</c>if deleted records should be included; otherwise, <c>false</c>.</param>
        List<MessageAttribute_rowdata> SelectByMessageId(Guid messageId, bool includeDeleted = false);
    }
}
