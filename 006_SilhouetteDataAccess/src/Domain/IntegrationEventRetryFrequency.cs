namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// How often a failed integration event is retried.
    /// </summary>
    public enum IntegrationEventRetryFrequency
    {
        /// <summary>
        /// These codes are only an index: OneHour is 6, not 60. Turn them into time spans with an
        /// explicit mapping.
        /// </summary>
        None = 0,
        OneMinute = 1,
        FiveMinutes = 2,
        TenMinutes = 3,
        FifteenMinutes = 4,
        TwentyMinutes = 5,
        OneHour = 6,
        TwelveHours = 7,
        TwentyFourHours = 8,
        ThirtySixHours = 9,
        FortyEightHours = 10,
    }
}
