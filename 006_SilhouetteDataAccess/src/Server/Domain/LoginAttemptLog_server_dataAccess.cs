/*
 * Server-side data access for login attempt log rows. It adds no queries and forwards the
 * connection to its base class.
 */
namespace Silhouette.DataAccess.Server.Domain
{
    using DataAccess.Server.Domain;
    using Silhouette.DataAccess.Domain;
    using Silhouette.DataAccess.Domain.Interfaces;
    using Silhouette.DataAccess.Domain.RowClasses;

    internal class LoginAttemptLog_server_dataAccess : LoginAttemptLog_dataAccess, ILoginAttemptLog_dataAccess
    {
        public LoginAttemptLog_server_dataAccess(IDataAccess dataAccess) : base(dataAccess)
        {
        }
    }
}
