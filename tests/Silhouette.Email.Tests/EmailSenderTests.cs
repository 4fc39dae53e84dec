using System;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Xunit;

namespace Silhouette.Email.Tests
{
    public class EmailSenderTests
    {
        [Fact]
        public async Task SendAsync_sends_the_message_with_its_pdf_attachment_and_inline_image()
        {
            // A unique temp file, deleted in finally even when an assertion fails.
            var pdfPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            File.WriteAllText(pdfPath, "%PDF-1.4 test");
            try
            {
                // The listener and stream are disposed inside the try, before the file is deleted.
                using (var smtp = new SmtpListener())
                using (var image = new MemoryStream(new byte[] { 0x89, 0x50, 0x4E, 0x47 }))
                {
                    // Points the sender at the loopback port the listener was given.
                    var sender = new EmailSender(new ConfigurationAt(smtp.Port));
                    var emailId = Guid.NewGuid();
                    var inlineImage = new LinkedResource(image, "image/png") { ContentId = "logo" };

                    var sentId = await sender.SendAsync(
                        emailId,
                        EmailType.Welcome,
                        "clinician@example.org",
                        "Assessment report",
                        "<html><body><img src=\"cid:logo\" /></body></html>",
                        new[] { new EmailPdfFileAttachment("report.pdf", pdfPath) },
                        new[] { inlineImage });

                    // Awaiting Message waits for the SMTP session to end, so Commands is complete
                    // after this.
                    var message = await smtp.Message;
                    Assert.Equal(emailId, sentId);
                    // The envelope sender is the configured reply-to address.
                    Assert.Contains(smtp.Commands, c => c.StartsWith("MAIL FROM:<connect@example.org>"));
                    Assert.Contains(smtp.Commands, c => c.StartsWith("RCPT TO:<clinician@example.org>"));
                    Assert.Contains("Subject: Assessment report", message);
                    Assert.Contains("content-type: application/pdf", message, StringComparison.OrdinalIgnoreCase);
                    // The PDF is carried base64 encoded, so its encoded bytes must appear in the
                    // message.
                    Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF-1.4 test")), message);
                    // The Content-ID is wrapped in angle brackets and must match the cid reference
                    // in the HTML body.
                    Assert.Contains("content-id: <logo>", message, StringComparison.OrdinalIgnoreCase);
                    Assert.Contains("cid:logo", message);
                }
            }
            finally
            {
                File.Delete(pdfPath);
            }
        }

        [Fact]
        public async Task SendAsync_puts_every_inline_image_in_one_html_view_and_names_the_pdf()
        {
            var pdfPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            File.WriteAllText(pdfPath, "%PDF-1.4 test");
            try
            {
                using (var smtp = new SmtpListener())
                using (var logo = new MemoryStream(new byte[] { 0x89, 0x50, 0x4E, 0x47 }))
                using (var wound = new MemoryStream(new byte[] { 0x89, 0x50, 0x4E, 0x47 }))
                {
                    var sender = new EmailSender(new ConfigurationAt(smtp.Port));

                    await sender.SendAsync(
                        Guid.NewGuid(),
                        EmailType.Welcome,
                        "clinician@example.org",
                        "Assessment report",
                        "<html><body><img src=\"cid:logo\" /><img src=\"cid:wound\" /></body></html>",
                        new[] { new EmailPdfFileAttachment("report.pdf", pdfPath) },
                        new[] { new LinkedResource(logo, "image/png") { ContentId = "logo" }, new LinkedResource(wound, "image/png") { ContentId = "wound" } });

                    var message = await smtp.Message;
                    // Exactly one multipart/related part: both images belong to the same HTML
                    // view. Giving each image its own view would produce two.
                    Assert.Equal(1, Regex.Matches(message, "content-type: multipart/related", RegexOptions.IgnoreCase).Count);
                    Assert.Contains("content-id: <logo>", message, StringComparison.OrdinalIgnoreCase);
                    Assert.Contains("content-id: <wound>", message, StringComparison.OrdinalIgnoreCase);
                    // The name given to EmailPdfFileAttachment becomes the attachment's filename.
                    Assert.Contains("filename=report.pdf", message);
                }
            }
            finally
            {
                File.Delete(pdfPath);
            }
        }

        [Fact]
        public async Task SendAsync_throws_EmailFailedToSendException_with_the_status_when_the_server_refuses()
        {
            // The listener answers MAIL FROM with 550. The sender must report it as
            // MailboxUnavailable, keep the email id and wrap the SmtpException.
            using (var smtp = new SmtpListener("MAIL FROM", "550 Sender address rejected"))
            {
                var sender = new EmailSender(new ConfigurationAt(smtp.Port));
                var emailId = Guid.NewGuid();

                var exception = await Assert.ThrowsAsync<EmailFailedToSendException>(
                    () => sender.SendAsync(emailId, EmailType.Welcome, "nobody@example.org", "Subject", "<p>Body</p>"));

                Assert.Equal(emailId, exception.EmailId);
                Assert.Equal(SmtpStatusCode.MailboxUnavailable, exception.SmtpStatusCode);
                Assert.IsAssignableFrom<SmtpException>(exception.InnerException);
            }
        }

        /// <summary>
        /// UpdateConfiguration throws, so sending must only read the configuration.
        /// </summary>
        private sealed class ConfigurationAt : IEmailConfigurationRepository
        {
            private readonly int port;

            public ConfigurationAt(int port)
            {
                this.port = port;
            }

            public EmailConfiguration GetConfiguration()
            {
                return new EmailConfiguration
                {
                    IsEnabled = true,
                    SmtpServer = "127.0.0.1",
                    SmtpPort = this.port,
                    SmtpReplyToAddress = "connect@example.org",
                    SmtpUsername = "connect",
                    SmtpPassword = "secret"
                };
            }

            public EmailConfiguration UpdateConfiguration(EmailConfiguration configuration)
            {
                throw new NotSupportedException();
            }
        }
    }
}
