/*
 * Read-only access to progress notes and their revisions. Each method forwards to a static loader
 * on ProgressNoteRevision, ProgressNote or a revision link type, or to Database.Instance, and
 * returns the result without reshaping it, apart from id projections and picking the latest
 * revision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Repositories
{
    public sealed class ProgressNoteRepository : IProgressNoteRepository
    {
        public IReadOnlyList<ProgressNoteRevision> GetByPatient(Guid patientId, ProgressNoteFilter filter)
        {
            return ProgressNoteRevision.SelectByPatient(patientId, filter);
        }

        public IReadOnlyList<ProgressNoteRevision> GetByProgressNote(Guid progressNoteId, bool excludeCurrent = false)
        {
            return ProgressNoteRevision.SelectByProgressNote(progressNoteId, excludeCurrent);
        }

        public ProgressNoteRevision Get(Guid progressNoteId, int revision)
        {
            return ProgressNoteRevision.Select(progressNoteId, revision);
        }

        /// <summary>
        /// Loads every revision, including the current one, and picks the highest Revision number.
        /// Returns null when the note has no revisions.
        /// </summary>
        public ProgressNoteRevision GetLatestByProgressNote(Guid progressNoteId)
        {
            return ProgressNoteRevision.SelectByProgressNote(progressNoteId)
                .OrderByDescending(pnr => pnr.Revision).FirstOrDefault();
        }

        /// <summary>
        /// Returns the assessmentTypeFk of each type row linked to the revision.
        /// </summary>
        public IReadOnlyList<Guid> GetPatientNotes(Guid progressNoteRevisionId)
        {
            var noteTypes = ProgressNoteRevisionAssessmentType.SelectByProgressNoteRevision(progressNoteRevisionId);
            return noteTypes.Select(p => p.assessmentTypeFk).ToList();
        }

        /// <summary>
        /// Returns the seriesFk of each series row linked to the revision.
        /// </summary>
        public IReadOnlyList<Guid> GetAssessments(Guid progressNoteRevisionId)
        {
            var series = ProgressNoteRevisionSeries.SelectByProgressNoteRevision(progressNoteRevisionId);
            return series.Select(p => p.seriesFk).ToList();
        }

        public ProgressNote GetProgressNote(Guid progressNoteId)
        {
            return ProgressNote.Load(progressNoteId);
        }

        /// <summary>
        /// offset, fetch and the sort are passed through unchanged, together with the user.
        /// </summary>
        public PaginatedDataset<ProgressNoteSearchResultRow> SearchProgressNote(string searchText, int offset, int fetch, ProgressNoteSortExpression sortExpression, SilhouetteUserInfo user)
        {
            return ProgressNoteRevision.Search(searchText, offset, fetch, sortExpression, user);
        }

        public ProgressNoteRevision GetProgressNoteRevision(Guid progressNoteRevisionId)
        {
            return ProgressNoteRevision.Load(progressNoteRevisionId);
        }

        public bool ExistsInUnit(Guid unitId)
        {
            return Database.Instance.ProgressNote.ExistsInUnit(unitId);
        }
    }
}
