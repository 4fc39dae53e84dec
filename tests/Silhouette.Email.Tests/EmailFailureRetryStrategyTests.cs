using System;
using System.Linq;
using System.Net.Mail;
using Silhouette.DataAccess.Domain;
using Xunit;

namespace Silhouette.Email.Tests
{
    public class EmailFailureRetryStrategyTests
    {
        /// <summary>
        /// A fixed UTC instant makes every planned retry time exact.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void GetRetryStrategy_plans_transient_and_permanent_failures()
        {
            // ServiceNotAvailable is transient and starts at 2 minutes. MailboxUnavailable is
            // permanent and starts at 15 minutes; both still retry.
            var transient = EmailFailureRetryStrategy.GetRetryStrategy(Now, null, SmtpStatusCode.ServiceNotAvailable);
            var permanent = EmailFailureRetryStrategy.GetRetryStrategy(Now, null, SmtpStatusCode.MailboxUnavailable);

            Assert.True(transient.ShouldRetry);
            Assert.Equal(EmailRetryFrequency.TwoMinutes, transient.NextFrequency);
            Assert.Equal(Now.AddMinutes(2), transient.NextRetryDateTimeUtc);
            Assert.Equal("2 minutes", transient.GetNextFrequencyDisplayString());
            Assert.True(permanent.ShouldRetry);
            Assert.Equal(EmailRetryFrequency.FifteenMinutes, permanent.NextFrequency);
            Assert.Equal(Now.AddMinutes(15), permanent.NextRetryDateTimeUtc);
        }

        [Fact]
        public void A_transient_failure_walks_ten_retries_to_forty_eight_hours_and_then_stops()
        {
            EmailRetryFrequency? current = null;
            // Each call feeds the previous NextFrequency back in. Ten steps reach 48 hours, and
            // the eleventh returns DoNotRetry.
            var planned = Enumerable.Range(0, 11).Select(_ =>
            {
                var response = EmailFailureRetryStrategy.GetRetryStrategy(Now, current, SmtpStatusCode.MailboxBusy);
                current = response.NextFrequency;
                return response;
            }).ToList();

            Assert.Equal(
                new[] { "2 minutes", "5 minutes", "15 minutes", "30 minutes", "1 hour", "4 hours", "12 hours", "24 hours", "36 hours", "48 hours", "none" },
                planned.Select(p => p.GetNextFrequencyDisplayString()));
            // The tenth retry is due 48 hours after the time passed in, not after the sum of the
            // earlier waits.
            Assert.Equal(Now.AddHours(48), planned[9].NextRetryDateTimeUtc);
            Assert.False(planned[10].ShouldRetry);
            Assert.Equal(EmailRetryFrequency.DoNotRetry, planned[10].NextFrequency);
        }

        [Fact]
        public void A_permanent_failure_after_a_transient_two_minute_retry_restarts_at_fifteen_minutes()
        {
            // A permanent failure jumps to 15 minutes instead of taking the next transient step
            // after 2 minutes.
            var response = EmailFailureRetryStrategy.GetRetryStrategy(
                Now,
                EmailRetryFrequency.TwoMinutes,
                SmtpStatusCode.GeneralFailure);

            Assert.Equal(EmailRetryFrequency.FifteenMinutes, response.NextFrequency);
        }

        [Fact]
        public void CanRetryEmail_when_never_scheduled_or_when_due()
        {
            // No scheduled time means retry now. A time equal to now is due; one second later is
            // not yet due.
            Assert.True(EmailFailureRetryStrategy.CanRetryEmail(null, Now));
            Assert.True(EmailFailureRetryStrategy.CanRetryEmail(Now, Now));
            Assert.False(EmailFailureRetryStrategy.CanRetryEmail(Now.AddSeconds(1), Now));
        }
    }
}
