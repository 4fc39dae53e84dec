/*
 * Checks a password reset request, returning the errors found as a read-only list.
 */
using System.Collections.Generic;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Email
{
    public interface ISendEmailValidator
    {
        IReadOnlyList<OperationError> ValidatePasswordReset(PasswordResetDto request);
    }
}
