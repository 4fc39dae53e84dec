/*
 * Async password operations against the token service. A user's password can be set with flags for
 * forcing a change and ignoring history, and passwords can be validated and credentials reset.
 * Password options can also be read.
 */
using System;
using System.Threading.Tasks;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Infrastructure
{
    public interface ITokenServiceAdaptor
    {
        Task SetPassword(Guid userId, string newPassword, bool forcePasswordChange, bool ignorePasswordHistory);
        Task<PasswordOptions> GetPasswordOptions();
        Task<bool> ValidatePassword(Guid userId, string password);
        /// <summary>
        /// Gives the sign-in credentials a new password.
        /// </summary>
        Task<IOperationResult> ResetCredentials(Guid credentialsId, string newPassword);
    }
}
