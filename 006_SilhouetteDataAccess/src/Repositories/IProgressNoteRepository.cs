using System;
using System.Collections.Generic;

using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Repository contract for progress notes, which are read as numbered revisions.
    /// </summary>
    public interface IProgressNoteRepository
    {
        /// <summary>
        /// Returns progress note revision entries for the given patient
        /// </summary>
        IReadOnlyList<ProgressNoteRevision> GetByPatient(Guid patientId, ProgressNoteFilter filter);

        /// <summary>
        /// Returns progress note revision entries for the given progress note.
        /// Excludes deleted entries
        /// </summary>
        /// <param name="progressNoteId">the progress note to filter by</param>
        /// <param name="excludeLastest">exclude the latest revision of the specified progress note.</param> 
        IReadOnlyList<ProgressNoteRevision> GetByProgressNote(Guid progressNoteId, bool excludeLastest = false);

        /// <summary>
        /// Returns the specified revision for the specified progress note.
        /// </summary>
        ProgressNoteRevision Get(Guid progressNoteId, int revision);

        /// <summary>
        /// Returns a progress note. 
        /// </summary>
        ProgressNote GetProgressNote(Guid progressNoteId);

        /// <summary>
        /// Returns the latest revision for the given progress note.
        /// </summary>
        ProgressNoteRevision GetLatestByProgressNote(Guid progressNoteId);

        /// <summary>
        /// Get the specfied progress note revision.
        /// </summary>
        ProgressNoteRevision GetProgressNoteRevision(Guid progressNoteRevisionId);

        /// <summary>
        /// Gets the list of patient notes filled out in the given progress note revision.
        /// </summary>
        IReadOnlyList<Guid> GetPatientNotes(Guid progressNoteRevisionId);

        /// <summary>
        /// Gets the list of assessments filled out against the given progress note revision.
        /// </summary>
        IReadOnlyList<Guid> GetAssessments(Guid progressNoteRevisionId);

        /// <summary>
        /// Searches for not deleted latest progress note revision entries for a patient.
        /// </summary>
        PaginatedDataset<ProgressNoteSearchResultRow> SearchProgressNote(string searchText, int offset, int fetch, ProgressNoteSortExpression sortExpression, SilhouetteUserInfo user);
        
        /// <summary>
        /// Determines if there are any progress notes that exist for a patient of a unit
        /// </summary>
        bool ExistsInUnit(Guid unitId);
    }
}
