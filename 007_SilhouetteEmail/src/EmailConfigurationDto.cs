namespace Silhouette.Email
{
    /// <summary>
    /// The email configuration details for the EmailConfiguration.
    /// </summary>
    public class EmailConfigurationDto
    {
#pragma warning disable SA1201 // Elements must appear in the correct order
#pragma warning disable SA1204 // Static elements must appear before instance elements

        /// <summary>
        /// Gets or sets the email address that the email will appear to come from.
        /// </summary>
        public string Sender { get; set; }

        /// <summary>
        /// Gets or sets the hostname of the SMTP server.
        /// </summary>
        public string SmtpHost { get; set; }

        /// <summary>
        /// Gets or sets the username to use.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password to use.
        /// </summary>
#pragma warning restore SA1201 // Elements must appear in the correct order
        public string Password { get; set; }

#pragma warning restore SA1204 // Static elements must appear before instance elements

        /// <summary>
        /// Gets or sets the port of the SMTP server.
        /// </summary>
        public int SmtpPort { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether SSL (TLS) is enabled.
        /// </summary>
        public bool SslEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the practice is setup to send emails via Silhouette Central Complete.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the configuration can be updated.
        /// </summary>
        public bool CanUpdate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user has previously supplied a password for the configuration.
        /// </summary>
        public bool PasswordHasBeenSet { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the practice has Hosted Admin email addresses.
        /// </summary>
        public bool HasHostedAdminEmailAddresses { get; set; }
    }
}
