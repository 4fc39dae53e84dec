/*
 * Holds email delivery settings as plain properties, covering enabled and hosted flags, admin and
 * reply-to addresses and SMTP connection details, with no behaviour or validation.
 */
namespace Silhouette.DataAccess.Domain
{
    public class EmailConfiguration
    {
        public bool IsHosted { get; set; }
        public bool IsEnabled { get; set; }
        public string HostedAdminEmailAddresses { get; set; }
        public string SmtpReplyToAddress { get; set; }
        public string SmtpServer { get; set; }
        public string SmtpUsername { get; set; }
        public int SmtpPort { get; set; }
        public string SmtpPassword { get; set; }
        public bool SmtpUseSsl { get; set; }
    }
}
