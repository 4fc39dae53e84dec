/*
 * Declares data access for rows linking staff users to access groups, with lookups by user, by
 * group and by group-and-user pair.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    // StaffUserAccessGroup data access interface
    public interface IStaffUserAccessGroup_dataAccess : IDataAccessBase<StaffUserAccessGroup_rowdata>
    {
        IList<StaffUserAccessGroup_rowdata> SelectByUserId(Guid userId);

        int CountByAccessGroup(Guid accessGroupId);

        StaffUserAccessGroup_rowdata SelectByAccessGroupAndUser(Guid accessGroupId, Guid staffUserId);

        /// <summary>
        /// Takes two user ids together and returns a read-only list of Guids derived from both
        /// users rather than from one.
        /// </summary>
        IReadOnlyList<Guid> GetAccessGroupIntersection(Guid user1Id, Guid user2Id);
    }
}
