namespace Silhouette.Email.Template.Models
{
    /// <summary>
    /// The centralCertificate model used when an STS certificate expiry notification is sent.
    /// </summary>
    public class ExpiringCertificate
    {
        /// <summary>
        /// Gets or sets the central url.
        /// </summary>
        public string CentralUrl { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the client code.
        /// </summary>
        public string ClientCode { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the expiry date string, in the format of dd-MM-YYYY.
        /// </summary>
        public string ExpiryDate { get; set; } = string.Empty;
    }
}
