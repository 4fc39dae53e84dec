/*
 * Reads and writes the SMTP and hosting settings held in EnvironmentVariable, mapping them to and
 * from an EmailConfiguration object. Updates are refused when the installation is hosted. Every
 * successful update ends by reading the settings back, so callers get the stored state rather than
 * their own input echoed.
 */
using Silhouette.DataAccess.Domain;
using System;

namespace Silhouette.DataAccess.Repositories
{
    /// <inheritdoc cref="IEmailConfigurationRepository"/>
    public class EmailConfigurationRepository : IEmailConfigurationRepository
    {
        /// <inheritdoc />
        public EmailConfiguration GetConfiguration()
        {
            // Each call builds a new object from the current environment values; settings are
            // written only through UpdateConfiguration.
            return new EmailConfiguration
            {
                HostedAdminEmailAddresses = EnvironmentVariable.HostedAdminEmailAddresses,
                IsHosted = EnvironmentVariable.Hosted,
                SmtpReplyToAddress = EnvironmentVariable.SMTPReplyToAddress,
                SmtpServer = EnvironmentVariable.SMTPServer,
                SmtpUsername = EnvironmentVariable.SMTPUsername,
                SmtpPassword = EnvironmentVariable.SMTPPassword,
                SmtpPort = EnvironmentVariable.SMTPPort,
                SmtpUseSsl = EnvironmentVariable.SMTPUseSSL,
                IsEnabled = EnvironmentVariable.SMTPEnabled
            };
        }

        /// <inheritdoc />
        public EmailConfiguration UpdateConfiguration(EmailConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // The hosted check runs before any field is assigned, so a refused update leaves every
            // setting unchanged.
            if (EnvironmentVariable.Hosted)
            {
                throw new InvalidOperationException($"Unable to update the email configuration when SilhouetteCentral is hosted.");
            }

            // Only the SMTP fields are copied; HostedAdminEmailAddresses and IsHosted on the input
            // are ignored.
            EnvironmentVariable.SMTPReplyToAddress = configuration.SmtpReplyToAddress;
            EnvironmentVariable.SMTPServer = configuration.SmtpServer;
            EnvironmentVariable.SMTPUsername = configuration.SmtpUsername;
            EnvironmentVariable.SMTPPort = configuration.SmtpPort;
            EnvironmentVariable.SMTPUseSSL = configuration.SmtpUseSsl;
            EnvironmentVariable.SMTPEnabled = configuration.IsEnabled;

            // A null, empty or whitespace password leaves the stored password in place, so a
            // request that omits it does not erase it.
            if (!string.IsNullOrWhiteSpace(configuration.SmtpPassword))
            {
                EnvironmentVariable.SMTPPassword = configuration.SmtpPassword;
            }

            return GetConfiguration();
        }
    }
}
