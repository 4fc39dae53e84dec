/*
 * Send states; Failed is -1, so Pending, which is zero, is the default.
 */
namespace Silhouette.DataAccess.Domain
{
    public enum EmailStatus
    {
        Failed = -1, 
        Pending = 0, 
        Sent = 1,
        Fatal = 2,             
        ExceededMaximumAge = 3 
    }
}
