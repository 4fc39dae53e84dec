using System;
using System.ComponentModel.DataAnnotations;

namespace Silhouette.Api.Account
{
    /// <summary>
    /// Request body for a password change. ExistingPassword is not Required because Put skips its
    /// check for accounts whose active account has expired.
    /// </summary>
    public class PasswordDto
    {
        /// <summary>
        /// User Id.
        /// </summary>
        [Required]
        public Guid UserId { get; set; }

        /// <summary>
        /// Current password.
        /// </summary>
        public string ExistingPassword { get; set; }

        /// <summary>
        /// New password.
        /// </summary>
        [Required]
        public string NewPassword { get; set; }

        /// <summary>
        /// Force Password Change.
        /// </summary>
        public bool ForcePasswordChange { get; set; }
    }
}
