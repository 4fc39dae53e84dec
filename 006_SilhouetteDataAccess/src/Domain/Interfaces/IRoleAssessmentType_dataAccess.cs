/*
 * Declares data access for rows linking roles to assessment types, which can be queried from
 * either side, each query with an includeDeleted flag.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IRoleAssessmentType_dataAccess : IDataAccessBase<RoleAssessmentType_rowdata>
    {
        List<RoleAssessmentType_rowdata> SelectAllForRole(Guid roleId, bool includeDeleted);

        List<RoleAssessmentType_rowdata> SelectAllForAssessmentType(Guid assessmentTypeId, bool includeDeleted);
    }
}
