/*
 * Declares data access for progress note revision assessment type rows, adding to the base
 * operations a lookup of every such row tied to one revision.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IProgressNoteRevisionAssessmentType_dataAccess : IDataAccessBase<ProgressNoteRevisionAssessmentType_rowdata>
    {
        IList<ProgressNoteRevisionAssessmentType_rowdata> SelectByProgressNoteRevision(Guid progressNoteRevisionId);
    }
}
