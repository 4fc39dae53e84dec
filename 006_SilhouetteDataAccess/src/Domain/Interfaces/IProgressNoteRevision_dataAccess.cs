/*
 * Declares data access for progress note revisions, which can be listed per patient through a
 * filter, listed per note, fetched singly, or searched page by page.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IProgressNoteRevision_dataAccess : IDataAccessBase<ProgressNoteRevision_rowdata>
    {
        List<ProgressNoteRevision_rowdata> SelectByPatient(Guid patientId, ProgressNoteFilter filter);
        
        List<ProgressNoteRevision_rowdata> SelectByProgressNote(Guid progressNoteId, bool excludeCurrent = false);

        /// <summary>
        /// One revision is addressed by the pair of note id and revision number, not by a single
        /// id.
        /// </summary>
        ProgressNoteRevision_rowdata Select(Guid progressNoteId, Int32 revision);

        /// <summary>
        /// Returns only the window chosen by offset and fetch, wrapped in a PaginatedDataset, and
        /// takes the user as an input to the search.
        /// </summary>
        PaginatedDataset<ProgressNoteSearchResultRow> Search(
            String searchText, Int32 offset, Int32 fetch, ProgressNoteSortExpression sortExpression, SilhouetteUserInfo user);
    }
}
