/*
 * Each lookup turns a domain object into its report form, using the assessment time zone where one
 * is taken.
 */
using System;
using Silhouette.DataAccess.Domain;
using Silhouette.Reports.SingleAssessment.Model;

namespace Silhouette.Reports.SingleAssessment
{
    /// <summary>
    ///     Abstraction of the data access logic so that unit tests can be used.
    /// </summary>
    public interface IReportNoteDataAccess
    {
        ReportNoteSet[] GetAssessmentNotes(Series series, NodaTime.DateTimeZone assessmentTimeZone);

        /// <summary>
        /// The filter is optional and defaults to null.
        /// </summary>
        ReportNoteSet[] GetPatientNotes(Patient patient, NodaTime.DateTimeZone assessmentTimeZone, Func<AssessmentTypeVersion, bool> filter = null);

        /// <summary>
        /// Wound notes are looked up by wound id but also take the series.
        /// </summary>
        ReportNoteSet[] GetWoundNotes(Guid woundId, Series series, NodaTime.DateTimeZone assessmentTimeZone);

        ReportOrder GetReportOrder(Order order, NodaTime.DateTimeZone assessmentTimeZone);

        ReportEncounter GetReportEncounter(Encounter encounter, NodaTime.DateTimeZone assessmentTimeZone);

        /// <summary>
        /// The signature is looked up by series id alone, with no time zone.
        /// </summary>
        AssessmentSignature GetAssessmentSignature(Guid seriesId);
    }
}
