/*
 * Builds a progress note cover page from a note revision, note types, assessments and settings,
 * writing to a stream.
 */
using System.Collections.Generic;
using System.IO;
using Silhouette.DataAccess.Domain;
using Silhouette.Reports.SingleAssessment;

namespace Silhouette.Reports.ProgressNote
{
    public interface ICoverPageCreator
    {
        ProgressNoteCoverPage.CoverPageResult Create(
            ProgressNoteRevision progressNote,
            IReadOnlyList<AssessmentType> patientNoteTypes,
            IReadOnlyList<Series> assessments,
            ReportSettings settings,
            Stream output);
    }
}
