/*
 * Produces the usage metric report. For each period from the period generator, it computes every
 * metric type the filter admits, each with its own repository count over that month's range (start
 * included, end excluded). Metric types are grouped by how they are counted: logins by client id,
 * assessments with images or files, and audit actions counted either as objects or as users, over
 * all images or untraceable ones only. Results come back period by period in the generator's
 * order, and within a period in the fixed order of the AddIfRequired calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.Interfaces;
using Silhouette.DataAccess.Repositories;
using Silhouette.Licensing.DataTypes;

namespace Silhouette.DataAccess.Audit
{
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

        /// <summary>
        /// Each included metric costs one repository query per period, so 13 periods with all 46
        /// types enabled issue 598 queries.
        /// </summary>
        public IReadOnlyList<UsageMetric> Get()
        {
            var periods = periodGenerator.GetPeriods();
            // GetForPeriod returns an already filled list, so all queries for a period run when
            // SelectMany reaches that period. ToList finishes every period before returning.
            var metrics = periods.SelectMany(p => GetForPeriod(p)).ToList();

            return metrics;
        }

        private IEnumerable<UsageMetric> GetForPeriod(UsageMetricPeriod period)
        {
            var metrics = new List<UsageMetric>();

            // Captures period and metrics from the enclosing call. The filter is checked first, so
            // excluded metrics run no query at all.
            void AddIfRequired(UsageMetricType type, MetricCalculator metricCalculation)
            {
                if (usageMetricFilter.IncludeMetric(type))
                {
                    var result = metricCalculation(period, type);
                    metrics.Add(result);
                }
            }

            // Login metrics count user logins per client id for the month, with one client per
            // metric type.
            AddIfRequired(UsageMetricType.UserLoginsCentral, GetUserLoginCount);
            AddIfRequired(UsageMetricType.UserLoginsConnect, GetUserLoginCount);
            AddIfRequired(UsageMetricType.UserLoginsLite, GetUserLoginCount);
            AddIfRequired(UsageMetricType.UserLoginsLitePlus, GetUserLoginCount);
            AddIfRequired(UsageMetricType.UserLoginsSilhouetteMobile, GetUserLoginCount);

            // These assessment imaging counts pass the metric type itself to the repository, which
            // uses it to select the imaging kind.
            AddIfRequired(UsageMetricType.AssessmentsWith3DImages, GetAssessmentsWithImagesCount);
            AddIfRequired(UsageMetricType.AssessmentsWith2DImages, GetAssessmentsWithImagesCount);
            AddIfRequired(UsageMetricType.AssessmentsWithReferenceImages, GetAssessmentsWithImagesCount);

            AddIfRequired(UsageMetricType.AssessmentsWithNoImages, GetAssessmentsWithImagesCount);

            // Object counts total the audit actions chosen by GetAuditAction. The untraceable
            // variants share the same action but restrict the count to untraceable images.
            AddIfRequired(UsageMetricType.SilhouetteStarCaptures, ObjectCount);
            AddIfRequired(UsageMetricType.LiteCaptures, ObjectCount);
            AddIfRequired(UsageMetricType.LitePlusCaptures, ObjectCount);
            AddIfRequired(UsageMetricType.SecureImageCaptures, ObjectCount);
            AddIfRequired(UsageMetricType.SilhouetteCentral3DCaptures, ObjectCount);
            AddIfRequired(UsageMetricType.SilhouetteCentral2DCaptures, ObjectCount);
            AddIfRequired(UsageMetricType.Device2DCaptures, ObjectCount);
            AddIfRequired(UsageMetricType.Device3DCaptures, ObjectCount);
            AddIfRequired(UsageMetricType.UntraceableSilhouetteCentral2DCaptures, ObjectCountUntraceableImage);
            AddIfRequired(UsageMetricType.UntraceableSilhouetteCentral3DCaptures, ObjectCountUntraceableImage);
            AddIfRequired(UsageMetricType.UntraceableLitePlusCaptures, ObjectCountUntraceableImage);
            AddIfRequired(UsageMetricType.UntraceableDevice2DCaptures, ObjectCountUntraceableImage);
            AddIfRequired(UsageMetricType.UntraceableDevice3DCaptures, ObjectCountUntraceableImage);
            AddIfRequired(UsageMetricType.AssessmentsCreated, ObjectCount);
            AddIfRequired(UsageMetricType.AssessmentReportsGenerated, ObjectCount);
            AddIfRequired(UsageMetricType.AssessmentEmailsQueued, ObjectCount);
            AddIfRequired(UsageMetricType.ImagesTraced, ObjectCount);

            // User counts reuse the same action mapping but count users rather than objects. For
            // example, UsersWhoCapturedLitePlusImage and LitePlusCaptures query the same audit
            // action.
            AddIfRequired(UsageMetricType.UsersWhoCreatedAnAssessment, UserCount);
            AddIfRequired(UsageMetricType.UsersWhoTracedAnImage, UserCount);
            AddIfRequired(UsageMetricType.UsersWhoCapturedStarImage, UserCount);
            AddIfRequired(UsageMetricType.UsersWhoCapturedLiteImage, UserCount);
            AddIfRequired(UsageMetricType.UsersWhoCapturedLitePlusImage, UserCount);
            AddIfRequired(UsageMetricType.UsersWhoCapturedSilhouetteCentral2DImage, UserCount);
            AddIfRequired(UsageMetricType.UsersWhoCapturedSilhouetteCentral3DImage, UserCount);
            AddIfRequired(UsageMetricType.UsersWhoCapturedDevice2DImage, UserCount);
            AddIfRequired(UsageMetricType.UsersWhoCapturedDevice3DImage, UserCount);
            AddIfRequired(UsageMetricType.UsersWhoCapturedSecureImageImage, UserCount);
            AddIfRequired(UsageMetricType.UsersWhoCapturedUntraceableSilhouetteCentral2DImage, UserCountUntraceableImage);
            AddIfRequired(UsageMetricType.UsersWhoCapturedUntraceableSilhouetteCentral3DImage, UserCountUntraceableImage);
            AddIfRequired(UsageMetricType.UsersWhoCapturedUntraceableLitePlusImage, UserCountUntraceableImage);
            AddIfRequired(UsageMetricType.UsersWhoCapturedUntraceableDevice2DImage, UserCountUntraceableImage);
            AddIfRequired(UsageMetricType.UsersWhoCapturedUntraceableDevice3DImage, UserCountUntraceableImage);

            // Assessments with files are counted by the repository directly, and the metric type
            // is not passed on.
            AddIfRequired(UsageMetricType.AssessmentsWithFiles, GetAssessmentsWithFilesCount);

            // Attachment uploads are object counts over their upload audit actions.
            AddIfRequired(UsageMetricType.AudioFileAttachments, ObjectCount);
            AddIfRequired(UsageMetricType.ImageFileAttachments, ObjectCount);
            AddIfRequired(UsageMetricType.PdfFileAttachments, ObjectCount);
            AddIfRequired(UsageMetricType.VideoFileAttachments, ObjectCount);

            return metrics;
        }

        /// <summary>
        /// A signature shared by every calculator, so that AddIfRequired can pair any metric type
        /// with the method that counts it.
        /// </summary>
        delegate UsageMetric MetricCalculator(UsageMetricPeriod period, UsageMetricType type);

        /// <summary>
        /// Used for the four assessment imaging types, AssessmentsWithNoImages included. The period
        /// bounds the creation time.
        /// </summary>
        private UsageMetric GetAssessmentsWithImagesCount(UsageMetricPeriod period, UsageMetricType metricType)
        {
            var count = auditRepository.CountAssessmentsCreatedWithImaging(period.GetStartDateInclusive(), period.GetEndDateExclusive(), metricType);

            // Each metric carries its period's year and month, so results from different periods
            // can be told apart in the flat list that Get returns.
            return new UsageMetric(metricType, count, period.Year, period.Month);
        }

        private UsageMetric GetUserLoginCount(UsageMetricPeriod period, UsageMetricType metricType)
        {
            // Only the five login types reach this point; any other type would throw from
            // GetClientId.
            var clientId = GetClientId(metricType);
            // Counts over the period's [start, end) range. For Month 12, for example, that runs
            // from midnight UTC on 1 December up to midnight UTC on 1 January.
            var count = loginAttemptLogRepository.CountDistinctUserLoginsByClient(clientId, period.GetStartDateInclusive(), period.GetEndDateExclusive());

            return new UsageMetric(metricType, count, period.Year, period.Month);
        }

        private UsageMetric GetAssessmentsWithFilesCount(UsageMetricPeriod period, UsageMetricType metricType)
        {
            var count = auditRepository.CountAssessmentsCreatedWithFiles(period.GetStartDateInclusive(), period.GetEndDateExclusive());

            return new UsageMetric(metricType, count, period.Year, period.Month);
        }

        /// <summary>
        /// Maps each login metric to the client id string passed to the login attempt log count. A
        /// new login metric type needs a case here.
        /// </summary>
        private static string GetClientId(UsageMetricType metricType)
        {
            switch (metricType)
            {
                case UsageMetricType.UserLoginsCentral:
                    return "silhouette_central";

                case UsageMetricType.UserLoginsConnect:
                    return "silhouette_connect";

                case UsageMetricType.UserLoginsLite:
                    return "silhouette_lite";

                case UsageMetricType.UserLoginsLitePlus:
                    return "silhouette_lite_plus";

                case UsageMetricType.UserLoginsSilhouetteMobile:
                    return "silhouette_mobile";

                default:
                    throw new ArgumentOutOfRangeException(nameof(metricType), metricType, null);
            }
        }

        /// <summary>
        /// Shared by the four audit action calculators, which differ only in image type (all or
        /// untraceable) and in kind (object count or user count).
        /// </summary>
        private UsageMetric GetAuditActionLogCount(UsageMetricPeriod period, UsageMetricType metricType, MetricImageType metricImageType, MetricKind metricKind)
        {
            // Throws ArgumentOutOfRangeException for a metric type with no case in GetAuditAction,
            // so every type routed to an audit action calculator needs a case there.
            var auditActionType = GetAuditAction(metricType);

            // The start instant is included and the end instant excluded, so an action at exactly
            // midnight on the first of the next month falls into the next period.
            var count = auditRepository.CountActions(auditActionType, period.GetStartDateInclusive(), period.GetEndDateExclusive(), metricImageType, metricKind);
            return new UsageMetric(metricType, count, period.Year, period.Month);
        }

        private UsageMetric UserCount(UsageMetricPeriod period, UsageMetricType metricType)
        {
            // Used for the users-who metrics over all images. UsersWhoTracedAnImage, for example,
            // counts users for ImageTraced.
            return GetAuditActionLogCount(period, metricType, MetricImageType.All, MetricKind.UserCount);
        }

        private UsageMetric UserCountUntraceableImage(UsageMetricPeriod period, UsageMetricType metricType)
        {
            // Used only for the five untraceable users-who metrics.
            return GetAuditActionLogCount(period, metricType, MetricImageType.Untraceable, MetricKind.UserCount);
        }

        private UsageMetric ObjectCount(UsageMetricPeriod period, UsageMetricType metricType)
        {
            // Backs the capture, assessment, report, email, tracing and attachment totals.
            return GetAuditActionLogCount(period, metricType, MetricImageType.All, MetricKind.ObjectCount);
        }

        private UsageMetric ObjectCountUntraceableImage(UsageMetricPeriod period, UsageMetricType metricType)
        {
            // Used only for the five untraceable capture totals.
            return GetAuditActionLogCount(period, metricType, MetricImageType.Untraceable, MetricKind.ObjectCount);
        }

        /// <summary>
        /// Maps each metric type that is counted from audit actions to the action it counts. The
        /// plain, untraceable and user-count variants of one capture source share a case group.
        /// </summary>
        private AuditAction GetAuditAction(UsageMetricType metricType)
        {
            switch (metricType)
            {
                case UsageMetricType.SilhouetteStarCaptures:
                case UsageMetricType.UsersWhoCapturedStarImage:
                    return AuditAction.ImageCaptureStar;
                case UsageMetricType.LiteCaptures:
                case UsageMetricType.UsersWhoCapturedLiteImage:
                    return AuditAction.ImageCaptureLite;
                case UsageMetricType.LitePlusCaptures:
                case UsageMetricType.UntraceableLitePlusCaptures:
                case UsageMetricType.UsersWhoCapturedLitePlusImage:
                case UsageMetricType.UsersWhoCapturedUntraceableLitePlusImage:
                    return AuditAction.ImageCaptureLitePlus;
                case UsageMetricType.SecureImageCaptures:
                case UsageMetricType.UsersWhoCapturedSecureImageImage:
                    // SecureImageCaptures maps to ImageCaptureImage, not to ImageCaptureMobile3D,
                    // which SilhouetteCentral3DCaptures uses.
                    return AuditAction.ImageCaptureImage;
                case UsageMetricType.SilhouetteCentral3DCaptures:
                case UsageMetricType.UntraceableSilhouetteCentral3DCaptures:
                case UsageMetricType.UsersWhoCapturedSilhouetteCentral3DImage:
                case UsageMetricType.UsersWhoCapturedUntraceableSilhouetteCentral3DImage:
                    return AuditAction.ImageCaptureMobile3D;
                case UsageMetricType.SilhouetteCentral2DCaptures:
                case UsageMetricType.UntraceableSilhouetteCentral2DCaptures:
                case UsageMetricType.UsersWhoCapturedSilhouetteCentral2DImage:
                case UsageMetricType.UsersWhoCapturedUntraceableSilhouetteCentral2DImage:
                    return AuditAction.ImageCaptureMobile2D;
                case UsageMetricType.Device2DCaptures:
                case UsageMetricType.UntraceableDevice2DCaptures:
                case UsageMetricType.UsersWhoCapturedDevice2DImage:
                case UsageMetricType.UsersWhoCapturedUntraceableDevice2DImage:
                    return AuditAction.ImageCaptureDevice2D;
                case UsageMetricType.Device3DCaptures:
                case UsageMetricType.UntraceableDevice3DCaptures:
                case UsageMetricType.UsersWhoCapturedDevice3DImage:
                case UsageMetricType.UsersWhoCapturedUntraceableDevice3DImage:
                    return AuditAction.ImageCaptureDevice3D;
                // Assessment creation backs both AssessmentsCreated and
                // UsersWhoCreatedAnAssessment. Reports and email queues have object counts only.
                case UsageMetricType.AssessmentsCreated:
                case UsageMetricType.UsersWhoCreatedAnAssessment:
                    return AuditAction.CreateAssessment;
                case UsageMetricType.AssessmentReportsGenerated:
                    return AuditAction.CreateAssessmentReport;
                case UsageMetricType.AssessmentEmailsQueued:
                    return AuditAction.AssessmentEmailQueued;
                case UsageMetricType.ImagesTraced:
                case UsageMetricType.UsersWhoTracedAnImage:
                    return AuditAction.ImageTraced;
                // Each attachment metric maps to its own upload action.
                case UsageMetricType.AudioFileAttachments:
                    return AuditAction.UploadAudioFile;
                case UsageMetricType.ImageFileAttachments:
                    return AuditAction.UploadImageFile;
                case UsageMetricType.PdfFileAttachments:
                    return AuditAction.UploadPdfFile;
                case UsageMetricType.VideoFileAttachments:
                    return AuditAction.UploadVideoFile;
                // Login types and the assessment image and file types land here, because they are
                // not counted from audit actions.
                default:
                    throw new ArgumentOutOfRangeException(nameof(metricType), metricType, null);
            }
        }
    }
}
