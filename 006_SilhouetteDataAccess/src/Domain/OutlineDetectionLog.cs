/*
 * Wraps one outline detection log row as a domain object that tracks its own changes and writes
 * audit entries. CreateNew and Load build instances, and the Row setter decides whether a baseline
 * snapshot exists, which drives both IsDirty and which audit branch runs later. Save and Delete
 * first gather per-field audit items by comparing the snapshot with the current row, pass them to
 * AuditLog, and then call the matching insert, update or delete on Database.Instance. Save
 * refreshes the snapshot afterwards, so the next Save audits only the fields changed since then.
 */
namespace Silhouette.DataAccess.Domain
{
	using Framework;
	using Silhouette.DataAccess.Audit;
	using Silhouette.Shared.Security;
	using System;
	using System.Collections.Generic;

	public class OutlineDetectionLog : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		/// <summary>
		/// The live row that callers edit and that Save persists.
		/// </summary>
		private RowClasses.OutlineDetectionLog_rowdata row;
		/// <summary>
		/// Snapshot of the row as last loaded or saved; null means there is no baseline, which
		/// PopulateAuditItems treats as a creation and IsDirty treats as changed.
		/// </summary>
		private RowClasses.OutlineDetectionLog_rowdata originalRow;

		/// <summary>
		/// Reused buffer: PopulateAuditItems clears it on each call, so it only ever holds the
		/// items of the latest Save or Delete.
		/// </summary>
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

		private OutlineDetectionLog()
		{}
		public static OutlineDetectionLog CreateNew
		(
			System.Guid imageCaptureId, 
            Byte[] regionOfInterest, 
            Int32 outputStatus, 
            Byte[] outline, 
            String settings, 
            Int16 boundaryDetectionMethod
		)
		{
			// Object initializer assignments run in written order, so IsNew is already true when
			// the Row setter runs and originalRow stays null; putting Row first would take a
			// snapshot and make the first Save audit a diff instead of a creation.
			return new OutlineDetectionLog
			{
				IsNew = true,
				Row = new RowClasses.OutlineDetectionLog_rowdata
				{
					imageCaptureFk = imageCaptureId,
                    regionOfInterest = regionOfInterest,
                    outputStatus = outputStatus,
                    outline = outline,
                    settings = settings,
                    boundaryDetectionMethod = boundaryDetectionMethod,
				}
			};
		}

		public Guid Id => Row.id;
		/// <summary>
		/// Mapped to a type string by AuditLog.GetLoggingType and passed along with every audit
		/// item.
		/// </summary>
		public LoggingType LoggingType => LoggingType.OutlineDetectionLog;

		public RowClasses.OutlineDetectionLog_rowdata Row
		{
			get { return row;}
			// Taking a clone rather than keeping the same reference matters: edits to row must not
			// reach originalRow, or the diffs in IsDirty and the audit would always come out
			// equal.
			internal set 
			{
				row = value;
				if (value != null && !IsNew)
					originalRow = value.Clone(false);
				else
					originalRow = null;
			}
		}

		public long Version
		{
			// Derives the version from the server change date, so it depends on serverChangeDate
			// being set on the loaded row.
			get{ return Row.serverChangeDate.ToUnixTimeTicks(); }
		}
		public bool IsNew {get; protected set;}

		public bool IsDirty 
		{ 
			get 
			{
				// A new object counts as dirty even when nothing has been edited since CreateNew.
				return IsNew || !row.Equals(originalRow);
			}
		}

		public static bool IsUndefinedId(Guid id)
		{
			return id.Equals(Guid.Empty);
		}

		
		public static OutlineDetectionLog Load(Guid id)
		{
			return Load(Database.Instance.OutlineDetectionLog.select(id));
		}

		/// <summary>
		/// Returns null for a null row, so Load(Guid) yields null when select finds nothing; IsNew
		/// stays false here, so the setter takes a baseline snapshot.
		/// </summary>
		public static OutlineDetectionLog Load(RowClasses.OutlineDetectionLog_rowdata row)
		{
			if( row == null )
				return null;

			OutlineDetectionLog instance = new OutlineDetectionLog();

			instance.Row = row;

			return instance;
		}

		public void Save(bool logChanges)
		{
			// Auditing runs before the database write and always uses hardDelete false, so the
			// result is either the creation branch or the field diff.
			if (logChanges)
			{
				this.PopulateAuditItems(false);
				if (this.auditItems.Count > 0)
					AuditLog.LogChanges(this.auditItems);
			}
			if(IsNew)
			{
				// If insert throws, the exception propagates before IsNew is cleared, so a retried
				// Save still inserts.
				try
				{
					Database.Instance.OutlineDetectionLog.insert(Row);
				}
				catch (System.Exception)
				{
					throw;
				}
				IsNew = false;

			}
			else
			{
				Database.Instance.OutlineDetectionLog.update(Row);
			}

			// Refreshing the baseline after the write makes IsDirty false and makes later audits
			// diff against what was just stored.
			originalRow = row.Clone(false);
		}

		public void Delete(bool hardDelete)
		{
			// The short form always writes audit entries.
			Delete(hardDelete, true);
		}

		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				// A soft delete sets isDeleted on the live row before the diff, so the audit
				// records isDeleted going from False to True.
				if (!hardDelete)
					this.row.isDeleted = true;
				// With hardDelete true, the audit takes the branch that logs every original value
				// with an empty new value.
				this.PopulateAuditItems(hardDelete);
				if (this.auditItems.Count > 0)
					AuditLog.LogChanges(this.auditItems);
			}
			Database.Instance.OutlineDetectionLog.delete(this.Row.id, hardDelete);
		}

        private void PopulateAuditItems(bool hardDelete)
        {
            // An identity from the current AuditContext takes precedence, and the thread's
            // ClaimsPrincipal is used only when none is set.
            var identity = AuditContext.Current?.User ?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();
            auditItems.Clear();
            if ((this.Row == null) && (this.originalRow == null))
                return;
            string objectType = AuditLog.GetLoggingType(this.LoggingType);
            // Prefers the live row's id and falls back to the snapshot's id when the row has been
            // removed.
            System.Guid objectId = this.Row != null ? Row.id : this.originalRow.id;
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            // No baseline means creation: every field is logged with an empty old value, and
            // logAll true keeps even empty or default fields.
            if (this.originalRow == null)
            {
                // Guid-typed fields such as id and imageCaptureFk bind to the Guid? overload,
                // while the other fields are boxed into the object overload.
                AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.Id, null, Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "imageCaptureFk", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.ImageCaptureFk, null, Row.imageCaptureFk, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "regionOfInterest", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.RegionOfInterest, null, Row.regionOfInterest, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "outputStatus", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.OutputStatus, null, Row.outputStatus, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "outline", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.Outline, null, Row.outline, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "settings", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.Settings, null, Row.settings, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "boundaryDetectionMethod", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.BoundaryDetectionMethod, null, Row.boundaryDetectionMethod, true, auditLogActionId);
            }
            else if ((this.Row == null) || (hardDelete))
            {
                AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.Id, this.originalRow.id, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "imageCaptureFk", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.ImageCaptureFk, this.originalRow.imageCaptureFk, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "regionOfInterest", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.RegionOfInterest, this.originalRow.regionOfInterest, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "outputStatus", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.OutputStatus, this.originalRow.outputStatus, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "outline", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.Outline, this.originalRow.outline, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "settings", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.Settings, this.originalRow.settings, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "boundaryDetectionMethod", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.BoundaryDetectionMethod, this.originalRow.boundaryDetectionMethod, null, true, auditLogActionId);
            }
            else
            {
                AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.Id, this.originalRow.id, Row.id, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "imageCaptureFk", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.ImageCaptureFk, this.originalRow.imageCaptureFk, Row.imageCaptureFk, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "regionOfInterest", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.RegionOfInterest, this.originalRow.regionOfInterest, Row.regionOfInterest, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "outputStatus", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.OutputStatus, this.originalRow.outputStatus, Row.outputStatus, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "outline", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.Outline, this.originalRow.outline, Row.outline, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "settings", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.Settings, this.originalRow.settings, Row.settings, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.ModSyncState, this.originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.IsDeleted, this.originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "boundaryDetectionMethod", Silhouette.AuditLog.AuditLogControlIds.OutlineDetectionLog.BoundaryDetectionMethod, this.originalRow.boundaryDetectionMethod, Row.boundaryDetectionMethod, false, auditLogActionId);
            }
        }

        /// <summary>
        /// Compares values through their string forms. Byte arrays become Base64 (bytes 1,2,3 give
        /// "AQID"), other values use invariant culture, and null becomes an empty string, so a
        /// change from null to an empty string or to an empty array produces no item.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, String objectType, String objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Invariant culture keeps numbers and dates the same whatever the thread culture is,
            // so an unchanged value never shows up as a diff.
            string oldStringValue = oldValue is byte[] ? System.Convert.ToBase64String((byte[])oldValue) : oldValue != null ? System.Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            string newStringValue = newValue is byte[] ? System.Convert.ToBase64String((byte[])newValue) : newValue != null ? System.Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            if (logAll || oldStringValue != newStringValue)
            {
                AuditLog.LogItems itemChange = new AuditLog.LogItems(
                    objectId, identity, auditLogControlId, objectProperty, oldStringValue, newStringValue, NodaTime.SystemClock.Instance.GetCurrentInstant(), auditLogActionId: auditLogActionId);
                auditItems.Add(itemChange);
            }
        }
		/// <summary>
		/// Guid variant: uses the default Guid text form, and also hands the raw new Guid to
		/// LogItems, which the object overload does not do.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, String objectType, String objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // A missing Guid becomes an empty string, so creation items show an empty old value
            // and removal items show an empty new value.
            string oldStringValue = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newStringValue = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            if (logAll || oldStringValue != newStringValue)
            {
                AuditLog.LogItems itemChange = new AuditLog.LogItems(
                    objectId, identity, auditLogControlId, objectProperty, oldStringValue, newStringValue, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                auditItems.Add(itemChange);
            }
        }	}
}
