/*
 * Wraps one wound attribute row so it can be read, saved and deleted, and builds audit entries
 * from the differences between the live row and a snapshot taken at load or after the last save.
 * Static queries go through the database layer and wrap the rows they get back through Load, while
 * CreateNew builds an object flagged as new with no snapshot. Save and Delete first fill the
 * per-instance audit buffer through PopulateAuditItems, which picks an insert, delete or update
 * comparison from which of the two rows exist, and only then call the database layer.
 * FixDuplicateWoundNotes is a batch clean-up built from Load, Delete and ImageCapture saves.
 */
using log4net;
using NodaTime;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// Every value property reads and writes the wrapped row directly, so an edit counts against
	/// the snapshot in IsDirty and in the next audit diff without further bookkeeping.
	/// </summary>
	public class WoundAttribute : IAttributeDomainObject, IAttribute, IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		/// <summary>
		/// The live row that property setters change; originalRow is a clone of it taken at load or
		/// after a save, and stays null while the object is new.
		/// </summary>
		private WoundAttribute_rowdata row;
		private WoundAttribute_rowdata originalRow;

		private WoundAttribute()
		{
		}

		#region Hooks


		/// <summary>
		/// IsNew is set before Row on purpose: the Row setter only takes a snapshot when IsNew is
		/// false, so originalRow stays null and the first Save audits every field as an insert.
		/// </summary>
		public static WoundAttribute CreateNew(Guid seriesId, Guid attributeTypeId)
		{
			var attribute = new WoundAttribute();
			attribute.IsNew = true;
			attribute.Row = new WoundAttribute_rowdata();
			attribute.Row.seriesFk = seriesId;
			attribute.Row.attributeTypeFk = attributeTypeId;
			return attribute;
		}



		/// <summary>
		/// Each row is wrapped through Load, so every object gets a snapshot and is treated as
		/// existing rather than new.
		/// </summary>
		public static List<WoundAttribute> SelectBySeries(Guid seriesFk)
		{
			return Database.Instance.WoundAttribute.SelectBySeries(seriesFk).Select(Load).ToList();
		}

		#endregion
		/// <summary>
		/// Returns the seriesFk of each matching row, one entry per row with no de-duplication;
		/// excludedSeriesId is passed straight to the query.
		/// </summary>
		public static List<Guid> FindSeriesWithValueForAttributeTypeKey(Guid attributeTypeKey, string value, Guid excludedSeriesId)
		{
			return Database.Instance.WoundAttribute.SelectByAttributeTypeKeyAndValue(attributeTypeKey, value, excludedSeriesId).Select(woundAttribute => woundAttribute.seriesFk).ToList();
		}

		/// <summary>
		/// Returns the raw row rather than a WoundAttribute, so the result has no snapshot or audit
		/// support until it is wrapped with Load.
		/// </summary>
		public static WoundAttribute_rowdata SelectBySeriesAndAttributeType(Guid seriesId, Guid attributeTypeId)
		{
			return Database.Instance.WoundAttribute.SelectBySeriesAndAttributeType(seriesId, attributeTypeId);
		}
		public Guid id
		{
			get
			{
				return row.id;
			}
			set
			{
				row.id = value;
			}
		}
		public bool isDeleted
		{
			get
			{
				return row.isDeleted;
			}
			set
			{
				row.isDeleted = value;
			}
		}
		public Guid attributeTypeFk
		{
			get
			{
				return row.attributeTypeFk;
			}
			set
			{
				row.attributeTypeFk = value;
			}
		}
		public string value
		{
			get
			{
				return row.value;
			}
			set
			{
				row.value = value;
			}
		}
		public NodaTime.Instant serverChangeDate
		{
            get
            {
				return row.serverChangeDate;
            }
		}

		/// <summary>
		/// User-list attributes ignore the stored value string and are built from
		/// WoundAttributeUserList entries looked up by Id; every other data type formats the raw
		/// value from the attribute type, date format and image-capture flag.
		/// </summary>
		public string FormatValue(AttributeType_rowdata attributeType, string dateFormat, bool keepImageCapturesAsListOfIds)
		{
			if (attributeType.dataType == (byte)AttributeTypeDataType.UserList)
			{
				var list = WoundAttributeUserList.GetByWoundAttributeId(this.Id);
				return AttributeTypeUtils.FormatUserList(list);
			}

			return AttributeTypeUtils.FormatValue(this.value, attributeType, dateFormat, keepImageCapturesAsListOfIds);
		}

		#region duplicate wound notes fix
		/// <summary>
		/// removes duplicate notes from a series, 
		/// reassigning any image captures that have been attached to the removed note
		/// </summary>
		public static void FixDuplicateWoundNotes()
		{
			var duplicateWoundAttributes = Database.Instance.WoundAttribute.SelectDuplicateWoundAttributes();
			// Rows count as duplicates of each other only when both series and attribute type
			// match.
			var woundAttributesBySeriesAndProperty = duplicateWoundAttributes.GroupBy(a => new { a.seriesFk, a.attributeTypeFk });
			var imageCaptureTypes = AttributeType.GetAttributeTypesOfType(AttributeTypeDataType.ImageCapture);

			foreach (var list in woundAttributesBySeriesAndProperty)
			{

				var firstInSeries = true;
				//keep only one of each note, the newest one
				var woundAttributeList = list.OrderByDescending(a => a.serverChangeDate).ToArray();

				// Example: rows A, B and C with change dates 3, 1 and 2 sort to A, C, B; A is
				// kept, C and B are soft deleted, and their image captures are pointed at A.
				// OrderByDescending is stable, so rows with equal dates keep their query order.
				foreach (var woundAttribute in woundAttributeList)
				{
					if (firstInSeries == false)
					{
						var wa = WoundAttribute.Load(woundAttribute);
						// Delete(false) is a soft delete with audit logging, which also sets
						// isDeleted on the loaded row before the audit diff is built.
						wa.Delete(false);
						//if this wound attribute is an image capture type, reset any image captures that still have this note to be owned by the most recent note

						if (imageCaptureTypes.Contains(wa.Row.attributeTypeFk))
						{
							var childCaptures = ImageCapture.SelectByWoundAttribute(wa.Id);
							foreach (var captureToFix in childCaptures)
							{
								Log.WarnFormat("Updating image capture {0}: woundAttributeFk {1} -> {2}", captureToFix.Id, captureToFix.Row.woundAttributeFk, woundAttributeList[0].id);
								captureToFix.Row.woundAttributeFk = woundAttributeList[0].id;
								// woundAttributeList[0] is the newest row of the group and the
								// only one left undeleted; saving with logging puts each move in
								// the audit log as well as the warning.
								captureToFix.Save(true);
							}
						}

					}
					else
					{
						firstInSeries = false;
					}
				}

			}
		}

		#endregion duplicate wound notes fix


		/// <summary>
		/// includeDeleted is passed through to the select; Load(Guid) uses the select that takes
		/// only the id.
		/// </summary>
		public static WoundAttribute Load(Guid id, bool includeDeleted)
		{
			return Load(Database.Instance.WoundAttribute.select(id, includeDeleted));
		}

		#region template
		private static readonly ILog Log = LogManager.GetLogger(typeof(WoundAttribute));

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
				return Domain.LoggingType.WoundAttribute;
			}
		}

		/// <summary>
		/// Assigning Row replaces the snapshot: a non-null row on an existing object is cloned,
		/// anything else clears it, so IsNew must be settled before Row is assigned.
		/// </summary>
		public WoundAttribute_rowdata Row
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
		/// Ticks since the Unix epoch of serverChangeDate, so any change to that instant changes
		/// Version.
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
		/// A new object is always dirty; otherwise the live row is compared with the snapshot
		/// through the row type's Equals.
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

		public static WoundAttribute Load(Guid id)
		{
			return Load(Database.Instance.WoundAttribute.select(id));
		}

		/// <summary>
		/// Objects built here keep IsNew false, so the Row setter snapshots the row and later saves
		/// are audited as updates. A null row gives a null result.
		/// </summary>
		public static WoundAttribute Load(WoundAttribute_rowdata row)
		{
			if (row == null)
			{
				return null;
			}

			var newObject = new WoundAttribute();
			newObject.Row = row;
			return newObject;
		}

		/// <summary>
		/// Audit entries are written before the database call, and the snapshot is refreshed only
		/// after insert or update returns, so the next Save diffs against what was just stored.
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
				// The rethrow leaves IsNew true when insert fails, so a later Save tries the
				// insert again.
				try
				{
					Database.Instance.WoundAttribute.insert(this.Row);
				}
				catch (Exception)
				{
					throw;
				}
				this.IsNew = false;
			}
			else
			{
				Database.Instance.WoundAttribute.update(this.Row);
			}

			this.originalRow = this.row.Clone(false);
		}

		public void Delete(bool hardDelete)
		{
			Delete(hardDelete, true);
		}

		/// <summary>
		/// With logChanges false, isDeleted is not set on the row and no audit items are built;
		/// only the database delete runs.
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

			Database.Instance.WoundAttribute.delete(this.Row.id, hardDelete);
		}

		/// <summary>
		/// Shared by Save and Delete; PopulateAuditItems clears it on each call, so it holds only
		/// the entries of the latest operation.
		/// </summary>
		readonly List<AuditLog.LogItems> auditItems  = new List<AuditLog.LogItems>();

		private void PopulateAuditItems(bool hardDelete)
		{

			// The audit context's user is used when present; otherwise the identity comes from the
			// current claims principal.
			var identity = Silhouette.DataAccess.Audit.AuditContext.Current?.User ?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();
			auditItems.Clear();

			// With neither row present the buffer stays empty, so callers write nothing.
			if (Row == null && originalRow == null)
			{
				return;
			}

			var auditLogId = Silhouette.DataAccess.Audit.AuditContext.Current?.AuditAction?.AuditLogActionId;
			var objectType = AuditLog.GetLoggingType(LoggingType);
			var objectId = (Row == null) ? originalRow.id : Row.id;

			// Taken whenever there is no snapshot, which is the state CreateNew leaves; every
			// field is logged with an empty old value.
			if (originalRow == null)
			{
				// insert
				AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.Id, null, Row.id, true, auditLogId);
			AddAuditItemIfRequired(identity, objectId, objectType, "attributeTypeFk", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.AttributeTypeFk, null, Row.attributeTypeFk, true, auditLogId);
			AddAuditItemIfRequired(identity, objectId, objectType, "value", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.Value, null, Row.value, true, auditLogId);
			AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.ModSyncState, null, Row.modSyncState, true, auditLogId);
			AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.IsDeleted, null, Row.isDeleted, true, auditLogId);
			AddAuditItemIfRequired(identity, objectId, objectType, "seriesFk", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.SeriesFk, null, Row.seriesFk, true, auditLogId);
			}
			else if (Row == null || hardDelete)
			{
				// hard delete
				AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.Id, originalRow.id, null, true, auditLogId);
			// Every field of the snapshot is logged with an empty new value, both when the live
			// row is gone and when a hard delete is asked for.
			AddAuditItemIfRequired(identity, objectId, objectType, "attributeTypeFk", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.AttributeTypeFk, originalRow.attributeTypeFk, null, true, auditLogId);
			AddAuditItemIfRequired(identity, objectId, objectType, "value", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.Value, originalRow.value, null, true, auditLogId);
			AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.ModSyncState, originalRow.modSyncState, null, true, auditLogId);
			AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.IsDeleted, originalRow.isDeleted, null, true, auditLogId);
			AddAuditItemIfRequired(identity, objectId, objectType, "seriesFk", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.SeriesFk, originalRow.seriesFk, null, true, auditLogId);
			}
			else
			{
				// update
				AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.Id, originalRow.id, Row.id, false, auditLogId);
			// logAll is false here, so only fields whose string forms differ are logged; isDeleted
			// going from false to true gives one item with old "False" and new "True".
			AddAuditItemIfRequired(identity, objectId, objectType, "attributeTypeFk", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.AttributeTypeFk, originalRow.attributeTypeFk, Row.attributeTypeFk, false, auditLogId);
			AddAuditItemIfRequired(identity, objectId, objectType, "value", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.Value, originalRow.value, Row.value, false, auditLogId);
			AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogId);
			AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogId);
			AddAuditItemIfRequired(identity, objectId, objectType, "seriesFk", Silhouette.AuditLog.AuditLogControlIds.WoundAttribute.SeriesFk, originalRow.seriesFk, Row.seriesFk, false, auditLogId);
			}
		}

		/// <summary>
		/// Used for non-Guid fields such as value and isDeleted; nulls become empty strings and
		/// other values are converted with the invariant culture, so the text does not depend on
		/// the server locale.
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
		/// Guid fields such as id and attributeTypeFk bind to this overload rather than the object
		/// one, and the new Guid is also passed on as newValueObjectId.
		/// </summary>
		private void AddAuditItemIfRequired(Silhouette.Shared.Security.AuditLogUser identity,
											Guid objectId,
											string objectType,
											string objectProperty,
											Guid auditLogControlId,
											Guid? oldValue,
											Guid? newValue, bool logAll, Guid? auditLogActionId = null)
		{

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
