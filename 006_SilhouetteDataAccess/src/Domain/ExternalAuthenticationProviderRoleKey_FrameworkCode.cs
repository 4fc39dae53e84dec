// NOTE: Do not modify this file!
// It contains generated code and will be replaced next time you regenerate the data access code.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;

using Dapper;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
	public partial class ExternalAuthenticationProviderRoleKey
	{
		#region Variables

		/// <summary>
		/// A collection of audit log items that will be used to insert/delete/load
		/// records in the audit log based on changes made to this object.
		/// </summary>
		readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

		#endregion

		#region Properties

		/// <summary>
		/// Gets the Id for the row that has been loaded.
		/// </summary>
		public Guid Id => Row.id;

		/// <summary>
		/// Provides method to return the LoggingType for the Data Access Object.
		/// </summary>
		public LoggingType LoggingType => LoggingType.ExternalAuthenticationProviderRoleKey;

		/// <summary>
		/// Stores the data that represents changes made by this class.
		/// </summary>
		public ExternalAuthenticationProviderRoleKey_rowdata Row
		{
			get => row;

			// The snapshot is taken only for loaded rows; for new objects originalRow stays null,
			// which PopulateAuditItems reads as an insert.
			internal set
			{
				row = value;

				if (value != null && !IsNew)
				{
					// A copy is kept rather than the same reference, otherwise edits to row would
					// also change the snapshot and IsDirty would always be false.
					originalRow = value.Clone(false);
				}
				else
				{
					originalRow = null;
				}
			}
		}

		/// <summary>
		/// Gets the current version of the row
		/// </summary>
		public long Version => Row.serverChangeDate.ToUnixTimeTicks();

		/// <summary>
		/// Gets a value indicating whether this object has not been saved to the database yet.
		/// </summary>
		public bool IsNew { get; protected set; }

		/// <summary>
		/// Gets a value indicating whether the row has been modified.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				// A new object is always dirty because nothing has been written yet; otherwise
				// dirtiness depends on how the row type defines Equals against the snapshot.
				var isDirty = IsNew;
				if (!isDirty)
				{
					isDirty = !row.Equals(originalRow);
				}

				return isDirty;
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// Stores the data as read from the database.
		/// </summary>
		private RowClasses.ExternalAuthenticationProviderRoleKey_rowdata row = null;

		/// <summary>
		/// Once the row has already been read from the database, this
		/// is a copy of the row before any changes that made it to the database.
		/// This is used when performing updates to the database.
		/// </summary>
		private RowClasses.ExternalAuthenticationProviderRoleKey_rowdata originalRow = null;

		#endregion

		#region Methods

		/// <summary>
		/// Saves this object to database
		/// </summary>
		/// <param name="logChanges">
		/// When <paramref name="logChanges"/> is true this will cause the changes to get saved onto the audit log,
		/// otherwise no auditing happens.
		/// </param>
		public void Save(bool logChanges)
		{
			// Populate any changes in the object into the audit items
			if (logChanges)
			{
				// Audit items are built and written before the database call, so an insert or
				// update that throws can leave audit entries for a change that was never stored.
				PopulateAuditItems(false);

				if (auditItems.Count > 0)
				{
					AuditLog.LogChanges(auditItems);
				}
			}

			// Process the database insert/update
			if (IsNew)
			{
				try
				{
					Database.Instance.ExternalAuthenticationProviderRoleKey.insert(Row);
				}
				catch (System.Exception)
				{
					throw;
				}

				// IsNew is cleared only after a successful insert, so a failed insert can be
				// retried as an insert again.
				IsNew = false;
			}
			else
			{
				// The update sends the whole current row; the snapshot is used only for the audit
				// diff.
				Database.Instance.ExternalAuthenticationProviderRoleKey.update(Row);
			}

			// Keep a copy of the new row as the original for subsequent updates
			originalRow = row.Clone(false);
		}

		/// <summary>
		/// Delete this object
		/// </summary>
		/// <param name="hardDelete">
		/// When set to true this will actually delete the row, otherwise it
		/// performs a soft delete by setting the isDeleted field to true.
		/// This has no effect on the deleted field for tables that do not have this
		/// field, in which case the row is always deleted.
		/// </param>
		public void Delete(bool hardDelete)
		{
			// This overload always logs to the audit trail.
			Delete(hardDelete, true);
		}

		/// <summary>
		/// Delete this object
		/// </summary>
		/// <param name="hardDelete">
		/// When set to true this will actually delete the row, otherwise it
		/// performs a soft delete by setting the isDeleted field to true.
		/// This has no effect on the deleted field for tables that do not have this
		/// field, in which case the row is always deleted.
		/// </param>
		/// <param name="logChanges">
		/// When true the changes will be logged to the audit log
		/// </param>
		public void Delete(
			bool hardDelete,
			bool logChanges)
		{
			// The soft-delete flag is set on the row only when logging, so the audit diff shows
			// isDeleted changing; without logging the in-memory row keeps its old flag.
			if (logChanges)
			{
				if (!hardDelete)
				{
					row.isDeleted = true;
				}

				// For a hard delete every field is logged with an empty new value, because the row
				// will no longer exist.
				PopulateAuditItems(hardDelete);
				if (auditItems.Count > 0)
				{
					AuditLog.LogChanges(auditItems);
				}
			}

			// The database removes or flags the row by id alone; other unsaved edits in Row are
			// not written by a delete.
			Database.Instance.ExternalAuthenticationProviderRoleKey.delete(Row.id, hardDelete);
		}

		#endregion

		#region Audit Methods

		/// <summary>
		/// Populates the audit items collection with changes made to the object.
		/// </summary>
		/// <param name="hardDelete">
		/// If <paramref name="hardDelete"/> is set to true the old record is not the same
		/// as the new record because the new record does not exist (it has been deleted).
		/// </param>
		private void PopulateAuditItems(bool hardDelete)
		{
			// Try to get the currently authenticated user, either from the current audit context if there is one
			// or from the current ClaimsPrincipal if not. This will enable manual audit logging from tasks/tests.
			var authenticatedPrincipal = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

			// Clear the log entries
			auditItems.Clear();

			// Decide whether we need to log this change or not
			if (Row == null && originalRow == null)
				return;

			// If the current audit context has an action, use the identifier
			var currentActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

			// Create the audit log entries
			var loggingType = AuditLog.GetLoggingType(LoggingType);
			// The tracked id falls back to the snapshot when the current row is gone, so deletions
			// are still attributed to the right object.
			var trackedObjectId = Row != null ? Row.id : originalRow.id;
			// A null snapshot means the row has never been stored, so every field is logged with
			// an empty old value.
			if (originalRow == null)
			{
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"id",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.Id,
					oldValue: null,
					newValue: Row.id,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"externalAuthenticationProviderFk",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.ExternalAuthenticationProviderFk,
					oldValue: null,
					newValue: Row.externalAuthenticationProviderFk,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"roleFk",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.RoleFk,
					oldValue: null,
					newValue: Row.roleFk,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"key",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.Key,
					oldValue: null,
					newValue: Row.key,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"modSyncState",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.ModSyncState,
					oldValue: null,
					newValue: Row.modSyncState,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"isDeleted",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.IsDeleted,
					oldValue: null,
					newValue: Row.isDeleted,
					logAll: true,
					auditLogActionId: currentActionId);
			}
			else if (Row == null || hardDelete)
			{
				// Hard delete or a missing row logs every field with its stored value as old and
				// an empty string as new.
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"id",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.Id,
					oldValue: originalRow.id,
					newValue: null,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"externalAuthenticationProviderFk",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.ExternalAuthenticationProviderFk,
					oldValue: originalRow.externalAuthenticationProviderFk,
					newValue: null,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"roleFk",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.RoleFk,
					oldValue: originalRow.roleFk,
					newValue: null,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"key",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.Key,
					oldValue: originalRow.key,
					newValue: null,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"modSyncState",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.ModSyncState,
					oldValue: originalRow.modSyncState,
					newValue: null,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"isDeleted",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.IsDeleted,
					oldValue: originalRow.isDeleted,
					newValue: null,
					logAll: true,
					auditLogActionId: currentActionId);
			}
			else
			{
				// For an update only fields whose string forms differ are logged; an unchanged row
				// yields no audit items and no LogChanges call.
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"id",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.Id,
					oldValue: originalRow.id,
					newValue: Row.id,
					logAll: false,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"externalAuthenticationProviderFk",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.ExternalAuthenticationProviderFk,
					oldValue: originalRow.externalAuthenticationProviderFk,
					newValue: Row.externalAuthenticationProviderFk,
					logAll: false,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"roleFk",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.RoleFk,
					oldValue: originalRow.roleFk,
					newValue: Row.roleFk,
					logAll: false,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"key",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.Key,
					oldValue: originalRow.key,
					newValue: Row.key,
					logAll: false,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"modSyncState",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.ModSyncState,
					oldValue: originalRow.modSyncState,
					newValue: Row.modSyncState,
					logAll: false,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"isDeleted",
					AuditLogControlIds.ExternalAuthenticationProviderRoleKey.IsDeleted,
					oldValue: originalRow.isDeleted,
					newValue: Row.isDeleted,
					logAll: false,
					auditLogActionId: currentActionId);
			}
		}

		/// <summary>
		/// Adds log items into the auditItems collection for the fields that
		/// have changed
		/// </summary>
		/// <param name="identity">
		/// Stores the authenticated user that has made this change.
		/// </param>
		/// <param name="objectId">
		/// Identities the object that is being logged.
		/// </param>
		/// <param name="objectType">
		/// Identifies the type of object that is being logged.
		/// </param>
		/// <param name="objectProperty">
		/// Identifies the property in the object that is being logged.
		/// </param>
		/// <param name="auditLogControlId">
		/// Stores the audit log control id.
		/// </param>
		/// <param name="oldValue">
		/// Stores the old value if there is one.
		/// </param>
		/// <param name="newValue">
		/// Stores the new value if there is one.
		/// </param>
		/// <param name="logAll">
		/// Pass true in this flag if all values should get logged.
		/// </param>
		/// <param name="auditLogActionId">
		/// An optional parameter to populate with the audit log action id, if any
		/// </param>
		private void AddAuditItemIfRequired(
			AuditLogUser identity,
			Guid objectId,
			string objectType,
			string objectProperty,
			Guid auditLogControlId,
			object oldValue,
			object newValue,
			bool logAll,
			Guid? auditLogActionId = null)
		{
			// Convert both sides into strings for comparing or if this is
			// the first time the data is being inserted/deleted
			var oldAsString = oldValue != null
				? Convert.ToString(oldValue, CultureInfo.InvariantCulture)
				: string.Empty;
			// Values are compared as invariant-culture strings, so 1.50 and 1.5 decimals count as
			// a change even if numerically equal, and a null and an empty string compare equal.
			var newAsString = newValue != null
				? Convert.ToString(newValue, CultureInfo.InvariantCulture)
				: string.Empty;

			// Check if we need to log the items.
			if (logAll || oldAsString != newAsString)
			{
				// The object overload passes null as the raw value, unlike the Guid overload which
				// also records the new Guid.
				var item = new AuditLog.LogItems(
					objectId,
					identity,
					auditLogControlId,
					objectProperty,
					oldAsString,
					newAsString,
					SystemClock.Instance.GetCurrentInstant(),
					null,
					auditLogActionId);

				auditItems.Add(item);
			}
		}

		/// <summary>
		/// Adds log items into the auditItems collection for the fields that
		/// have changed
		/// </summary>
		/// <param name="identity">
		/// Stores the authenticated user that has made this change.
		/// </param>
		/// <param name="objectId">
		/// Identities the object that is being logged.
		/// </param>
		/// <param name="objectType">
		/// Identifies the type of object that is being logged.
		/// </param>
		/// <param name="objectProperty">
		/// Identifies the property in the object that is being logged.
		/// </param>
		/// <param name="auditLogControlId">
		/// Stores the audit log control id.
		/// </param>
		/// <param name="oldValue">
		/// Stores the old value if there is one.
		/// </param>
		/// <param name="newValue">
		/// Stores the new value if there is one.
		/// </param>
		/// <param name="logAll">
		/// Pass true in this flag if all values should get logged.
		/// </param>
		/// <param name="auditLogActionId">
		/// An optional parameter to populate with the audit log action id, if any
		/// </param>
		private void AddAuditItemIfRequired(
			AuditLogUser identity,
			Guid objectId,
			string objectType,
			string objectProperty,
			Guid auditLogControlId,
			Guid? oldValue,
			Guid? newValue,
			bool logAll,
			Guid? auditLogActionId = null)
		{
			// Convert both sides into strings for comparing
			var oldAsString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
			// Guid values are compared by their default string form; a missing value becomes an
			// empty string.
			var newAsString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

			// Check if we need to log the items.
			if (logAll || oldAsString != newAsString)
			{
				// The new Guid itself is also handed to the log item alongside its string form.
				var item = new AuditLog.LogItems(
					objectId,
					identity,
					auditLogControlId,
					objectProperty,
					oldAsString,
					newAsString,
					SystemClock.Instance.GetCurrentInstant(),
					newValue,
					auditLogActionId);

				// Items accumulate until PopulateAuditItems clears the list on its next call.
				auditItems.Add(item);
			}
		}
		#endregion
	}
}
