/*
 * Checks that SendEmailService validates a password reset request before queuing it. A request
 * whose user has no login gives a single validation error on Login and adds no job.
 */
using System.Linq;
using Castle.DynamicProxy;
using Silhouette.Api.Email;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Xunit;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// A password reset request is checked before its e-mail is queued.
    /// </summary>
    public class SendEmailServiceTests
    {
        [Fact]
        public void A_password_reset_without_a_login_is_a_validation_error_and_nothing_is_queued()
        {
            // The runner records the jobs handed to it, so an empty list shows that nothing was
            // queued.
            var jobs = new RecordingJobRunner();
            // E-mail is configured as enabled for every lookup, so any refusal comes from
            // validation and not from a disabled setup.
            var service = new SendEmailService(jobs, new ProxyGenerator().CreateInterfaceProxyWithoutTarget<IEmailConfigurationRepository>(new Answer(invocation => new EmailConfiguration { IsEnabled = true })), new SendEmailValidator());
            var request = new PasswordResetDto { Email = "ann@example.com", ResetLink = "https://example.com/reset", CancelLink = "https://example.com/cancel", User = new PasswordResetUserDto() };

            var result = service.SendPasswordReset(request);

            Assert.Equal(OperationStatus.ValidationError, result.Status);
            Assert.Equal(nameof(PasswordResetUserDto.Login), result.Errors.Single().Field);
            Assert.Empty(jobs.Jobs);
        }
    }
}
