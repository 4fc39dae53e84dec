namespace Silhouette.DataAccess.Server.Domain
{
    using DataAccess.Server.Domain;
    using NodaTime;
    using Silhouette.Common;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class MessageAttributeAttributeFile_server_dataAccess : MessageAttributeAttributeFile_dataAccess, IMessageAttributeAttributeFile_dataAccess
    {
        /// <summary>
        /// Server-side data access for message attribute files. It declares no queries and passes
        /// the connection and an optional NodaTime clock to its base class.
        /// </summary>
        public MessageAttributeAttributeFile_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock)
        {
        }
    }
}
