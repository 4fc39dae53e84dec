/*
 * Exposes the stored SMTP settings to callers as an EmailConfigurationDto and accepts edits back.
 * Get reads the repository and maps the result through ToDto. Update first rejects a null DTO,
 * then reads the current stored configuration and refuses if it is hosted, then runs the
 * validator. Only when all of these pass does it map the DTO through FromDto, write it, and map
 * the repository's returned configuration back. In both directions the stored password stays out
 * of the DTO: outgoing DTOs carry an empty Password plus a PasswordHasBeenSet flag.
 */
using System;
using System.Linq;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Email
{
    /// <inheritdoc />
    public sealed class EmailConfigurationService : IEmailConfigurationService
    {
        private readonly IEmailConfigurationValidator validator;

        private readonly IEmailConfigurationRepository emailConfigurationRepository;

        /// <summary>
        /// Initialises a new instance of the <see cref="EmailConfigurationService"/> class.
        /// </summary>
        /// <param name="validator">An <see cref="IEmailConfigurationValidator"/>.</param>
        /// <param name="emailConfigurationRepository">An <see cref="IEmailConfigurationRepository"/>.</param>
        public EmailConfigurationService(
            IEmailConfigurationValidator validator,
            IEmailConfigurationRepository emailConfigurationRepository)
        {
            // Both dependencies are required at construction, so later calls never need to check
            // them for null.
            this.validator = validator ?? throw new ArgumentNullException(nameof(validator));
            this.emailConfigurationRepository =
                emailConfigurationRepository ??
                throw new ArgumentNullException(nameof(emailConfigurationRepository));
        }

        /// <inheritdoc />
        public IOperationResult<EmailConfigurationDto> Get()
        {
            // Get has no error path of its own and returns an Ok result, so any failure in the
            // repository reaches the caller as an exception.
            var configuration = this.emailConfigurationRepository.GetConfiguration();
            return OperationResult<EmailConfigurationDto>.Ok(this.ToDto(configuration));
        }

        /// <inheritdoc />
        public IOperationResult<EmailConfigurationDto> Update(EmailConfigurationDto emailConfiguration)
        {
            // Defensive programming, this scenario is prevented earlier.
            if (emailConfiguration == null)
            {
                return OperationResult<EmailConfigurationDto>.Error(
                    OperationStatus.Error,
                    "An Email Configuration Dto is required.");
            }

            // Defensive programming, this scenario is prevented earlier.
            var currentConfiguration = this.emailConfigurationRepository.GetConfiguration();
            // The hosted check reads the stored configuration, not the incoming DTO, so whatever
            // CanUpdate value the caller sends has no effect on whether the update is allowed.
            if (currentConfiguration.IsHosted)
            {
                return OperationResult<EmailConfigurationDto>.Error(
                    OperationStatus.Error,
                    "Cannot update the email configuration when SilhouetteCentral is hosted.");
            }

            // The validator collects every problem, so all errors come back together in one Error
            // result rather than only the first.
            var errors = this.validator.CanUpdate(emailConfiguration);
            if (errors.Any())
            {
                return OperationResult<EmailConfigurationDto>.Error(OperationStatus.Error, errors.ToArray());
            }

            // The result is built from what the repository returns after the write, not from the
            // incoming DTO.
            var configuration = this.emailConfigurationRepository.UpdateConfiguration(this.FromDto(emailConfiguration));
            return OperationResult<EmailConfigurationDto>.Ok(this.ToDto(configuration));
        }

        /// <summary>
        /// CanUpdate is the inverse of IsHosted. The two Has flags are true only for non-blank
        /// stored strings, so a stored password of three spaces reports PasswordHasBeenSet as
        /// false. Password is always sent out empty.
        /// </summary>
        private EmailConfigurationDto ToDto(DataAccess.Domain.EmailConfiguration config)
        {
            return new EmailConfigurationDto
            {
                CanUpdate = !config.IsHosted,
                Enabled = config.IsEnabled,
                Sender = config.SmtpReplyToAddress,
                SmtpHost = config.SmtpServer,
                Username = config.SmtpUsername,
                SmtpPort = config.SmtpPort,
                SslEnabled = config.SmtpUseSsl,
                Password = string.Empty,
                PasswordHasBeenSet = !string.IsNullOrWhiteSpace(config.SmtpPassword),
                HasHostedAdminEmailAddresses = !string.IsNullOrWhiteSpace(config.HostedAdminEmailAddresses)
            };
        }

        /// <summary>
        /// Copies only the SMTP fields and the enabled flag, leaving out the derived flags.
        /// Password passes through as given and can be empty, because the validator accepts a blank
        /// password when PasswordHasBeenSet is true.
        /// </summary>
        private DataAccess.Domain.EmailConfiguration FromDto(EmailConfigurationDto dto)
        {
            return new DataAccess.Domain.EmailConfiguration
            {
                SmtpPort = dto.SmtpPort,
                SmtpUseSsl = dto.SslEnabled,
                SmtpPassword = dto.Password,
                SmtpUsername = dto.Username,
                SmtpServer = dto.SmtpHost,
                SmtpReplyToAddress = dto.Sender,
                IsEnabled = dto.Enabled
            };
        }
    }
}
