/*
 * Supplies the usage metric periods as a read-only collection.
 */
using System.Collections.Generic;

namespace Silhouette.DataAccess.Audit
{
    public interface IUsageMetricPeriodGenerator
    {
        IReadOnlyCollection<UsageMetricPeriod> GetPeriods();
    }
}
