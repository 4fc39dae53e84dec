using System;
using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Audit
{
    public sealed class AuditActionDetails
    {
        /// <summary>
        /// Description text to use when an action is started by the integration engine and not by a
        /// signed-in user.
        /// </summary>
        public const string RequestedByIntegrationEngine = "Requested by the integration engine.";

        public AuditAction Action { get; set; }
        public Guid ObjectId { get; set; }
        public AuditActionUnit AuditActionUnit { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The reason a user gives for a data correction; it is stored as the description.
        /// </summary>
        public string Reason
        {
            get => Description;
            set => Description = value;
        }
        /// <summary>
        /// When null, BeginAuditScope takes the user from the current claims principal.
        /// </summary>
        public AuditLogUser User { get; set; }
        /// <summary>
        /// When null, the clock's current instant is used.
        /// </summary>
        public Instant? ActionDate { get; set; }
    }
}
