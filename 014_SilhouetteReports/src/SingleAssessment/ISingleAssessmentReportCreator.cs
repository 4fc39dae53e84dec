using System;
using System.IO;
using Silhouette.DataAccess.Domain;
using NodaTime;

namespace Silhouette.Reports.SingleAssessment
{
    /// <summary>
    ///     The ISingleAssessmentReportCreator interface provides clients with an abstract mechanism to generate single
    ///     assessment reports.
    /// </summary>
    public interface ISingleAssessmentReportCreator
    {
        /// <summary>
        ///     Creates a single assessment report for the given patient and wound on to the specified output stream.
        /// </summary>
        /// <param name="series">
        ///     Series contains the patient wound assessment details to display in the report.
        /// </param>
        /// <param name="assessmentTimeZone">
        ///     Assessment time zone.
        /// </param>
        /// <param name="settings">
        ///     Report framework settings.
        /// </param>
        /// <param name="output">
        ///     Stream to output generated report to.
        /// </param>
        /// <returns>Report date</returns>
        /// <exception cref="ArgumentNullException">
        ///     Argument <paramref name="series">series</paramref>, <paramref name="settings">settings</paramref>
        ///     or <paramref name="output">output</paramref> is null.
        /// </exception>
        /// <exception cref="ReportGenerationFailureException">
        ///     An error occurred generating the report.
        /// </exception>
        DateTime Create(Series series, DateTimeZone assessmentTimeZone, ReportSettings settings, Stream output);
    }
}
