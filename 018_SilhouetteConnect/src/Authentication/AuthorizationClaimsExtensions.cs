namespace Silhouette.Connect.Authentication
{
    using System;
    using System.Globalization;
    using System.Security.Claims;
    using Silhouette.DataAccess.Domain;
    using Silhouette.Shared.Security;

    public static class AuthorizationClaimsExtensions
    {
        /// <summary>
        /// Gives the signed-in staff user's principal the claims that authorization checks read: the user type, and
        /// for each kind of rights a claim named after its enum holding the rights of all the user's roles in the
        /// local database as a number (see ClaimsPrincipalExtensions.HasRights). Claims of those types already
        /// present are replaced. Throws InvalidAuthenticatedUserException when the user has no roles.
        /// </summary>
        public static void SetSilhouetteAuthorizationClaims(this ClaimsPrincipal principal)
        {
            if (principal == null) throw new ArgumentNullException(nameof(principal));

            if (!(principal.Identity is ClaimsIdentity identity))
            {
                throw new InvalidOperationException("The signed-in user has no claims identity.");
            }

            Guid staffUserId = principal.GetStaffUserId()
                ?? throw new InvalidOperationException("The signed-in user has no staff user id.");

            IUserInfo userInfo = StaffUser.GetUserInfo(staffUserId);

            Replace(identity, SilhouetteClaimTypes.StaffUserType, userInfo.Type.ToString());
            Replace(identity, nameof(AssessmentRights), userInfo.AssessmentRights);
            Replace(identity, nameof(ImagingRights), userInfo.ImagingRights);
            Replace(identity, nameof(OrderRights), userInfo.OrderRights);
            Replace(identity, nameof(OrganizationRights), userInfo.OrganizationRights);
            Replace(identity, nameof(PatientRights), userInfo.PatientRights);
            Replace(identity, nameof(ProductRights), userInfo.ProductRights);
            Replace(identity, nameof(UnitRights), userInfo.UnitRights);
            Replace(identity, nameof(UserRights), userInfo.UserRights);
            Replace(identity, nameof(WoundRights), userInfo.WoundRights);
        }

        private static void Replace(ClaimsIdentity identity, string claimType, Enum rights)
        {
            Replace(identity, claimType, Convert.ToInt32(rights, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
        }

        private static void Replace(ClaimsIdentity identity, string claimType, string value)
        {
            foreach (Claim existing in identity.FindAll(claimType))
            {
                identity.RemoveClaim(existing);
            }

            identity.AddClaim(new Claim(claimType, value));
        }
    }
}
