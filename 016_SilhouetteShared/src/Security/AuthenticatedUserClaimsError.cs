/*
 * Reasons carried by InvalidAuthenticatedUserException when the authenticated user's claims are
 * unusable.
 */
namespace Silhouette.Shared.Security
{
    public enum AuthenticatedUserClaimsError
    {
        MissingUserId,
        NoRolesInformation,
        IdentityInvalid
    }
}
