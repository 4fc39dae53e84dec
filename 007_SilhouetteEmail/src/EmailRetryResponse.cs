using System;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Email
{
    /// <summary>
    /// Encapsulates a response to attempt a retry.
    /// </summary>
    public class EmailRetryResponse
    {
        /// <summary>
        /// Gets or sets a value indicating whether a send should be attempted again.
        /// </summary>
        public bool ShouldRetry { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="EmailRetryFrequency"/>.
        /// </summary>
        public EmailRetryFrequency NextFrequency { get; set; }

        /// <summary>
        /// Gets or sets the next retry <see cref="DateTime"/> in UTC.
        /// </summary>
        public DateTime NextRetryDateTimeUtc { get; set; }

        /// <summary>
        /// Gets the next retry frequency as a display string.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/>.
        /// </returns>
        public string GetNextFrequencyDisplayString()
        {
            // This must cover the same frequencies as EmailFailureRetryStrategy, or displaying a
            // schedule throws.
            switch (this.NextFrequency)
            {
                case EmailRetryFrequency.DoNotRetry:
                    return "none";
                case EmailRetryFrequency.TwoMinutes:
                    return "2 minutes";
                case EmailRetryFrequency.FiveMinutes:
                    return "5 minutes";
                case EmailRetryFrequency.FifteenMinutes:
                    return "15 minutes";
                case EmailRetryFrequency.ThirtyMinutes:
                    return "30 minutes";
                case EmailRetryFrequency.OneHour:
                    return "1 hour";
                case EmailRetryFrequency.FourHours:
                    return "4 hours";
                case EmailRetryFrequency.TwelveHours:
                    return "12 hours";
                case EmailRetryFrequency.TwentyFourHours:
                    return "24 hours";
                case EmailRetryFrequency.ThirtySixHours:
                    return "36 hours";
                case EmailRetryFrequency.FortyEightHours:
                    return "48 hours";
                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(this.NextFrequency),
                        this.NextFrequency,
                        "Unknown email retry frequency");
            }
        }
    }
}
