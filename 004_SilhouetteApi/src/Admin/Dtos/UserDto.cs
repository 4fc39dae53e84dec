/*
 * Describes a user account: login name, type, personal and contact details, status, welcome-email
 * timing, external provider, and assigned role and access-group ids.
 */
using System;
using System.ComponentModel.DataAnnotations;
using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared;

namespace Silhouette.Api.Admin.Dtos
{
    public class UserDto
    {
        public Guid? Id { get; set; }

        [Required]
        [MaxLength(128)]
        public string UserName { get; set; }

        /// <summary>
        /// Password has no Required attribute, so it may be left null.
        /// </summary>
        public string Password { get; set; }

        public UserType Type { get; set; }

        /// <summary>
        /// EmailAddress lets null through, so Email is optional; when it is given, it must look
        /// like an address and fit within 255 characters.
        /// </summary>
        [MaxLength(255)]
        [EmailAddress]
        public string Email { get; set; }

        [Required]
        [MaxLength(128)]
        public string FirstName { get; set; }

        [MaxLength(128)]
        public string MiddleName { get; set; }

        [Required]
        [MaxLength(128)]
        public string LastName { get; set; }

        [MaxLength(128)]
        public string MedicalCredentials { get; set; }

        [MaxLength(50)]
        public string PhoneNumber { get; set; }

        [Required]
        public StaffUserStatus Status { get; set; }

        public bool ForcePasswordChange { get; set; }

        /// <summary>
        /// OffsetDateTime keeps the UTC offset the time was recorded with, not just the instant.
        /// </summary>
        public OffsetDateTime? LastQueuedWelcomeEmailDate { get; set; }

        public Guid? ExternalAuthenticationProviderId { get; set; }

        /// <summary>
        /// The role and access-group ids are arrays with no default, so either one is null when
        /// omitted.
        /// </summary>
        public Guid[] RoleIds { get; set; }

        public Guid[] AccessGroups { get; set; }
    }
}
