namespace Silhouette.Connect.Services
{
    using System.Threading;
    using System.Threading.Tasks;
    using Silhouette.Api.ClientConfiguration;

    /// <summary>
    /// The client configuration published by the sync server (SilhouetteCentral), such as its OpenID Connect authority.
    /// </summary>
    public interface IClientConfigurationService
    {
        Task<ClientConfigurationDto> GetClientConfiguration(CancellationToken cancellationToken);
    }
}
