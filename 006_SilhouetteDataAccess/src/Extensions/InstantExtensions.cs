/*
 * Truncates NodaTime instants to whole hundredths of a second, or to whole seconds, by going
 * through Unix-epoch millisecond and second counts.
 */
using NodaTime;

namespace Silhouette.DataAccess.Extensions
{
    public static class InstantExtensions
    {
        public static Instant TruncateToCentiseconds(this Instant value)
        {
            var ts = value.ToUnixTimeMilliseconds();
            // Integer division drops the last digit, e.g. 1234567 ms becomes 1234560.
            ts = ts / 10 * 10;
            var newInstant = Instant.FromUnixTimeMilliseconds(ts);
            return newInstant;
        }

        public static Instant TruncateToSeconds(this Instant value)
        {
            return Instant.FromUnixTimeSeconds(value.ToUnixTimeSeconds());
        }
    }
}
