/*
 * Retry intervals as ordinal codes, not minutes; for example, FifteenMinutes is 3 and OneHour is
 * 5. None and DoNotRetry share zero, the default.
 */
namespace Silhouette.DataAccess.Domain
{
    public enum EmailRetryFrequency
    {
        None = 0,
        TwoMinutes = 1,
        FiveMinutes = 2,
        FifteenMinutes = 3,
        ThirtyMinutes = 4,
        OneHour = 5,
        FourHours = 6,
        TwelveHours = 7,
        TwentyFourHours = 8,
        ThirtySixHours = 9,
        FortyEight = 10,
        DoNotRetry = None,
        FortyEightHours = FortyEight
    }
}
