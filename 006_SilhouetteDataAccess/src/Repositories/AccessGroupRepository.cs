using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Repositories
{
    public interface IAccessGroupRepository
    {
        /// <summary>
        /// Set this flag to <c>true</c> if you want to enable audit logging for this transaction; otherwise
        /// set it <c>false</c>.
        /// </summary>
        bool LogChanges { get; set; }

        /// <summary>
        /// Retrieves all the access groups.
        /// </summary>
        /// <returns>A <see cref="List{T}"/> of <see cref="AccessGroup"/> instances.</returns>
        List<AccessGroup> Get();

        /// <summary>
        /// Retrieves an access group by its Id.
        /// </summary>
        /// <param name="id">The <see cref="Guid"/> access group identifier.</param>
        /// <returns>An <see cref="AccessGroup"/> instance.</returns>
        AccessGroup Get(Guid id);

        /// <summary>
        /// Creates a new access group.
        /// </summary>
        /// <param name="name">The name of the <see cref="AccessGroup"/>.</param>
        /// <param name="description">The description of the <see cref="AccessGroup"/>.</param>
        /// <param name="canAccessAllUnits">Indicates whether this <see cref="AccessGroup"/> members can access all treatment units.</param>
        /// <param name="unitIds">The collection of <see cref="Guid"/> unit identifiers the group can clinically access.</param>
        /// <returns>An <see cref="AccessGroup"/> instance.</returns>
        AccessGroup Create(string name, string description, bool canAccessAllUnits, IEnumerable<Guid> unitIds);

        /// <summary>
        /// Updates an existing access group.
        /// </summary>
        /// <param name="id">The <see cref="Guid"/> access group identifier.</param>
        /// <param name="name">The name of the <see cref="AccessGroup"/>.</param>
        /// <param name="description">The description of the <see cref="AccessGroup"/>.</param>
        /// <param name="canAccessAllUnits">Indicates whether this <see cref="AccessGroup"/> members can access all treatment units.</param>
        /// <param name="unitIds">The <see cref="List{Guid}"/> of unit identifiers the provider can clinically access.</param>
        /// <returns>An <see cref="AccessGroup"/> instance.</returns>
        AccessGroup Update(Guid id, string name, string description, bool canAccessAllUnits, IEnumerable<Guid> unitIds);

        /// <summary>
        /// Deletes an access group.
        /// </summary>
        /// <param name="id">The <see cref="Guid"/> access group identifier.</param>
        void Delete(Guid id);

        /// <summary>
        /// Gets the list of <see cref="AccessGroup"/> instances the staff user is assigned to.
        /// </summary>
        /// <param name="staffUserId">The staff user identifier.</param>
        /// <returns>The <see cref="IReadOnlyList{AccessGroup}"/> of access groups for this staff user.</returns>
        IReadOnlyList<AccessGroup> GetByUser(Guid staffUserId);

        /// <summary>
        /// Assigns the user to an access group.
        /// </summary>
        /// <param name="accessGroupId">The access group identifier.</param>
        /// <param name="staffUserId">The staff user identifier.</param>
        void AddUserToAccessGroup(Guid accessGroupId, Guid staffUserId);

        /// <summary>
        /// Removes the user from an access group.
        /// </summary>
        /// <param name="accessGroupId">The access group identifier.</param>
        /// <param name="staffUserId">The staff user identifier.</param>
        void RemoveUserFromAccessGroup(Guid accessGroupId, Guid staffUserId);

        /// <summary>
        /// Retrieves a mapping of access group Id keys to the number of units assigned.
        /// </summary>
        /// <returns>An <see cref="ILookup{Guid,Int32}"/> instance.</returns>
        ILookup<Guid, Int32> GetAccessGroupsUnitCount();

        /// <summary>
        /// Gets an access group by name
        /// </summary>
        /// <param name="name">The name of the access group.</param>
        /// <returns>A <see cref="AccessGroup"/> instance.</returns>
        AccessGroup GetByName(string name);
    }

    /// <summary>
    /// Data access for access groups, their unit links and their staff user links. Multi-step
    /// writes run inside one DatabaseTransaction so a failure part way leaves no partial group or
    /// unit links behind.
    /// </summary>
    public class AccessGroupRepository : IAccessGroupRepository
    {
        /// <summary>
        /// Defaults to true, so every save and delete below that passes this flag writes an audit
        /// entry unless a caller turns it off first.
        /// </summary>
        public bool LogChanges { get; set; } = true;

        public List<AccessGroup> Get()
        {
            return AccessGroup.Select().Select(AccessGroup.Load).ToList();
        }

        public AccessGroup Get(Guid id)
        {
            if (id == Guid.Empty)
            {
                throw new ArgumentException("id");
            }

            return AccessGroup.Load(id);
        }

        /// <summary>
        /// Throws NullReferenceException when name is null, because Trim is called on it without a
        /// check. A null description is stored as an empty string.
        /// </summary>
        public AccessGroup Create(string name, string description, bool canAccessAllUnits, IEnumerable<Guid> unitIds)
        {
            using (DatabaseTransaction transaction = new DatabaseTransaction())
            {
                AccessGroup group = AccessGroup.CreateNew(
                        name.Trim(),
                        description?.Trim() ?? string.Empty,
                        canAccessAllUnits);

                // The group must be saved before its unit links, because each link is created from
                // group.Id.
                group.Save(LogChanges);

                // A group that can access all units gets no unit links, even when unitIds is not
                // empty. A null unitIds is accepted here, but Update rejects it.
                if (unitIds != null && !canAccessAllUnits)
                {
                    // Empty Guids are skipped. Duplicates are not removed, so passing the same
                    // unit twice creates two links.
                    foreach (Guid unitId in unitIds.Where(id => id != Guid.Empty))
                    {
                        AccessGroupUnit unit = AccessGroupUnit.CreateNew(group.Id, unitId);
                        unit.Save(LogChanges);
                    }
                }

                // Nothing is written unless this commit is reached. Returning early or throwing
                // inside the using block leaves every save above uncommitted.
                transaction.Commit();

                return group;
            }
        }

        /// <summary>
        /// Replaces the group's unit links with exactly the set in unitIds. Units not listed are
        /// deleted and new ones are inserted. Unlike Create, empty Guids are not filtered out.
        /// </summary>
        public AccessGroup Update(Guid id, string name, string description, bool canAccessAllUnits, IEnumerable<Guid> unitIds)
        {
            if (unitIds == null)
            {
                throw new ArgumentNullException(nameof(unitIds));
            }

            // When the group can access all units, the wanted set is treated as empty, so every
            // existing unit link is deleted by the diff below.
            unitIds = (canAccessAllUnits)
                    ? Array.Empty<Guid>()
                    : unitIds;

            using (DatabaseTransaction transaction = new DatabaseTransaction())
            {
                // Get throws ArgumentException for Guid.Empty, so an empty id never reaches the
                // null check.
                AccessGroup group = Get(id);

                if (group == null)
                {
                    throw new InvalidOperationException(
                            $"Unable to update Staff Clinical Access {id} because the Id is unknown.");
                }

                group.Row.name = name.Trim();
                group.Row.description = description?.Trim() ?? string.Empty;
                group.Row.canAccessAllUnits = canAccessAllUnits;
                // The group row is saved before the unit diff runs. Both are committed together or
                // not at all.
                group.Save(LogChanges);

                (List<AccessGroupUnit> insertsNeeded, List<AccessGroupUnit> deletesNeeded) changes =
                        DetermineUnitChangesToAccessGroup(group, unitIds);

                // Inserts run before deletes. The two lists never share a unit id, so this order
                // does not change the end state.
                foreach (AccessGroupUnit insert in changes.insertsNeeded)
                {
                    insert.Save(LogChanges);
                }

                foreach (AccessGroupUnit delete in changes.deletesNeeded)
                {
                    delete.Delete(hardDelete: false, LogChanges);
                }

                transaction.Commit();

                return group;
            }
        }

        /// <summary>
        /// Removes the group's unit links and external provider keys before the group row itself,
        /// all in one transaction. Staff user membership links are not touched here.
        /// </summary>
        public void Delete(Guid id)
        {
            if (id == Guid.Empty)
            {
                throw new ArgumentException("id");
            }

            // The lookup runs before the transaction starts, so an unknown id throws without
            // opening one.
            AccessGroup group = Get(id);

            if (group is null)
            {
                throw new InvalidOperationException(
                        $"Unable to delete Staff Clinical Access {id} because the Id is unknown.");
            }

            using (DatabaseTransaction transaction = new DatabaseTransaction())
            {
                List<AccessGroupUnit> association = group.GetAccessGroupUnits();

                foreach (AccessGroupUnit unit in association)
                {
                    unit.Delete(hardDelete: false, LogChanges);
                }

                IReadOnlyList<ExternalAuthenticationProviderAccessGroupKey> externalAccessGroupKeys = ExternalAuthenticationProviderAccessGroupKey.GetByAccessGroup(group.Id);

                foreach (ExternalAuthenticationProviderAccessGroupKey accessGroupKey in externalAccessGroupKeys)
                {
                    accessGroupKey.Delete(hardDelete: false, LogChanges);
                }

                // The group is deleted last, after every row that refers to it has been removed.
                group.Delete(hardDelete: false, LogChanges);

                transaction.Commit();
            }
        }

        public IReadOnlyList<AccessGroup> GetByUser(Guid staffUserId)
        {
            return AccessGroup.SelectByUser(staffUserId);
        }

        public void AddUserToAccessGroup(Guid accessGroupId, Guid staffUserId)
        {
            var link = StaffUserAccessGroup.CreateNew(staffUserId, accessGroupId);
            // Always audited, whatever LogChanges is set to, and no check is made for an existing
            // link between this user and group.
            link.Save(true);
        }

        public void RemoveUserFromAccessGroup(Guid accessGroupId, Guid staffUserId)
        {
            StaffUserAccessGroup link = StaffUserAccessGroup.SelectByAccessGroupAndUser(accessGroupId, staffUserId);
            // Does nothing when the user is not in the group.
            link?.Delete(false);
        }

        /// <summary>
        /// Compares wanted unit ids with the current links. For example, with current {A,B} and
        /// wanted {B,C}, the result is insert C and delete A. Matched links are removed from the
        /// working list, so whatever is left over becomes the delete list.
        /// </summary>
        private (List<AccessGroupUnit> insertsNeeded, List<AccessGroupUnit> deletesNeeded) DetermineUnitChangesToAccessGroup(AccessGroup accessGroup, IEnumerable<Guid> unitIds)
        {
            List<AccessGroupUnit> insertsNeeded = new List<AccessGroupUnit>();
            List<AccessGroupUnit> existingUnits = accessGroup.GetAccessGroupUnits() ?? new List<AccessGroupUnit>();

            foreach (Guid unitId in unitIds)
            {
                // SingleOrDefault throws if two current links share a unit id. A wanted id that
                // appears twice is inserted twice, because its first occurrence does not change
                // existingUnits when it is new.
                AccessGroupUnit unit = existingUnits.SingleOrDefault(unit => unit.Row.unitFk == unitId);

                if (unit != null)
                {
                    existingUnits.Remove(unit);
                }
                else
                {
                    unit = AccessGroupUnit.CreateNew(accessGroup.Id, unitId);
                    insertsNeeded.Add(unit);
                }
            }

            return (insertsNeeded, deletesNeeded: existingUnits);
        }

        /// <summary>
        /// Counts distinct, non-deleted units per group, ignoring links to deleted units. Groups
        /// with no live units get no key, and looking one up yields an empty sequence, not a zero.
        /// </summary>
        public ILookup<Guid, int> GetAccessGroupsUnitCount()
        {
            const string query = @"select agu.accessGroupFk as accessGroupId, count(distinct agu.unitFk) as unitCount
                 from
                 [dbo].[AccessGroupUnit] agu inner join [dbo].[Unit] u on agu.unitFk = u.id
                 where agu.isDeleted = 0 and u.isDeleted = 0 group by agu.accessGroupFk";

            using ConnectionWrapper connectionWrapper = Database.Instance.GetConnection();

            return connectionWrapper.Connection
                                    .Query<AccessGroupUnitCount>(
                                            query,
                                            transaction: connectionWrapper.Transaction)
                                    .ToLookup(row => row.AccessGroupId, row => row.UnitCount);
        }

        public AccessGroup GetByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name");
            }

            return AccessGroup.LoadByName(name.Trim());
        }

        /// <summary>
        /// Dapper maps the SQL column aliases accessGroupId and unitCount onto these properties by
        /// name, ignoring case.
        /// </summary>
        private class AccessGroupUnitCount
        {
            public Guid AccessGroupId { get; set; }
            public int UnitCount { get; set; }
        }
    }
}
