/*
 * Carries account data with data-annotation rules used when binding. FirstName and LastName are
 * required, and Email must be address-shaped when present. Email, PhoneNumber, MiddleName and
 * MedicalCredentials go through EmptyToNullConverter in Newtonsoft.Json.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Silhouette.Api.Infrastructure;
using Silhouette.Shared;

namespace Silhouette.Api.Account
{
    public class AccountDto
    {
        public Guid Id { get; set; }

        public string UserName { get; set; }

        [EmailAddress, JsonConverter(typeof(EmptyToNullConverter))]
        public string Email { get; set; }

        [JsonConverter(typeof(EmptyToNullConverter))]
        public string PhoneNumber { get; set; }

        [Required]
        public string FirstName { get; set; }

        [JsonConverter(typeof(EmptyToNullConverter))]
        public string MiddleName { get; set; }

        [Required]
        public string LastName { get; set; }

        [JsonConverter(typeof(EmptyToNullConverter))]
        public string MedicalCredentials { get; set; }

        public UserType Type { get; set; }

        /// <summary>
        /// Nullable, so an account can exist with no external authentication provider id.
        /// </summary>
        public Guid? ExternalAuthenticationProviderId { get; set; }
    }
}
