namespace Silhouette.Shared.Security
{
    using System;

    /// <summary>
    /// The user an audit log entry is recorded against: a staff user (with the client the request came through, when
    /// known), a system client, or no user. Staff users carry StaffUserId, system clients carry only ClientId.
    /// </summary>
    public class AuditLogUser
    {
        /// <summary>
        /// Used when there is no principal; it carries neither a staff user nor a client.
        /// </summary>
        public static readonly AuditLogUser NoUser = new AuditLogUser(null, null);

        /// <summary>
        /// The constructor is private so the factories keep the pairing between staff user and client.
        /// </summary>
        private AuditLogUser(Guid? staffUserId, string clientId)
        {
            StaffUserId = staffUserId;
            ClientId = clientId;
        }

        public Guid? StaffUserId { get; }

        public string ClientId { get; }

        public static AuditLogUser StaffUser(Guid staffUserId, string clientId = null)
        {
            return new AuditLogUser(staffUserId, clientId);
        }

        public static AuditLogUser SystemClient(string clientId)
        {
            // Null is refused, as for SilhouetteUserInfo.CreateForSystemClient.
            if (null == clientId)
            {
                throw new ArgumentNullException(nameof(clientId));
            }
            return new AuditLogUser(null, clientId);
        }
    }
}
