using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using NodaTime;
using Silhouette.AuditLog;

namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// Domain object linking a role to a dashboard.
	/// </summary>
	public class RoleDashboard : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		/// <summary>
		/// Gets the foreign key id of the associated <see cref="Domain.Dashboard"/>.
		/// </summary>
		/// <value>
		/// The foreign key id of the associated <see cref="Domain.Dashboard"/>, or <see cref="System.Guid.Empty"/> if not set.
		/// </value>
		public Guid DashboardFk
		{
			get { return Row.dashboardFk; }
		}

		/// <summary>
		/// Creates the new.
		/// </summary>
		/// <returns>RoleDashboard.</returns>
		public static RoleDashboard CreateNew(Guid roleId, Guid dashboardId)
		{
			// IsNew is set before Row so the Row setter leaves originalRow null; the first save
			// then audits every field as a new record instead of diffing.
			return new RoleDashboard
			{
				IsNew = true,
				Row =
					new RoleDashboard_rowdata
					{
						roleFk = roleId,
						dashboardFk = dashboardId
					}
			};
		}


		/// <summary>
		/// Selects all.
		/// </summary>
		/// <param name="roleId">The id of the parent <see cref="Role"/>.</param>
		/// <returns>List&lt;RoleDashboard&gt;.</returns>
		public static List<RoleDashboard> SelectAllForRole(Guid roleId)
		{
			// Each row goes through Load, so every returned object starts not new with a snapshot
			// of its loaded state, and IsDirty is false until a field changes.
			return
				Database.Instance.RoleDashboard.SelectAllForRole(roleId)
					.Select(Load)
					.ToList();
		}

		#region implements IDomainObject

		/// <summary>
		/// Gets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		public Guid Id
		{
			get { return Row.id; }
		}

		/// <summary>
		/// Gets the type of the logging.
		/// </summary>
		/// <value>The type of the logging.</value>
		public LoggingType LoggingType
		{
			get
			{
				return LoggingType.RoleDashboard;
			}
		}


		/// <summary>
		/// Gets or sets the row.
		/// </summary>
		/// <value>The row.</value>
		public RoleDashboard_rowdata Row
		{
			get { return row; }
			internal set
			{
				// The snapshot is taken only for rows that already exist; a new object keeps
				// originalRow null, which PopulateAuditItems reads as "nothing to compare to".
				row = value;
				if (value != null && !IsNew)
					originalRow = value.Clone(false);
				else
					originalRow = null;
			}
		}

		/// <summary>
		/// Gets the version.
		/// </summary>
		public long Version
		{
			// Version comes from the server change date, so it only moves when the stored record
			// is written, not when the in-memory row is edited.
			get { return Row.serverChangeDate.ToUnixTimeTicks(); }
		}

		/// <summary>
		/// Gets the is new.
		/// </summary>
		/// <value>The is new.</value>
		public bool IsNew { get; protected set; }

		/// <summary>
		/// Gets a value indicating whether this instance is dirty.
		/// </summary>
		/// <value><c>true</c> if this instance is dirty; otherwise, <c>false</c>.</value>
		public bool IsDirty { get { return IsNew || !row.Equals(originalRow); } }

		#endregion

		/// <summary>
		/// Determines whether [is undefined entity identifier] [the specified identifier].
		/// </summary>
		/// <param name="id">The entity identifier to test.</param>
		/// <returns><c>true</c> if [is undefined entity identifier] [the specified identifier]; otherwise, <c>false</c>.</returns>
		public static bool IsUndefinedId(Guid id)
		{
			return id.Equals(Guid.Empty);
		}


		#region Load Entities

		/// <summary>
		/// Load the current RoleDashboard record
		/// </summary>
		/// <param name="id">id primary key.</param>
		/// <returns>RoleDashboard.</returns>
		public static RoleDashboard Load(Guid id)
		{
			return Load(Database.Instance.RoleDashboard.select(id));
		}

		/// <summary>
		/// Helper method to instantiate and populate a RoleDashboard object from a 
		/// RoleDashboard_rowdata object
		/// </summary>
		/// <param name="row">The data row containing the row data.</param>
		/// <returns>RoleDashboard.</returns>
		public static RoleDashboard Load(RoleDashboard_rowdata row)
		{
			if (row == null) return null;

			RoleDashboard r = new RoleDashboard();
			r.Row = row;

			return r;
		}
		#endregion

		#region Transactional Methods

		/// <summary>
		/// Saves this instance. Performs an INSERT, or UPDATE if not new.
		/// </summary>
		/// <param name="logChanges">if set to <c>true</c> [log changes].</param>
		public void Save(bool logChanges)
		{
			if (logChanges)
			{
				// Audit items are built and logged before the insert or update, so a failed
				// database write can still leave log entries behind.
				PopulateAuditItems(false);
				if (auditItems.Count > 0)
				{
					AuditLog.LogChanges(auditItems);
				}
			}

			if (IsNew)
			{
				try
				{
					Database.Instance.RoleDashboard.insert(Row);
				}
				catch (Exception)
				{
					throw;
				}

				// Cleared only after insert returns; if insert throws, the object stays new and a
				// retry inserts again.
				IsNew = false;
			}
			else
			{
				Database.Instance.RoleDashboard.update(Row);
			}

			// Refreshing the snapshot makes IsDirty false and makes the next audited save record
			// only fields changed after this one.
			originalRow = row.Clone(false);
		}

		/// <summary>
		/// Performs a logical delete by setting isDeleted to true, or
		/// hard delete if instructed via hardDelete argument.
		/// </summary>
		/// <param name="hardDelete">if set to <c>true</c> [hard delete].</param>
		public void Delete(Boolean hardDelete)
		{
			Delete(hardDelete, true);
		}

		/// <summary>
		/// Performs a logical delete by setting isDeleted to true, or
		/// hard delete if instructed via hardDelete argument.
		/// </summary>
		/// <param name="hardDelete">if set to <c>true</c> [hard delete].</param>
		/// <param name="logChanges">if set to <c>true</c> [log changes].</param>
		public void Delete(Boolean hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				if (!hardDelete)
				{
					// The soft-delete flag is set on the in-memory row only when logging, so the
					// audit diff shows isDeleted changing; with logging off the row is left as it
					// was.
					row.isDeleted = true;
				}
				PopulateAuditItems(hardDelete);
				if (auditItems.Count > 0)
				{
					AuditLog.LogChanges(auditItems);
				}
			}

			// The delete runs whether or not logging ran, and the snapshot is not refreshed, so
			// IsDirty can stay true after a soft delete.
			Database.Instance.RoleDashboard.delete(Row.id, hardDelete);
		}

		/// <summary>
		/// Populates the audit items.
		/// </summary>
		/// <param name="hardDelete">if set to <c>true</c> [hard delete]</param>
		private void PopulateAuditItems(bool hardDelete)
		{
			// An audit context user takes priority; the current claims principal is used only when
			// no context or context user is set.
			var identity =
				AuditContext.Current?.User 
					?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();
			// The list is reused across calls, so it is cleared first to avoid logging the items
			// of an earlier save or delete again.
			auditItems.Clear();
			if (Row == null && originalRow == null)
			{
				return;
			}

			var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
			var typeName = AuditLog.GetLoggingType(this.LoggingType);
			var objectId = Row != null ? Row.id : originalRow.id;
			// Three shapes: new record (empty old, all fields logged), hard delete (empty new, all
			// fields logged), update (only changed fields logged).
			if (originalRow == null)
			{
				//Nothing to compare to, just record what is there
				AddAuditItemIfRequired(identity, objectId, typeName, "id", AuditLogControlIds.RoleDashboard.Id, default(Guid?), Row.id, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "roleFk", AuditLogControlIds.RoleDashboard.RoleFk, default(Guid?), Row.roleFk, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "dashboardFk", AuditLogControlIds.RoleDashboard.DashboardFk, default(Guid?), Row.dashboardFk, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "modSyncState", AuditLogControlIds.RoleDashboard.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "isDeleted", AuditLogControlIds.RoleDashboard.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
			}
			else if (Row == null || hardDelete)
			{
				//We only know about the previous record
				AddAuditItemIfRequired(identity, objectId, typeName, "id", AuditLogControlIds.RoleDashboard.Id, originalRow.id, default(Guid?), true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "roleFk", AuditLogControlIds.RoleDashboard.RoleFk, originalRow.roleFk, default(Guid?), true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "dashboardFk", AuditLogControlIds.RoleDashboard.DashboardFk, originalRow.dashboardFk, default(Guid?), true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "modSyncState", AuditLogControlIds.RoleDashboard.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "isDeleted", AuditLogControlIds.RoleDashboard.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
			}
			else
			{
				AddAuditItemIfRequired(identity, objectId, typeName, "id", AuditLogControlIds.RoleDashboard.Id, originalRow.id, Row.id, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "roleFk", AuditLogControlIds.RoleDashboard.RoleFk, originalRow.roleFk, Row.roleFk, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "dashboardFk", AuditLogControlIds.RoleDashboard.DashboardFk, originalRow.dashboardFk, Row.dashboardFk, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "modSyncState", AuditLogControlIds.RoleDashboard.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "isDeleted", AuditLogControlIds.RoleDashboard.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
			}
		}

		/// <summary>
		/// Adds the audit item if required.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType,
			string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = default)
		{
			// Invariant culture keeps the text stable across machines, so a value that did not
			// change never looks changed because of locale.
			var oldValueString = oldValue != null ? System.Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
			var newValueString = newValue != null ? System.Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
			if (logAll || oldValueString != newValueString)
			{
				var item = new AuditLog.LogItems(objectId, identity, auditLogControlId,
					objectProperty, oldValueString, newValueString,
					SystemClock.Instance.GetCurrentInstant(), default(Guid?), auditLogActionId);
				auditItems.Add(item);
			}
		}

		/// <summary>
		/// Adds the audit item if required.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType,
			string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = default)
		{
			// This overload keeps Guid values apart so the new Guid can also be passed to the log
			// item; the object overload always passes null there.
			var oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
			var newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
			if (logAll || oldValueString != newValueString)
			{
				var item = new AuditLog.LogItems(objectId, identity, auditLogControlId,
					objectProperty, oldValueString, newValueString,
					SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
				auditItems.Add(item);
			}
		}

		/// <summary>
		/// The audit log items collected for the pending change.
		/// </summary>
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
		#endregion


		/// <summary>
		/// The row
		/// </summary>
		private RoleDashboard_rowdata row;
		/// <summary>
		/// The original row
		/// </summary>
		private RoleDashboard_rowdata originalRow;
	}
}
