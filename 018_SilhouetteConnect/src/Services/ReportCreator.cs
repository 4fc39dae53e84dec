/*
 * Builds a single-assessment PDF report for a Series in memory and returns its bytes with a
 * generated filename. Create looks up the assessment type version to find an optional report
 * template. It fills ReportSettings with the customer logo, the template path and a creation time,
 * then hands them to the report creator together with a MemoryStream. The date that creator
 * returns feeds the filename service. The Guid overload loads the series first and delegates.
 */
using System;
using System.IO;
using Silhouette.Api.Reports;
using Silhouette.DataAccess.AttributeData;
using Silhouette.DataAccess.Domain;
using Silhouette.Reports.SingleAssessment;
using Silhouette.Shared;
using Silhouette.Shared.Settings;
using NodaTime;

namespace Silhouette.Connect.Services
{
    public class ReportCreator : IReportCreator
    {
        private readonly ISingleAssessmentReportCreator singleAssessmentReportCreator;
        private readonly IDirectoryManager directoryManager;
        private readonly IAssessmentReportNameService reportNameService;
        private readonly IAssessmentTypeDataLoader assessmentTypeDataLoader;
        private readonly IClock clock;

        /// <summary>
        /// All five dependencies are required; a null one throws ArgumentNullException at
        /// construction rather than at first use.
        /// </summary>
        public ReportCreator(ISingleAssessmentReportCreator singleAssessmentReportCreator, IDirectoryManager directoryManager, IAssessmentReportNameService reportNameService, IAssessmentTypeDataLoader assessmentTypeDataLoader, IClock clock)
        {
            this.singleAssessmentReportCreator = singleAssessmentReportCreator ?? throw new ArgumentNullException(nameof(singleAssessmentReportCreator));
            this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
            this.reportNameService = reportNameService ?? throw new ArgumentNullException(nameof(reportNameService));
            this.assessmentTypeDataLoader = assessmentTypeDataLoader ?? throw new ArgumentNullException(nameof(assessmentTypeDataLoader));
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
        }

        public PdfReportDto Create(Series series)
        {
            if (series == null) { throw new ArgumentNullException(nameof(series)); }
            var assessmentTypeData = assessmentTypeDataLoader.Get(series.AssessmentTypeVersionId);
            // Stays null when the assessment type version has no report template id, and that null
            // is passed on in the settings.
            string reportTemplatePath = null;
            if (assessmentTypeData.AssessmentTypeVersion.ReportTemplateId != null)
            {
                reportTemplatePath = directoryManager.GetAssessmentReportTemplatePath(assessmentTypeData.AssessmentTypeVersion.ReportTemplateId.Value);
            }
            var reportSettings = new ReportSettings { CustomerLogoPath = directoryManager.GetCustomerLogoPath(), ReportTemplatePath = reportTemplatePath };
            // The clock's current instant is expressed in the time zone of the series row's
            // creation date, so the stamp uses the same zone as the series.
            reportSettings.CreationDateTime = this.clock.GetCurrentInstant().InZone(series.Row.CreationDate.Zone);
            reportSettings.StartingPageNumber = 1;
            using (var pdfReportStream = new MemoryStream())
            {
                var creationDate = singleAssessmentReportCreator.Create(series, series.Row.CreationDate.Zone, reportSettings, pdfReportStream);
                var filename = reportNameService.GenerateFilenameForExportedWoundAssessmentReport(series.Id, creationDate, "pdf", OrganisationSettings.Instance.DateTimeFormatForFilenames);
                // ToArray copies the bytes out before the using block disposes the stream.
                return new PdfReportDto(pdfReportStream.ToArray(), filename);
            }
        }

        public PdfReportDto Create(Guid seriesId)
        {
            return Create(Series.Load(seriesId));
        }
    }
}
