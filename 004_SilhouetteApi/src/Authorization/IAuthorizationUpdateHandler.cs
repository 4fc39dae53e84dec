/*
 * Refreshes claims asynchronously, with no input and no result.
 */
using System.Threading.Tasks;

namespace Silhouette.Api.Authorization;

public interface IAuthorizationUpdateHandler
{
    Task RefreshClaims();
}
