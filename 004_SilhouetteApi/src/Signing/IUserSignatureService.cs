/*
 * Declares a password-based lookup of the signing user and the outcomes a signing check can
 * report.
 */
using System.Threading.Tasks;

namespace Silhouette.Api.Signing
{
    public interface IUserSignatureService
    {
        Task<SigningUser> GetSigningUser(string password);
    }

    /// <summary>
    /// Success is the first member, so it is this enum's default value.
    /// </summary>
    public enum SigningUserResult
    {
        Success,
        ErrorValidatingUser,
        ErrorExternalUserCannotSign,
        InvalidPassword,
        ErrorValidatingPassword,
        ErrorValidatingPasswordInvalidApiToken
    }
}
