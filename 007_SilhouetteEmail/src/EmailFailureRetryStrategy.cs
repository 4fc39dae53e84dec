using System;
using System.Collections.Generic;
using System.Net.Mail;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Email
{
    /// <summary>
    /// Provides methods for handling an email send failure.
    /// </summary>
    public static class EmailFailureRetryStrategy
    {
        /// <summary>
        /// The retry frequencies to use for a "transient" send failure.
        /// </summary>
        private static readonly List<EmailRetryFrequency> TransientRetryFrequencies =
            new List<EmailRetryFrequency>
            {
                EmailRetryFrequency.TwoMinutes,
                EmailRetryFrequency.FiveMinutes,
                EmailRetryFrequency.FifteenMinutes,
                EmailRetryFrequency.ThirtyMinutes,
                EmailRetryFrequency.OneHour,
                EmailRetryFrequency.FourHours,
                EmailRetryFrequency.TwelveHours,
                EmailRetryFrequency.TwentyFourHours,
                EmailRetryFrequency.ThirtySixHours,
                EmailRetryFrequency.FortyEightHours
            };

        /// <summary>
        /// The retry frequencies to use for a "permanent" send failure.
        /// </summary>
        private static readonly List<EmailRetryFrequency> PermanentRetryFrequencies =
            new List<EmailRetryFrequency>
            {
                EmailRetryFrequency.FifteenMinutes,
                EmailRetryFrequency.ThirtyMinutes,
                EmailRetryFrequency.OneHour,
                EmailRetryFrequency.FourHours,
                EmailRetryFrequency.TwelveHours,
                EmailRetryFrequency.TwentyFourHours,
                EmailRetryFrequency.ThirtySixHours,
                EmailRetryFrequency.FortyEightHours
            };

        /// <summary>
        /// Gets a value indicating whether the email can be re-tried after an SMTP failure.
        /// </summary>
        /// <param name="emailNextRetryDateTimeUtc">
        /// The next date to retry the email.
        /// </param>
        /// <param name="dateTimeNowUtc">
        /// The time at UTC.
        /// </param>
        /// <returns>
        /// <c>true</c> if the email can be re-tried, otherwise <c>false</c>.
        /// </returns>
        public static bool CanRetryEmail(DateTime? emailNextRetryDateTimeUtc, DateTime dateTimeNowUtc)
        {
            // With no retry time recorded the email has never been scheduled, so it may be sent
            // now.
            if (!emailNextRetryDateTimeUtc.HasValue)
            {
                return true;
            }

            // Uses >= so an email due exactly now is retried, not pushed back by one more cycle.
            return dateTimeNowUtc >= emailNextRetryDateTimeUtc.Value;
        }

        /// <summary>
        /// Gets the next retry frequency to try to send the email after an SMTP failure.
        /// </summary>
        /// <param name="dateTimeNowUtc">
        /// The date and time now at UTC.
        /// </param>
        /// <param name="currentEmailRetryFrequency">
        /// The email retry frequency for this attempt, or <c>null</c> for the first attempt.
        /// </param>
        /// <param name="smtpStatusCode">
        /// The SMTP status code.
        /// </param>
        /// <returns>
        /// An <see cref="EmailRetryResponse"/>.
        /// </returns>
        public static EmailRetryResponse GetRetryStrategy(
            DateTime dateTimeNowUtc,
            EmailRetryFrequency? currentEmailRetryFrequency,
            SmtpStatusCode smtpStatusCode)
        {
            // Permanent failures start their schedule at 15 minutes, while transient ones start at
            // 2 minutes and get two extra early attempts.
            var isSmtpStatusCodePermanent = IsSmtpStatusCodePermanent(smtpStatusCode);

            // For example, a transient failure at FiveMinutes moves to FifteenMinutes, and one at
            // FortyEightHours moves to DoNotRetry.
            var nextFrequency = GetNextRetryFrequency(
                isSmtpStatusCodePermanent ? PermanentRetryFrequencies : TransientRetryFrequencies,
                currentEmailRetryFrequency);

            var nextRetryDateTimeUtc = GetNextRetryDateTimeUtc(dateTimeNowUtc, nextFrequency);

            // When ShouldRetry is false, NextRetryDateTimeUtc is DateTime.MinValue and means
            // nothing.
            return new EmailRetryResponse
            {
                NextRetryDateTimeUtc = nextRetryDateTimeUtc,
                NextFrequency = nextFrequency,
                ShouldRetry = nextFrequency != EmailRetryFrequency.DoNotRetry
            };
        }

        private static DateTime GetNextRetryDateTimeUtc(
            DateTime dateTimeNowUtc,
            EmailRetryFrequency nextFrequency)
        {
            // Every value in both retry lists needs a case here, or scheduling throws for it.
            switch (nextFrequency)
            {
                case EmailRetryFrequency.DoNotRetry:
                    // A sentinel; the caller must check ShouldRetry before using this date.
                    return DateTime.MinValue;
                case EmailRetryFrequency.TwoMinutes:
                    return dateTimeNowUtc.AddMinutes(2);
                case EmailRetryFrequency.FiveMinutes:
                    return dateTimeNowUtc.AddMinutes(5);
                case EmailRetryFrequency.FifteenMinutes:
                    return dateTimeNowUtc.AddMinutes(15);
                case EmailRetryFrequency.ThirtyMinutes:
                    return dateTimeNowUtc.AddMinutes(30);
                case EmailRetryFrequency.OneHour:
                    return dateTimeNowUtc.AddHours(1);
                case EmailRetryFrequency.FourHours:
                    return dateTimeNowUtc.AddHours(4);
                case EmailRetryFrequency.TwelveHours:
                    return dateTimeNowUtc.AddHours(12);
                case EmailRetryFrequency.TwentyFourHours:
                    return dateTimeNowUtc.AddHours(24);
                case EmailRetryFrequency.ThirtySixHours:
                    return dateTimeNowUtc.AddHours(36);
                case EmailRetryFrequency.FortyEightHours:
                    return dateTimeNowUtc.AddHours(48);

                default:
                    throw new ArgumentOutOfRangeException(nameof(nextFrequency), nextFrequency, null);
            }
        }

        private static EmailRetryFrequency GetNextRetryFrequency(
            List<EmailRetryFrequency> retryFrequencies,
            EmailRetryFrequency? currentEmailRetryFrequency)
        {
            if (!currentEmailRetryFrequency.HasValue)
            {
                return retryFrequencies[0];
            }

            // IndexOf returns -1 for a frequency missing from this list, so the result becomes
            // retryFrequencies[0] and the schedule restarts; this can happen when the failure
            // class switches from transient to permanent at TwoMinutes or FiveMinutes.
            var currentIndex = retryFrequencies.IndexOf(currentEmailRetryFrequency.Value);

            // The last entry, FortyEightHours, ends the schedule, so an email gets at most ten
            // transient or eight permanent retries in one list.
            if (currentIndex == retryFrequencies.Count - 1)
            {
                return EmailRetryFrequency.DoNotRetry;
            }

            return retryFrequencies[currentIndex + 1];
        }

        /// <summary>
        /// Determines whether the SMTP status code is permanent.
        /// </summary>
        /// <param name="smtpStatusCode">
        /// The SMTP Status code.
        /// </param>
        /// <returns>
        /// <c>true</c> if the status code is permanent, otherwise <c>false</c>.
        /// </returns>
        /// <remarks>
        /// Only tested against the SilhouetteCentral SMTP Mailer.
        /// See <see href="https://www.rfc-editor.org/rfc/rfc5321#section-4.5" />, ( "50x", "55x").
        /// </remarks>
        private static bool IsSmtpStatusCodePermanent(SmtpStatusCode smtpStatusCode)
        {
            // Codes not listed here, including the 4xx codes and any unknown value, are treated as
            // transient and get the longer, faster schedule.
            switch (smtpStatusCode)
            {
                case SmtpStatusCode.GeneralFailure:
                case SmtpStatusCode.SyntaxError:
                case SmtpStatusCode.CommandUnrecognized:
                case SmtpStatusCode.CommandNotImplemented:
                case SmtpStatusCode.BadCommandSequence:
                case SmtpStatusCode.CommandParameterNotImplemented:
                case SmtpStatusCode.MustIssueStartTlsFirst:
                case SmtpStatusCode.MailboxUnavailable:
                case SmtpStatusCode.UserNotLocalTryAlternatePath:
                case SmtpStatusCode.ExceededStorageAllocation:
                case SmtpStatusCode.MailboxNameNotAllowed:
                case SmtpStatusCode.TransactionFailed:
                    return true;
                default:
                    return false;
            }
        }
    }
}
