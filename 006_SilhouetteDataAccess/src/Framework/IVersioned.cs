/*
 * Exposes a single 64-bit Version number for versioned objects.
 */
namespace Silhouette.DataAccess.Framework
{
    public interface IVersioned
    {
        long Version { get; }
    }
}
