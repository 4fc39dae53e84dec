/*
 * Sends a password reset email from a request, returning an OperationResult.
 */
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Email
{
    public interface ISendEmailService
    {

        OperationResult SendPasswordReset(PasswordResetDto request);
    }
}
