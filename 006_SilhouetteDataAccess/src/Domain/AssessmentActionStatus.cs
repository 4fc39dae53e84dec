/*
 * Action states start at one, so a zero value names no member.
 */
namespace Silhouette.DataAccess.Domain
{
    public enum AssessmentActionStatus
    {
        Enabled = 1,
        Disabled = 2,
        DisabledEnableOnNextPublish = 3,
        Archived = 4
    }
}
