/*
 * Async password reset email job. Hangfire retries a failed run up to twice, after 10 and then 20
 * seconds.
 */
using System.Threading.Tasks;
using Hangfire;

namespace Silhouette.Api.Email
{
    [AutomaticRetry(Attempts = 2, DelaysInSeconds = new[] { 10, 20 })]
    public interface IPasswordResetEmailJob
    {
        Task SendAsync(PasswordResetDto request);
    }
}
