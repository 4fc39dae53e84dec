namespace Silhouette.Email.Template.Models
{
    /// <summary>
    /// A password reset and its parameters.
    /// </summary>
    public class PasswordReset
    {
        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        public string FirstName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        public string LastName { get; set; } = string.Empty;

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name => (this.FirstName + " " + this.LastName).Trim();

        /// <summary>
        /// Gets or sets the email address.
        /// </summary>
        public string EmailAddress { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        public string UserName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the reset link.
        /// </summary>
        public string ResetLink { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the cancel link.
        /// </summary>
        public string CancelLink { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the expiration minutes.
        /// </summary>
        public int ExpirationMinutes { get; set; }
    }
}
