namespace Silhouette.Shared.Security
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Claims;
    using System.Web;
    using Microsoft.Owin.Security;

    /// <summary>
    /// Reads identity and rights from claims. Most members return false or null for a null
    /// principal, and system clients are checked before staff users.
    /// </summary>
    public static class ClaimsPrincipalExtensions
    {
        /// <summary>
        /// Retrieve the client id associated with the principal.  This will return <c>null</c> if no client id
        /// was set.  This is typically because the user's authentication credentials were via username/password.
        /// </summary>
        /// <param name="principal"></param>
        /// <returns>The client id.</returns>
        /// <remarks>
        /// This uses the first matching value of the `client_id` claim.
        /// This will fallback to checking the `aud` (audience) claim if the client_id isn't found.
        /// </remarks>
        public static string GetClientId(this ClaimsPrincipal principal)
        {
            // A client_id claim wins over the audience fallback. Null comes back when neither
            // gives a known client id.
            return principal.FindFirst(SilhouetteClaimTypes.ClientId)?.Value
                   ?? CheckAudForClientId(principal);
        }

        /// <summary>
        /// Checks 'aud' claim to see if it matches any of the values of known silhouette apps.
        /// </summary>
        /// <param name="principal"></param>
        /// <remarks>
        /// Fallback for older clients (EHR and Integration) <see cref="GetClientId"/>.
        /// </remarks>
        private static string? CheckAudForClientId(ClaimsPrincipal principal)
        {
            // Only the first "aud" claim is checked, so a principal with several audiences matches
            // only on its first.
            Claim? audienceClaim = principal.FindFirst("aud");
            string? audience = audienceClaim?.Value;
            // Lets a token whose audience names a known client stand in for a missing client_id
            // claim. Any other audience gives null.
            if (SilhouetteClientIds.AllSilhouetteClientIds.Contains(audience))
            {
                return audience;
            }

            return null;
        }

        /// <summary>
        /// Returns the staff user id represent by this principal
        /// </summary>
        /// <param name="principal">The principal.</param>
        /// <returns>A guid if the user id is in a valid guid otherwise null.</returns>
        public static Guid? GetStaffUserId(this ClaimsPrincipal principal)
        {
            // "sub" is tried first, and "id" only when "sub" is missing or not a Guid.
            return principal.GetClaimGuidOrNull(SilhouetteClaimTypes.Subject)
                ?? principal.GetClaimGuidOrNull(SilhouetteClaimTypes.StaffUserId); // Fallback on id
        }

        /// <summary>
        /// Returns the staff use type represent by this principal
        /// </summary>
        /// <param name="principal">The principal.</param>
        /// <returns>A UserType if the claim was valid otherwise null.</returns>
        public static UserType? GetStaffUserType(this ClaimsPrincipal principal)
        {
            // The value must parse as a UserType, and Enum.TryParse also takes numeric text such
            // as "1".
            string? claimValue = principal?.FindFirst(SilhouetteClaimTypes.StaffUserType)?.Value;
            
            if (claimValue != null && Enum.TryParse<UserType>(claimValue, out UserType result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// States whether the principal represents a system client or not.
        /// </summary>
        /// <param name="principal">The principal to check.</param>
        /// <returns><c>true</c> if this principal represents a system client; otherwise <c>false</c>.</returns>
        public static bool IsSystemClient(this ClaimsPrincipal principal)
        {
            // A claim value of exactly "true" is needed. "True" or "1" does not count, because
            // HasClaim compares values ordinally.
            if (principal == null)
                return false;

            return principal.HasClaim(SilhouetteClaimTypes.SystemClient, "true");
        }
        
        /// <summary>
        /// States whether the principal represents a staff user
        /// </summary>
        /// <param name="principal">The principal to check.</param>
        /// <returns><c>true</c> if this principal represents system client; otherwise <c>false</c>.</returns>
        public static bool IsStaffUser(this ClaimsPrincipal principal)
        {
            if (principal == null)
                return false;

            // A system client is never a staff user, even if it also carries a Guid subject claim.
            if (principal.IsSystemClient())
                return false;

            Guid? staffUserId = principal.GetStaffUserId();
            return staffUserId.HasValue;
        }

        /// <summary>
        /// States whether the principal represents a clinical staff user
        /// </summary>
        /// <param name="principal">The principal to check.</param>
        /// <returns><c>true</c> if this principal represents clinical staff user; otherwise <c>false</c>.</returns>
        public static bool IsClinicalUser(this ClaimsPrincipal principal)
        {
            if (principal == null)
                return false;

            if (principal.IsSystemClient())
                return false;

            // A missing or unparsable type claim gives null, which never equals Clinical, so the
            // result is false.
            UserType? providerUserType = principal.GetStaffUserType();
            return providerUserType == UserType.Clinical;
        }
        
        /// <summary>
        /// States whether the principal represents home staff user
        /// </summary>
        /// <param name="principal">The principal to check.</param>
        /// <returns><c>true</c> if this principal represents home staff user; otherwise <c>false</c>.</returns>
        public static bool IsHomeUser(this ClaimsPrincipal principal)
        {
            if (principal == null)
                return false;

            if (principal.IsSystemClient())
                return false;

            UserType? providerUserType = principal.GetStaffUserType();
            return providerUserType == UserType.HomeUser;
        }

        /// <summary>
        /// Extracts details about the user from the principal
        /// </summary>
        /// <param name="principal">The principal to extract from</param>
        /// <returns></returns>
        public static SilhouetteUserInfo GetUserInfo(this ClaimsPrincipal principal)
        {
            if (principal == null)
            {
                return null;
            }

            // System clients are resolved from client_id only, with no audience fallback as in
            // GetClientId, so a missing claim throws rather than returning null.
            if (principal.IsSystemClient())
            {
                Claim clientIdClaim = principal.FindFirst(SilhouetteClaimTypes.ClientId);
                if (clientIdClaim == null)
                {
                    throw new InvalidOperationException("A system client must have the client_id set");
                }
                string clientId = clientIdClaim.Value;
                return SilhouetteUserInfo.CreateForSystemClient(clientId);
            }

            // A principal that is neither a system client nor has a Guid user id yields null, not
            // an exception.
            Guid? staffUserId = principal.GetStaffUserId();
            if (staffUserId.HasValue)
            {
                UserType? userType = principal.GetStaffUserType();
                if (userType.HasValue)
                {
                    // Only the two known types are mapped. A numeric value outside the enum falls
                    // through to the throw.
                    switch (userType.Value)
                    {
                        case UserType.Clinical:
                            return SilhouetteUserInfo.CreateForClinicalUser(staffUserId.Value);
                        case UserType.HomeUser:
                            return SilhouetteUserInfo.CreateForHomeUser(staffUserId.Value);
                    }
                }

                throw new InvalidOperationException("A staff user must have a valid type claim");
            }

            return null;
        }

        /// <summary>
        /// Maps the principal to the user recorded in the audit log. A null principal gives NoUser,
        /// but a principal with no identity gives null.
        /// </summary>
        public static AuditLogUser GetAuditLogUser(this ClaimsPrincipal principal)
        {
            if (principal == null)
            {
                return AuditLogUser.NoUser;
            }

            if (principal.IsSystemClient())
            {
                Claim clientIdClaim = principal.FindFirst(SilhouetteClaimTypes.ClientId);
                if (clientIdClaim == null)
                {
                    throw new InvalidOperationException("A system client must have the client_id set");
                }
                string clientId = clientIdClaim.Value;
                return AuditLogUser.SystemClient(clientId);
            }

            Guid? staffUserId = principal.GetStaffUserId();
            if (staffUserId.HasValue)
            {
                // For a staff user the client id may be null when there is neither a client_id nor
                // a known audience.
                return AuditLogUser.StaffUser(staffUserId.Value, principal.GetClientId());
            }

            return null;
        }


        /// <summary>
        /// Used to determine whether the principal has the specified rights.
        /// </summary>
        /// <typeparam name="T">The enum class that is being used to check against.</typeparam>
        /// <param name="principal">The principal.</param>
        /// <param name="requiredRights">The required rights.</param>
        /// <returns><c>true</c> is the principal has sufficient rights; otherwise <c>false</c>.</returns>
        public static bool HasRights<T>(this ClaimsPrincipal principal, T requiredRights)
            where T : Enum
        {
            Type type = typeof(T);

            // Rights are compared as Int32 bit masks, so enums with other underlying types are
            // refused.
            if (Enum.GetUnderlyingType(type) != typeof(int))
            {
                throw new InvalidOperationException("Type of requiredRights must be an int based enum.");
            }

            // Enum.IsDefined only accepts single named values. A combination of flags that has no
            // name of its own throws here.
            if (!Enum.IsDefined(type, requiredRights))
            {
                throw new ArgumentOutOfRangeException(
                    nameof(requiredRights),
                    "The required rights is not a valid value.");
            }

            if (principal == null)
            {
                return false;
            }

            // if the principal is a "system", just assume it has it's rights
            if (principal.IsSystemClient())
            {
                return true;
            }

            // If there is no claim, then it means the user has no rights.
            Claim? claim = principal.FindFirst(typeof(T).Name);
            if (claim == null || !int.TryParse(claim.Value, out int providerRights))
            {
                return false;
            }

            int required = Convert.ToInt32(requiredRights);
            // Every required bit must be present. For example, held 0b0110 with required 0b0100 is
            // true, and with required 0b1100 it is false.
            return (providerRights & required) == required;
        }

        public static bool HasScope(this ClaimsPrincipal principal, string scope)
        {
            // Each scope is expected as its own "scope" claim. A space-separated list in one claim
            // would not match.
            if (principal == null || string.IsNullOrEmpty(scope))
                return false;

            return principal.HasClaim(SilhouetteClaimTypes.Scope, scope);
        }

        public static string GetClaimValue(this ClaimsPrincipal principal, string claim)
        {
            if (principal == null)
                return null;
            
            Claim? matchingClaim = principal.FindFirst(claim);
            return matchingClaim?.Value;
        }
        
        /// <summary>
        /// Replaces the first claim of each incoming type and then reissues the sign-in through OWIN so
        /// the cookie carries the new claims. This needs a live HttpContext.
        /// </summary>
        public static void AddOrUpdateClaims(this ClaimsPrincipal claimsPrincipal, IEnumerable<Claim> claims)
        {
            if (claimsPrincipal == null) throw new ArgumentNullException(nameof(claimsPrincipal));
            var identity = claimsPrincipal.Identity as ClaimsIdentity;
            if (identity == null)
            {
                // A principal whose identity is not a ClaimsIdentity cannot hold claims, so updating is
                // refused rather than silently skipped.
                throw new ApplicationException("Cannot get identity from current user.");
            }

            foreach (var claim in claims)
            {
                var existing = identity.FindFirst(claim.Type);
                if (existing != null)
                {
                    identity.RemoveClaim(existing);
                }

                // Add and replace existing
                identity.AddClaim(claim);
            }

            // IsPersistent keeps the reissued cookie across browser sessions instead of turning it into
            // a session cookie.
            var authenticationProperties = new AuthenticationProperties { IsPersistent = true };

            var authenticationManager = HttpContext.Current.GetOwinContext().Authentication;
            authenticationManager.AuthenticationResponseGrant =
                new AuthenticationResponseGrant(
                    new ClaimsPrincipal(identity),
                    authenticationProperties);
        }

        private static Guid? GetClaimGuidOrNull(this ClaimsPrincipal principal, string claim)
        {
            // Returns null when the claim is missing or does not parse as a Guid.
            string claimValue = principal?.FindFirst(claim)?.Value;
            if (claimValue != null && Guid.TryParse(claimValue, out Guid claimAsGuid))
            {
                return claimAsGuid;
            }

            return null;
        }
    }
}
