using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Signing
{
    /// <summary>
    /// The outcome of resolving the signing user; <see cref="User"/> is set only on success.
    /// </summary>
    public class SigningUser
    {
        public SigningUser(SigningUserResult result, StaffUser user = null)
        {
            Result = result;
            User = user;
        }

        public SigningUserResult Result { get; }

        public StaffUser User { get; }
    }
}
