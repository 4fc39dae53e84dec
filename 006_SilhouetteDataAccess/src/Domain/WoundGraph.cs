/*
 * Wraps a wound graph row as a change-tracked domain object whose saves and deletes are written to
 * the audit log. Load wraps a row fetched from Database.Instance and snapshots it into
 * originalRow, while SelectAllWoundGraph returns raw rows without wrapping them. Save and Delete
 * compare row with originalRow to fill auditItems, pass those to AuditLog, and then call the
 * store. Save refreshes the snapshot afterwards, so later saves record only what changed since
 * then. The audited fields are the name, the order index, the visibility flags, the deletion flag,
 * the sync state and the attribute type key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Claims;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
	public class WoundGraph : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		/// <summary>
		/// Live row data; every property reads through it, so an entity built with the bare
		/// constructor and no Row has nothing to read.
		/// </summary>
		private WoundGraph_rowdata row;
		/// <summary>
		/// Snapshot of row as last loaded or saved; a null snapshot makes the audit pass log an
		/// add, a present one lets it diff.
		/// </summary>
		private WoundGraph_rowdata originalRow;

		public WoundGraph()
		{
		}

		#region Properties

		public int OrderIndex
		{
			// Read-only here; the order index changes only by editing the row itself.
			get { return Row.orderIndex; }
		}

		#endregion

		#region Finders

		/// <summary>
		/// Returns row data, not WoundGraph objects, so callers get no change tracking or auditing;
		/// includeDeleted is passed straight to the store query.
		/// </summary>
		public static List<WoundGraph_rowdata> SelectAllWoundGraph(bool includeDeleted = false)
		{
			return Database.Instance.WoundGraph.SelectAllWoundGraph(includeDeleted);
		}
		#endregion

		#region Wrapper properties

		public Guid Id
		{
			get { return this.Row.id; }
		}

		public LoggingType LoggingType
		{
			get { return LoggingType.WoundGraph; }
		}

		#endregion

		#region Implementation

		public WoundGraph_rowdata Row
		{
			get { return this.row; }
			// The snapshot is taken only when IsNew is false, so entities built through Load
			// always start with a clone to compare against; assigning null clears it.
			internal set
			{
				row = value;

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

		public long Version
		{
			get { return Row.serverChangeDate.ToUnixTimeTicks(); }
		}

		public bool IsNew { get; protected set; }

		public bool IsDirty
		{
			// True for new entities; otherwise compares the live row with the snapshot through the
			// row type's Equals, so an unedited loaded entity reports false.
			get { return this.IsNew || !row.Equals(this.originalRow); }
		}

		public static bool IsUndefinedId(Guid id)
		{
			return id.Equals(Guid.Empty);
		}

		public static WoundGraph Load(Guid id)
		{
			// Yields null when select finds no row, because Load(row) returns null for a null row.
			return Load(((IDataAccessBase<WoundGraph_rowdata>)Database.Instance.WoundGraph).select(id));
		}

		public static WoundGraph Load(WoundGraph_rowdata row)
		{
			if (row == null) return null;
			WoundGraph instance = new WoundGraph
				{
					Row = row
				};
			return instance;
		}

		/// <summary>
		/// The audit is built from the pre-save state and written before the store call. Refreshing
		/// the snapshot at the end makes the next Save diff against what was just stored, so a
		/// repeat Save with no edits adds no audit items.
		/// </summary>
		public void Save(bool logChanges)
		{
			if (logChanges)
			{
				this.PopulateAuditItems(false);

				if (this.auditItems.Count > 0)
				{
					AuditLog.LogChanges(this.auditItems);
				}
			}

			if (this.IsNew)
			{
				try
				{
					Database.Instance.WoundGraph.insert(this.Row);
				}
				catch (Exception ex)
				{
					throw;
				}
				// Cleared only after the insert returns; if insert throws, the entity stays new
				// and a retry inserts again rather than updating.
				this.IsNew = false;
			}
			else
			{
				Database.Instance.WoundGraph.update(this.Row);
			}
			originalRow = row.Clone(false);
		}

		public void Delete(bool hardDelete)
		{
			this.Delete(hardDelete, true);
		}

		/// <summary>
		/// With logging on, a soft delete marks the row first and then takes the update branch, so
		/// the log shows isDeleted going False to True plus any unsaved edits. A hard delete takes
		/// the delete branch and logs all twelve original values with empty new values.
		/// </summary>
		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				if (!hardDelete)
				{
					// Only this logging path sets the in-memory flag; the store's delete receives
					// hardDelete regardless.
					this.row.isDeleted = true;
				}

				this.PopulateAuditItems(hardDelete);

				if (this.auditItems.Count > 0)
				{
					AuditLog.LogChanges(this.auditItems);
				}
			}

			((IDataAccessBase<WoundGraph_rowdata>)Database.Instance.WoundGraph).delete(this.Row.id, hardDelete);
		}

		#endregion

		#region AuditLog Support

		/// <summary>
		/// Shared by every audit pass and cleared at its start, so it holds only the most recent
		/// pass's items.
		/// </summary>
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

		/// <summary>
		/// The user comes from the current AuditContext when there is one, else from the current
		/// claims principal. The branch depends on the rows: no snapshot means add, a null Row or
		/// hardDelete means delete, otherwise update. The add and delete branches pass logAll true
		/// and log every field; the update branch logs only differences.
		/// </summary>
		private void PopulateAuditItems(bool hardDelete)
		{
			// Get the AuditLog User for the Current User and Save it on the Audit Item
			AuditLogUser identity = Silhouette.DataAccess.Audit.AuditContext.Current?.User 
															?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();

			auditItems.Clear();

			// With neither row there is nothing to log; the list stays empty and callers skip
			// LogChanges.
			if ((this.Row == null && this.originalRow == null))
			{
				return;
			}

			var actionId = Audit.AuditContext.Current?.AuditAction?.AuditLogActionId;
			var objectType = AuditLog.GetLoggingType(this.LoggingType);
			// Falls back to the snapshot's id when the live row has been cleared.
			var objectId = Row != null ? Row.id : originalRow.id;

			// Reached when Row is set but no snapshot was taken, as when it was assigned while
			// IsNew was true; each field is logged with an empty old value.
			if (originalRow == null)
			{
				// add
				AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.WoundGraph.Id, default(Guid?), Row.id, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "name", AuditLogControlIds.WoundGraph.Name, null, Row.name, true, actionId);
				// Numbers and flags go through the object overload and log as invariant text, such
				// as "3" for orderIndex or "True" for a visibility flag.
				AddAuditItemIfRequired(identity, objectId, objectType, "orderIndex", AuditLogControlIds.WoundGraph.OrderIndex, null, Row.orderIndex, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isAreaVisible", AuditLogControlIds.WoundGraph.IsAreaVisible, null, Row.isAreaVisible, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isMeanDepthVisible", AuditLogControlIds.WoundGraph.IsMeanDepthVisible, null, Row.isMeanDepthVisible, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isMaxDepthVisible", AuditLogControlIds.WoundGraph.IsMaxDepthVisible, null, Row.isMaxDepthVisible, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isVolumeVisible", AuditLogControlIds.WoundGraph.IsVolumeVisible, null, Row.isVolumeVisible, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isPerimeterVisible", AuditLogControlIds.WoundGraph.IsPerimeterVisible, null, Row.isPerimeterVisible, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.WoundGraph.IsDeleted, null, Row.isDeleted, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.WoundGraph.ModSyncState, null, Row.modSyncState, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isAreaReductionVisible", AuditLogControlIds.WoundGraph.IsAreaReductionVisible, null, Row.isAreaReductionVisible, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "attributeTypeKey", AuditLogControlIds.WoundGraph.AttributeTypeKey, default(Guid?), Row.attributeTypeKey, true, actionId);
			}
			else if (Row == null || hardDelete)
			{
				// delete                                       
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "id", AuditLogControlIds.WoundGraph.Id, originalRow.id, null, true, actionId);
				// Every field is logged even when its old text is empty, because logAll is true
				// here.
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "name", AuditLogControlIds.WoundGraph.Name, originalRow.name, null, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "orderIndex", AuditLogControlIds.WoundGraph.OrderIndex, originalRow.orderIndex, null, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "isAreaVisible", AuditLogControlIds.WoundGraph.IsAreaVisible, originalRow.isAreaVisible, null, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "isMeanDepthVisible", AuditLogControlIds.WoundGraph.IsMeanDepthVisible, originalRow.isMeanDepthVisible, null, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "isMaxDepthVisible", AuditLogControlIds.WoundGraph.IsMaxDepthVisible, originalRow.isMaxDepthVisible, null, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "isVolumeVisible", AuditLogControlIds.WoundGraph.IsVolumeVisible, originalRow.isVolumeVisible, null, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "isPerimeterVisible", AuditLogControlIds.WoundGraph.IsPerimeterVisible, originalRow.isPerimeterVisible, null, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "isDeleted", AuditLogControlIds.WoundGraph.IsDeleted, originalRow.isDeleted, null, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "modSyncState", AuditLogControlIds.WoundGraph.ModSyncState, originalRow.modSyncState, null, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "isAreaReductionVisible", AuditLogControlIds.WoundGraph.IsAreaReductionVisible, originalRow.isAreaReductionVisible, null, true, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType,
				                       "attributeTypeKey", AuditLogControlIds.WoundGraph.AttributeTypeKey, originalRow.attributeTypeKey, null, true, actionId);
			}
			else
			{
				// update
				AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.WoundGraph.Id, originalRow.id, Row.id, false, actionId);
				// Only changed fields produce items. For example, renaming "Area" to "Size" while
				// keeping orderIndex 2 yields one item, "Area" to "Size", and an unchanged row
				// yields none.
				AddAuditItemIfRequired(identity, objectId, objectType, "name", AuditLogControlIds.WoundGraph.Name, originalRow.name, Row.name, false, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "orderIndex", AuditLogControlIds.WoundGraph.OrderIndex, originalRow.orderIndex, Row.orderIndex, false, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isAreaVisible", AuditLogControlIds.WoundGraph.IsAreaVisible, originalRow.isAreaVisible, Row.isAreaVisible, false, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isMeanDepthVisible", AuditLogControlIds.WoundGraph.IsMeanDepthVisible, originalRow.isMeanDepthVisible, Row.isMeanDepthVisible, false, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isMaxDepthVisible", AuditLogControlIds.WoundGraph.IsMaxDepthVisible, originalRow.isMaxDepthVisible, Row.isMaxDepthVisible, false, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isVolumeVisible", AuditLogControlIds.WoundGraph.IsVolumeVisible, originalRow.isVolumeVisible, Row.isVolumeVisible, false, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isPerimeterVisible", AuditLogControlIds.WoundGraph.IsPerimeterVisible, originalRow.isPerimeterVisible, Row.isPerimeterVisible, false, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.WoundGraph.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.WoundGraph.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isAreaReductionVisible", AuditLogControlIds.WoundGraph.IsAreaReductionVisible, originalRow.isAreaReductionVisible, Row.isAreaReductionVisible, false, actionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "attributeTypeKey", AuditLogControlIds.WoundGraph.AttributeTypeKey, originalRow.attributeTypeKey, Row.attributeTypeKey, false, actionId);
			}
		}

		/// <summary>
		/// Converts with the invariant culture so numbers and bools compare the same on any
		/// machine; null becomes the empty string, so null and "" count as equal.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
		{
			string sOldValue = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : String.Empty;
			string sNewValue = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : String.Empty;

			if (logAll || sOldValue != sNewValue)
			{
				var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, sOldValue, sNewValue, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
				this.auditItems.Add(item);
			}
		}

		/// <summary>
		/// Used for Guid and Guid? arguments. It formats with Guid's default text form, and unlike
		/// the object overload it also hands the new Guid itself to the log item.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
		{
			string sOldValue = oldValue.HasValue ? oldValue.Value.ToString() : String.Empty;
			string sNewValue = newValue.HasValue ? newValue.Value.ToString() : String.Empty;

			if (logAll || sOldValue != sNewValue)
			{
				var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, sOldValue, sNewValue, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
				this.auditItems.Add(item);
			}
		}

		#endregion
	}
}
