/*
 * Stores and reads staff roles: each role row holds a name, a description and one rights value per
 * area, and link rows tie it to assessment types, to the roles it may assign, to dashboards and to
 * staff users. Create, Update and Delete each run inside one read-committed DatabaseTransaction,
 * so the role row and its link rows are written together and Commit is the last write. Create and
 * Update first validate the name and description, then write the rights, then the links. After the
 * commit they reload the role through Get(Guid). Update syncs each set of links by set difference
 * against what is stored: it adds only missing links and deletes only unwanted ones.
 */
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Silhouette.DataAccess.Repositories
{
	public class RoleRepository : IRoleRepository
	{
		/// <summary>
		/// Passed to Save and Delete on the role and its link rows in Create, Delete and Update; it
		/// defaults to true.
		/// </summary>
		public bool LogChanges { get; set; } = true;

		/// <summary>
		/// Both limits are checked against the trimmed text, so outer spaces don't count: a
		/// 130-character name that trims to 128 passes.
		/// </summary>
		public const int NameMaximumLength = 128;
		public const int DescriptionMaximumLength = 128;

		/// <summary>
		/// Rows are taken in whatever order select() yields. For offset 20 and fetch 10, rows 21 to
		/// 30 come back, or fewer near the end.
		/// </summary>
		public List<Role> Get(int offset, int fetch)
		{
			List<Role> roles = Database.Instance.Role.select().Skip(offset).Take(fetch).Select(Role.Load).ToList();
			return roles;
		}

		public Role Get(Guid id)
		{
			// An empty Guid is rejected up front. An unknown non-empty id goes on to Role.Load,
			// and Delete and Update check that result for null.
			if(id == Guid.Empty)
			{
				throw new ArgumentException("id");
			}
			return Role.Load(id);
		}

		public Role Get(string name)
		{
			if(String.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentException("name");
			}
			// The name is trimmed before the lookup, the same trimming that Create and Update
			// apply when they store it.
			return Role.LoadByName(name.Trim());
		}

		public Role Create(string name, string description, ProductRights productRights, PatientRights patientRights, UserRights userRights, OrganizationRights organizationRights, UnitRights unitRights, WoundRights woundRights, AssessmentRights assessmentRights, OrderRights orderRights, ImagingRights imagingRights, List<Guid> assessmentTypeIds, IReadOnlyList<Guid> assignableRoleIds, IReadOnlyList<Guid> dashboardIds, UserType type)
		{
			ValidateName(name);
			ValidateDescription(description);
			using(DatabaseTransaction transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
			{
				Role role = Role.CreateNew();
				role.Row.name = name.Trim();
				// A null or empty description is stored as an empty string, not null.
				role.Row.description = !String.IsNullOrEmpty(description) ? description.Trim() : String.Empty;
				// patientRights is stored as an int and every other rights set as a short,
				// matching the row's column types.
				role.Row.patientRights = (int)patientRights;
				role.Row.productRights = (short)productRights;
				role.Row.userRights = (short)userRights;
				role.Row.organizationRights = (short)organizationRights;
				role.Row.unitRights = (short)unitRights;
				role.Row.woundRights = (short)woundRights;
				role.Row.assessmentRights = (short)assessmentRights;
				role.Row.orderRights = (short)orderRights;
				role.Row.imagingRights = (short)imagingRights;
				role.Row.type = (short)type;
				// The role row is saved before its link rows, which refer to role.Id.
				role.Save(LogChanges);

				if(assessmentTypeIds != null && assessmentTypeIds.Any())
				{
					// All assessment types are fetched once, so each requested id is checked in
					// memory. An unknown id throws before Commit, leaving the transaction
					// uncommitted.
					List<AssessmentType> assessmentTypes = (AssessmentType.SelectAll());

					// Add permissions for defined assessment types...
					foreach(Guid assessmentTypeId in assessmentTypeIds)
					{
						// ...but first check to make sure the Ids are known...
						if(assessmentTypes.All(assessmentType => assessmentType.Id != assessmentTypeId))
						{
							throw new InvalidOperationException($"Invalid assessment type Id detected {assessmentTypeId}");
						}

						RoleAssessmentType.CreateNew(role.Id, assessmentTypeId).Save(LogChanges);
					}
				}

				if (assignableRoleIds != null && assignableRoleIds.Any())
				{
					#region Role assignable roles

					foreach (Guid assignableRoleId in assignableRoleIds)
					{
						RoleAssignableRoles.CreateNew(role.Id, assignableRoleId).Save(LogChanges);
					}

					#endregion
				}

				if(dashboardIds != null && dashboardIds.Any())
				{
					foreach (var dashboardId in dashboardIds)
					{
						// Each dashboard is loaded by id. A null result throws before its link row
						// is written.
						var dashboard = Dashboard.Load(dashboardId);
						if (dashboard == null)
						{
							throw new InvalidOperationException(
								$"Invalid dashboard id detected {dashboardId}");
						}

						RoleDashboard.CreateNew(role.Id, dashboardId).Save(LogChanges);
					}
				}

				transaction.Commit();
				// The role is reloaded by id rather than returning the object built above.
				return Get(role.Id);
			}
		}

		/// <summary>
		/// Link rows that refer to the role are deleted before the role row: assessment-type links,
		/// dashboard links, external authentication provider mappings, and assignable-role links in
		/// both directions.
		/// </summary>
		public void Delete(Guid id)
		{
			if(id == Guid.Empty)
			{
				throw new ArgumentException("id");
			}
			// The existence check runs before the transaction opens, so an unknown id throws
			// without starting one.
			Role role = Get(id);
			if(role == null)
			{
				throw new InvalidOperationException($"Unable to delete Staff Group {id} because the Id is unknown.");
			}
			using(DatabaseTransaction transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
			{
				List<RoleAssessmentType> assessmentTypeMappings = RoleAssessmentType.SelectAllForRole(id);
				if(assessmentTypeMappings != null)
				{
					foreach(RoleAssessmentType assessmentTypeMapping in assessmentTypeMappings)
					{
						assessmentTypeMapping.Delete(false, LogChanges);
					}
				}

				var dashboardMappings = RoleDashboard.SelectAllForRole(id);
				foreach (var dashboardMapping in dashboardMappings)
				{
					dashboardMapping.Delete(false, LogChanges);
				}

				#region Role assignable roles

				var ExternalAuthenticationProviderRolesMapping =
					ExternalAuthenticationProviderRoleKey.GetByRole(role.Id);

				foreach (var externalAuthenticationProviderRoleMapping in ExternalAuthenticationProviderRolesMapping)
				{
					externalAuthenticationProviderRoleMapping.Delete(false, LogChanges);
				}

				var assignableRolesWhereThisIdIsTheRole = RoleAssignableRoles.GetByRole(id);

				foreach (var assignableRoleMapping in assignableRolesWhereThisIdIsTheRole)
				{
					assignableRoleMapping.Delete(false, LogChanges);
				}

				// Rows in which another role lists this one as assignable are removed too, or they
				// would still point at the deleted id.
				var assignableRolesWhereThisIsTheAssignableRole =
					RoleAssignableRoles.GetByAssignableRole(id);

				foreach (var assignableRoleMapping in assignableRolesWhereThisIsTheAssignableRole)
				{
					assignableRoleMapping.Delete(false, LogChanges);
				}

				#endregion

				// The role row goes last, once nothing links to it, and then the whole set is
				// committed.
				role.Delete(false, LogChanges);
				transaction.Commit();
			}
		}

		public Role Update(Guid id, string name, string description, ProductRights productRights, PatientRights patientRights, UserRights userRights, OrganizationRights organizationRights, UnitRights unitRights, WoundRights woundRights, AssessmentRights assessmentRights, OrderRights orderRights, ImagingRights imagingRights, List<Guid> assessmentTypeIds, IReadOnlyList<Guid> assignableRoleIds, IReadOnlyList<Guid> dashboardIds)
		{
			ValidateName(name);
			ValidateDescription(description);
			using(DatabaseTransaction transaction = new DatabaseTransaction(IsolationLevel.ReadCommitted))
			{
				Role role = Get(id);
				if(role == null)
				{
					throw new InvalidOperationException($"Unable to update Staff Group {id} because the Id is unknown.");
				}

				// The InternalSupportTools ProductRight needs to be managed on the server.  Since
				// this right doesn't appear in the Studio UI, I need to copy this bit over to the client's version
				// of the Role's ProductRights.
				bool sysAdminRightsCurrently = role.HasProductRights(ProductRights.InternalSupportTools);
				// This only adds the flag. If the stored role has InternalSupportTools, the flag
				// is ORed in whatever the caller sent. If not, any such bit in the incoming value
				// passes through unchanged.
				if(sysAdminRightsCurrently)
				{
					productRights |= ProductRights.InternalSupportTools;
				}

				role.Row.name = name.Trim();
				role.Row.description = !String.IsNullOrEmpty(description) ? description.Trim() : String.Empty;
				role.Row.patientRights = (int)patientRights;
				role.Row.productRights = (short)productRights;
				role.Row.userRights = (short)userRights;
				role.Row.organizationRights = (short)organizationRights;
				role.Row.unitRights = (short)unitRights;
				role.Row.woundRights = (short)woundRights;
				role.Row.assessmentRights = (short)assessmentRights;
				role.Row.orderRights = (short)orderRights;
				role.Row.imagingRights = (short)imagingRights;
				role.Save(LogChanges);

				// Assessment type mappings...
				DetermineAssessmentTypeChangesToRole(role, assessmentTypeIds, out List<RoleAssessmentType> roleAssessmentTypeMappingsToAdd, out List<RoleAssessmentType> roleAssessmentTypeMappingsToRemove);
				// New mapping rows are saved and stale ones deleted using the lists worked out
				// above; nothing before this point has touched the mappings.
				foreach(RoleAssessmentType roleAssessmentTypeMapping in roleAssessmentTypeMappingsToAdd)
				{
					roleAssessmentTypeMapping.Save(LogChanges);
				}
				foreach(RoleAssessmentType roleAssessmentTypeMapping in roleAssessmentTypeMappingsToRemove)
				{
					roleAssessmentTypeMapping.Delete(false, LogChanges);
				}

				// A null list means the role should keep none of these links, so every existing
				// one is deleted.
				UpdateAssignableRolesForRole(role.Id, assignableRoleIds ?? Array.Empty<Guid>());

				UpdateRoleDashboardForRole(role.Id, dashboardIds ?? Array.Empty<Guid>());

				transaction.Commit();
				return Get(role.Id);
			}
		}

		/// <summary>
		/// Syncs by set difference. With stored dashboards {A, B} and wanted {B, C}, a link to C is
		/// added, the A link row is deleted and B is left alone. Except also drops duplicates, so
		/// an id wanted twice is added once.
		/// </summary>
		private void UpdateRoleDashboardForRole(Guid roleId, IReadOnlyList<Guid> wantedDashboardIds)
		{
			var existingDashboards = GetRoleDashboards(roleId);
			var existingDashboardIds = existingDashboards.Select(r => r.DashboardFk).ToArray();

			var toAdd = wantedDashboardIds.Except(existingDashboardIds);
			var toRemove = existingDashboardIds.Except(wantedDashboardIds);

			foreach (var add in toAdd)
			{
				RoleDashboard.CreateNew(roleId, add).Save(true);
			}

			foreach (var roleDashboardToRemove in toRemove)
			{
				// Each id here came from existingDashboards, so First always finds a row.
				var rdRow = existingDashboards.First(r => r.DashboardFk == roleDashboardToRemove);

				rdRow.Delete(false);
			}
		}

		/// <summary>
		/// Same sync as the dashboard helper, applied to the roles this role may assign. New rows
		/// are saved with the false flag.
		/// </summary>
		private void UpdateAssignableRolesForRole(Guid roleId, IReadOnlyList<Guid> wantedRoleIds)
		{
			var existingAssignableRoles = GetRoleAssignableRoles(roleId);
			var existingAssignableRoleIds = existingAssignableRoles.Select(r => r.AssignedRoleId).ToArray();

			var toAdd = wantedRoleIds.Except(existingAssignableRoleIds);
			var toRemove = existingAssignableRoleIds.Except(wantedRoleIds);

			foreach (var roleIdToAdd in toAdd)
			{
				RoleAssignableRoles.CreateNew(roleId, roleIdToAdd).Save(false);
			}

			foreach (var roleToRemove in toRemove)
			{
				var roleAssignableRole = existingAssignableRoles.First(r => r.AssignedRoleId == roleToRemove);

				roleAssignableRole.Delete(false);
			}
		}

		/// <summary>
		/// Mappings follow their assessment types' orderIndex. A mapping whose type isn't in
		/// SelectAll() gets an IndexOf of -1 and sorts first.
		/// </summary>
		public List<RoleAssessmentType> GetRoleAssessmentTypes(Guid roleId)
		{
			// First order assessment types, so that we then order the role mappings by the order index based on the
			// ordered assessment type Ids...
			List<Guid> assessmentTypeIds = (AssessmentType.SelectAll()).OrderBy(at => at.Row.orderIndex).Select(at => at.Id).ToList();

			List<RoleAssessmentType> roleAssessmentTypes = RoleAssessmentType.SelectAllForRole(roleId).OrderBy(roleAssessmentType => assessmentTypeIds.IndexOf(roleAssessmentType.Row.assessmentTypeFk)).ToList();
			return roleAssessmentTypes;
		}

		public IReadOnlyList<RoleDashboard> GetRoleDashboards(Guid roleId)
		{
			// Sorted by the dashboard foreign-key Guid, which gives the same order on every call.
			var roleDashboards = RoleDashboard.SelectAllForRole(roleId)
				.OrderBy(roleDashboard => roleDashboard.Row.dashboardFk).ToList();
			return roleDashboards;
		}

		public IList<RoleAssessmentType> GetRoleAssessmentTypesByAssessmentType(Guid assessmentTypeId) => RoleAssessmentType.SelectAllForAssessmentType(assessmentTypeId);

		/// <summary>
		/// Only works out the changes; Update does the writes. The add list holds new, unsaved
		/// mapping rows, and the remove list holds stored rows that no requested id claimed.
		/// </summary>
		private void DetermineAssessmentTypeChangesToRole(Role role, List<Guid> assessmentTypeIds, out List<RoleAssessmentType> roleAssessmentTypeMappingsToAdd, out List<RoleAssessmentType> roleAssessmentTypeMappingsToRemove)
		{
			List<AssessmentType> assessmentTypes = AssessmentType.SelectAll(false);

			roleAssessmentTypeMappingsToAdd = new List<RoleAssessmentType>();

			// Handle original list of mappings as a single bucket, removing items as we see them so that what's left
			// are all mappings that we'll need to delete...
			roleAssessmentTypeMappingsToRemove = RoleAssessmentType.SelectAllForRole(role.Id);
			// With a null list, every stored mapping stays in the remove list, so all of the
			// role's assessment-type links are deleted.
			if(assessmentTypeIds != null)
			{
				foreach(Guid assessmentTypeId in assessmentTypeIds)
				{
					// ...but first check to make sure the Ids are known...
					if(assessmentTypes.All(assessmentType => assessmentType.Id != assessmentTypeId))
					{
						// ...because a deleted assessment type will not appear in the "all" list - in which case, we need
						// to check separately.
						AssessmentType deletedAssessmentType = AssessmentType.Load(assessmentTypeId, true);
						// An id missing from the current list is accepted only if it loads as a
						// deleted type. Such an id is neither added nor taken out of the remove
						// list, so an existing link to a deleted type is dropped.
						if (deletedAssessmentType == null || !deletedAssessmentType.Row.isDeleted)
						{
							throw new InvalidOperationException($"Invalid assessment type Id detected {assessmentTypeId}");
						}
					}
					else
					{
						// A mapping was either an existing one or is a new one - remove if it's an existing mapping.
						RoleAssessmentType roleAssessmentType = roleAssessmentTypeMappingsToRemove.SingleOrDefault(roleAssessmentType => roleAssessmentType.Row.assessmentTypeFk == assessmentTypeId);
						// Two or more stored mappings for the same type make SingleOrDefault above
						// throw.
						if(roleAssessmentType != null)
						{
							roleAssessmentTypeMappingsToRemove.Remove(roleAssessmentType);
						}
						else
						{
							roleAssessmentType = RoleAssessmentType.CreateNew(role.Id, assessmentTypeId);
							roleAssessmentTypeMappingsToAdd.Add(roleAssessmentType);
						}
					}
				}
			}
		}

		private static void ValidateDescription(string description)
		{
			// Null and empty pass, and so does whitespace-only text, which trims to length zero.
			if(!String.IsNullOrEmpty(description) && description.Trim().Length > DescriptionMaximumLength)
			{
				throw new ArgumentException("The description is too long.", "description");
			}
		}

		private static void ValidateName(string name)
		{
			// A whitespace-only name is reported as ArgumentNullException even though it isn't
			// null.
			if(String.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentNullException("name", "A name is required.");
			}
			if(name.Trim().Length > NameMaximumLength)
			{
				throw new ArgumentException("The name is too long.", "name");
			}
		}

		/// <summary>
		/// Saved at once, outside any transaction, with logging on whatever LogChanges is set to.
		/// </summary>
		public StaffUserRole AddStaffUserToRole(Guid roleId, Guid staffUserId)
		{
			StaffUserRole staffUserRole = StaffUserRole.CreateNew(staffUserId, roleId);
			staffUserRole.Save(true);
			return staffUserRole;
		}

		public void RemoveUserFromRole(Guid roleId, Guid staffUserId)
		{
			StaffUserRole staffUserRole = StaffUserRole.SelectByRoleAndStaffUser(roleId, staffUserId);
			// When no link exists for this pair, nothing happens and no error is raised.
			staffUserRole?.Delete(false);
		}

		public IList<Role> GetByUser(Guid userId) => Role.SelectByUser(userId);

		public IReadOnlyList<RoleAssignableRoles> GetRoleAssignableRoles(Guid roleId) => RoleAssignableRoles.GetByRole(roleId);

		public IReadOnlyList<Role> GetAssignableClinicalRolesByUser(Guid staffUserId) => Role.GetAssignableClinicalRoles(staffUserId);

		public IReadOnlyList<Role> GetHomeUserRoles() => Role.GetHomeUserRoles();
	}
}
