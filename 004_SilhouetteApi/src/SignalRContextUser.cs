using Microsoft.AspNet.SignalR.Hubs;
using Silhouette.Api.Security;
using Silhouette.M2.Api.SignalR;

namespace Silhouette.Api
{
    /// <summary>
    /// Has no members of its own; it only marks the type as an IGetUserFromContext.
    /// </summary>
    public sealed class SignalRContextUser : IGetUserFromContext
    {
    }
}
