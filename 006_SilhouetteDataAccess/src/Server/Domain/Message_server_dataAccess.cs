namespace Silhouette.DataAccess.Server.Domain
{
    using DataAccess.Server.Domain;
    using NodaTime;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    /// <summary>
    /// Server-side data access for messages. It adds no queries and forwards the connection and an
    /// optional NodaTime clock to its base class.
    /// </summary>
    internal class Message_server_dataAccess : Message_dataAccess, IMessage_dataAccess
    {
        public Message_server_dataAccess(IDataAccess connection, IClock clock = null) : base(connection, clock)
        {
        }
    }
}
