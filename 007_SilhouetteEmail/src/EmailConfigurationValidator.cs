/*
 * Checks an EmailConfigurationDto before it is saved and returns each problem as an OperationError
 * keyed by the property name; an empty list means the DTO may be written. A null DTO yields one
 * error and returns at once, since no field can be checked.
 */
using System.Collections.Generic;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Email
{
    /// <inheritdoc />
    public class EmailConfigurationValidator : IEmailConfigurationValidator
    {
        /// <inheritdoc />
        public IReadOnlyList<OperationError> CanUpdate(EmailConfigurationDto emailConfiguration)
        {
            var errors = new List<OperationError>();

            if (emailConfiguration == null)
            {
                errors.Add(new OperationError(nameof(emailConfiguration), "A email configuration is required."));
                return errors;
            }

            if (string.IsNullOrWhiteSpace(emailConfiguration.Sender))
            {
                errors.Add(new OperationError(nameof(emailConfiguration.Sender), "The Sender is required."));
            }

            if (string.IsNullOrWhiteSpace(emailConfiguration.SmtpHost))
            {
                errors.Add(new OperationError(nameof(emailConfiguration.SmtpHost), "The SMTP Host is required."));
            }

            if (string.IsNullOrWhiteSpace(emailConfiguration.Username))
            {
                errors.Add(new OperationError(nameof(emailConfiguration.Username), "A Username is required."));
            }

            // A blank password passes only when PasswordHasBeenSet says one is already stored.
            // Editing the host without retyping the password passes, but a first setup with no
            // password fails.
            if (!emailConfiguration.PasswordHasBeenSet && string.IsNullOrWhiteSpace(emailConfiguration.Password))
            {
                errors.Add(new OperationError(nameof(emailConfiguration.Password), "A Password is required."));
            }

            // The port must lie in the range 1 to 65535 inclusive, so both 0 and 65536 fail.
            if (emailConfiguration.SmtpPort < 1 || emailConfiguration.SmtpPort > 65535)
            {
                errors.Add(new OperationError(nameof(emailConfiguration.SmtpPort), "The SMTP port must be between 1 and 65535"));
            }

            return errors;
        }
    }
}
