/*
 * Request body for a password reset email. The attributes drive model validation, and
 * ExpirationDate has none, so an absent value stays DateTime's default.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Silhouette.Api.Email
{
    public class PasswordResetDto
    {
        [Required]
        [EmailAddress]
        public string? Email { get; set; }

        [Required]
        public string? ResetLink { get; set; }

        [Required]
        public string? CancelLink { get; set; }

        public DateTime ExpirationDate { get; set; }

        [Required]
        public PasswordResetUserDto? User { get; set; }
    }
}
