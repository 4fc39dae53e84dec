/*
 * Decides, for each usage metric type, whether that type is included.
 */
using Silhouette.Licensing.DataTypes;

namespace Silhouette.DataAccess.Audit
{
    public interface IUsageMetricFilter
    {
        bool IncludeMetric(UsageMetricType metricType);
    }
}
