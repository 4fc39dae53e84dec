/*
 * Holds the details of one login attempt until it is written.
 */
using System;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Connect.Infrastructure.Logging
{
    public class LoginAttemptLogParameters
    {
        public Guid StaffUserId { get; set; }
        public LoginAttemptLog.Reason Reason { get; set; }
        /// <summary>
        /// Set once at construction, in UTC. A queued entry keeps the time of the attempt, not the
        /// time it is written.
        /// </summary>
        public DateTime DateOccurred { get; private set; } = DateTime.UtcNow;
    }
}
