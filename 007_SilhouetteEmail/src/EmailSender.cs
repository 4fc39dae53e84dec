/*
 * Sends one HTML email over SMTP using settings read from the email configuration repository.
 * SendAsync checks its arguments and builds a MailMessage from the configured reply-to address. It
 * then adds any PDF attachments that exist on disk and any inline linked resources, and hands the
 * message to Send, which opens an SmtpClient for this one message. Any failure after the argument
 * checks is logged and rethrown as EmailFailedToSendException, carrying the email id and an SMTP
 * status code that callers can pass to EmailFailureRetryStrategy.GetRetryStrategy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Email
{
    /// <summary>
    /// Sends Emails.
    /// </summary>
    public class EmailSender : IEmailSender
    {
        private static readonly ILog Log = LogManager.GetLogger("SystemEventsLogger");

        /// <summary>
        /// The configuration is read from the repository once, on the first send, and reused for
        /// the life of this instance, so later changes to the stored settings are not seen by it.
        /// </summary>
        private readonly Lazy<DataAccess.Domain.EmailConfiguration> configuration;

        /// <summary>
        /// Initialises a new instance of the <see cref="EmailSender"/> class. 
        /// </summary>
        /// <param name="emailConfigurationRepository">
        /// An <see cref="IEmailConfigurationRepository"/>
        /// </param>
        public EmailSender(IEmailConfigurationRepository emailConfigurationRepository)
        {
            if (emailConfigurationRepository == null)
            {
                throw new ArgumentNullException(nameof(emailConfigurationRepository));
            }

            this.configuration = new Lazy<DataAccess.Domain.EmailConfiguration>(
                () => { return emailConfigurationRepository.GetConfiguration(); });
        }

        /// <inheritdoc />
        public async Task<Guid> SendAsync(
            Guid emailId,
            EmailType emailType,
            string to,
            string subject,
            string body,
            IList<EmailPdfFileAttachment> pdfAttachments = null,
            IList<LinkedResource> linkedResources = null,
            Guid? systemEventId = null)
        {
            // These checks sit outside the try block, so blank arguments surface as
            // ArgumentNullException and are not wrapped in EmailFailedToSendException.
            if (string.IsNullOrWhiteSpace(to))
            {
                throw new ArgumentNullException(nameof(to));
            }

            if (string.IsNullOrWhiteSpace(subject))
            {
                throw new ArgumentNullException(nameof(subject));
            }

            if (string.IsNullOrWhiteSpace(body))
            {
                throw new ArgumentNullException(nameof(body));
            }

            try
            {
                // The credential and the message both read the same cached configuration, so host,
                // sender and login always come from one snapshot.
                var credential = new NetworkCredential(
                    this.configuration.Value.SmtpUsername,
                    this.configuration.Value.SmtpPassword);

                // Disposing the message also disposes its attachments and alternate views, which
                // releases the PDF file streams that AddAttachments opened.
                using (var mailMessage = new MailMessage(
                           this.configuration.Value.SmtpReplyToAddress,
                           to,
                           subject,
                           body))
                {
                    mailMessage.BodyEncoding = Encoding.UTF8;

                    // Alert admin if email fails to be sent.
                    mailMessage.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;
                    mailMessage.IsBodyHtml = true;

                    // Add any attachments.
                    AddAttachments(emailId, pdfAttachments, mailMessage);

                    // Add inline linked resources (used for images etc).
                    AddLinkedResources(body, linkedResources, mailMessage);

                    await this.Send(
                        this.configuration.Value.SmtpPort,
                        this.configuration.Value.SmtpServer,
                        this.configuration.Value.SmtpUseSsl,
                        credential,
                        mailMessage,
                        emailId,
                        emailType,
                        systemEventId);
                }

                // On success the caller's own id is returned unchanged.
                return emailId;
            }
            catch (Exception exception)
            {
                // Exceptions that are not SmtpException, such as a malformed address rejected by
                // the MailMessage constructor, are reported as GeneralFailure. GeneralFailure is
                // in the permanent list of EmailFailureRetryStrategy, so such failures get the
                // longer permanent retry schedule.
                var smtpStatusCode = SmtpStatusCode.GeneralFailure;

                if (exception is SmtpException smtpException)
                {
                    smtpStatusCode = smtpException.StatusCode;
                }

                Log.Warn(
                    $"An error occurred when sending an email. Email id: '{emailId}' SMTP status code: '{smtpStatusCode}'",
                    exception);

                throw new EmailFailedToSendException(
                    "An error occurred when sending an email",
                    exception,
                    emailId,
                    smtpStatusCode);
            }
        }

        /// <summary>
        /// Builds one HTML alternate view from the same body and puts every resource into it, so
        /// the body's references to those resources resolve within that view.
        /// </summary>
        private static void AddLinkedResources(
            string body,
            IList<LinkedResource> linkedResources,
            MailMessage mailMessage)
        {
            // With no resources, the message keeps only its Body, which is already marked as HTML.
            if (linkedResources == null || !linkedResources.Any())
            {
                return;
            }

            // A single HTML view is built that holds every linked resource.
            var alternateView = AlternateView.CreateAlternateViewFromString(body, null, "text/html");

            foreach (var resource in linkedResources)
            {
                // The linked resources must be added to the alternate view.
                // The mail message must contain the alternate view not the linked resource.
                // See: https://social.msdn.microsoft.com/Forums/vstudio/en-US/4ec07ea5-04a1-430a-8a3e-1a91c02f99ba/embedding-images-in-html-formatted-emails-using-managed-code?forum=netfxnetcom
                alternateView.LinkedResources.Add(resource);
            }

            // The view is added only after all resources are in it, and the message then carries
            // both the Body and this HTML view.
            mailMessage.AlternateViews.Add(alternateView);
        }

        private static void AddAttachments(
            Guid emailId,
            IList<EmailPdfFileAttachment> pdfAttachments,
            MailMessage mailMessage)
        {
            if (pdfAttachments == null || !pdfAttachments.Any())
            {
                return;
            }

            foreach (var pdfAttachment in pdfAttachments)
            {
                // A listed file that does not exist is only logged and skipped. The email is still
                // sent without it, and no error is raised.
                if (File.Exists(pdfAttachment.FilePath))
                {
                    var mailAttachment = new Attachment(pdfAttachment.FilePath, "application/pdf");
                    // Name sets the file name recipients see, which may differ from the name of
                    // the file on disk.
                    mailAttachment.Name = pdfAttachment.FileName;
                    mailMessage.Attachments.Add(mailAttachment);
                    Log.Debug($"Adding Pdf attachment '{pdfAttachment.FileName}' to email '{emailId}'");
                }
                else
                {
                    Log.Warn(
                        $"Unable to attach pdf file '{pdfAttachment.FilePath}' to email '{emailId}' because the file does not exist.");
                }
            }
        }

        /// <summary>
        /// Creates and disposes a new SmtpClient for each message, so no connection is shared
        /// between sends.
        /// </summary>
        private async Task Send(
            int port,
            string host,
            bool enableSsl,
            ICredentialsByHost credentials,
            MailMessage mailMessage,
            Guid emailId,
            EmailType emailType,
            Guid? systemEventId = null)
        {
            using (var smtpClient = new SmtpClient(host, port))
            {
                smtpClient.EnableSsl = enableSsl;

                // Forces the time out to 10 minutes.
                // Each email fraction has a max of 100MB which equates to approx 160MB base64.
                // The default timeout is 100 seconds which isn't long enough for SilhouetteCentral to accept the email.
                smtpClient.Timeout = 600000;
                smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                // Default credentials are turned off, so only the configured username and password
                // are offered to the server.
                smtpClient.UseDefaultCredentials = false;
                smtpClient.Credentials = credentials;
                await smtpClient.SendMailAsync(mailMessage);

                // Logging happens only after SendMailAsync completes. If SendMailAsync throws,
                // this is skipped and the exception reaches the catch in SendAsync.
                var attachmentCount = mailMessage.Attachments.Count;

                if (emailType == EmailType.Welcome)
                {
                    Log.Info($"Successfully sent welcome email '{emailId}'.");
                }
                else
                {
                    // A missing system event id is logged as Guid.Empty.
                    Log.Info(
                        $"Successfully sent email '{emailId}'. The email has {attachmentCount} attachments. "
                        + $"System event Id: '{systemEventId ?? Guid.Empty}'");
                }
            }
        }
    }
}
