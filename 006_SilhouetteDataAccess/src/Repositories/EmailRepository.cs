/*
 * Stores and reads email data: template file records, the queue of outgoing email rows, summary
 * statistics, and built-in templates embedded as assembly resources. Most methods validate
 * arguments, then delegate to the Email, EmailTemplateFile or EmailStatistics domain types and
 * call Save to persist. PurgeEmails instead runs a batched SQL DELETE on a connection from
 * Database.Instance and then removes old PDF attachments from disk. The default template lookup
 * maps each DefaultEmailTemplate value to a fixed resource name, which GetDefaultEmailTemplate
 * reads as text.
 */
using Silhouette.Common;
using Silhouette.Common.Util;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
// ReSharper disable UseObjectOrCollectionInitializer

namespace Silhouette.DataAccess.Repositories
{
    /// <inheritdoc cref="IEmailRepository"/>
    public class EmailRepository : IEmailRepository
    {
        #region Public Methods
        /// <inheritdoc />
        public EmailTemplateFile GetEmailTemplateFile(Guid emailTemplateFileId)
        {
            var emailTemplate = EmailTemplateFile.Load(emailTemplateFileId);
            return emailTemplate;
        }

        /// <inheritdoc />
        public string GetDefaultEmailTemplate(DefaultEmailTemplate emailTemplate)
        {
            // The name comes from the static switch below, so an unmapped enum value throws
            // ArgumentOutOfRangeException before any stream is opened.
            var resourceName = GetDefaultEmailTemplateResourceName(emailTemplate);
            // Both the resource stream and the reader are disposed once the text is read, and the
            // whole template comes back as one string.
            using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(resourceStream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <inheritdoc />
        public EmailTemplateFile UpdateEmailTemplateFile(Guid emailTemplateFileId, string displayFilename, string subject)
        {
            // Blank strings are rejected with ArgumentNullException even when they are not null;
            // for example, a subject of "  " fails here.
            if (string.IsNullOrWhiteSpace(displayFilename)) throw new ArgumentNullException(nameof(displayFilename));
            if (string.IsNullOrWhiteSpace(subject)) throw new ArgumentNullException(nameof(subject));

            var emailTemplate = GetEmailTemplateFile(emailTemplateFileId);
            if (emailTemplate == null)
            {
                throw new InvalidOperationException($"No email template found with id {emailTemplateFileId}.");
            }

            emailTemplate.DisplayFilename = displayFilename;
            emailTemplate.Subject = subject;
            emailTemplate.Save();
            // The record is reloaded after Save, so the caller gets what was stored rather than
            // the modified in-memory instance.
            return GetEmailTemplateFile(emailTemplateFileId);
        }

        /// <inheritdoc />
        public EmailTemplateFile CreateEmailTemplateFile(string fileName, string displayFilename, string subject)
        {
            if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentNullException(nameof(fileName));
            if (string.IsNullOrWhiteSpace(displayFilename)) throw new ArgumentNullException(nameof(displayFilename));
            if (string.IsNullOrWhiteSpace(subject)) throw new ArgumentNullException(nameof(subject));

            // The new record is persisted by Save and the same instance is returned, not reloaded
            // as it is in the update path.
            var emailTemplateFile = EmailTemplateFile.CreateNew(fileName, displayFilename, subject);
            emailTemplateFile.Save();
            return emailTemplateFile;
        }

        /// <inheritdoc />
        public List<Email> GetEmails(EmailStatus status, int offset, int fetch, DateTime? nextRetryDateTimeUtc = null)
        {
            // The offset and fetch values page through the rows with the given status. The
            // optional retry time is passed through unchanged to the query.
            return Email.SelectByEmailStatus(status, offset, fetch, nextRetryDateTimeUtc);
        }

        /// <inheritdoc />
        public EmailStatisticsSummary GetEmailStatistics(DateTime from, DateTime to)
        {
            // Equal bounds are allowed; only a start later than the end is rejected.
            if (from > to)
            {
                throw new InvalidOperationException(
                    $"The from value cannot be greater than the to value. From: '{from}' To: '{to}'");
            }

            // The sent and system-event totals come from the running statistics record and ignore
            // the date range. Failed emails are also counted over all time, while the fatal, sent
            // and pending counts are limited to the from..to range.
            var emailStatistics = EmailStatistics.Get();
            var emailStatisticsSummary = new EmailStatisticsSummary
            {
                TotalEmailsSent = emailStatistics.EmailsSent,
                TotalSystemEvents = emailStatistics.SystemEvents,
                FailedEmails = Email.CountByEmailStatus(EmailStatus.Failed),
                FatalEmails = Email.CountByEmailStatus(EmailStatus.Fatal, from, to),
                SentEmails = Email.CountByEmailStatus(EmailStatus.Sent, from, to),
                PendingEmails = Email.CountByEmailStatus(EmailStatus.Pending, from, to)
            };

            return emailStatisticsSummary;
        }

        /// <inheritdoc />
        public int PurgeEmails(int minimumAgeInDays, int batchSize, string emailAttachmentsDirectory)
        {
            // Zero days is allowed and makes everything created up to now eligible.
            if (minimumAgeInDays < 0) throw new ArgumentException("The minimum age in days cannot be less than zero.");
            if (batchSize <= 0) throw new ArgumentException("The batch size must be greater than zero.");
            if (string.IsNullOrWhiteSpace(emailAttachmentsDirectory)) throw new ArgumentNullException(nameof(emailAttachmentsDirectory));

            var currentTime = SystemTime.UtcNow();
            // The cutoff is now minus the given number of days. For example, if now is day 40 and
            // minimumAgeInDays is 30, the cutoff is day 10, and rows created on or before day 10
            // are candidates.
            var minimumAge = currentTime.AddDays(minimumAgeInDays * -1);

            // The CTE selects at most @batchSize of the oldest qualifying rows, and deleting from
            // the CTE removes those Email rows. A caller can clear a large backlog by calling
            // repeatedly until the returned count falls below the batch size.
            const string commandText =
                @";WITH CTE AS
                    (
                        SELECT TOP (@batchSize) *
                        FROM Email
                        WHERE created <= @minimumAge
                        ORDER BY created
                    )
                    DELETE FROM CTE";

            int affectedRows;
            using (var connectionWrapper = Database.Instance.GetConnection())
            {
                using (var command = connectionWrapper.Connection.CreateCommand())
                {
                    // Both values are sent as parameters rather than spliced into the SQL. The
                    // cutoff is the same UTC value that the attachment filter below compares
                    // against.
                    command.AddParameterWithValue("@batchSize", DbType.Int32, batchSize);
                    command.AddParameterWithValue("@minimumAge", DbType.DateTime, minimumAge);
                    command.CommandText = commandText;
                    affectedRows = command.ExecuteNonQuery();
                }
            }

            // Delete related attachments
            if (Directory.Exists(emailAttachmentsDirectory))
            {
                // Files are matched on their own UTC creation time against the same cutoff, not on
                // the rows just deleted. Only *.pdf files directly in the directory are
                // enumerated, not those in subdirectories.
                var toBeDeletedFiles =
                    Directory.EnumerateFiles(emailAttachmentsDirectory, "*.pdf")
                        .Select(fileName => new FileInfo(fileName))
                        .Where(fileInfo => fileInfo.CreationTimeUtc <= minimumAge);
                foreach (var toBeDeletedFile in toBeDeletedFiles)
                {
                    // File removals are not counted; the returned value is only the number of
                    // deleted database rows.
                    FileUtil.DeleteFileBestEffort(toBeDeletedFile.FullName, null);
                }
            }

            return affectedRows;
        }

        /// <inheritdoc />
        public Email QueueEmail(string subject, string body, string to, EmailType type)
        {
            if (string.IsNullOrWhiteSpace(subject)) throw new ArgumentNullException(nameof(subject));
            if (string.IsNullOrWhiteSpace(body)) throw new ArgumentNullException(nameof(body));
            if (string.IsNullOrWhiteSpace(to)) throw new ArgumentNullException(nameof(to));

            // Blank subject, body or recipient values are rejected above. The email is saved
            // before this method returns, so it is already stored when the caller receives it.
            var email = Email.CreateNew(subject, body, to, null, type);
            email.Save();
            return email;
        }

        /// <summary>
        /// Get the name of the embedded resource for the given default template.
        /// </summary>
        /// <param name="emailTemplate">The default email template to get the name for.</param>
        /// <returns>The resource name.</returns>
        /// <exception cref="ArgumentOutOfRangeException">If an unsupported <see cref="DefaultEmailTemplate"/> is provided.</exception>
        public static string GetDefaultEmailTemplateResourceName(DefaultEmailTemplate emailTemplate)
        {
            // Each supported template maps to one fixed embedded resource name. A
            // DefaultEmailTemplate value without a case here falls to the default branch and
            // throws.
            switch (emailTemplate)
            {
                case DefaultEmailTemplate.Assessment:
                    return "Silhouette.DataAccess.Email.DefaultAssessmentAutoEmailTemplate.cshtml";
                case DefaultEmailTemplate.HomeUser:
                    return "Silhouette.DataAccess.Email.DefaultHomeUserEmailTemplate.cshtml";
                case DefaultEmailTemplate.ClinicalUser:
                    return "Silhouette.DataAccess.Email.DefaultClinicalUserEmailTemplate.cshtml";
                case DefaultEmailTemplate.PasswordReset:
                    return "Silhouette.DataAccess.Email.DefaultPasswordResetTemplate.cshtml";
                case DefaultEmailTemplate.SurfaceModelingServiceCertificateExpiring:
                    return "Silhouette.DataAccess.Email.DefaultExpiringCertificateEmailTemplate.cshtml";
                case DefaultEmailTemplate.SurfaceModelingServiceCertificateExpired:
                    return "Silhouette.DataAccess.Email.DefaultExpiredCertificateEmailTemplate.cshtml";
                default:
                    throw new ArgumentOutOfRangeException(nameof(emailTemplate), emailTemplate, null);
            }
        }
        #endregion
    }
}
