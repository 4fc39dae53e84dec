/*
 * Wraps one security-stamp row linked to a staff user as a domain object with change tracking and
 * audit logging. The live row and a cloned snapshot are kept together; Load and Save refresh the
 * snapshot, which IsDirty and PopulateAuditItems compare against. Save builds audit entries before
 * inserting or updating through Database.Instance. Delete always removes the row outright and logs
 * every original value as removed.
 */
using System;
using System.Collections.Generic;
using NodaTime;
using System.Security.Claims;
using System.Globalization;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
	public partial class SecurityStamp : Framework.IDomainObject, Framework.INonSoftDeletableDomainObject, Framework.IVersioned
	{


		/// <summary>
		/// Read-only here; the staff user link is fixed when CreateNew builds the row.
		/// </summary>
		public Guid StaffUserFk
		{
			get
			{
				return this.Row.staffUserFk;
			}
		}



		/// <summary>
		/// IsNew precedes Row in the initializer, so no snapshot is taken and the first Save logs
		/// every field as created. Only the staff user link is set.
		/// </summary>
		public static SecurityStamp CreateNew(Guid userId)
		{
			var dO = new SecurityStamp {
				IsNew = true,
				Row = new SecurityStamp_rowdata {
					staffUserFk = userId
				}
			};
			return dO;
		}
		public Guid Id { get { return this.Row.id; } }
		public LoggingType LoggingType { get { return Silhouette.DataAccess.Domain.LoggingType.SecurityStamp; } }



		/// <summary>
		/// A persisted object gets a Clone(false) snapshot as its change baseline. A new object or
		/// a null row gets none.
		/// </summary>
		public SecurityStamp_rowdata Row
		{
			get { return this.row; }
			internal set
			{
				this.row = value;
				if (value != null && !IsNew)
				{
					this.originalRow = value.Clone(false);
				}
				else
				{
					this.originalRow = null;
				}
			}
		}

		public Int64 Version
		{
			get { return this.Row.serverChangeDate.ToUnixTimeTicks(); }
		}



		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

		private SecurityStamp_rowdata row;
		private SecurityStamp_rowdata originalRow;


		public bool IsNew { get; protected set; }

		/// <summary>
		/// A new object always counts as dirty; otherwise the live row is compared with the last
		/// snapshot.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				if (this.IsNew)
					return true;
				return !this.row.Equals(this.originalRow);
			}
		}



		public static bool IsUndefinedId(Guid id)
		{
			return id.Equals(Guid.Empty);
		}



		public static SecurityStamp Load(Guid id)
		{
			return Load(Database.Instance.SecurityStamp.select(id));
		}

		/// <summary>
		/// A null row yields null, so Load(Guid) returns null when the select finds nothing. The
		/// snapshot is taken because IsNew is false at this point.
		/// </summary>
		public static SecurityStamp Load(SecurityStamp_rowdata row)
		{
			if (row == null)
				return null;

			var result = new SecurityStamp();
			result.Row = row;
			return result;
		}

		/// <summary>
		/// Audit entries are built first, since the snapshot they diff against is replaced once the
		/// write succeeds.
		/// </summary>
		public void Save(bool logChanges)
		{
			if (logChanges)
			{
				PopulateAuditItems(false);
				if (auditItems.Count > 0)
					AuditLog.LogChanges(auditItems);
			}

			if (this.IsNew)
			{
				try {
					Database.Instance.SecurityStamp.insert(this.Row);

				}
				catch (Exception) {
					throw;
				}

				// Cleared only after insert returns; a failed insert leaves the object new.
				this.IsNew = false;
			}
			else
				Database.Instance.SecurityStamp.update(this.Row);

			// Next Save diffs against what was just written.
			this.originalRow = row.Clone(false);
		}

		public void Delete()
		{
			Delete(true);
		}

		/// <summary>
		/// There is no soft-delete path: the audit is built as a hard delete and the database
		/// delete is always asked to remove the row.
		/// </summary>
		public void Delete(bool logChanges)
		{
			if (logChanges)
			{
				PopulateAuditItems(true);

				if (auditItems.Count > 0)
					AuditLog.LogChanges(auditItems);
			}
			Database.Instance.SecurityStamp.delete(this.Row.id, true);
		}

		/// <summary>
		/// With no snapshot, every field is logged as created. On a hard delete, every original
		/// value is logged with an empty new value. Otherwise only fields whose strings differ are
		/// logged.
		/// </summary>
		private void PopulateAuditItems(bool hardDelete)
		{
			var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
			auditItems.Clear();
			if (this.Row == null && originalRow == null)
				return;
			var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
			var type = AuditLog.GetLoggingType(LoggingType);
			var id = Row != null ? Row.id : originalRow.id;
			if (originalRow == null)
			{
				AddAuditItemIfRequired(identity, id, type, "id", Silhouette.AuditLog.AuditLogControlIds.SecurityStamp.Id, null, Row.id, true, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "staffUserFk", Silhouette.AuditLog.AuditLogControlIds.SecurityStamp.StaffUserFk, null, Row.staffUserFk, true, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.SecurityStamp.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
			}
			else if (Row == null || hardDelete)
			{
				AddAuditItemIfRequired(identity, id, type, "id", Silhouette.AuditLog.AuditLogControlIds.SecurityStamp.Id, originalRow.id, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "staffUserFk", Silhouette.AuditLog.AuditLogControlIds.SecurityStamp.StaffUserFk, originalRow.staffUserFk, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.SecurityStamp.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
			}
			else
			{
				AddAuditItemIfRequired(identity, id, type, "id", Silhouette.AuditLog.AuditLogControlIds.SecurityStamp.Id, originalRow.id, Row.id, false, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "staffUserFk", Silhouette.AuditLog.AuditLogControlIds.SecurityStamp.StaffUserFk, originalRow.staffUserFk, Row.staffUserFk, false, auditLogActionId);
				AddAuditItemIfRequired(identity, id, type, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.SecurityStamp.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
			}
		}

		/// <summary>
		/// Compares invariant-culture strings, with null treated as empty; logAll bypasses the
		/// comparison.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
		{
			var oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : String.Empty;
			var newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : String.Empty;
			if (logAll || oldValueString != newValueString)
			{
				var auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
				auditItems.Add(auditItem);
			}
		}

		/// <summary>
		/// id and staffUserFk bind here, because Guid? beats object as a conversion target. The new
		/// Guid is also handed to LogItems.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
		{
			string oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
			string newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
			if (logAll || oldValueString != newValueString)
			{
				AuditLog.LogItems auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
				auditItems.Add(auditItem);
			}
		}
	}
}
