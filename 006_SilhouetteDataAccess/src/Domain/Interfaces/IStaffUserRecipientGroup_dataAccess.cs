/*
 * Declares data access for rows linking staff users to recipient groups, with row lookups and
 * counts from either side.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    public interface IStaffUserRecipientGroup_dataAccess : IDataAccessBase<StaffUserRecipientGroup_rowdata>
    {
        /// <summary>
        /// Offset and fetch are nullable, so paging is optional for this lookup.
        /// </summary>
        IList<StaffUserRecipientGroup_rowdata> SelectByRecipientGroupId(Guid recipientGroupId, Int32? offset, Int32? fetch, bool includeDeleted);

        IList<StaffUserRecipientGroup_rowdata> SelectByStaffUserId(Guid staffUserId, bool includeDeleted);

        Int32 CountStaffUsersInGroup(Guid recipientGroupId);

        Int32 CountRecipientGroupsByStaffUser(Guid staffUserId, bool includeDeleted);
    }
}
