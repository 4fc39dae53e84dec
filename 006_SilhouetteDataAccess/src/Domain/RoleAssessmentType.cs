using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using System;
using System.Collections.Generic;
using Silhouette.AuditLog;
using System.Linq;
using System.Security.Claims;
using NodaTime;
using Silhouette.DataAccess.Audit;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// Domain wrapper around one role-to-assessment-type row. It keeps a snapshot of the row as
	/// last loaded or saved, so dirty checks and audit entries compare the current row against that
	/// snapshot.
	/// </summary>
	public class RoleAssessmentType: IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		/// <summary>
		/// The new object has no snapshot, because IsNew is set before Row in the initializer. The
		/// first save therefore audits every field as added.
		/// </summary>
		public static RoleAssessmentType CreateNew(System.Guid roleId, System.Guid assessmentType)
		{
			return new RoleAssessmentType
				{
					IsNew = true,
					Row = new RoleAssessmentType_rowdata
					{
						roleFk = roleId,
						assessmentTypeFk = assessmentType,
					}
				};
		}
		
		#region Public API
		/// <summary>
		/// Each row is wrapped through Load, so every returned object starts clean with a snapshot.
		/// Deleted rows are only included when the caller asks for them.
		/// </summary>
		public static List<RoleAssessmentType> SelectAllForRole(System.Guid roleId, bool includeDeleted = false)
		{
			return Database.Instance.RoleAssessmentType.SelectAllForRole(roleId, includeDeleted).Select(Load).ToList();
		}

		public static List<RoleAssessmentType> SelectAllForAssessmentType(System.Guid assessmentTypeId, bool includeDeleted = false)
		{
			return Database.Instance.RoleAssessmentType.SelectAllForAssessmentType(assessmentTypeId, includeDeleted).Select(Load).ToList();
		}
		#endregion

		public System.Guid Id { get { return Row.id; } }
		#region IDomainObject members

		public LoggingType LoggingType
		{
			get { return LoggingType.RoleAssessmentType; }
		}

		private RoleAssessmentType_rowdata row;
		public RoleAssessmentType_rowdata Row
		{
			get { return row; }
			// The snapshot is only taken when the object is not new. Objects built by CreateNew
			// must set IsNew before Row, or a snapshot would be taken and the insert would audit
			// only the differences.
			internal set
			{
				row = value;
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

		RoleAssessmentType_rowdata originalRow;

		/// <summary>
		/// The version of this validation reflecting the last time the object was changed and saved.
		/// </summary>
		public long Version
		{
			// This throws if row is null. The version changes only when the stored change date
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
		/// <summary>
		/// Returns null when no row is found, because the row overload passes null through.
		/// </summary>
		public static RoleAssessmentType Load(System.Guid id)
		{
			return Load(Database.Instance.RoleAssessmentType.select(id));
		}

		public static RoleAssessmentType Load(RoleAssessmentType_rowdata row)
		{
			if (row == null)
			{
				return null;
			}
			return new RoleAssessmentType { Row = row };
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
				
				// Audit items are written before the insert or update runs. If the database call
				// throws, the log already holds the change.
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
					Database.Instance.RoleAssessmentType.insert(Row);
				}
				catch (Exception)
				{
					// The catch only rethrows, so IsNew stays true after a failed insert, and a
					// retry will insert again.
					throw;
				}
				IsNew = false;
			}
			else
			{
				Database.Instance.RoleAssessmentType.update(Row);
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
		/// When logChanges is false, isDeleted is not set on the in-memory row for a soft delete,
		/// so the object keeps its old flag. The database call still runs.
		/// </summary>
		public void Delete(bool hardDelete, bool logChanges)
		{
			// get the audit logs
			if (logChanges)
			{
				// if this is a soft delete flag the row correctly.
				if (!hardDelete)
				{
					// The flag is set before auditing, so the change in isDeleted from false to
					// true appears as the soft-delete audit entry.
					row.isDeleted = true;
				}
				
				// populate the auditItems list
				PopulateAuditItems(hardDelete);
				// Entries are logged before the delete call, so a failed delete still leaves audit
				// records.
				if (auditItems.Count > 0)
				{
					// write to the log as one transaction
					AuditLog.LogChanges(auditItems);
				}
			}
			Database.Instance.RoleAssessmentType.delete(Row.id, hardDelete);
		}
		#endregion

		#region Audit Methods
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
		/// <summary>
		/// Populates local auditItems with changes between the currently loaded row data and the original row data to be passed to AuditLog.LogChanges
		/// </summary>
		private void PopulateAuditItems(bool hardDelete)
		{
			// The ambient audit context user takes priority over the thread's claims principal.
			var currentUser = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
			// The list is shared per instance and reused, so it must be cleared before each use.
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
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "id", AuditLogControlIds.RoleAssessmentType.Id, null, Row.id, true, auditLogActionId);
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "roleFk", AuditLogControlIds.RoleAssessmentType.RoleFk, null, Row.roleFk, true, auditLogActionId);
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "assessmentTypeFk", AuditLogControlIds.RoleAssessmentType.AssessmentTypeFk, null, Row.assessmentTypeFk, true, auditLogActionId);
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "modSyncState", AuditLogControlIds.RoleAssessmentType.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "isDeleted", AuditLogControlIds.RoleAssessmentType.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
				return;
			}
			// CASE: if the row is null or we are hard deleting log all as deleted
			if (Row == null || hardDelete)
			{
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "id", AuditLogControlIds.RoleAssessmentType.Id, originalRow.id, null, true, auditLogActionId);
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "roleFk", AuditLogControlIds.RoleAssessmentType.RoleFk, originalRow.roleFk, null, true, auditLogActionId);
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "assessmentTypeFk", AuditLogControlIds.RoleAssessmentType.AssessmentTypeFk, originalRow.assessmentTypeFk, null, true, auditLogActionId);
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "modSyncState", AuditLogControlIds.RoleAssessmentType.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
				AddAuditItemIfRequired(currentUser, objectId, loggingType, "isDeleted", AuditLogControlIds.RoleAssessmentType.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
				return;
			}

			// Only fields whose string forms differ are logged on an ordinary update.
			AddAuditItemIfRequired(currentUser, objectId, loggingType, "id", AuditLogControlIds.RoleAssessmentType.Id, originalRow.id, Row.id, false, auditLogActionId);
			AddAuditItemIfRequired(currentUser, objectId, loggingType, "roleFk", AuditLogControlIds.RoleAssessmentType.RoleFk, originalRow.roleFk, Row.roleFk, false, auditLogActionId);
			AddAuditItemIfRequired(currentUser, objectId, loggingType, "assessmentTypeFk", AuditLogControlIds.RoleAssessmentType.AssessmentTypeFk, originalRow.assessmentTypeFk, Row.assessmentTypeFk, false, auditLogActionId);
			AddAuditItemIfRequired(currentUser, objectId, loggingType, "modSyncState", AuditLogControlIds.RoleAssessmentType.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
			AddAuditItemIfRequired(currentUser, objectId, loggingType, "isDeleted", AuditLogControlIds.RoleAssessmentType.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
		}

		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
		{
			// The invariant culture keeps the stored text identical across machines, for example
			// the boolean true is always "True".
			var oldValueString = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
			var newValueString = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

			if ((logAll || oldValueString != newValueString))
			{
				var auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), auditLogActionId: auditLogActionId);
				auditItems.Add(auditItem);
			}
		}

		/// <summary>
		/// This overload handles Guid fields, and Guid arguments bind here rather than to the
		/// object overload. A missing value becomes an empty string, so a null-to-Guid change is
		/// always logged.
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
