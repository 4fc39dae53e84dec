/*
 * Declares data access for wound attribute user list rows, with read-only lookups by wound
 * attribute id and by assessment id.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IWoundAttributeUserList_dataAccess : IDataAccessBase<WoundAttributeUserList_rowdata>
    {
        IReadOnlyList<WoundAttributeUserList_rowdata> GetByWoundAttributeId(Guid woundAttributeId);

        IReadOnlyList<WoundAttributeUserList_rowdata> GetByAssessmentId(Guid assessmentId);
    }
}
