using System.Collections.Generic;
using Silhouette.DataAccess.Domain;

namespace Silhouette.Reports.ProgressNote
{
    /// <summary>
    /// Generates a progress note report from a revision, note types and assessments, returning a
    /// success flag.
    /// </summary>
    public interface IProgressNoteReportGenerator
    {
        bool Generate(
            ProgressNoteRevision progressNote,
            IReadOnlyList<AssessmentType> patientNoteTypes,
            IReadOnlyList<Series> assessments);
    }
}
