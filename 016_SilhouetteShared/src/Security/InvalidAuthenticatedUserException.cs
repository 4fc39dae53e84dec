/*
 * Exception tagged with an AuthenticatedUserClaimsError. Message appends that value to the base
 * message, so it ends like ", AuthenticatedUserError: 'MissingUserId'".
 */
namespace Silhouette.Shared.Security
{
    using System;

    public class InvalidAuthenticatedUserException : Exception
    {
        public InvalidAuthenticatedUserException(AuthenticatedUserClaimsError authenticatedUserError)
        {
            AuthenticatedUserError = authenticatedUserError;
        }

        public AuthenticatedUserClaimsError AuthenticatedUserError { get; }

        public override string Message => base.Message + string.Format(", AuthenticatedUserError: '{0}'", AuthenticatedUserError);
    }
}
