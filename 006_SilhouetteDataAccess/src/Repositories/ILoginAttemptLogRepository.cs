using System;
using NodaTime;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Provides all repository methods for the <see cref="LoginAttemptLog"/> object.
    /// </summary>
    public interface ILoginAttemptLogRepository
    {
        /// <summary>
        /// Logs a login attempt.
        /// </summary>
        /// <param name="clientId">The client that made the request.</param>
        /// <param name="reason">The reason for the log entry.</param>
        /// <param name="login">The login used for the login attempt.</param>
        /// <param name="dateOccurred">the UTC date the event occurred.</param>
        void Log(string clientId, LoginAttemptLog.Reason reason, string login, Guid? staffUserFk = null, DateTime? dateOccurred = null);

        /// <summary>
        /// Returns a count of distinct users (e.g. by email address) that have been successfully logged in for a client in a specified range.
        /// </summary>
        /// <param name="client">the client to check, using the client names (for apps) and the client fingerprint (for API access).</param>
        /// <param name="from">the start of the UTC instant range to count limits inclusive.</param>
        /// <param name="to">the end of the UTC instant range to count limits inclusive.</param>
        int CountDistinctUserLoginsByClient(string client, Instant from, Instant to);
    }
}
