using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.ExternalAuthenticationProvider
{
    /// <summary>
    /// Reads the configured external login providers.
    /// </summary>
    public interface IExternalAuthenticationProviderService
    {
        /// <summary>
        /// Gets the list of external authentication providers.
        /// </summary>
        /// <returns>IOperationResult&lt;ExternalAuthenticationProviderDto[]&gt;.</returns>
        IOperationResult<ExternalAuthenticationProviderDto[]> Get();
    }
}
