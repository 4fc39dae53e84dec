using System;
using Silhouette.Common.OperationHandling;

namespace Silhouette.Api.Reports
{
    /// <summary>
    /// Creates PDF assessment reports.
    /// </summary>
    public interface IAssessmentReportService
    {
        /// <summary>
        /// Creates an Assessment Report for a given wound.
        /// </summary>
        /// <param name="id">The wound id.</param>
        /// <returns>
        /// Data detailing the report or an error.
        /// </returns>
        IOperationResult<PdfReportDto> CreateReport(Guid id);
    }
}
