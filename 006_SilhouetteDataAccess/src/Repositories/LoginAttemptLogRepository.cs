/*
 * Records login attempts and counts distinct user logins for a client between two Instants,
 * passing both straight to LoginAttemptLog.
 */
using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using System;

namespace Silhouette.DataAccess.Repositories
{
    /// <inheritdoc />
    public class LoginAttemptLogRepository : ILoginAttemptLogRepository
    {
        /// <inheritdoc />
        public void Log(string clientId, LoginAttemptLog.Reason reason, string login, Guid? staffUserFk = null, DateTime? dateOccurred = null)
        {
            // A null login is stored as an empty string.
            LoginAttemptLog.Log(clientId, reason, login ?? String.Empty, staffUserFk, dateOccurred);
        }

        /// <inheritdoc />
        public int CountDistinctUserLoginsByClient(string client, Instant from, Instant to)
        {
            return LoginAttemptLog.CountDistinctUserLoginsByClient(client, from, to);
        }

    }
}
