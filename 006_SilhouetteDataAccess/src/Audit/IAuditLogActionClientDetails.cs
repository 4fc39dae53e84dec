/*
 * Lets an implementation write client details onto a given audit log action, returning nothing.
 */
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Audit
{
    public interface IAuditLogActionClientDetails
    {
        void SetClientDetails(AuditLogAction action);
    }
}
