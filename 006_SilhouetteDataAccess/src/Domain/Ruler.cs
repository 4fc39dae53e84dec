using System;
using System.Collections.Generic;
using System.Drawing;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Domain.RowClasses;
using System.Linq;
using System.Globalization;
using System.Security.Claims;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.Shared.Security;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// Domain object representing a line for measuring purposes over an image capture
	/// </summary>
	public class Ruler
        : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
	    /// <summary>
	    /// Prevents a default instance of the <see cref="Ruler" /> class from being created.
	    /// </summary>
	    Ruler()
        {

        }

	    #region Loading and Creating

	    /// <summary>
	    /// Loads the only not deleted.
	    /// </summary>
	    /// <param name="id">The ruler id.</param>
	    /// <param name="isDeleted">Indicates wether to load the row even if it is marked as deleted.</param>
	    /// <returns>Ruler.</returns>
	    public static Ruler Load(Guid id, Boolean isDeleted)
		{
			// isDeleted is passed straight to the data layer to decide whether soft-deleted rows
			// may be returned.
			return Load(Database.Instance.Ruler.select(id, isDeleted));
		}

        /// <summary>
        /// Create new object for ImageCapture specified
        /// </summary>
        /// <param name="imageCaptureId">ImageCaptureFk of the ImageCapture object</param>
        /// <returns>Ruler</returns>
        public static Ruler CreateNew(Guid imageCaptureId)
        {
            Ruler newRuler = new Ruler();

            // IsNew must be true before Row is assigned so no snapshot is taken and the first
            // audited save logs all fields as new.
            newRuler.IsNew = true;

            Ruler_rowdata row = new Ruler_rowdata();
            row.imageCaptureFk = imageCaptureId;
            newRuler.Row = row;

            return newRuler;
        }

	    /// <summary>
	    /// Selects the by image capture.
	    /// </summary>
	    /// <param name="imageCaptureId">The image capture id.</param>
	    /// <returns>System.Collections.Generic.List&lt;Ruler&gt;.</returns>
	    public static List<Ruler> SelectByImageCapture(Guid imageCaptureId)
        {
           var rows = Database.Instance.Ruler.SelectByImageCapture(imageCaptureId);
           var result = new List<Ruler>(rows.Count);
           foreach (var row in rows)
           {
               // Built directly instead of through Load; the setter still snapshots each row
               // because IsNew is false here.
               var ruler = new Ruler();
               ruler.Row = row;
               result.Add(ruler);
           }

           return result;
        }

	    /// <summary>
	    /// Selects the by image capture ids.
	    /// </summary>
	    /// <param name="imageCaptureIds">The image capture ids.</param>
	    /// <returns>System.Collections.Generic.List&lt;Ruler&gt;.</returns>
	    public static List<Ruler> SelectByImageCaptureIds(IReadOnlyCollection<Guid> imageCaptureIds)
	    {
		    var rulers = new List<Ruler>();

		    // One query per id; an empty collection yields an empty list, and an id that appears
		    // twice adds its rulers twice.
		    foreach (var imgId in imageCaptureIds)
		    {
			    var img = SelectByImageCapture(imgId);
			    if (img != null && img.Any())
			    {
					rulers.AddRange(img);
			    }
		    }

		    return rulers;
	    }
		#endregion

		public System.Guid ImageCaptureFk
		{
			get { return Row.imageCaptureFk; }
		}

		/// <summary>
		/// Gets or sets the points.
		/// </summary>
		/// <value>The points.</value>
	    public List<PointF> Points
	    {
		    get {
				// Decoded from the stored bytes on every read, so each call returns a new list;
				// changing it does not touch the row unless it is assigned back.
				return Converter.GetFloat_01_PointListFromByteArray(Row.points);
		    }
		    set
		    {
				Row.points = Converter.GetBytesFromFloatPointList(value);
				// The cached endpoints are refreshed together with the bytes so Point1 and Point2
				// match the stored points.
				UpdateCachedPointValues(value);
		    }
	    }

	    /// <summary>
	    /// Updates the cached point1 and 2 values when the points are set
	    /// </summary>
	    private void UpdateCachedPointValues(List<PointF> value)
	    {
		    // With fewer than two points both caches fall back to the empty point, so later
		    // getters try to decode again.
		    point1 = new PointF();
		    point2 = new PointF();

		    if (value != null && value.Count >= 2)
		    {
			    point1 = value[0];
				point2 = value[1];
		    }
	    }

		/// <summary>
		/// Gets or sets the value of the first point defining the line.
		/// </summary>
		/// <value>The point1.</value>
	    public PointF Point1
	    {
		    get
		    {
			    // An empty cache also means "not loaded yet", so a real point at (0,0) makes every
			    // read decode the points again.
			    if (point1.IsEmpty)
			    {
				    //Update
					UpdateCachedPointValues(Points);
			    }

			    return point1;
		    }
			// Setting one end rebuilds the list from the other end, read through its getter so the
			// stored value is used when the cache has not been filled yet.
			set { Points = new List<PointF>(new[] {value, Point2}); }
	    }

		/// <summary>
		/// Gets or sets the value of the second point defining the line.
		/// </summary>
		/// <value>The point2.</value>
	    public PointF Point2
	    {
		    get
		    {
			    if (point2.IsEmpty)
			    {
					//Update
					UpdateCachedPointValues(Points);
			    }

			    return point2;
		    }
		    set { Points = new List<PointF>(new[] {Point1, value}); }
	    }

		/// <summary>
		/// Sets the length of the ruler.
		/// </summary>
		/// <param name="newLength">The new calculated length of the line defined by the points.</param>
		public void SetLength(double newLength)
		{
			// Only the stored length changes; it is not worked out from the points, so the caller
			// has to keep the two in step.
			row.length = newLength;
		}

		/// <summary>
		/// Gets the point list as floating point coordinates for the size image specified
		/// </summary>
		/// <param name="imageSize">specified size of the image that the float point list represents</param>
		/// <returns></returns>
	    public List<PointF> GetFloatPixelPoints(Size imageSize)
	    {
		    // Unlike Points, this decode scales to the given image size in pixels.
		    return Converter.GetFloatPointListFromByteArray(Row.points, imageSize);
	    }

	    /// <summary> 
	    /// Gets or sets whether the the ruler should be visible in the viewers
	    /// </summary>
	    public bool Visible
        {
            // Visible lives only on this object; it is not in the row, so it is never saved,
            // audited or counted by IsDirty.
            get { return visible; }
            set { visible = value; }
        }

		/// <summary>
		/// Deletes the ruler with the specified id.
		/// </summary>
		/// <param name="rulerId">The ruler id.</param>
		public static void Delete(Guid rulerId)
		{
			// This static overload takes neither a soft/hard choice nor audit logging, unlike the
			// instance Delete methods.
			Database.Instance.Ruler.delete(rulerId);
		}

    	#region Implements IDomainObject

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
				return LoggingType.Ruler;
			}
		}

		/// <summary>
		/// Gets or sets the row.
		/// </summary>
		/// <value>The row.</value>
        public Ruler_rowdata Row
        {
            get { return row; }
            internal set { 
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
		/// Load the current ruler record given the ruler id
		/// </summary>
		/// <param name="id"> id primary key.</param>
		/// <returns>Ruler.</returns>
        public static Ruler Load(Guid id)
        {
            return Load( Database.Instance.Ruler.select(id));
        }

		/// <summary>
		/// Helper method to instantiate and populate a Ruler object from a 
		/// ruler row object
		/// </summary>
		/// <param name="row">The data row containing the row data.</param>
		/// <returns>Ruler.</returns>
        public static Ruler Load( Ruler_rowdata row )
        {
            if ( row == null ) return null;

            // Loaded rows are not new, so the Row setter takes a snapshot that later audited saves
            // diff against.
            Ruler r = new Ruler {Row = row};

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
				PopulateAuditItems(false);
				if (auditItems.Count > 0)
				{
					// Logged before the insert or update, so a failed write can still leave audit
					// entries.
					AuditLog.LogChanges(auditItems);
				}
			}

			if (IsNew)
			{
				try
				{
					Database.Instance.Ruler.insert(Row);
				}
				catch (Exception)
				{
					throw;
				}

				// IsNew is cleared only after a successful insert, so the next save becomes an
				// update.
				IsNew = false;
			}
			else
			{
				Database.Instance.Ruler.update(Row);
			}

			// The fresh snapshot resets IsDirty and is the baseline for the next audited change.
			originalRow = row.Clone(false);
		}

		/// <summary>
		/// Performs a logical delete by setting isDeleted to true, or
		/// hard delete if instructed via hardDelete argument.
		/// </summary>
		/// <param name="hardDelete">if set to <c>true</c> [hard delete].</param>
		public void Delete(Boolean hardDelete)
        {
	        this.Delete(hardDelete, true);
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
					// The flag changes on the in-memory row only when logging, so the audit shows
					// isDeleted going to true.
					row.isDeleted = true;
				}
				PopulateAuditItems(hardDelete);
				if (auditItems.Count > 0)
				{
					AuditLog.LogChanges(auditItems);
				}
			}

			Database.Instance.Ruler.delete(Row.id, hardDelete);
		}

		/// <summary>
		/// Populates the audit items.
		/// </summary>
		/// <param name="hardDelete">if set to <c>true</c> [hard delete]</param>
		private void PopulateAuditItems(bool hardDelete)
		{
			var identity =
				AuditContext.Current?.User 
					?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();
			auditItems.Clear();
			if (Row == null && originalRow == null)
			{
				return;
			}

			var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
			var typeName = AuditLog.GetLoggingType(this.LoggingType);
			var objectId = Row != null ? Row.id : originalRow.id;
			if (originalRow == null)
			{
				//Nothing to compare to, just record what is there
				AddAuditItemIfRequired(identity, objectId, typeName, "id", AuditLogControlIds.Ruler.Id, default(Guid?), Row.id, true, auditLogActionId);
				// points is a byte array, so its audit text is the converted string of the array,
				// not the coordinates.
				AddAuditItemIfRequired(identity, objectId, typeName, "points", AuditLogControlIds.Ruler.Points, null, Row.points, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "modSyncState", AuditLogControlIds.Ruler.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "isDeleted", AuditLogControlIds.Ruler.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "imageCaptureFk", AuditLogControlIds.Ruler.ImageCaptureFk, default(Guid?), Row.imageCaptureFk, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "length", AuditLogControlIds.Ruler.Length, null, Row.length, true, auditLogActionId);
			}
			else if (Row == null || hardDelete)
			{
				//We only know about the previous record
				AddAuditItemIfRequired(identity, objectId, typeName, "id", AuditLogControlIds.Ruler.Id, originalRow.id, default(Guid?), true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "points", AuditLogControlIds.Ruler.Points, originalRow.points, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "modSyncState", AuditLogControlIds.Ruler.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "isDeleted", AuditLogControlIds.Ruler.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "imageCaptureFk", AuditLogControlIds.Ruler.ImageCaptureFk, originalRow.imageCaptureFk, default(Guid?), true, auditLogActionId);
				// A hard delete logs every old value against an empty new value, as though the
				// record vanished.
				AddAuditItemIfRequired(identity, objectId, typeName, "length", AuditLogControlIds.Ruler.Length, originalRow.length, null, true, auditLogActionId);
			}
			else
			{
				AddAuditItemIfRequired(identity, objectId, typeName, "id", AuditLogControlIds.Ruler.Id, originalRow.id, Row.id, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "points", AuditLogControlIds.Ruler.Points, originalRow.points != null ? System.Convert.ToBase64String(originalRow.points) : null, Row.points != null ? System.Convert.ToBase64String(Row.points) : null, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "modSyncState", AuditLogControlIds.Ruler.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "isDeleted", AuditLogControlIds.Ruler.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "imageCaptureFk", AuditLogControlIds.Ruler.ImageCaptureFk, originalRow.imageCaptureFk, Row.imageCaptureFk, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, typeName, "length", AuditLogControlIds.Ruler.Length, originalRow.length, Row.length, false, auditLogActionId);
			}
		}

		/// <summary>
		/// Adds the audit item if required.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType,
			string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = default)
		{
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


		private System.Drawing.PointF point1;
		private System.Drawing.PointF point2;

		/// <summary>
		/// The visible
		/// </summary>
		private bool visible;

		/// <summary>
		/// The row
		/// </summary>
		private Ruler_rowdata row;

		/// <summary>
		/// The original row
		/// </summary>
		private Ruler_rowdata originalRow;
	}
}
