using System;
using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
    /// <summary>
    /// Data Access Interface for the AccessGroup_unit table
    /// </summary>
    public interface IAccessGroupUnit_dataAccess : IDataAccessBase<AccessGroupUnit_rowdata>
    {
        /// <summary>
        /// Retrieves all <see cref="AccessGroupUnit_rowdata"/> for the specified access group
        /// </summary>
        /// <param name="accessGroupId">The <see cref="AccessGroup_rowdata"/> id</param>
        /// <returns>A list of all <see cref="AccessGroupUnit_rowdata"/> for the specified access group</returns>
        List<AccessGroupUnit_rowdata> SelectAllByAccessGroup(Guid accessGroupId);

        /// <summary>
        /// Retrieves all <see cref="AccessGroupUnit_rowdata"/> for the specified unit
        /// </summary>
        /// <param name="unitId">The <see cref="Unit_rowdata"/> id</param>
        /// <returns>A list of all <see cref="AccessGroupUnit_rowdata"/> for the specified unit</returns>
        List<AccessGroupUnit_rowdata> SelectByUnit(Guid unitId);
    }
}
