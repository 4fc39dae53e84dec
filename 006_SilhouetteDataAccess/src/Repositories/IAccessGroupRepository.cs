/*
 * Manages access groups: list, find by id or name, create and update with unit ids or an all-units
 * flag, delete, user membership edits and per-group unit counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    public interface IAccessGroupRepository
    {
        List<AccessGroup> Get();

        AccessGroup Get(Guid id);

        AccessGroup GetByName(string name);

        AccessGroup Create(string name, string description, bool canAccessAllUnits, IEnumerable<Guid> unitIds);

        AccessGroup Update(Guid id, string name, string description, bool canAccessAllUnits, IEnumerable<Guid> unitIds);

        void Delete(Guid id);

        IReadOnlyList<AccessGroup> GetByUser(Guid staffUserId);

        void AddUserToAccessGroup(Guid accessGroupId, Guid staffUserId);

        void RemoveUserFromAccessGroup(Guid accessGroupId, Guid staffUserId);

        /// <summary>
        /// An ILookup keyed by group Guid whose elements are ints, so one key can hold several
        /// counts.
        /// </summary>
        ILookup<Guid, int> GetAccessGroupsUnitCount();
    }
}
