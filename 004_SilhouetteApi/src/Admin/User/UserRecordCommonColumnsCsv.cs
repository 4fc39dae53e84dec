/*
 * Holds the user columns shared by the user CSV rows, with CsvHelper Name attributes giving the
 * header text. SetProperties fills every column from a StaffUserDetails, the user's roles and the
 * name of the authentication provider.
 */
using System.Collections.Generic;
using System.Linq;
using CsvHelper.Configuration.Attributes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;

namespace Silhouette.Api.Admin.User
{
    using Role = Silhouette.DataAccess.Domain.Role;

    public class UserRecordCommonColumnsCsv
    {
        [Name("User Name")]
        public string UserName { get; set; }

        /// <summary>
        /// Without a Name attribute, this column's header is the property name.
        /// </summary>
        public string Status { get; set; }

        [Name("Authentication Provider")]
        public string AuthenticationProvider { get; set; }

        [Name("First Name")]
        public string FirstName { get; set; }

        [Name("Middle Name")]
        public string MiddleName { get; set; }

        [Name("Last Name")]
        public string LastName { get; set; }

        [Name("Phone Number")]
        public string PhoneNumber { get; set; }

        [Name("Email Address")]
        public string EmailAddress { get; set; }

        // Multiple roles are separated by a pipe "|" (ALT+124)
        [Name("Role(s)")]
        public string Roles { get; set; }

        /// <summary>
        /// Every column is overwritten, so one instance can be refilled for each user. userRoles
        /// must not be null, because it is enumerated directly.
        /// </summary>
        public void SetProperties(StaffUserDetails user, IEnumerable<Role> userRoles, string authProviderName)
        {
            UserName = user.LoginName;
            Status = user.Status.ToString();
            AuthenticationProvider = authProviderName;
            FirstName = user.FirstName;
            MiddleName = user.MiddleName;
            LastName = user.LastName;
            PhoneNumber = user.PhoneNumber;
            EmailAddress = user.EmailAddress;
            // Roles are sorted by name before joining. For example, Nurse and Admin become
            // "Admin|Nurse", and no roles give an empty string.
            Roles = string.Join("|", userRoles.OrderBy(r => r.Name).Select(r => r.Name));
        }
    }
}
