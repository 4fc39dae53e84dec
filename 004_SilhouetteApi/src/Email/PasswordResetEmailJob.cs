/*
 * Runs in the background to send one password reset email. It checks again that email is enabled,
 * works out the minutes left before the link expires, fills the password reset template and passes
 * the rendered subject and body to the email sender. Each failed step logs an error and returns
 * without throwing, so the job ends quietly and nothing is sent.
 */
using System;
using System.Threading.Tasks;
using log4net;
using NodaTime;
using Silhouette.Api.Admin;
using Silhouette.Common;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Repositories;
using Silhouette.Email;
using Silhouette.Email.Template.Models;

namespace Silhouette.Api.Email
{
    public class PasswordResetEmailJob : IPasswordResetEmailJob
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PasswordResetEmailJob));
        private readonly IEmailConfigurationRepository emailConfigurationRepository;
        private readonly IEmailSender emailSender;
        private readonly IEmailTemplateService templateService;
        private readonly IClock clock;

        public PasswordResetEmailJob(
            IEmailConfigurationRepository emailConfigurationRepository,
            IEmailSender emailSender,
            IEmailTemplateService templateService,
            IClock clock)
        {
            this.emailConfigurationRepository =
                emailConfigurationRepository ?? throw new ArgumentNullException(nameof(emailConfigurationRepository));
            this.emailSender = emailSender ?? throw new ArgumentNullException(nameof(emailSender));
            this.templateService = templateService ?? throw new ArgumentNullException(nameof(templateService));
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
        }

        public async Task SendAsync(PasswordResetDto request)
        {
            // Checked again at run time because the configuration is reread here and can differ
            // from its value when the request was queued.
            var config = this.emailConfigurationRepository.GetConfiguration();
            if (!config.IsEnabled)
            {
                Log.Error("Unable to send password reset email as email is disabled.");
                return;
            }

            var remainingMinutes = GetRemainingMinutes(request);
            // A link already past its expiry, or with under half a minute left so that it rounds
            // to zero, is not sent.
            if (remainingMinutes <= 0)
            {
                Log.Error("Unable to send password reset email as it has expired.");
                return;
            }

            var model = CreateModel(request, remainingMinutes);
            var templateResult = await templateService.GetPopulatedPasswordResetEmailTemplateAsync(model).ConfigureAwait(false);

            if (!templateResult.Success)
            {
                Log.Error("Unable to send password reset email due to error processing template.");
                return;
            }

            // Success was just checked, so Result is taken as set.
            var result = templateResult.Result!;
            
            await emailSender.SendAsync(
                Guid.Empty, 
                DataAccess.Domain.EmailType.PasswordReset,
                request.Email!, 
                result.Subject, 
                result.Body)
                .ConfigureAwait(false);
        }

        private PasswordReset CreateModel(PasswordResetDto request, int remainingMinutes)
        {
            // User is assumed to be present, and a null User throws NullReferenceException here,
            // while missing names become empty strings.
            var model = new PasswordReset
            {
                EmailAddress = request.Email,
                CancelLink = request.CancelLink,
                FirstName = request.User!.FirstName ?? string.Empty,
                LastName = request.User.LastName ?? string.Empty,
                ResetLink = request.ResetLink,
                UserName = request.User.Login,
                ExpirationMinutes = remainingMinutes
            };
            return model;
        }
        
        private int GetRemainingMinutes(PasswordResetDto request)
        {
            // Minutes between now and ExpirationDate are converted with ToInstantFromUtc and
            // rounded with ties to even. For example, 29.6 gives 30, 2.5 gives 2, and a date 10
            // minutes in the past gives -10, which the clamp turns into 0.
            var expiration = Convert.ToInt32(Math.Round(request.ExpirationDate.ToInstantFromUtc().Minus(clock.GetCurrentInstant()).TotalMinutes));
            return expiration.Clamp(0, int.MaxValue);
        }
        
    }
}
