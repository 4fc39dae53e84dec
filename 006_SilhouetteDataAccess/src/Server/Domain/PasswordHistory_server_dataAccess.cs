namespace Silhouette.DataAccess.Server.Domain
{
    using DataAccess.Server.Domain;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    /// <summary>
    /// Server-side data access for password history rows. It declares no queries and forwards the
    /// connection to its base class.
    /// </summary>
    internal class PasswordHistory_server_dataAccess : PasswordHistory_dataAccess, IPasswordHistory_dataAccess
    {
        public PasswordHistory_server_dataAccess(IDataAccess dataAccess) : base(dataAccess)
        {
        }
    }
}
