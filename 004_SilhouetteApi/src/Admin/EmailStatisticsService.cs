/*
 * Validates a time range, reads the aggregated email counts for it from the email repository and
 * copies them field by field into an EmailStatisticsDto. A reversed range gives ValidationFailed.
 * A null repository result gives Failed. Equal from and to values pass the check.
 */
using System;
using System.Linq;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Admin
{
    public class EmailStatisticsService : IEmailStatisticsService
    {
        private readonly IEmailRepository emailRepository;
        public EmailStatisticsService(IEmailRepository emailRepository)
        {
            this.emailRepository = emailRepository ?? throw new ArgumentNullException(nameof(emailRepository));
        }

        public IOperationResult<EmailStatisticsDto> GetEmailStatistics(DateTime from, DateTime to)
        {
            if (from > to)
            {
                return OperationResult<EmailStatisticsDto>.Error(OperationStatus.ValidationFailed
                    , $"The from date time value ({from}) cannot be greater than the to date time value ({to}).");   
            }

            var emailStats = emailRepository.GetEmailStatistics(from, to);
            if (emailStats == null)
            {
                return OperationResult<EmailStatisticsDto>.Error(OperationStatus.Failed
                    , $"Unable to retrieve the email statistics.");   
            }

            // Each count is copied one to one with nothing derived, so totals such as
            // TotalEmailsSent are whatever the repository reported.
            var summary = new EmailStatisticsDto
            {
                FailedEmails = emailStats.FailedEmails,
                FatalEmails = emailStats.FatalEmails,
                PendingEmails = emailStats.PendingEmails,
                SentEmails = emailStats.SentEmails,
                TotalEmailsSent = emailStats.TotalEmailsSent,
                TotalSystemEvents = emailStats.TotalSystemEvents,
            };
            return OperationResult<EmailStatisticsDto>.Ok(summary);
        }
    }
}
