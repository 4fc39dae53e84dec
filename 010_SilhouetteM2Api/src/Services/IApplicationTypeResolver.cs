using Silhouette.M2.Models;

namespace Silhouette.M2.Api.Services
{
    /// <summary>
    /// This logic is needed for self hosted and clients (camera API classes are ignored and without it would failover to HubApp).
    /// </summary>
    public interface IApplicationTypeResolver
    {
        /// <summary>
        /// PingController calls this once, in its constructor.
        /// </summary>
        ApplicationType GetApplicationType();
    }
}
