using System;
using System.Collections.Generic;

using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.DataTypes;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Provides all repository methods relating to <see cref="Email"/> objects.
    /// </summary>
    public interface IEmailRepository
    {
        /// <summary>
        /// Gets the requested email template file.
        /// </summary>
        /// <param name="emailTemplateFileId">email template file identity</param>
        /// <returns>A <see cref="EmailTemplateFile"/>, <c>null</c> if not found</returns>
        EmailTemplateFile GetEmailTemplateFile(Guid emailTemplateFileId);

        /// <summary>
        /// Gets the source html of the requested default email template.
        /// </summary>
        /// <param name="emailTemplate">the email template identity</param>
        /// <returns>the sourceHtml as a string, empty string if not found or error</returns>
        string GetDefaultEmailTemplate(DefaultEmailTemplate emailTemplate);

        /// <summary>
        /// Creates the requested email template file.
        /// </summary>
        /// <param name="fileName">the filename for the new template file</param>
        /// <param name="displayFilename">the friendly display name for the template file</param>
        /// <param name="subject">the subject for the new template file</param>
        /// <returns>A <see cref="EmailTemplateFile"/></returns>
        EmailTemplateFile CreateEmailTemplateFile(string fileName, string displayFilename, string subject);

        /// <summary>
        /// Updates the requested email template file.
        /// </summary>
        /// <param name="emailTemplateFileId">email template file identity</param>
        /// <param name="displayFilename">the friendly display name for the template file</param>
        /// <param name="subject">the subject for the template file</param>
        /// <returns>A <see cref="EmailTemplateFile"/>, <c>null</c> if not found</returns>
        EmailTemplateFile UpdateEmailTemplateFile(Guid emailTemplateFileId, string displayFilename, string subject);

        /// <summary>
        /// Gets a collection of <see cref="Email"/>'s based on the specified status
        /// </summary>
        /// <param name="status">filter on the specified <see cref="EmailStatus"/></param>
        /// <param name="offset">the rank of first row to return</param>
        /// <param name="fetch">the number of rows to return</param>
        /// <param name="nextRetryDateTimeUtc">filter on emails not scheduled for retry</param>
        /// <returns>a <see cref="List{Email}"/></returns>
        List<Email> GetEmails(EmailStatus status, int offset, int fetch, DateTime? nextRetryDateTimeUtc = null);
        
        /// <summary>
        /// Returns summary statistics on the emails in the given range.
        /// </summary>
        /// <param name="from">the lower limit on the range of emails to consider.</param>
        /// <param name="to">the upper limit on the range of emails to consider.</param>
        EmailStatisticsSummary GetEmailStatistics(DateTime from, DateTime to);

        /// <summary>
        /// Purges all Emails and their associated content and attachment files.
        /// </summary>
        int PurgeEmails(int minimumAgeInDays, int batchSize, string emailAttachmentsDirectory);

        /// <summary>
        /// Creates a new email record with a status of pending.
        /// </summary>
        Email QueueEmail(string subject, string body, string to, EmailType type);
    }
}
