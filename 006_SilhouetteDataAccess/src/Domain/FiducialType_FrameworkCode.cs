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
	public partial class FiducialType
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
		public LoggingType LoggingType => LoggingType.FiducialType;

		/// <summary>
		/// Stores the data that represents changes made by this class.
		/// </summary>
		public FiducialType_rowdata Row
		{
			get => row;

			internal set
			{
				row = value;

				// New objects get no snapshot, which PopulateAuditItems reads as an insert.
				if (value != null && !IsNew)
				{
					// A separate copy keeps the snapshot from following later edits to row.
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
				// New objects are always dirty; loaded ones compare the row with the snapshot
				// through the row type's Equals.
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
		private RowClasses.FiducialType_rowdata row = null;

		/// <summary>
		/// Once the row has already been read from the database, this
		/// is a copy of the row before any changes that made it to the database.
		/// This is used when performing updates to the database.
		/// </summary>
		private RowClasses.FiducialType_rowdata originalRow = null;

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
				// Audit entries are written before the database call, so a failed insert or update
				// can still leave them behind.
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
					Database.Instance.FiducialType.insert(Row);
				}
				catch (System.Exception)
				{
					throw;
				}

				// Cleared only after the insert succeeds, so a retry still inserts.
				IsNew = false;
			}
			else
			{
				Database.Instance.FiducialType.update(Row);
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
			// isDeleted is set on the row only on the logging path, so the audit diff records the
			// flag change.
			if (logChanges)
			{
				if (!hardDelete)
				{
					row.isDeleted = true;
				}

				PopulateAuditItems(hardDelete);
				if (auditItems.Count > 0)
				{
					AuditLog.LogChanges(auditItems);
				}
			}

			// Deletion is by id only; other unsaved field edits are discarded rather than written.
			Database.Instance.FiducialType.delete(Row.id, hardDelete);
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
			// Falls back to the snapshot id when there is no current row, so a deleted object is
			// still identified.
			var trackedObjectId = Row != null ? Row.id : originalRow.id;
			// No snapshot means the row was never stored, so all fields are logged as created.
			if (originalRow == null)
			{
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"id",
					AuditLogControlIds.FiducialType.Id,
					oldValue: null,
					newValue: Row.id,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"brand",
					AuditLogControlIds.FiducialType.Brand,
					oldValue: null,
					newValue: Row.brand,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"supplierDescription",
					AuditLogControlIds.FiducialType.SupplierDescription,
					oldValue: null,
					newValue: Row.supplierDescription,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"diameter",
					AuditLogControlIds.FiducialType.Diameter,
					oldValue: null,
					newValue: Row.diameter,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"modSyncState",
					AuditLogControlIds.FiducialType.ModSyncState,
					oldValue: null,
					newValue: Row.modSyncState,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"isDeleted",
					AuditLogControlIds.FiducialType.IsDeleted,
					oldValue: null,
					newValue: Row.isDeleted,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"shortName",
					AuditLogControlIds.FiducialType.ShortName,
					oldValue: null,
					newValue: Row.shortName,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"purchasingDetails",
					AuditLogControlIds.FiducialType.PurchasingDetails,
					oldValue: null,
					newValue: Row.purchasingDetails,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"enabled",
					AuditLogControlIds.FiducialType.Enabled,
					oldValue: null,
					newValue: Row.enabled,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"isSystemDefault",
					AuditLogControlIds.FiducialType.IsSystemDefault,
					oldValue: null,
					newValue: Row.isSystemDefault,
					logAll: true,
					auditLogActionId: currentActionId);
			}
			else if (Row == null || hardDelete)
			{
				// All fields are logged with empty new values because the row is being removed.
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"id",
					AuditLogControlIds.FiducialType.Id,
					oldValue: originalRow.id,
					newValue: null,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"brand",
					AuditLogControlIds.FiducialType.Brand,
					oldValue: originalRow.brand,
					newValue: null,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"supplierDescription",
					AuditLogControlIds.FiducialType.SupplierDescription,
					oldValue: originalRow.supplierDescription,
					newValue: null,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"diameter",
					AuditLogControlIds.FiducialType.Diameter,
					oldValue: originalRow.diameter,
					newValue: null,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"modSyncState",
					AuditLogControlIds.FiducialType.ModSyncState,
					oldValue: originalRow.modSyncState,
					newValue: null,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"isDeleted",
					AuditLogControlIds.FiducialType.IsDeleted,
					oldValue: originalRow.isDeleted,
					newValue: null,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"shortName",
					AuditLogControlIds.FiducialType.ShortName,
					oldValue: originalRow.shortName,
					newValue: null,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"purchasingDetails",
					AuditLogControlIds.FiducialType.PurchasingDetails,
					oldValue: originalRow.purchasingDetails,
					newValue: null,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"enabled",
					AuditLogControlIds.FiducialType.Enabled,
					oldValue: originalRow.enabled,
					newValue: null,
					logAll: true,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"isSystemDefault",
					AuditLogControlIds.FiducialType.IsSystemDefault,
					oldValue: originalRow.isSystemDefault,
					newValue: null,
					logAll: true,
					auditLogActionId: currentActionId);
			}
			else
			{
				// Only fields whose string forms differ are logged, so an unchanged save writes
				// nothing to the audit log.
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"id",
					AuditLogControlIds.FiducialType.Id,
					oldValue: originalRow.id,
					newValue: Row.id,
					logAll: false,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"brand",
					AuditLogControlIds.FiducialType.Brand,
					oldValue: originalRow.brand,
					newValue: Row.brand,
					logAll: false,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"supplierDescription",
					AuditLogControlIds.FiducialType.SupplierDescription,
					oldValue: originalRow.supplierDescription,
					newValue: Row.supplierDescription,
					logAll: false,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"diameter",
					AuditLogControlIds.FiducialType.Diameter,
					oldValue: originalRow.diameter,
					newValue: Row.diameter,
					logAll: false,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"modSyncState",
					AuditLogControlIds.FiducialType.ModSyncState,
					oldValue: originalRow.modSyncState,
					newValue: Row.modSyncState,
					logAll: false,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"isDeleted",
					AuditLogControlIds.FiducialType.IsDeleted,
					oldValue: originalRow.isDeleted,
					newValue: Row.isDeleted,
					logAll: false,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"shortName",
					AuditLogControlIds.FiducialType.ShortName,
					oldValue: originalRow.shortName,
					newValue: Row.shortName,
					logAll: false,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"purchasingDetails",
					AuditLogControlIds.FiducialType.PurchasingDetails,
					oldValue: originalRow.purchasingDetails,
					newValue: Row.purchasingDetails,
					logAll: false,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"enabled",
					AuditLogControlIds.FiducialType.Enabled,
					oldValue: originalRow.enabled,
					newValue: Row.enabled,
					logAll: false,
					auditLogActionId: currentActionId);
				AddAuditItemIfRequired(
					authenticatedPrincipal,
					trackedObjectId,
					loggingType,
					"isSystemDefault",
					AuditLogControlIds.FiducialType.IsSystemDefault,
					oldValue: originalRow.isSystemDefault,
					newValue: Row.isSystemDefault,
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
			// Both sides become invariant-culture strings, so a diameter of 2.0 versus 2.00 is
			// logged as a change.
			var newAsString = newValue != null
				? Convert.ToString(newValue, CultureInfo.InvariantCulture)
				: string.Empty;

			// Check if we need to log the items.
			if (logAll || oldAsString != newAsString)
			{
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
			// A missing Guid becomes an empty string before comparison.
			var newAsString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

			// Check if we need to log the items.
			if (logAll || oldAsString != newAsString)
			{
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

				auditItems.Add(item);
			}
		}
		#endregion
	}
}
