/*
 * Exposes an optional version number; null means the object carries none.
 */
namespace Silhouette.Api;

public interface IMaybeVersioned
{
    long? Version { get; }
}
