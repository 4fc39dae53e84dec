/*
 * Wraps one image-format database row as a domain object and keeps a process-wide cache of every
 * format, filled on first use and searched by id or by ImageType. Each instance keeps two copies
 * of its row: the live one that getters read and a snapshot taken when a stored row is attached or
 * after each save. Save and Delete compare those two copies to build audit items and log them
 * before writing to the database. The snapshot therefore decides whether the log shows a creation,
 * a removal or only changed fields. Save and Delete leave the cache alone, and only
 * ResetFormatCache makes the next lookup read the rows again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Common.Util;
using Silhouette.Shared.Security;
using NodaTime;


namespace Silhouette.DataAccess.Domain
{
	public class ImageFormat : Framework.IDomainObject, Framework.ISoftDeletableDomainObject, IVersioned
	{
		#region Fields

		/// <summary>
		/// Live row that every property getter reads and that Save and Delete write.
		/// </summary>
		private ImageFormat_rowdata row;
		/// <summary>
		/// Snapshot of the row as last loaded or saved. It is null while the object is new, which
		/// PopulateAuditItems treats as a creation.
		/// </summary>
		private ImageFormat_rowdata originalRow;

		#endregion Fields


		#region Properties

		/// <summary>
		/// Lazily built list of every image format. ResetFormatCache replaces it as a whole rather
		/// than clearing it.
		/// </summary>
		internal static Lazy<IReadOnlyCollection<ImageFormat>> ImageFormats { get; set; }

		public string Description
		{
			get { return Row.description; }
		}

		public bool ShowInBucket
		{
			get { return Row.showInBucket; }
		}

		public bool AllowTracing
		{
			get { return Row.allowTracing; }
		}

		public bool HasLaserDetection
		{
			get { return Row.hasLaserDetection; }
		}

		public ImageType ImageType
		{
			// The stored integer is cast straight to ImageType, and a value with no matching enum
			// member still casts without error.
			get { return (ImageType)this.Row.format; }
		}

		#endregion Properties


		#region Constructors

        /// <summary>
        /// Gives ImageFormats a Lazy before any static member runs, so the lookups below never find
        /// the property null.
        /// </summary>
        static ImageFormat()
        {
            ResetFormatCache();
        }

        internal static void ResetFormatCache()
        {
            // No query runs here. The first read of ImageFormats.Value selects all rows, turns
            // each into an ImageFormat through Load and keeps the array until the next reset.
            // Lazy's default mode runs this factory once even when first reads happen at the same
            // time.
            ImageFormats = new Lazy<IReadOnlyCollection<ImageFormat>>(() => Database.Instance.ImageFormat.select().Select(Load).ToArray());
        }
		#endregion Constructors


		#region Public instance methods

        /// <summary>
        /// Builds an unsaved format. IsNew is assigned before Row in the initializer, so the Row
        /// setter leaves the snapshot null and the first Save inserts and logs every field as
        /// created. The new object is not added to the cached list.
        /// </summary>
        public static ImageFormat CreateNew(Guid id, string description, bool allowTracing, bool hasLaserDetection, bool showInBucket, ImageType format)
		{
            var imageFormat = new ImageFormat
            {
                IsNew = true,
                Row = new ImageFormat_rowdata
                {
                    id = id,
                    allowTracing = allowTracing,
                    description = description,
                    hasLaserDetection = hasLaserDetection,
                    showInBucket = showInBucket,
                    format = (int)format
                }
            };
			imageFormat.Row.id = id;
			return imageFormat;
		}
        
        /// <param name="image">The image to lookup</param>
        /// <returns>The Guid identifying the given imageFormat.</returns>
        public static Guid GetId(ImageType image)
        {
            // Throws ArgumentException, through GetImageFormat, when no cached format has that
            // type.
            return GetImageFormat(image).Id;
        }

        public static ImageFormat GetImageFormat(Guid imageFormatId)
        {
            // Searches the cached list, not the database, so a row stored after the first cache
            // read is found only after ResetFormatCache. A miss throws rather than returning null.
            return ImageFormats.Value.FirstOrDefault(x => x.Id == imageFormatId) ?? throw new ArgumentException("Unsupported image format");
        }

        public static ImageFormat GetImageFormat(ImageType imageFormatType)
        {
            // Compares the raw stored integer with the enum value. If several rows share a format,
            // the first one in cached order wins.
            return ImageFormats.Value.FirstOrDefault(x => x.Row.format == (int) imageFormatType) ?? throw new ArgumentException($"Unsupported image format: '{imageFormatType}'");
        }

        #endregion Public static methods


        #region Domain Properties

        public Guid Id
		{
			get { return Row.id; }
		}

        public LoggingType LoggingType
        {
            get { return LoggingType.ImageFormat; }
        }

        public ImageFormat_rowdata Row
		{
			get { return this.row; }
			internal set
			{
				this.row = value;
				// A snapshot is taken only for a row attached to an object that is not new. Loaded
				// objects therefore start clean, and new ones have no baseline.
				if (value != null && !this.IsNew)
				{
					originalRow = value.Clone(false);
				}
				else
				{
					originalRow = null;
				}
			}
		}

		public long Version
		{
			// Derived from the row's server change date, so the version stays the same until that
			// column changes.
			get { return this.Row.serverChangeDate.ToUnixTimeTicks(); }
		}

		#endregion Domain Properties


		#region Domain Operations

		public bool IsNew { get; protected set; }

		public bool IsDirty
		{
			// Relies on the row type's Equals against the snapshot. A new object counts as dirty
			// whatever its fields hold.
			get { return IsNew || !row.Equals(originalRow); }
		}

		public static bool IsUndefinedId(Guid id)
		{
			return id.Equals(Guid.Empty);
		}

        public static ImageFormat Load(Guid id)
        {
            // Reads one row by id. When the lookup yields null, the overload below returns null
            // rather than throwing.
            return Load(Database.Instance.ImageFormat.select(id));
        }


		public static ImageFormat Load(ImageFormat_rowdata row)
		{
			// The initializer leaves IsNew false, so the Row setter snapshots the row and the
			// object starts clean.
			return row == null
				? null
				: new ImageFormat
				{
					Row = row
				};
		}

		/// <summary>
		/// Builds and logs audit items first, then inserts or updates. After a successful insert
		/// the object counts as stored, so a second Save updates.
		/// </summary>
		public void Save(bool logChanges)
		{
			if (logChanges)
			{
				// Passing false means a save is never audited as a removal, so a stored object
				// yields only its changed fields.
				PopulateAuditItems(false);

				if (auditItems.Count > 0)
				{
					Silhouette.DataAccess.Domain.AuditLog.LogChanges(auditItems);
				}
			}

			if (this.IsNew)
			{
				try
				{
					Database.Instance.ImageFormat.insert(Row);
				}
				catch (Exception)
				{
					throw;
				}

				this.IsNew = false;
			}
			else
			{
				Database.Instance.ImageFormat.update(Row);
			}

			// Refreshing the snapshot after the write makes IsDirty false and makes the next audit
			// diff start from what was saved.
			this.originalRow = row.Clone(false);
		}

		public void Delete(bool hardDelete)
		{
			// Audits by default. Use the overload below with false to skip logging.
			Delete(hardDelete, true);
		}

		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				if (!hardDelete)
				{
					// The flag is set on the in-memory row inside the logging branch, so the audit
					// diff records isDeleted changing.
					this.row.isDeleted = true;
				}

				// A hard delete logs every snapshot field as removed. A soft delete logs the
				// changed fields, which include isDeleted and any unsaved edits.
				PopulateAuditItems(hardDelete);

				if (auditItems.Count > 0)
				{
					Silhouette.DataAccess.Domain.AuditLog.LogChanges(auditItems);
				}
			}

			// Only the id and the hard-delete flag reach this call. Other unsaved edits to the row
			// are not written here.
			Database.Instance.ImageFormat.delete(this.Row.id, hardDelete);
		}

        /// <summary>
        /// Buffer reused by every save and delete. It is cleared at the start of each
        /// PopulateAuditItems call, so it holds only the latest batch.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

		private void PopulateAuditItems(bool hardDelete)
		{
            // The ambient audit context's user wins. Otherwise the user comes from the current
            // claims principal.
            var auditUser = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

			auditItems.Clear();

			if (this.Row == null && this.originalRow == null)
			{
				return;
			}

            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            var loggingType = AuditLog.GetLoggingType(this.LoggingType);
			// For a removal with no live row, the id comes from the snapshot.
			var objectId = Row != null
				? Row.id
				: originalRow.id;

			// No snapshot means a creation, so each field is logged with an empty old value and
			// logAll true. Row cannot be null here because the both-null case returned above.
			if (originalRow == null)
			{
                // The Guid arguments select the Guid? overload, which also hands the new Guid
                // itself to LogItems.
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "id", AuditLogControlIds.ImageFormat.Id, (Guid?) null, Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "format", AuditLogControlIds.ImageFormat.Format, null, Row.format, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "allowTracing", AuditLogControlIds.ImageFormat.AllowTracing, null, Row.allowTracing, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "hasLaserDetection", AuditLogControlIds.ImageFormat.HasLaserDetection, null, Row.hasLaserDetection, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "showInBucket", AuditLogControlIds.ImageFormat.ShowInBucket, null, Row.showInBucket, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "description", AuditLogControlIds.ImageFormat.Description, null, Row.description, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "modSyncState", AuditLogControlIds.ImageFormat.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "isDeleted", AuditLogControlIds.ImageFormat.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
            }
			else if (this.Row == null || hardDelete)
            {
                // Removal logs each snapshot field with an empty new value, whether or not it
                // changed.
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "id", AuditLogControlIds.ImageFormat.Id, originalRow.id, (Guid?) null, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "format", AuditLogControlIds.ImageFormat.Format, originalRow.format, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "allowTracing", AuditLogControlIds.ImageFormat.AllowTracing, originalRow.allowTracing, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "hasLaserDetection", AuditLogControlIds.ImageFormat.HasLaserDetection, originalRow.hasLaserDetection, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "showInBucket", AuditLogControlIds.ImageFormat.ShowInBucket, originalRow.showInBucket, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "description", AuditLogControlIds.ImageFormat.Description, originalRow.description, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "modSyncState", AuditLogControlIds.ImageFormat.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "isDeleted", AuditLogControlIds.ImageFormat.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
            }
			else
			{
                // For an update, logAll false keeps only fields whose invariant-culture text
                // differs. For example, showInBucket going from True to False gives one item, and
                // an unchanged description gives none.
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "id", AuditLogControlIds.ImageFormat.Id, originalRow.id, Row.id, false, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "format", AuditLogControlIds.ImageFormat.Format, originalRow.format, Row.format, false, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "allowTracing", AuditLogControlIds.ImageFormat.AllowTracing, originalRow.allowTracing, Row.allowTracing, false, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "hasLaserDetection", AuditLogControlIds.ImageFormat.HasLaserDetection, originalRow.hasLaserDetection, Row.hasLaserDetection, false, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "showInBucket", AuditLogControlIds.ImageFormat.ShowInBucket, originalRow.showInBucket, Row.showInBucket, false, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "description", AuditLogControlIds.ImageFormat.Description, originalRow.description, Row.description, false, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "modSyncState", AuditLogControlIds.ImageFormat.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
                AddAuditItemIfRequired(auditUser, objectId, loggingType, "isDeleted", AuditLogControlIds.ImageFormat.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
            }
		}

        private void AddAuditItemIfRequired(AuditLogUser identity,
            Guid objectId,
            string objectType,
            string objectProperty,
            Guid auditLogControlId,
            object oldValue,
            object newValue,
            bool logAll,
            Guid? auditLogActionId = default)
        {
            // Null becomes an empty string, so a null old value and an empty new string compare
            // equal and are skipped unless logAll is set.
            var oldValueString = oldValue != null
                ? Convert.ToString(oldValue, CultureInfo.InvariantCulture)
                : string.Empty;
            var newValueString = newValue != null
                ? Convert.ToString(newValue, CultureInfo.InvariantCulture)
                : string.Empty;
            if (logAll
                || oldValueString != newValueString)
            {
                // Each item is stamped with the current clock instant and the ambient audit action
                // id, which may be null.
                var auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId,
                    objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), auditLogActionId: auditLogActionId);
                this.auditItems.Add(auditItem);
            }
        }

        private void AddAuditItemIfRequired(AuditLogUser identity,
            Guid objectId,
            string objectType,
            string objectProperty,
            Guid auditLogControlId,
            Guid? oldValue,
            Guid? newValue,
            bool logAll,
            Guid? auditLogActionId = default)
        {
            // Guid text uses the default hyphenated format. Unlike the object overload, this one
            // also passes the raw new Guid to LogItems.
            var oldValueString = oldValue != null
                ? oldValue.Value.ToString()
                : string.Empty;
            var newValueString = newValue != null
                ? newValue.Value.ToString()
                : string.Empty;
            if (logAll
                || oldValueString != newValueString)
            {
                var auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, 
                    objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(auditItem);
            }
        }
		#endregion Domain Operations
	}
}
