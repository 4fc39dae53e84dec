/*
 * Builds report naming data for an assessment. It also generates file names for exported wound
 * assessment reports and images from a date, a file extension and a date-time format supplied by
 * the caller.
 */
using System;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Reports
{
    public interface IAssessmentReportNameService
    {
        IOperationResult<AssessmentReportNameDto> GetReportNameData(Guid assessmentId);

        string GenerateFilenameForExportedWoundAssessmentReport(Guid seriesId, DateTime reportGenerationDate,
            string fileExtension, string dateTimeFormat);

        string GenerateFilenameForExportedImage(ImageCapture image, string path, string fileExtension,
            string dateTimeFormat);
    }
}
