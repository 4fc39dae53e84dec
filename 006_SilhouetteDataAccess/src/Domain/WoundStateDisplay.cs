using NodaTime;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;

namespace Silhouette.DataAccess.Domain
{

	/// <summary>
	/// The wound state display domain object.
	/// </summary>
	public class WoundStateDisplay : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		#region Row object

		/// <summary>
		/// The underlying row object.
		/// </summary>
		private Silhouette.DataAccess.Domain.RowClasses.WoundStateDisplay_rowdata row;
		private Silhouette.DataAccess.Domain.RowClasses.WoundStateDisplay_rowdata originalRow;
		#endregion

		#region Properties
		
		public bool IsActive
		{
			get => row.isActive;
			set => row.isActive = value;
		}
		public Guid AttributeLookupId
		{
			get => row.attributeLookupFk;
			set => row.attributeLookupFk = value;
		}
		#endregion

		#region Fields
		
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

		#endregion

		#region Constructor

		/// <summary>
		/// Private constructor.
		/// </summary>
		private WoundStateDisplay()
		{
			
		}
		
		public static WoundStateDisplay SelectByAttributeLookup(Guid attributeLookupId, bool includeDeleted = false)
		{
			return Load(Database.Instance.WoundStateDisplay.SelectByAttributeLookup(attributeLookupId, includeDeleted));
		}

		public static IReadOnlyList<WoundStateDisplay> SelectAll(bool includedDeleted = false)
		{
			// Soft-deleted rows are excluded unless includedDeleted is true; every row is wrapped
			// through Load, so each object gets its own snapshot.
			return ((IDataAccessBase<WoundStateDisplay_rowdata>)Database.Instance.WoundStateDisplay).select(includedDeleted).Select(Load).ToList();
		}

		public static WoundStateDisplay CreateNew(
			Guid attributeLookupId,
			bool isActive)
		{
			// The field is assigned directly, bypassing the Row setter, so no snapshot is taken.
			// Id is not set here and keeps whatever default the row class gives it.
			return new WoundStateDisplay
			{
				IsNew = true,
				row = new WoundStateDisplay_rowdata
				{
					attributeLookupFk = attributeLookupId,
					isActive = isActive
				}
			};
		}

		#endregion

		#region Auto generated properties

		/// <summary>
		/// Gets the PK ID of the wound state display.
		/// </summary>
		public Guid Id => Row.id;

		/// <summary>
		/// Selects the object type name that every audit entry for this class is filed under.
		/// </summary>
		public LoggingType LoggingType => LoggingType.WoundStateDisplay;
		/// <summary>
		/// Gets the underlying row object.
		/// </summary>
		public Silhouette.DataAccess.Domain.RowClasses.WoundStateDisplay_rowdata Row
		{
			get => row;
			internal set
			{
				row = value;
				// A new object gets no snapshot, so originalRow stays null and the next audit logs
				// every field as created. Load relies on IsNew still being false when Row is
				// assigned.
				originalRow = value != null && !IsNew ? value.Clone(false) : null;
			}
		}

		/// <summary>
		/// Gets a value indicating the version.
		/// </summary>
		public long Version => Row.serverChangeDate.ToUnixTimeTicks();

		/// <summary>
		/// Gets whether this object is in a new state (i.e. hasn't been inserted into the database).
		/// </summary>
		public bool IsNew { get; protected set; }

		/// <summary>
		/// Gets whether this object is dirty (i.e. has unsaved changes). 
		/// </summary>
		public bool IsDirty => this.IsNew || !this.row.Equals(originalRow);

		#endregion

		public static bool IsUndefinedId(Guid id)
		{
			// Guid.Empty marks an id that has not been assigned.
			return id.Equals(Guid.Empty);
		}

		/// <summary>
		/// Creates a WoundStateDisplay object from the database.
		/// </summary>
		/// <param name="id">The wound state display ID</param>
		public static WoundStateDisplay Load(Guid id)
		{
			return Load(((IDataAccessBase<WoundStateDisplay_rowdata>)Database.Instance.WoundStateDisplay).select(id));
		}

		/// <summary>
		/// Creates a WoundStateDisplay object from a given row.
		/// </summary>
		/// <param name="row">The row object</param>
		public static WoundStateDisplay Load(Silhouette.DataAccess.Domain.RowClasses.WoundStateDisplay_rowdata row)
		{
			// A missing row yields null, so the Load and SelectByAttributeLookup callers must
			// handle a null result.
			if (row == null) return null;

			var obj = new WoundStateDisplay();
			obj.Row = row;

			return obj;
		}

		/// <summary>
		/// Persists the current values that are stored against the instance of the class to the database.
		/// </summary>
		public void Save(bool logChanges)
		{
			if (logChanges)
			{
				// Audit entries are written before the insert or update runs, so they are already
				// logged if the database call then throws.
				PopulateAuditItems(hardDelete: false);

				if (auditItems.Count > 0)
					AuditLog.LogChanges(auditItems);
			}

			if (this.IsNew)
			{
				try
				{
					Database.Instance.WoundStateDisplay.insert(Row);
				}
				catch (Exception)
				{
					throw;
				}
				// IsNew is cleared only after a successful insert, so an object whose insert threw
				// is still treated as new on the next Save.
				this.IsNew = false;
			}
			else
			{
				Database.Instance.WoundStateDisplay.update(Row);
			}

			// Re-snapshot after persisting so IsDirty turns false and the next audit diffs against
			// what was just saved rather than the load-time values.
			this.originalRow = this.row.Clone(false);
		}

		public void Delete(bool hardDelete)
		{
			Delete(hardDelete, true);
		}

		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				// isDeleted is set before the audit so the soft delete shows up as a true
				// isDeleted value in the log. The in-memory row is only flagged when logChanges is
				// true.
				if (!hardDelete)
					this.row.isDeleted = true;

				PopulateAuditItems(hardDelete);

				if (auditItems.Count > 0)
					AuditLog.LogChanges(auditItems);
			}

			((IDataAccessBase<WoundStateDisplay_rowdata>)Database.Instance.WoundStateDisplay).delete(this.Row.id, hardDelete);
		}

		/// <summary>
		/// Populates the audit items from the differences between the original row and the current row values.
		/// </summary>
		private void PopulateAuditItems(bool hardDelete)
		{
			// The user from the ambient audit context wins; the current claims principal is used
			// only when no context user is set.
			var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

			// The list is reused across calls, so it is cleared first; an empty list after this
			// method means nothing is logged.
			auditItems.Clear();

			// With neither a current row nor a snapshot there is nothing to compare, so no entries
			// are produced.
			if (Row == null && originalRow == null)
				return;

			var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

			string objectType = AuditLog.GetLoggingType(LoggingType);
			// The id comes from the current row when present and from the snapshot otherwise,
			// because either one may be null.
			Guid objectId = (Row != null ? Row.id : originalRow.id);

			// No snapshot means a creation: every field is logged with an empty old value, and
			// logAll forces entries even where old and new would match.
			if (originalRow == null)
			{
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.id), AuditLogControlIds.WoundStateDisplay.Id, null, Row.id, true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.attributeLookupFk), AuditLogControlIds.WoundStateDisplay.AttributeLookupFk, null, Row.attributeLookupFk, true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.isActive), AuditLogControlIds.WoundStateDisplay.IsActive, null, Row.isActive, true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.isDeleted), AuditLogControlIds.WoundStateDisplay.IsDeleted, null, Row.isDeleted, true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.modSyncState), AuditLogControlIds.WoundStateDisplay.ModSyncState, null, Row.modSyncState, true, auditLogActionId: auditLogActionId);
			}
			else if (Row == null || hardDelete)
			{
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.id), AuditLogControlIds.WoundStateDisplay.Id, originalRow.id, null, true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.attributeLookupFk), AuditLogControlIds.WoundStateDisplay.AttributeLookupFk, originalRow.attributeLookupFk, null, true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.isActive), AuditLogControlIds.WoundStateDisplay.IsActive, originalRow.isActive, null, true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.isDeleted), AuditLogControlIds.WoundStateDisplay.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.modSyncState), AuditLogControlIds.WoundStateDisplay.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId: auditLogActionId);
			}
			else
			{
				// Ordinary update: logAll is false, so only fields whose string forms differ
				// produce entries.
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.id), AuditLogControlIds.WoundStateDisplay.Id, originalRow.id, Row.id, false, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.attributeLookupFk), AuditLogControlIds.WoundStateDisplay.AttributeLookupFk, originalRow.attributeLookupFk, Row.attributeLookupFk, false, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.isActive), AuditLogControlIds.WoundStateDisplay.IsActive, originalRow.isActive, Row.isActive, false, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.isDeleted), AuditLogControlIds.WoundStateDisplay.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId: auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, nameof(Row.modSyncState), AuditLogControlIds.WoundStateDisplay.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId: auditLogActionId);
			}
		}

		/// <summary>
		/// Creates an object representing the change if the string representation of differs between the old value and the new values.
		/// </summary>
		/// <param name="identity">The identity of the current user.</param>
		/// <param name="objectId">The Id of the object.</param>
		/// <param name="objectType">The type of the object.</param>
		/// <param name="objectProperty">The property of the object.</param>
		/// <param name="oldValue">The original value.</param>
		/// <param name="newValue">The new value.</param>
		/// <param name="logAll">Set to <code>true</code> to avoid the string comparison check and log all information.</param>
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
			// Null becomes an empty string. The invariant culture keeps output stable across
			// machines; a bool, for example, is always written as "True" or "False".
			var originalValue = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : String.Empty;
			var updatedValue = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : String.Empty;

			// With logAll false, a change that leaves the string form the same, such as null
			// becoming an empty string, produces no entry.
			if (logAll || originalValue != updatedValue)
			{
				var logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, originalValue, updatedValue, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
				auditItems.Add(logItem);
			}
		}

		/// <summary>
		/// Creates an object representing the change if the string representation of differs between the old value and the new values.
		/// </summary>
		/// <param name="identity">The identity of the current user.</param>
		/// <param name="objectId">The Id of the object.</param>
		/// <param name="objectType">The type of the object.</param>
		/// <param name="objectProperty">The property of the object.</param>
		/// <param name="oldValue">The original value.</param>
		/// <param name="newValue">The new value.</param>
		/// <param name="logAll">Set to <code>true</code> to avoid the string comparison check and log all information.</param>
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
			// Guid fields bind to this overload rather than the object one because the conversion
			// from Guid to Guid? is the better match. Only this overload passes the new Guid
			// through to the log item.
			var originalValue = oldValue.HasValue ? oldValue.Value.ToString() : String.Empty;
			var updatedValue = newValue.HasValue ? newValue.Value.ToString() : String.Empty;

			if (logAll || originalValue != updatedValue)
			{
				var logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, originalValue, updatedValue, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
				auditItems.Add(logItem);
			}
		}
	}
}
