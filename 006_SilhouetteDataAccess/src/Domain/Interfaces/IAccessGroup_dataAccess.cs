using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Data Access Interface for the access_group table
    /// </summary>
    public interface IAccessGroup_dataAccess : IDataAccessBase<AccessGroup_rowdata>
    {
        /// <summary>
        /// Retrieves the <see cref="AccessGroup_rowdata"/> with the specified name
        /// </summary>
        /// <param name="name">The access group name</param>
        /// <returns>An <see cref="AccessGroup_rowdata"/> with the specified name or null if not found</returns>
        AccessGroup_rowdata SelectByName(string name);

        /// <summary>
        /// Retrieves all <see cref="AccessGroup_rowdata"/> associated with the specified staff user
        /// </summary>
        /// <param name="staffUserId">The <see cref="StaffUser_rowdata"/> id</param>
        /// <returns>The list of <see cref="AccessGroup_rowdata"/>s</returns>
        IReadOnlyList<AccessGroup_rowdata> SelectByUser(Guid staffUserId);
    }
}
