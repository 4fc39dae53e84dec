/*
 * Declares data access for progress note revision series rows, adding to the base operations a
 * lookup of the rows belonging to one revision.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IProgressNoteRevisionSeries_dataAccess : IDataAccessBase<ProgressNoteRevisionSeries_rowdata>
    {
        IList<ProgressNoteRevisionSeries_rowdata> SelectByProgressNoteRevision(Guid progressNoteRevisionId);
    }
}
