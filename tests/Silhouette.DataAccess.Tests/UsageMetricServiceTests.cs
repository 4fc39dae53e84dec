using System;
using System.Collections.Generic;
using System.Linq;
using NodaTime;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Repositories;
using Silhouette.Licensing.DataTypes;
using Silhouette.Shared.Security;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class UsageMetricServiceTests
    {
        /// <summary>
        /// Records every CountActions call so the tests can see which action, image type and kind
        /// each metric asks for. The fixed results 2, 3 and 4 differ, so a metric's value shows
        /// which method supplied it.
        /// </summary>
        private sealed class Audit : IAuditRepository
        {
            public List<(AuditAction Action, MetricImageType ImageType, MetricKind Kind)> Counted { get; } = new List<(AuditAction, MetricImageType, MetricKind)>();

            public int CountActions(AuditAction action, Instant startDate, Instant endDate, MetricImageType imageType, MetricKind metricKind)
            {
                Counted.Add((action, imageType, metricKind));
                return 2;
            }

            public int CountAssessmentsCreatedWithImaging(Instant startDate, Instant endDate, UsageMetricType metricType) => 3;
            public int CountAssessmentsCreatedWithFiles(Instant startDate, Instant endDate) => 4;
            /// <summary>
            /// Members outside metric counting throw, so any write or lookup during Get fails the
            /// test.
            /// </summary>
            public AuditLogAction Create(AuditAction action, string description, AuditLogUser user, Instant actionDate, Guid? objectId, Guid? unitId) => throw new NotSupportedException();
            public void CreateChildAction(Guid auditLogActionId, AuditAction action, Guid objectId) => throw new NotSupportedException();
            public AuditLogAction GetLatestActionForEntity(Guid objectId, AuditAction action) => throw new NotSupportedException();
        }

        /// <summary>
        /// Records the client id of each login count, once per period asked for.
        /// </summary>
        private sealed class Logins : ILoginAttemptLogRepository
        {
            public List<string> Clients { get; } = new List<string>();

            public int CountDistinctUserLoginsByClient(string client, Instant from, Instant to)
            {
                Clients.Add(client);
                return 5;
            }

            public void Log(string clientId, LoginAttemptLog.Reason reason, string login, Guid? staffUserFk = null, DateTime? dateOccurred = null) => throw new NotSupportedException();
        }

        /// <summary>
        /// Two periods, newest first, so every included metric type should appear once per month.
        /// </summary>
        private sealed class Periods : IUsageMetricPeriodGenerator
        {
            public IReadOnlyCollection<UsageMetricPeriod> GetPeriods() => new[] { new UsageMetricPeriod(2024, 3), new UsageMetricPeriod(2024, 2) };
        }

        private sealed class Filter : IUsageMetricFilter
        {
            private readonly Func<UsageMetricType, bool> include;
            public Filter(Func<UsageMetricType, bool> include) { this.include = include; }
            public bool IncludeMetric(UsageMetricType metricType) => include(metricType);
        }

        [Fact]
        public void Connect_metrics_are_counted_from_their_audit_actions_and_connect_logins()
        {
            var audit = new Audit();
            var logins = new Logins();
            // Only the types for which RecordForSilhouetteConnect is true pass the filter.
            var service = new UsageMetricService(audit, new Periods(), logins, new Filter(t => t.RecordForSilhouetteConnect()));

            var metrics = service.Get();

            // One metric per included type per period: 2 periods times the length of the connect
            // list.
            Assert.Equal(2 * UsageMetric.SilhouetteConnectUsageMetrics.Length, metrics.Count);
            // Keys are compared for a single month and sorted on both sides, so the order of
            // calculation does not matter.
            Assert.Equal(UsageMetric.SilhouetteConnectUsageMetrics.OrderBy(t => t), metrics.Where(m => m.Month == 3).Select(m => (UsageMetricType)m.Key).OrderBy(t => t));
            // The login metric is counted once for each of the two periods, always with the
            // connect client id.
            Assert.Equal(new[] { "silhouette_connect", "silhouette_connect" }, logins.Clients);
            // Key holds the enum as an int; the value 5 comes straight from the login repository.
            Assert.Equal(5, metrics.Single(m => m.Key == (int)UsageMetricType.UserLoginsConnect && m.Month == 2).Value);
            // The same audit action is counted twice, once by objects and once by users.
            Assert.Contains((AuditAction.ImageCaptureStar, MetricImageType.All, MetricKind.ObjectCount), audit.Counted);
            Assert.Contains((AuditAction.ImageCaptureStar, MetricImageType.All, MetricKind.UserCount), audit.Counted);
            Assert.Contains((AuditAction.CreateAssessmentReport, MetricImageType.All, MetricKind.ObjectCount), audit.Counted);
            Assert.Contains((AuditAction.ImageTraced, MetricImageType.All, MetricKind.UserCount), audit.Counted);
        }

        [Fact]
        public void Every_metric_type_has_a_calculator_that_accepts_it()
        {
            var audit = new Audit();
            // With every type let through, a type that has no calculator would be missing from the
            // keys below.
            var service = new UsageMetricService(audit, new Periods(), new Logins(), new Filter(t => true));

            // Restricting to month 3 looks at one period, so each type should occur exactly once.
            var keys = service.Get().Where(m => m.Month == 3).Select(m => (UsageMetricType)m.Key).ToList();

            Assert.Equal(Enum.GetValues(typeof(UsageMetricType)).Cast<UsageMetricType>().OrderBy(t => t), keys.OrderBy(t => t));
            Assert.Contains((AuditAction.ImageCaptureImage, MetricImageType.All, MetricKind.ObjectCount), audit.Counted);
            Assert.Contains((AuditAction.ImageCaptureMobile3D, MetricImageType.Untraceable, MetricKind.UserCount), audit.Counted);
        }
    }
}
