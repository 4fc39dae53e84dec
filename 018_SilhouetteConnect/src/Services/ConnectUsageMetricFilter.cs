namespace Silhouette.Connect.Services
{
    using Silhouette.DataAccess.Audit;
    using Silhouette.Licensing.DataTypes;

    /// <summary>
    /// The usage metrics a SilhouetteConnect database can hold: all but the captures counted by SilhouetteCentral
    /// itself.
    /// </summary>
    public class ConnectUsageMetricFilter : IUsageMetricFilter
    {
        public bool IncludeMetric(UsageMetricType metricType)
        {
            switch (metricType)
            {
                case UsageMetricType.SilhouetteCentral2DCaptures:
                case UsageMetricType.SilhouetteCentral3DCaptures:
                case UsageMetricType.UntraceableSilhouetteCentral2DCaptures:
                case UsageMetricType.UntraceableSilhouetteCentral3DCaptures:
                    return false;
                default:
                    return true;
            }
        }
    }
}
