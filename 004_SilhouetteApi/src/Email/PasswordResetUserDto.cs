/*
 * User details for the reset email. Only Login is required, and the names may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace Silhouette.Api.Email
{
    public class PasswordResetUserDto
    {
        [Required]
        public string? Login { get; set; }

        public string? FirstName { get; set; }

        public string? LastName { get; set; }

        public int Status { get; set; }
    }
}
