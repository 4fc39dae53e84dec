using System;
using System.Security.Claims;
using Microsoft.AspNet.SignalR.Hubs;
using Silhouette.Api.Security;
using Silhouette.Shared.Security;
using Silhouette.M2.Api.SignalR;

namespace Silhouette.Api
{
    /// <summary>
    /// Reads the staff user of a hub call from the signed-in principal of its request.
    /// </summary>
    public sealed class SignalRContextUser : IGetUserFromContext
    {
        public Guid? GetCurrentStaffUserId(HubCallerContext hubCallerContext)
        {
            return (hubCallerContext?.User as ClaimsPrincipal)?.GetStaffUserId();
        }
    }
}
