namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// The processing status of an integration event.
    /// </summary>
    public enum IntegrationEventStatus
    {
        /// <summary>
        /// Only Failed is negative. Pending is 0, which is also the default for a new value.
        /// </summary>
        Failed = -1,
        Pending = 0,
        Sent = 1,
        Fatal = 2,
        ExceededMaximumAge = 3,
    }
}
