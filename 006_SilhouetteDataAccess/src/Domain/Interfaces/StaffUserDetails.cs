/*
 * Carries the fields used to create or update a staff user, from names and contact details to
 * login name, user type, status and deletion state.
 */
using System;
using Silhouette.Shared;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    ///     A class containing a User required to create / update a staff member
    /// </summary>
    public class StaffUserDetails
    {
        public Guid StaffUserId { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }        
        public string LastName { get; set; }
        public string MedicalCredentials { get; set; }
        public string PhoneNumber { get; set; }
        public string EmailAddress { get; set; }
        public UserType Type { get; set; }
        public string LoginName { get; set; }
        public StaffUserStatus Status { get; set; }
        /// <summary>
        /// Deletion is kept as its own flag, apart from Status.
        /// </summary>
        public bool IsDeleted { get; set; }
        public DateTimeOffset? LastQueuedWelcomeEmailDate { get; set; }
        /// <summary>
        /// Nullable, so it can stay unset when there is no external provider id.
        /// </summary>
        public Guid? ExternalAuthenticationProviderId { get; set; }
    }
}
