using Silhouette.Synchronisation.Implementation;

namespace Silhouette.Connect.Sync;

/// <summary>
/// A <see cref="ISynchronisationWebClientFactory" /> which creates <see cref="ISynchronisationWebClient" /> instances.
/// </summary>
public interface ISynchronisationWebClientFactory
{
    /// <inheritdoc cref="ISynchronisationWebClientFactory" />
    ISynchronisationWebClient Create(SyncConnectionDetails connectionDetails);
}
