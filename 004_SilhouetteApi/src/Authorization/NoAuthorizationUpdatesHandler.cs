/*
 * Satisfies the authorization-update handler contract with a no-op: RefreshClaims returns an
 * already completed task.
 */
using System.Threading.Tasks;

namespace Silhouette.Api.Authorization
{
    public class NoAuthorizationUpdatesHandler : IAuthorizationUpdateHandler
    {
        public Task RefreshClaims()
        {
            return Task.CompletedTask;
        }
    }
}
