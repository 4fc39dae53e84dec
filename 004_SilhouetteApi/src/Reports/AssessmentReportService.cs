/*
 * Produces a PDF assessment report for one assessment. CreateReport loads the series, asks the
 * report creator for content and file name, records an audit entry and hands back the creator's
 * PdfReportDto. PdfReportDto is a read-only pair of bytes and file name, set once through its
 * constructor.
 */
using log4net;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using System;

namespace Silhouette.Api.Reports
{
    public class PdfReportDto
    {
        public byte[] Content { get; }

        public string FileName { get; }

        public PdfReportDto(byte[] content, string fileName)
        {
            Content = content;
            FileName = fileName;
        }
    }

    public class AssessmentReportService : IAssessmentReportService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AssessmentReportService));

        private readonly IReportCreator reportCreator;
        private readonly IAssessmentRepository assessmentRepository;
        private readonly IAuditService auditService;

        public AssessmentReportService(
            IReportCreator reportCreator,
            IAssessmentRepository assessmentRepository,
            IAuditService auditService)
        {
            this.reportCreator = reportCreator ?? throw new ArgumentNullException(nameof(reportCreator));
            this.assessmentRepository = assessmentRepository ?? throw new ArgumentNullException(nameof(assessmentRepository));
            this.auditService = auditService ?? throw new ArgumentNullException(nameof(auditService));
        }

        /// <summary>
        /// A missing assessment gives NotFound, and a null result from the report creator gives
        /// Conflict. Only a produced report reaches the audit record for the assessment's patient
        /// and the info log, so failed attempts leave no audit entry.
        /// </summary>
        public IOperationResult<PdfReportDto> CreateReport(Guid id)
        {
            var series = this.assessmentRepository.Get(id);

            if (series == null)
            {
                return OperationResult<PdfReportDto>.Error(OperationStatus.NotFound);
            }

            var result = this.reportCreator.Create(series);

            if (result == null)
            {
                return OperationResult<PdfReportDto>.Error(OperationStatus.Conflict);
            }

            this.auditService.RecordAuditAction(AuditAction.CreateAssessmentReport, series.Id, AuditActionUnit.ForPatient(series.PatientId));

            Log.InfoFormat("Wound Assessment Report {0} Generated for assessment {1}", result.FileName, series.Id);

            return OperationResult<PdfReportDto>.Ok(result);
        }
    }
}
