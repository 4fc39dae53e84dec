using System;
using Microsoft.AspNet.SignalR.Hubs;

namespace Silhouette.M2.Api.SignalR
{
    public interface IGetUserFromContext
    {
        /// <summary>
        /// Returns the current user from the context
        /// </summary>
        /// <returns>Staff user Id.</returns>
        Guid? GetCurrentStaffUserId(HubCallerContext hubCallerContext);
    }
}
