/*
 * Turns domain data into a ReportModel, with one overload for a single wound assessment and one
 * for a progress note.
 */
using Silhouette.DataAccess.Domain;
using Silhouette.Reports.SingleAssessment.Model;

namespace Silhouette.Reports.SingleAssessment
{
    public interface IModelGenerator
    {
        /// <summary>
        /// Single-assessment overload: combines a wound's series with its order, encounter,
        /// signature and three note sets, plus the report time zone.
        /// </summary>
        ReportModel CreateReportModel(
            Patient patient,
            Wound wound,
            Series series,
            ReportOrder reportOrder,
            ReportEncounter reportEncounter,
            ReportNoteSet[] patientNotes,
            ReportNoteSet[] assessmentNotes,
            ReportNoteSet[] woundNotes,
            NodaTime.DateTimeZone reportTimeZone,
            AssessmentSignature assessmentSignature,
            ReportSettings reportSettings);

        /// <summary>
        /// Progress-note overload: takes the note revision, its assessments and a unit instead of a
        /// wound and series.
        /// </summary>
        ReportModel CreateReportModel(
            Patient patient,
            ReportNoteSet[] patientNotes,
            ReportSettings reportSettings,
            NodaTime.DateTimeZone reportTimeZone,
            ProgressNoteRevision progressNote,
            System.Collections.Generic.IReadOnlyList<Series> assessments,
            Unit unit);
    }
}
