using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// Links a role to another role it may assign. It tracks a snapshot and audit trail the same
	/// way as the assessment-type link.
	/// </summary>
	public class RoleAssignableRoles: Silhouette.DataAccess.Framework.IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		public static RoleAssignableRoles CreateNew(Guid roleId, Guid assignedRoleId)
		{
			var rowData = new RoleAssignableRoles_rowdata();
			rowData.roleFk = roleId;
			rowData.assignableRoleFk = assignedRoleId;
			
			// IsNew is set before Row here, so the Row setter runs while IsNew is already true
			// and stores no snapshot. The first save then audits every field as new, and IsDirty
			// is true because IsNew is set.
			return new RoleAssignableRoles
			{
				IsNew = true,
				Row = rowData
			};
		}
		
		#region Public Api

		/// <summary>
		/// Results come back as read-only arrays, and every element starts clean with its own
		/// snapshot.
		/// </summary>
		public static IReadOnlyList<RoleAssignableRoles> GetByRole(Guid roleId)
		{
			return Database.Instance.RoleAssignableRoles.GetByRole(roleId).Select(Load).ToArray();
		}

		public static IReadOnlyList<RoleAssignableRoles> GetByAssignableRole(Guid assignableRoleId)
		{
			return Database.Instance.RoleAssignableRoles.GetByAssignableRole(assignableRoleId).Select(Load).ToArray();
		}

		public Guid RoleId
		{
			get => Row.roleFk;
			// The setters write straight into the row, so IsDirty and the audit diff pick up the
			// change with no extra tracking.
			set => Row.roleFk = value;
		}

		public Guid AssignedRoleId
		{
			get => Row.assignableRoleFk;
			set => Row.assignableRoleFk = value;
		}
		
		public static IReadOnlyList<RoleAssignableRoles> GetByStaffUser(Guid staffUserId)
		{
			return Database.Instance.RoleAssignableRoles.GetByStaffUser(staffUserId).Select(Load).ToArray();
		}

		#endregion

		public Guid Id { get { return Row.id; } }
		#region IDomainObject members

		public LoggingType LoggingType
		{
			get { return LoggingType.RoleAssignableRoles; }
		}

		private RoleAssignableRoles_rowdata row;
		public RoleAssignableRoles_rowdata Row
		{
			get { return row; }
			internal set
			{
				row = value;
				// Reordering IsNew and Row in an object initializer changes whether a snapshot
				// exists, and therefore how the first save is audited.
				if (value != null && !IsNew)
				{
					originalRow = value.Clone(false);
				}
				else
				{
					originalRow = null;
				}
			}
		}

		RoleAssignableRoles_rowdata originalRow;

		/// <summary>
		/// The version of this validation reflecting the last time the object was changed and saved.
		/// </summary>
		public long Version
		{
			// This throws if row is null. The value changes only when the stored change date
			// changes.
			get { return row.serverChangeDate.ToUnixTimeTicks(); }
		}

		public bool IsNew { get; protected set; }

		public bool IsDirty
		{
			get
			{
				// return true if IsNew is true or if the row data has changed
				return IsNew || !row.Equals(originalRow);
			}
		}

		public static bool IsUndefinedId(System.Guid id)
		{
			return id.Equals(Guid.Empty);
		}
		#endregion

		#region Factory methods
		public static RoleAssignableRoles Load(System.Guid id)
		{
			// Returns null when the id is not found.
			return Load(Database.Instance.RoleAssignableRoles.select(id));
		}

		public static RoleAssignableRoles Load(RoleAssignableRoles_rowdata row)
		{
			if (row == null)
			{
				return null;
			}
			return new RoleAssignableRoles { Row = row };
		}
		#endregion

		#region Save methods
		/// <summary>
		/// Persist the Domain object to the database using an INSERT if the object IsNew==true or an UPDATE if the object was loaded from the database.
		/// </summary>
		/// <param name="logChanges">When false changes are not written to the audit log.</param>
		public void Save(bool logChanges)
		{
			// get the audit logs
			if (logChanges)
			{
				// populate the auditItems list
				PopulateAuditItems(false);
				
				// The audit log is written before the database call, so a failed insert or update
				// still leaves log entries.
				if (auditItems.Count > 0)
				{
					// write to the log
					AuditLog.LogChanges(auditItems);
				}
			}
			if (IsNew)
			{
				try
				{
					Database.Instance.RoleAssignableRoles.insert(Row);
				}
				catch (Exception)
				{
					// A failed insert leaves IsNew true, so a later save tries the insert again.
					throw;
				}
				IsNew = false;
			}
			else
			{
				Database.Instance.RoleAssignableRoles.update(Row);
			}
			// Refreshing the snapshot makes the next save audit only the edits made after this
			// one.
			originalRow = row.Clone(false);
		}
		#endregion

		#region Delete Methods

		/// <summary>
		/// Delete the Domain object associated with this domain from the database.
		/// </summary>
		public void Delete(bool hardDelete)
		{
			Delete(hardDelete, true);
		}

		/// <summary>
		/// With logChanges false, a soft delete leaves isDeleted unchanged in memory but still
		/// deletes in the database.
		/// </summary>
		public void Delete(bool hardDelete, bool logChanges)
		{
			// get the audit logs
			if (logChanges)
			{
				// if this is a soft delete flag the row correctly.
				if (!hardDelete)
				{
					// Setting the flag first makes the isDeleted transition appear in the
					// soft-delete audit.
					row.isDeleted = true;
				}
				
				// populate the auditItems list
				PopulateAuditItems(hardDelete);
				if (auditItems.Count > 0)
				{
					// write to the log as one transaction
					AuditLog.LogChanges(auditItems);
				}
			}
			Database.Instance.RoleAssignableRoles.delete(Row.id, hardDelete);
		}
		#endregion

		#region Audit Methods

		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
		/// <summary>
		/// Populates local auditItems with changes between the currently loaded row data and the original row data to be passed to AuditLog.LogChanges
		/// </summary>
		private void PopulateAuditItems(bool hardDelete)
		{
			// The context user is preferred, and the current claims principal is the fallback.
			var currentUser = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
			// Items from any earlier save or delete on this instance are discarded here.
			auditItems.Clear();

			// CASE: if the row and the originalRow are both null there is nothing to do so return
			if (Row == null && originalRow == null)
			{
				return;
			}

			Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
			var loggingType = AuditLog.GetLoggingType(LoggingType);
			var objectId = Row != null ? Row.id : originalRow.id;
			
			// CASE: if the original row is null the row is new so log every property
			if (originalRow == null)
			{
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "id", AuditLogControlIds.RoleAssignableRoles.Id, null, Row.id, true, auditLogActionId);
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "roleFk", AuditLogControlIds.RoleAssignableRoles.RoleFk, null, Row.roleFk, true, auditLogActionId);
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "assignableRoleFk", AuditLogControlIds.RoleAssignableRoles.AssignableRoleFk, null, Row.assignableRoleFk, true, auditLogActionId);
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "modSyncState", AuditLogControlIds.RoleAssignableRoles.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "isDeleted", AuditLogControlIds.RoleAssignableRoles.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
				return;
			}
			// CASE: if the row is null or we are hard deleting log all as deleted
			if (Row == null || hardDelete)
			{
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "id", AuditLogControlIds.RoleAssignableRoles.Id, originalRow.id, null, true, auditLogActionId);
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "roleFk", AuditLogControlIds.RoleAssignableRoles.RoleFk, originalRow.roleFk, null, true, auditLogActionId);
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "assignableRoleFk", AuditLogControlIds.RoleAssignableRoles.AssignableRoleFk, originalRow.assignableRoleFk, null, true, auditLogActionId);
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "modSyncState", AuditLogControlIds.RoleAssignableRoles.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "isDeleted", AuditLogControlIds.RoleAssignableRoles.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
				return;
			}

			// On a normal update, only fields whose text changed are recorded.
			AddAuditItemIfRequired(currentUser, objectId, loggingType, "id", AuditLogControlIds.RoleAssignableRoles.Id, originalRow.id, Row.id, false, auditLogActionId);
			AddAuditItemIfRequired(currentUser, objectId, loggingType, "roleFk", AuditLogControlIds.RoleAssignableRoles.RoleFk, originalRow.roleFk, Row.roleFk, false, auditLogActionId);
			AddAuditItemIfRequired(currentUser, objectId, loggingType, "assignableRoleFk", AuditLogControlIds.RoleAssignableRoles.AssignableRoleFk, originalRow.assignableRoleFk, Row.assignableRoleFk, false, auditLogActionId);
			AddAuditItemIfRequired(currentUser, objectId, loggingType, "modSyncState", AuditLogControlIds.RoleAssignableRoles.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
			AddAuditItemIfRequired(currentUser, objectId, loggingType, "isDeleted", AuditLogControlIds.RoleAssignableRoles.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
		}

		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
		{
			// Formatting with the invariant culture keeps the old and new text comparable and
			// stable across servers.
			var oldValueString = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
			var newValueString = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

			if ((logAll || oldValueString != newValueString))
			{
				var auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), auditLogActionId: auditLogActionId);
				auditItems.Add(auditItem);
			}
		}

		/// <summary>
		/// Guid fields use this overload, and the new Guid is also passed to the log item.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
		{
			var oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
			var newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

			if ((logAll || oldValueString != newValueString))
			{
				var auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
				auditItems.Add(auditItem);
			}
		}
		#endregion
		
	}
}
