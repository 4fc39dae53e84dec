namespace Silhouette.DataAccess.Server.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using DataAccess.Framework;
    using DataAccess.Server.Domain;
    using NodaTime;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    /// <summary>
    /// Reads the attribute rows of one message through the base class's standard select. The
    /// connection and an optional clock are forwarded to the base class.
    /// </summary>
    internal class MessageAttribute_server_dataAccess : MessageAttribute_dataAccess, IMessageAttribute_dataAccess
    {
        public MessageAttribute_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock)
        {
        }

        public List<MessageAttribute_rowdata> SelectByMessageId(Guid messageId, bool includeDeleted = false)
        {
            // The includeDeleted flag defaults to false and goes straight to the base builder. The
            // filter matches on the messageFk foreign key.
            string sql = GetStandardSelect(includeDeleted, "messageFk = @messageId");
            using (var cmd = GetCommand(sql))
            {
                cmd.AddParameterWithValue("@messageId", DbType.Guid, messageId);

                return doSelectQuery(cmd);
            }
        }
    }
}
