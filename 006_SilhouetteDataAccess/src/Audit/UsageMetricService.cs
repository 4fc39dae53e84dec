using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Repositories;
using Silhouette.Licensing.DataTypes;

namespace Silhouette.DataAccess.Audit
{
    /// <summary>
    /// Builds the licence usage report: every metric the filter allows, for each of the 13 periods.
    /// </summary>
    public sealed class UsageMetricService : IUsageMetricService
    {
        private readonly IAuditRepository auditRepository;
        private readonly IUsageMetricPeriodGenerator periodGenerator;
        private readonly ILoginAttemptLogRepository loginAttemptLogRepository;
        private readonly IUsageMetricFilter usageMetricFilter;

        public UsageMetricService(IAuditRepository auditRepository, IUsageMetricPeriodGenerator periodGenerator, ILoginAttemptLogRepository loginAttemptLogRepository, IUsageMetricFilter usageMetricFilter)
        {
            this.auditRepository = auditRepository ?? throw new ArgumentNullException(nameof(auditRepository));
            this.periodGenerator = periodGenerator ?? throw new ArgumentNullException(nameof(periodGenerator));
            this.loginAttemptLogRepository = loginAttemptLogRepository ?? throw new ArgumentNullException(nameof(loginAttemptLogRepository));
            this.usageMetricFilter = usageMetricFilter ?? throw new ArgumentNullException(nameof(usageMetricFilter));
        }

        public IReadOnlyList<UsageMetric> Get()
        {
            var periods = periodGenerator.GetPeriods();
            // The output is grouped by period in the generator's order, and within each period
            // follows the order of the AddIfRequired calls.
            var metrics = periods.SelectMany(p => GetForPeriod(p)).ToList();

            return metrics;
        }

        private IEnumerable<UsageMetric> GetForPeriod(UsageMetricPeriod period)
        {
            var metrics = new List<UsageMetric>();

            // The filter is checked before calculating, so metrics that are left out cost no
            // query.
            void AddIfRequired(UsageMetricType type, MetricCalculator metricCalculation)
            {
                if (usageMetricFilter.IncludeMetric(type))
                {
                    var result = metricCalculation(period, type);
                    metrics.Add(result);
                }
            }

            // Each metric type has to be paired with a calculator that accepts it; the login,
            // audit action and image helpers throw for any type they do not map.
            AddIfRequired(UsageMetricType.UserLoginCountSilhouetteCentral, GetUserLoginCount);
            AddIfRequired(UsageMetricType.UserLoginCountSilhouetteConnect, GetUserLoginCount);
            AddIfRequired(UsageMetricType.UserLoginCountSilhouetteLite, GetUserLoginCount);
            AddIfRequired(UsageMetricType.UserLoginCountSilhouetteLitePlus, GetUserLoginCount);
            AddIfRequired(UsageMetricType.UserLoginCountSilhouetteMobile, GetUserLoginCount);

            // The type is passed on to the repository, which tells the three star variants apart.
            AddIfRequired(UsageMetricType.AssessmentsWithImageTakenSilhouetteStandardStar, GetAssessmentsWithImagesCount);
            AddIfRequired(UsageMetricType.AssessmentsWithImageTakenSilhouetteCentralStar, GetAssessmentsWithImagesCount);
            AddIfRequired(UsageMetricType.AssessmentsWithImageTakenSilhouetteConnectStar, GetAssessmentsWithImagesCount);

            AddIfRequired(UsageMetricType.AssessmentsWithImageTakenSilhouetteLitePlusStar, GetAssessmentsWithImagesCount);

            AddIfRequired(UsageMetricType.Captures2DMobile, ObjectCount);
            AddIfRequired(UsageMetricType.Captures2DMobileLite, ObjectCount);
            AddIfRequired(UsageMetricType.Captures2DMobileLitePlus, ObjectCount);
            AddIfRequired(UsageMetricType.Captures3DMobile, ObjectCount);
            AddIfRequired(UsageMetricType.CapturesMobile3D, ObjectCount);
            AddIfRequired(UsageMetricType.CapturesMobile2D, ObjectCount);
            AddIfRequired(UsageMetricType.Captures2DDevice, ObjectCount);
            AddIfRequired(UsageMetricType.Captures3DDevice, ObjectCount);
            // Untraceable variants share an audit action with their base metric and differ only in
            // MetricImageType.Untraceable.
            AddIfRequired(UsageMetricType.CapturesMobile2DWithUnTraceableImages, ObjectCountUntraceableImage);
            AddIfRequired(UsageMetricType.CapturesMobile3DWithUnTraceableImages, ObjectCountUntraceableImage);
            AddIfRequired(UsageMetricType.Captures2DMobileLitePlusWithUnTraceableImages, ObjectCountUntraceableImage);
            AddIfRequired(UsageMetricType.Captures2DDeviceWithUnTraceableImages, ObjectCountUntraceableImage);
            AddIfRequired(UsageMetricType.Captures3DDeviceWithUnTraceableImages, ObjectCountUntraceableImage);
            AddIfRequired(UsageMetricType.AssessmentsCompleted, ObjectCount);
            AddIfRequired(UsageMetricType.CapturesAssessmentReports, ObjectCount);
            AddIfRequired(UsageMetricType.AssessmentsEmailed, ObjectCount);
            AddIfRequired(UsageMetricType.WoundsTraced, ObjectCount);

            // User counts use the same audit actions as the object counts but count users instead,
            // through MetricKind.UserCount.
            AddIfRequired(UsageMetricType.UsersAssessmentCompleted, UserCount);
            AddIfRequired(UsageMetricType.UsersTraced, UserCount);
            AddIfRequired(UsageMetricType.UsersCaptured2DMobile, UserCount);
            AddIfRequired(UsageMetricType.UsersCaptured2DMobileLite, UserCount);
            AddIfRequired(UsageMetricType.UsersCaptured2DMobileLitePlus, UserCount);
            AddIfRequired(UsageMetricType.UsersCapturedMobile2D, UserCount);
            AddIfRequired(UsageMetricType.UsersCapturedMobile3D, UserCount);
            AddIfRequired(UsageMetricType.UsersCaptured2DDevice, UserCount);
            AddIfRequired(UsageMetricType.UsersCaptured3DDevice, UserCount);
            AddIfRequired(UsageMetricType.UsersCaptured3DMobile, UserCount);
            AddIfRequired(UsageMetricType.UsersCapturedMobile2DWithUnTraceableImages, UserCountUntraceableImage);
            AddIfRequired(UsageMetricType.UsersCapturedMobile3DWithUnTraceableImages, UserCountUntraceableImage);
            AddIfRequired(UsageMetricType.UsersCaptured2DMobileLitePlusWithUnTraceableImages, UserCountUntraceableImage);
            AddIfRequired(UsageMetricType.UsersCaptured2DDeviceWithUnTraceableImages, UserCountUntraceableImage);
            AddIfRequired(UsageMetricType.UsersCaptured3DDeviceWithUnTraceableImages, UserCountUntraceableImage);

            // This does not pass the metric type, so the count depends only on the period.
            AddIfRequired(UsageMetricType.AssessmentsWithFilesPlacedOnThem, GetAssessmentsWithFilesCount);

            AddIfRequired(UsageMetricType.AudioFileUploads, ObjectCount);
            AddIfRequired(UsageMetricType.ImageFileUploads, ObjectCount);
            AddIfRequired(UsageMetricType.PdfFileUploads, ObjectCount);
            AddIfRequired(UsageMetricType.VideoFileUploads, ObjectCount);

            return metrics;
        }

        delegate UsageMetric MetricCalculator(UsageMetricPeriod period, UsageMetricType type);

        private UsageMetric GetAssessmentsWithImagesCount(UsageMetricPeriod period, UsageMetricType metricType)
        {
            var count = auditRepository.CountAssessmentsCreatedWithImaging(period.GetStartDateInclusive(), period.GetEndDateExclusive(), metricType);

            return new UsageMetric(metricType, count, period.Year, period.Month);
        }

        private UsageMetric GetUserLoginCount(UsageMetricPeriod period, UsageMetricType metricType)
        {
            // Logins are counted as distinct users per client ID over the period's half-open
            // range.
            var clientId = GetClientId(metricType);
            var count = loginAttemptLogRepository.CountDistinctUserLoginsByClient(clientId, period.GetStartDateInclusive(), period.GetEndDateExclusive());

            return new UsageMetric(metricType, count, period.Year, period.Month);
        }

        private UsageMetric GetAssessmentsWithFilesCount(UsageMetricPeriod period, UsageMetricType metricType)
        {
            var count = auditRepository.CountAssessmentsCreatedWithFiles(period.GetStartDateInclusive(), period.GetEndDateExclusive());

            return new UsageMetric(metricType, count, period.Year, period.Month);
        }

        /// <summary>
        /// These strings have to match the client IDs stored in the login attempt log; renaming one
        /// silently gives zero counts.
        /// </summary>
        private static string GetClientId(UsageMetricType metricType)
        {
            switch (metricType)
            {
                case UsageMetricType.UserLoginCountSilhouetteCentral:
                    return "silhouette_central";

                case UsageMetricType.UserLoginCountSilhouetteConnect:
                    return "silhouette_connect";

                case UsageMetricType.UserLoginCountSilhouetteLite:
                    return "silhouette_lite";

                case UsageMetricType.UserLoginCountSilhouetteLitePlus:
                    return "silhouette_lite_plus";

                case UsageMetricType.UserLoginCountSilhouetteMobile:
                    return "silhouette_mobile";

                default:
                    throw new ArgumentOutOfRangeException(nameof(metricType), metricType, null);
            }
        }

        private UsageMetric GetAuditActionLogCount(UsageMetricPeriod period, UsageMetricType metricType, MetricImageType metricImageType, MetricKind metricKind)
        {
            var auditActionType = GetAuditAction(metricType);

            // The range is start-inclusive and end-exclusive, so an action exactly at midnight on
            // the 1st counts only in the new month.
            var count = auditRepository.CountActions(auditActionType, period.GetStartDateInclusive(), period.GetEndDateExclusive(), metricImageType, metricKind);
            return new UsageMetric(metricType, count, period.Year, period.Month);
        }

        private UsageMetric UserCount(UsageMetricPeriod period, UsageMetricType metricType)
        {
            return GetAuditActionLogCount(period, metricType, MetricImageType.All, MetricKind.UserCount);
        }

        private UsageMetric UserCountUntraceableImage(UsageMetricPeriod period, UsageMetricType metricType)
        {
            return GetAuditActionLogCount(period, metricType, MetricImageType.Untraceable, MetricKind.UserCount);
        }

        private UsageMetric ObjectCount(UsageMetricPeriod period, UsageMetricType metricType)
        {
            return GetAuditActionLogCount(period, metricType, MetricImageType.All, MetricKind.ObjectCount);
        }

        private UsageMetric ObjectCountUntraceableImage(UsageMetricPeriod period, UsageMetricType metricType)
        {
            return GetAuditActionLogCount(period, metricType, MetricImageType.Untraceable, MetricKind.ObjectCount);
        }

        /// <summary>
        /// Several metric types map to one audit action; they differ only in image type or count
        /// kind.
        /// </summary>
        private AuditAction GetAuditAction(UsageMetricType metricType)
        {
            switch (metricType)
            {
                case UsageMetricType.Captures2DMobile:
                case UsageMetricType.UsersCaptured2DMobile:
                    return AuditAction.ImageCaptureStar;
                case UsageMetricType.Captures2DMobileLite:
                case UsageMetricType.UsersCaptured2DMobileLite:
                    return AuditAction.ImageCaptureLite;
                case UsageMetricType.Captures2DMobileLitePlus:
                case UsageMetricType.Captures2DMobileLitePlusWithUnTraceableImages:
                case UsageMetricType.UsersCaptured2DMobileLitePlus:
                case UsageMetricType.UsersCaptured2DMobileLitePlusWithUnTraceableImages:
                    return AuditAction.ImageCaptureLitePlus;
                case UsageMetricType.Captures3DMobile:
                case UsageMetricType.UsersCaptured3DMobile:
                    // Captures3DMobile maps to ImageCaptureImage, not to ImageCaptureMobile3D,
                    // which CapturesMobile3D uses.
                    return AuditAction.ImageCaptureImage;
                case UsageMetricType.CapturesMobile3D:
                case UsageMetricType.CapturesMobile3DWithUnTraceableImages:
                case UsageMetricType.UsersCapturedMobile3D:
                case UsageMetricType.UsersCapturedMobile3DWithUnTraceableImages:
                    return AuditAction.ImageCaptureMobile3D;
                case UsageMetricType.CapturesMobile2D:
                case UsageMetricType.CapturesMobile2DWithUnTraceableImages:
                case UsageMetricType.UsersCapturedMobile2D:
                case UsageMetricType.UsersCapturedMobile2DWithUnTraceableImages:
                    return AuditAction.ImageCaptureMobile2D;
                case UsageMetricType.Captures2DDevice:
                case UsageMetricType.Captures2DDeviceWithUnTraceableImages:
                case UsageMetricType.UsersCaptured2DDevice:
                case UsageMetricType.UsersCaptured2DDeviceWithUnTraceableImages:
                    return AuditAction.ImageCaptureDevice2D;
                case UsageMetricType.Captures3DDevice:
                case UsageMetricType.Captures3DDeviceWithUnTraceableImages:
                case UsageMetricType.UsersCaptured3DDevice:
                case UsageMetricType.UsersCaptured3DDeviceWithUnTraceableImages:
                    return AuditAction.ImageCaptureDevice3D;
                case UsageMetricType.AssessmentsCompleted:
                case UsageMetricType.UsersAssessmentCompleted:
                    return AuditAction.CreateAssessment;
                case UsageMetricType.CapturesAssessmentReports:
                    return AuditAction.CreateAssessmentReport;
                case UsageMetricType.AssessmentsEmailed:
                    return AuditAction.AssessmentEmailQueued;
                case UsageMetricType.WoundsTraced:
                case UsageMetricType.UsersTraced:
                    return AuditAction.ImageTraced;
                case UsageMetricType.AudioFileUploads:
                    return AuditAction.UploadAudioFile;
                case UsageMetricType.ImageFileUploads:
                    return AuditAction.UploadImageFile;
                case UsageMetricType.PdfFileUploads:
                    return AuditAction.UploadPdfFile;
                case UsageMetricType.VideoFileUploads:
                    return AuditAction.UploadVideoFile;
                default:
                    throw new ArgumentOutOfRangeException(nameof(metricType), metricType, null);
            }
        }
    }
}
