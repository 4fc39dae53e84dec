using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Email
{
    /// <summary>
    /// An implementation of <see cref="ISendEmailValidator"/>.
    /// </summary>
    public class SendEmailValidator : BaseValidator, ISendEmailValidator
    {
        /// <summary>
        /// Validates a password reset.
        /// </summary>
        /// <param name="request">The send email request</param>
        /// <returns>A list of validation errors, or an empty list when the request is valid.</returns>
        /// <exception cref="ArgumentNullException">When request is null.</exception>
        public IReadOnlyList<OperationError> ValidatePasswordReset(PasswordResetDto request)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The request's own attributes are checked first; the nested user is only validated
            // when those pass, so at most one set of errors is returned.
            var validationResults = TryValidateObject(request);
            if (!validationResults.Any())
            {
                validationResults = TryValidateObject(request.User);
            }

            return validationResults;
        }
    }
}
