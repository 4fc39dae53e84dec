/*
 * Defines the image kinds and the count kinds used by metric queries.
 */
namespace Silhouette.DataAccess.Domain.Interfaces
{
    public enum MetricImageType
    {
        Untraceable = 0,
        Traceable = 1,
        All = 2
    }

    public enum MetricKind
    {
        UserCount,
        ObjectCount
    }
}
