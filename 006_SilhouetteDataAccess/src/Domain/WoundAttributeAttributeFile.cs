/*
 * Represents one link between a wound attribute and an attribute file, stored as a row holding
 * both keys and a soft-delete flag. GetByWoundAttributeId and Load wrap rows read through the
 * database layer, while CreateNew builds an unsaved link. The object keeps the live row and a
 * snapshot of it; Save and Delete compare the two in PopulateAuditItems to record audit entries
 * before calling insert, update or delete, and Save refreshes the snapshot afterwards.
 */
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.DataAccess.Domain
{
	public class WoundAttributeAttributeFile : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		private WoundAttributeAttributeFile_rowdata row;
		/// <summary>
		/// Both key properties read and write the row, so changing them after Load counts against
		/// the snapshot and shows up in the next update audit.
		/// </summary>
		public Guid AttributeFileId
		{ get { return this.Row.attributeFileFk; } set { this.Row.attributeFileFk = value; } }
		public Guid WoundAttributeId
		{ get { return this.Row.woundAttributeFk; } set { this.Row.woundAttributeFk = value; } }
		/// <summary>
		/// Clone of row taken at load or after the last save; null for an unsaved link, which
		/// PopulateAuditItems treats as an insert.
		/// </summary>
		private WoundAttributeAttributeFile_rowdata originalRow;

		private WoundAttributeAttributeFile()
		{
		}

		#region Hooks

		/// <summary>
		/// Each row returned for the wound attribute is wrapped through Load, and the list is
		/// handed out as read-only.
		/// </summary>
		public static IReadOnlyList<WoundAttributeAttributeFile> GetByWoundAttributeId(Guid woundAttributeId)
		{
			return Database.Instance.WoundAttributeAttributeFile.GetByWoundAttributeId(woundAttributeId).Select(Load).ToList();
		}

		/// <summary>
		/// The object initializer assigns IsNew before Row, so the Row setter leaves originalRow
		/// null and the first Save audits an insert. The row's id keeps its default here.
		/// </summary>
		public static WoundAttributeAttributeFile CreateNew(Guid woundAttributeId, Guid attributeFileId)
		{
			return new WoundAttributeAttributeFile()
			{
				IsNew = true,
				Row = new WoundAttributeAttributeFile_rowdata()
				{
					attributeFileFk = attributeFileId,
					woundAttributeFk = woundAttributeId
				}
			};
		}

		#endregion

		#region template

		public Guid Id
		{
			get
			{
				return this.Row.id;
			}
		}

		public LoggingType LoggingType
		{
			get
			{
				return Domain.LoggingType.WoundAttributeAttributeFile;
			}
		}

		/// <summary>
		/// Assigning a row discards the previous snapshot: a non-null row on an existing object is
		/// cloned, while a new object or a null row gets none.
		/// </summary>
		public WoundAttributeAttributeFile_rowdata Row
		{
			get
			{
				return this.row;
			}
			internal set
			{
				this.row = value;

				if (value != null && this.IsNew == false)
				{
					this.originalRow = value.Clone(false);
				}
				else
				{
					this.originalRow = null;
				}
			}
		}

		/// <summary>
		/// Ticks since the Unix epoch of the row's serverChangeDate.
		/// </summary>
		public long Version
		{
			get
			{
				return this.Row.serverChangeDate.ToUnixTimeTicks();
			}
		}

		public bool IsNew { get; protected set; }

		/// <summary>
		/// New links are always dirty; loaded ones compare row with originalRow through the row
		/// type's Equals.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				var result = this.IsNew;

				if (result == false)
				{
					result = this.row.Equals(this.originalRow) == false;
				}

				return result;
			}
		}

		public static bool IsUndefinedId(Guid id)
		{
			return id.Equals(Guid.Empty);
		}

		public static WoundAttributeAttributeFile Load(Guid id)
		{
			return Load(Database.Instance.WoundAttributeAttributeFile.select(id));
		}

		/// <summary>
		/// Returns null for a null row; otherwise the object is treated as existing and its row is
		/// snapshotted.
		/// </summary>
		public static WoundAttributeAttributeFile Load(WoundAttributeAttributeFile_rowdata row)
		{
			if (row == null)
			{
				return null;
			}

			var newObject = new WoundAttributeAttributeFile();
			newObject.Row = row;
			return newObject;
		}

		/// <summary>
		/// Order matters: audit entries are written first, then insert or update runs, then the
		/// snapshot is refreshed so the next save reports only later changes.
		/// </summary>
		public void Save(bool logChanges)
		{
			if (logChanges)
			{
				PopulateAuditItems(false);

				if (auditItems.Count > 0)
				{
					AuditLog.LogChanges(auditItems);
				}
			}

			if (this.IsNew)
			{
				try
				{
					Database.Instance.WoundAttributeAttributeFile.insert(this.Row);
				}
				catch (Exception)
				{
					throw;
				}
				// Reached only when insert returns; a thrown error leaves IsNew true, so a retry
				// inserts again.
				this.IsNew = false;
			}
			else
			{
				Database.Instance.WoundAttributeAttributeFile.update(this.Row);
			}

			this.originalRow = this.row.Clone(false);
		}

		public void Delete(bool hardDelete)
		{
			Delete(hardDelete, true);
		}

		/// <summary>
		/// A logged soft delete sets isDeleted on the live row first so the update diff records it,
		/// while a hard delete logs the whole snapshot as removed. Without logging no audit items
		/// are built and only the database delete runs.
		/// </summary>
		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				if (!hardDelete)
				{
					// we need to log the changes to the deleted flag so setting it to true here and not really deleting it.
					row.isDeleted = true;
				}
				PopulateAuditItems(hardDelete);

				if (auditItems.Count > 0)
				{
					AuditLog.LogChanges(auditItems);
				}
			}

			Database.Instance.WoundAttributeAttributeFile.delete(this.Row.id, hardDelete);
		}

		/// <summary>
		/// Reused across calls and cleared at the start of each PopulateAuditItems, so it never
		/// mixes entries from two operations.
		/// </summary>
		readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

		private void PopulateAuditItems(bool hardDelete)
		{
			// The audit context's user is used when present; otherwise the identity comes from the
			// current claims principal.
			var identity = Silhouette.DataAccess.Audit.AuditContext.Current?.User ?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();
			auditItems.Clear();

			if (Row == null && originalRow == null)
			{
				return;
			}

			var auditLogId = Silhouette.DataAccess.Audit.AuditContext.Current?.AuditAction?.AuditLogActionId;
			var objectType = AuditLog.GetLoggingType(LoggingType);
			var objectId = (Row == null) ? originalRow.id : Row.id;

			// Three cases: no snapshot means an insert with every field logged against an empty
			// old value; a missing row or a hard delete logs every snapshot field against an empty
			// new value; anything else logs only changed fields, because logAll is false.
			if (originalRow == null)
			{
				// insert
				AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.WoundAttributeAttributeFile.Id, null, Row.id, true, auditLogId);
				AddAuditItemIfRequired(identity, objectId, objectType, "woundAttributeFk", Silhouette.AuditLog.AuditLogControlIds.WoundAttributeAttributeFile.WoundAttributeFk, null, Row.woundAttributeFk, true, auditLogId);
				AddAuditItemIfRequired(identity, objectId, objectType, "attributeFileFk", Silhouette.AuditLog.AuditLogControlIds.WoundAttributeAttributeFile.AttributeFileFk, null, Row.attributeFileFk, true, auditLogId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.WoundAttributeAttributeFile.IsDeleted, null, Row.isDeleted, true, auditLogId);
				AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.WoundAttributeAttributeFile.ModSyncState, null, Row.modSyncState, true, auditLogId);
			}
			else if (Row == null || hardDelete)
			{
				// hard delete
				AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.WoundAttributeAttributeFile.Id, originalRow.id, null, true, auditLogId);
				AddAuditItemIfRequired(identity, objectId, objectType, "woundAttributeFk", Silhouette.AuditLog.AuditLogControlIds.WoundAttributeAttributeFile.WoundAttributeFk, originalRow.woundAttributeFk, null, true, auditLogId);
				AddAuditItemIfRequired(identity, objectId, objectType, "attributeFileFk", Silhouette.AuditLog.AuditLogControlIds.WoundAttributeAttributeFile.AttributeFileFk, originalRow.attributeFileFk, null, true, auditLogId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.WoundAttributeAttributeFile.IsDeleted, originalRow.isDeleted, null, true, auditLogId);
				AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.WoundAttributeAttributeFile.ModSyncState, originalRow.modSyncState, null, true, auditLogId);
			}
			else
			{
				// update
				AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.WoundAttributeAttributeFile.Id, originalRow.id, Row.id, false, auditLogId);
				AddAuditItemIfRequired(identity, objectId, objectType, "woundAttributeFk", Silhouette.AuditLog.AuditLogControlIds.WoundAttributeAttributeFile.WoundAttributeFk, originalRow.woundAttributeFk, Row.woundAttributeFk, false, auditLogId);
				AddAuditItemIfRequired(identity, objectId, objectType, "attributeFileFk", Silhouette.AuditLog.AuditLogControlIds.WoundAttributeAttributeFile.AttributeFileFk, originalRow.attributeFileFk, Row.attributeFileFk, false, auditLogId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.WoundAttributeAttributeFile.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogId);
				AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.WoundAttributeAttributeFile.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogId);
			}
		}

		/// <summary>
		/// isDeleted and other non-Guid values come here; a null old value with a new value of true
		/// gives the strings "" and "True", formatted with the invariant culture.
		/// </summary>
		private void AddAuditItemIfRequired(Silhouette.Shared.Security.AuditLogUser identity,
											Guid objectId,
											string objectType,
											string objectProperty,
											Guid auditLogControlId,
											object oldValue,
											object newValue,
											bool logAll,
											Guid? auditLogActionId = null)
		{
			var oldStringValue = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
			var newStringValue = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

			if (logAll || oldStringValue != newStringValue)
			{
				var logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldStringValue, newStringValue, SystemClock.Instance.GetCurrentInstant(), auditLogActionId: auditLogActionId);
				auditItems.Add(logItem);
			}
		}

		/// <summary>
		/// The Guid keys id, woundAttributeFk and attributeFileFk bind to this overload, and the
		/// new key is also passed on as newValueObjectId.
		/// </summary>
		private void AddAuditItemIfRequired(Silhouette.Shared.Security.AuditLogUser identity,
											Guid objectId,
											string objectType,
											string objectProperty,
											Guid auditLogControlId,
											Guid? oldValue,
											Guid? newValue,
											bool logAll,
											Guid? auditLogActionId = null)
		{
			// An unchanged key gives identical strings, so with logAll false no entry is added for
			// it.
			var oldStringValue = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
			var newStringValue = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

			if (logAll || oldStringValue != newStringValue)
			{
				var logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldStringValue, newStringValue, SystemClock.Instance.GetCurrentInstant(), newValueObjectId: newValue, auditLogActionId: auditLogActionId);
				auditItems.Add(logItem);
			}
		}
		#endregion
	}
}
