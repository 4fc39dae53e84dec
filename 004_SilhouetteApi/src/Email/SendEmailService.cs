/*
 * Accepts a password reset request and rejects it when email is disabled or the validator reports
 * errors. Otherwise it queues the background job that renders and sends the email. Ok therefore
 * means the job was queued, not that the message went out, and later failures appear only in the
 * job's log.
 */
using System;
using System.Linq;
using log4net;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.Api.Email
{
    public class SendEmailService : ISendEmailService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SendEmailService));
        private readonly IBackgroundJobRunner jobRunner;
        private readonly IEmailConfigurationRepository emailConfiguration;
        private readonly ISendEmailValidator sendEmailValidator;

        public SendEmailService(
            IBackgroundJobRunner jobRunner,
            IEmailConfigurationRepository emailConfiguration,
            ISendEmailValidator sendEmailValidator)
        {
            this.jobRunner = jobRunner ?? throw new ArgumentNullException(nameof(jobRunner));
            this.emailConfiguration = emailConfiguration ?? throw new ArgumentNullException(nameof(emailConfiguration));
            this.sendEmailValidator = sendEmailValidator ?? throw new ArgumentNullException(nameof(sendEmailValidator));
        }

        public OperationResult SendPasswordReset(PasswordResetDto request)
        {
            var config = this.emailConfiguration.GetConfiguration();
            if (!config.IsEnabled)
            {
                Log.Error("Attempted to send password reset email but email is disabled.");
                // Disabled email is reported as Forbidden rather than as an error in the request.
                return OperationResult.Error(OperationStatus.Forbidden);
            }

            // The results are materialised once, so Any and the returned error list do not
            // enumerate the validator twice.
            var operationResults = sendEmailValidator.ValidatePasswordReset(request).ToArray();
            if (operationResults.Any())
            {
                Log.Error("Unable to send password reset email as request contained errors.");
                // Validation failures return ValidationError together with the individual errors.
                return OperationResult.Error(OperationStatus.ValidationError, operationResults.ToArray());
            }

            // The request object is captured in the job expression, and the job checks the email
            // setting and the expiry again when it runs.
            jobRunner.Enqueue<IPasswordResetEmailJob>(job => job.SendAsync(request));
            return OperationResult.Ok();
        }
    }
}
