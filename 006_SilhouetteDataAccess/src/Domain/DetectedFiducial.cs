/*
 * Wraps one stored row of a detected fiducial (an image-capture link, center and two edge
 * coordinates, and an outline point list kept as bytes) as a domain object that can be created,
 * loaded, saved and deleted. Factory and Load methods produce instances; the Row setter keeps a
 * snapshot of loaded rows, and that snapshot drives both IsDirty and the audit diff. Save and
 * Delete first build audit items by comparing the current row with the snapshot, then hand them to
 * AuditLog before calling the database table. After a successful Save the snapshot is refreshed,
 * so each later Save audits only changes made since then.
 */
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.Processing.ImageProcessing;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Security.Claims;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
    public class DetectedFiducial : IDomainObject
        , ISoftDeletableDomainObject
        
        , IVersioned
    {
		#region Published properties

		/// <summary>
		/// Current values; read by every published property and written to the database on Save.
		/// </summary>
		private RowClasses.DetectedFiducial_rowdata row;
		/// <summary>
		/// Snapshot taken on load and after each Save; null means the object has never been stored,
		/// which PopulateAuditItems treats as an insert.
		/// </summary>
		private RowClasses.DetectedFiducial_rowdata originalRow;


		public System.Guid ImageCaptureId
        {
            get { return this.Row.imageCaptureFk; }
        }


        public (double X, double Y) Center
        {
            get { return (this.Row.centerX, this.Row.centerY); }

        }

        public (double X, double Y) Edge1
        {
            get { return (this.Row.edge1X, this.Row.edge1Y); }

        }

        public (double X, double Y) Edge2
        {
            get { return (this.Row.edge2X, this.Row.edge2Y); }

        }

        public List<PointF> Points
        {
            // The outline is stored in the row as a byte array and converted to a point list on
            // every read; CreateNew performs the reverse conversion.
            get { return Converter.GetFloat_01_PointListFromByteArray(this.Row.points); }

        }

        public bool IsDeleted
        {
            get { return this.Row.isDeleted; }
        }
		#endregion // Published properties

		#region Edit methods
		/// <summary>
		/// Create a new instance of the DetectedFiducial class
		/// </summary>
		public static DetectedFiducial CreateNew(Guid imageCaptureId, (double X, double Y) center, (double X, double Y) edge1, (double X, double Y) edge2, List<PointF> points)
        {
            // A null point list becomes an empty list, so the byte converter always receives a
            // list.
            var safePoints = points ?? new List<PointF>();
            // The object initializer sets IsNew before the row field, and no snapshot is taken, so
            // the first Save inserts and audits every column as new.
            return new DetectedFiducial()
            {
                IsNew = true
                ,row = new RowClasses.DetectedFiducial_rowdata()
                {
                    imageCaptureFk = imageCaptureId
                    , edge1X = edge1.X
                    , edge1Y = edge1.Y
                    , edge2X = edge2.X
                    , edge2Y = edge2.Y
                    , centerX = center.X
                    , centerY = center.Y
                    , points = Converter.GetBytesFromFloatPointList(safePoints)
                }
            };
        }

        public static DetectedFiducial CreateNew(Guid imageCaptureId, Fiducial fiducial)
        {
            // Outline coordinates are cast to float, so precision is reduced; for example,
            // 1.23456789012 is stored as about 1.2345679.
            var points = new List<PointF>(fiducial.Outline.Length);
            foreach (var p in fiducial.Outline)
                points.Add(new PointF((float)p.X, (float)p.Y));
            return CreateNew(imageCaptureId, (fiducial.Center.X, fiducial.Center.Y), (fiducial.Edge1.X, fiducial.Edge1.Y), (fiducial.Edge2.X, fiducial.Edge2.Y), points);
        }

        public static DetectedFiducial GetByImageCaptureId(Guid imageCaptureId)
        {
            // Returns null when the table call yields no row, because Load maps a null row to
            // null.
            var row = Database.Instance.DetectedFiducial.SelectByImageCaptureId(imageCaptureId);
            return Load(row);
        }

        #endregion	// Edit methods
		#region Concurrency control members
		

		public Guid Id
        {
            get { return this.Row.id; }
        }

		public LoggingType LoggingType
        {
            get { return LoggingType.DetectedFiducial; }
        }

		
		
		

		/// <summary>
		/// Gets or internally sets the row data object holding the current values of the domain object. Unless the
		/// domain object is new, a copy of the row is kept as the original row for change tracking.
		/// </summary>
		public Silhouette.DataAccess.Domain.RowClasses.DetectedFiducial_rowdata Row
		{
			get { return this.row; }
			internal set
			{
				this.row = value;
                // Loaded objects get a snapshot here, but new objects don't, so IsDirty and the
                // audit diff treat them as never stored.
                this.originalRow = (value != null && this.IsNew == false) ? value.Clone(false) : null;
			}
		}


		public long Version
		{
			// Ticks of the server change date, so two loads of the same row report the same
			// Version until the server updates that date.
			get { return this.Row.serverChangeDate.ToUnixTimeTicks(); }
		}


		#endregion	// Concurrency control members

		#region Persistence methods

		public bool IsNew
		{
			get;
			protected set;
		}


		public bool IsDirty
		{
			// A new object is always dirty; otherwise the row is compared with the snapshot using
			// the row type's Equals.
			get { return this.IsNew || this.row.Equals(this.originalRow) == false; }
		}

		/// <summary>
		/// Gets a value that indicates whether the primary key of the domain object is undefined.
		/// </summary>
		public static bool IsUndefinedId(Guid id)
		{
			// Guid.Empty is the only value treated as undefined.
			return id.Equals(Guid.Empty);
		}

		public static DetectedFiducial Load(Guid id)
		{
			// A missing id flows through Load(row), which returns null.
			return Load(Database.Instance.DetectedFiducial.select(id));
		}

		/// <summary>
		/// Loads an existing domain object. This method assumes that the data row passed in has been read from the
		/// database. In other words, this is not to create a new DetectedFiducial domain object.
		/// </summary>
		public static DetectedFiducial Load(Silhouette.DataAccess.Domain.RowClasses.DetectedFiducial_rowdata row)
		{
			if (row == null)
				return null;

                // IsNew is still false here, so assigning Row takes the change-tracking snapshot.
                DetectedFiducial newInstance = new DetectedFiducial();
                newInstance.Row = row;
                return newInstance;
		}


		/// <summary>
		/// Saves changes to or inserts this domain object depending on whether the IsNew property indicates this is the
		/// first time it's been saved.
		/// </summary>
		public void Save(bool logChanges)
		{
			// Auditing runs before the write and compares against the snapshot from the last load
			// or Save; if the database call then throws, the items have already been passed to
			// LogChanges.
			if (logChanges)
            {
                this.PopulateAuditItems(false);

                if (this.auditItems.Count > 0)
                    AuditLog.LogChanges(this.auditItems);
            }

            if (this.IsNew)
			{
				
				try
				{
					Database.Instance.DetectedFiducial.insert(this.Row);
				}
				catch (Exception e)
				{
					throw;
				}
				// Cleared only after the insert succeeds, so a failed insert leaves the object new
				// and a retry inserts again.
				this.IsNew = false;
			}
			else
			{
                Database.Instance.DetectedFiducial.update(this.Row);
			}

            // Resetting the baseline makes IsDirty false and keeps the next Save from logging the
            // same changes again.
            this.originalRow = this.row.Clone(false);
		}


		public void Delete(bool hardDelete)
		{
			// The single-argument overload always writes audit entries.
			this.Delete(hardDelete, true);
		}

		public void Delete(bool hardDelete, bool logChanges)
		{
            if (logChanges)
            {
                // Marking the row before auditing lets the update branch record isDeleted changing
                // from "False" to "True".
                if (hardDelete == false)
                    this.row.isDeleted = true;

                this.PopulateAuditItems(hardDelete);

                if (this.auditItems.Count > 0)
                    AuditLog.LogChanges(this.auditItems);
            }

        	                    // Only the id and the hard-delete flag are passed; other field
        	                    // changes in the row are not written by this call.
        	                    Database.Instance.DetectedFiducial.delete(this.Row.id, hardDelete);
		}
		#endregion	// Persistence methods

		#region Audit Log Functions
        /// <summary>
        /// Reused across calls; PopulateAuditItems clears it first, so each LogChanges call
        /// receives only the current operation's entries.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        private void PopulateAuditItems(bool hardDelete)
        {
            // The ambient AuditContext user takes priority; the current claims principal is used
            // only when no context or user is set.
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            this.auditItems.Clear();

            if (this.Row == null && this.originalRow == null)
                return;

            var actionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            var type = AuditLog.GetLoggingType(this.LoggingType);


            // Falls back to the snapshot's id when no current row exists.
            var objectId = this.Row != null ? this.Row.id : this.originalRow.id;
            
            if (this.originalRow == null)
            {
                // This is an insert for which we track every property
                
                AddAuditItemIfRequired(identity, objectId, type, "id", AuditLogControlIds.DetectedFiducial.Id, null, this.Row.id, true, actionId);
                // Guid columns such as imageCaptureFk resolve to the Guid? overload, because Guid?
                // is a better conversion target than object; the double columns use the object
                // overload.
                AddAuditItemIfRequired(identity, objectId, type, "imageCaptureFk", AuditLogControlIds.DetectedFiducial.ImageCaptureFk, null, this.Row.imageCaptureFk, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "edge1X", AuditLogControlIds.DetectedFiducial.Edge1X, null, this.Row.edge1X, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "edge1Y", AuditLogControlIds.DetectedFiducial.Edge1Y, null, this.Row.edge1Y, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "edge2X", AuditLogControlIds.DetectedFiducial.Edge2X, null, this.Row.edge2X, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "edge2Y", AuditLogControlIds.DetectedFiducial.Edge2Y, null, this.Row.edge2Y, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "centerX", AuditLogControlIds.DetectedFiducial.CenterX, null, this.Row.centerX, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "centerY", AuditLogControlIds.DetectedFiducial.CenterY, null, this.Row.centerY, true, actionId);
                // The byte-array outline is recorded as Base64 text.
                AddAuditItemIfRequired(identity, objectId, type, "points", AuditLogControlIds.DetectedFiducial.Points, null, this.Row.points, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "modSyncState", AuditLogControlIds.DetectedFiducial.ModSyncState, null, this.Row.modSyncState, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "isDeleted", AuditLogControlIds.DetectedFiducial.IsDeleted, null, this.Row.isDeleted, true, actionId);
                
                // Returning here keeps an insert from also being treated as an update.
                return;
            }


            if (this.Row == null || hardDelete)
            {
                // This is a hard delete (or the row is gone) for which we track every property

                AddAuditItemIfRequired(identity, objectId, type, "id", AuditLogControlIds.DetectedFiducial.Id, this.originalRow.id, null, true, actionId);
                // Old values come from the snapshot and new values are null, so every column is
                // logged as removed.
                AddAuditItemIfRequired(identity, objectId, type, "imageCaptureFk", AuditLogControlIds.DetectedFiducial.ImageCaptureFk, this.originalRow.imageCaptureFk, null, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "edge1X", AuditLogControlIds.DetectedFiducial.Edge1X, this.originalRow.edge1X, null, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "edge1Y", AuditLogControlIds.DetectedFiducial.Edge1Y, this.originalRow.edge1Y, null, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "edge2X", AuditLogControlIds.DetectedFiducial.Edge2X, this.originalRow.edge2X, null, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "edge2Y", AuditLogControlIds.DetectedFiducial.Edge2Y, this.originalRow.edge2Y, null, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "centerX", AuditLogControlIds.DetectedFiducial.CenterX, this.originalRow.centerX, null, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "centerY", AuditLogControlIds.DetectedFiducial.CenterY, this.originalRow.centerY, null, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "points", AuditLogControlIds.DetectedFiducial.Points, this.originalRow.points, null, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "modSyncState", AuditLogControlIds.DetectedFiducial.ModSyncState, this.originalRow.modSyncState, null, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "isDeleted", AuditLogControlIds.DetectedFiducial.IsDeleted, this.originalRow.isDeleted, null, true, actionId);
                
                return;
            }

            // This is an update for which we track only changed columns
            
            AddAuditItemIfRequired(identity, objectId, type, "id", AuditLogControlIds.DetectedFiducial.Id, this.originalRow.id, this.Row.id, false, actionId);
            // With logAll false, only columns whose text differs are logged; for example, edge1X
            // changing from 10.5 to 10.75 yields one item "10.5" to "10.75", and an unchanged
            // outline gives identical Base64 and is skipped.
            AddAuditItemIfRequired(identity, objectId, type, "imageCaptureFk", AuditLogControlIds.DetectedFiducial.ImageCaptureFk, this.originalRow.imageCaptureFk, this.Row.imageCaptureFk, false, actionId);
            AddAuditItemIfRequired(identity, objectId, type, "edge1X", AuditLogControlIds.DetectedFiducial.Edge1X, this.originalRow.edge1X, this.Row.edge1X, false, actionId);
            AddAuditItemIfRequired(identity, objectId, type, "edge1Y", AuditLogControlIds.DetectedFiducial.Edge1Y, this.originalRow.edge1Y, this.Row.edge1Y, false, actionId);
            AddAuditItemIfRequired(identity, objectId, type, "edge2X", AuditLogControlIds.DetectedFiducial.Edge2X, this.originalRow.edge2X, this.Row.edge2X, false, actionId);
            AddAuditItemIfRequired(identity, objectId, type, "edge2Y", AuditLogControlIds.DetectedFiducial.Edge2Y, this.originalRow.edge2Y, this.Row.edge2Y, false, actionId);
            AddAuditItemIfRequired(identity, objectId, type, "centerX", AuditLogControlIds.DetectedFiducial.CenterX, this.originalRow.centerX, this.Row.centerX, false, actionId);
            AddAuditItemIfRequired(identity, objectId, type, "centerY", AuditLogControlIds.DetectedFiducial.CenterY, this.originalRow.centerY, this.Row.centerY, false, actionId);
            AddAuditItemIfRequired(identity, objectId, type, "points", AuditLogControlIds.DetectedFiducial.Points, this.originalRow.points, this.Row.points, false, actionId);
            AddAuditItemIfRequired(identity, objectId, type, "modSyncState", AuditLogControlIds.DetectedFiducial.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, actionId);
            AddAuditItemIfRequired(identity, objectId, type, "isDeleted", AuditLogControlIds.DetectedFiducial.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, actionId);
            
            return;
        }

        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Byte arrays become Base64, and other values are formatted with invariant culture so
            // 10.5 is always "10.5", never "10,5"; null becomes an empty string, which makes null
            // and empty text compare equal.
            var oldValueText = oldValue is byte[] ? System.Convert.ToBase64String((byte[])oldValue) : oldValue != null ? System.Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            var newValueText = newValue is byte[] ? System.Convert.ToBase64String((byte[])newValue) : newValue != null ? System.Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            // Inserts and hard deletes pass logAll true, so they log even when both texts match.
            if (!logAll && oldValueText == newValueText)
                return;

            // The timestamp comes from the NodaTime system clock at the moment each item is built,
            // so items in one call can differ slightly.
            var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueText, newValueText, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
            this.auditItems.Add(item);
        }

        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Guids use the default hyphenated format, and a missing value becomes an empty
            // string.
            var oldValueText = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var newValueText = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (!logAll && oldValueText == newValueText)
                return;

            // Unlike the object overload, which passes null in this argument slot, this overload
            // passes the new Guid value there.
            var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueText, newValueText, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
            this.auditItems.Add(item);
        }
        #endregion // Audit Log Functions
    }
}
