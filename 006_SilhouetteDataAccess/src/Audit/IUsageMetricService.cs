/*
 * Returns the current usage metrics as a read-only list.
 */
using System.Collections.Generic;
using Silhouette.Licensing.DataTypes;

namespace Silhouette.DataAccess.Audit
{
    public interface IUsageMetricService
    {
        IReadOnlyList<UsageMetric> Get();
    }
}
