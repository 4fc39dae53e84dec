using System;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Api.Reports
{
    /// <summary>
    /// Builds a PDF report from a series.
    /// </summary>
    public interface IReportCreator
    {
        /// <summary>
        /// Creates a report for the passed series
        /// </summary>
        /// <param name="series">The series.</param>
        PdfReportDto Create(Series series);
        
        /// <summary>
        /// Creates a report for the passed series
        /// </summary>
        /// <param name="seriesId">The series id to load the latest series.</param>
        PdfReportDto Create(Guid seriesId);
    }
}
