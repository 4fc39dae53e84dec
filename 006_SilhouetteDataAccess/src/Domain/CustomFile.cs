/*
 * Wraps one stored file-metadata row (key, etag, MIME type, file name) in a domain object that
 * tracks whether it is new or edited and audits its changes. CreateNew builds an unsaved object,
 * while GetByKey, SelectAll and Load wrap rows read through Database.Instance.CustomFile and take
 * a snapshot of each. Save and Delete build audit items by comparing the current row with that
 * snapshot and write them before calling insert, update or delete. Deletion is either soft,
 * marking isDeleted, or hard, and the flag is passed on to the database layer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;

using NodaTime;

using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
	public class CustomFile : IDomainObject
    	, IVersioned, ISoftDeletableDomainObject
    {
        #region Constructors

        /// <summary>
        /// Pending audit entries, cleared and refilled by PopulateAuditItems on each audited Save
        /// or Delete.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        /// <summary>
        /// Leaves the row unset; CreateNew and Load assign it before the object is used.
        /// </summary>
        public CustomFile()
        {
        }

        #endregion

        #region CreateNew

        public static CustomFile CreateNew(
            string etag,
            string key,
            string mimeType,
            string filename
            )
        {
            var row = new CustomFile_rowdata
            {
                etag = etag,
                key = key,
                mimeType = mimeType,
                filename = filename,
            };
            // Object initializers assign in order, so IsNew is true before the Row setter runs and
            // originalRow stays null, making the first audited save an insert; swapping the two
            // would snapshot the row, and the save would then be audited as an update with no
            // changed fields.
            return new CustomFile
            {
                IsNew = true,
                Row = row,
            };
        }

        #endregion


	    public static CustomFile GetByKey(string key)
	    {
	        // Null when no row has the key, since Load maps a null row to null.
	        return CustomFile.Load(Database.Instance.CustomFile.GetByKey(key));
	    }

	    /// <summary>
	    /// These accessors read the current row, so they reflect edits not yet saved.
	    /// </summary>
	    public string Etag => this.Row.etag;

	    public string MimeType => this.Row.mimeType;

	    public string Filename => this.Row.filename;

	    public string Key => this.Row.key;

	    /// <summary>
	    /// The same timestamp that Version is derived from.
	    /// </summary>
	    public Instant ServerChangeDate => this.Row.serverChangeDate;

	    public static List<CustomFile> SelectAll()
	    {
	        // Each row goes through Load, so every result starts clean with its own snapshot.
	        return Database.Instance.CustomFile.select().Select(CustomFile.Load).ToList();
	    }

	    #region Fields

        private CustomFile_rowdata row;
        /// <summary>
        /// Snapshot of the row as last loaded or saved, null while unsaved; IsDirty and the audit
        /// diff use it.
        /// </summary>
        private CustomFile_rowdata originalRow;

        #endregion


        #region public Guid Id
        public Guid Id
        {
            get { return this.Row.id; }
        }
        #endregion

        public LoggingType LoggingType
        {
            get { return LoggingType.CustomFile; }
        }
        #region public CustomFile_rowdata Row
        public CustomFile_rowdata Row
        {
            get
            {
                return this.row;
            }

            internal set
            {

                this.row = value;
                // Only an object that is not new gets a cloned snapshot, so later edits to the row
                // do not alter it.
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
        #endregion


        /// <summary>
        /// Gets a reversible value to indicate the version of the database object.
        /// </summary>
        public long Version
        {
            // Ticks since the Unix epoch of the server change time, so an unchanged row keeps the
            // same version.
            get { return this.Row.serverChangeDate.ToUnixTimeTicks(); }
        }

        /// <summary>
        /// Gets a value to determine if this instance is new.
        /// </summary>
        public bool IsNew { get; protected set; }

        public bool IsDirty
        {
            get
            {
                var result = this.IsNew;
                // A new object is always dirty; otherwise dirtiness depends on the row type's
                // Equals against the snapshot.
                result = result || (this.row.Equals(this.originalRow) == false);
                return result;
            }

        }

	
		#region public static bool IsUndefinedId(Guid id)
        /// <summary>
        /// Method to determine if a GUID is the "undefined id" value.
        /// </summary>
        /// <returns></returns>
        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }
        #endregion
		
		#region public static CustomFile Load(Guid id)
		public static CustomFile Load(Guid id)
        {
            return CustomFile.Load(Database.Instance.CustomFile.select(id));
        }
		#endregion
		
		
		#region public static CustomFile Load(CustomFile_rowdata row)
		public static CustomFile Load(CustomFile_rowdata row)
        {
            if (row == null)
            {
                return null;
            }
            var obj = new CustomFile();
            // The Row setter runs with IsNew false, so a loaded object gets a snapshot and reports
            // not dirty.
            obj.Row = row;
            return obj;
        }
		#endregion

        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                // Audit entries are written before the database call; for a new object the null
                // snapshot selects the insert branch.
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
                    Database.Instance.CustomFile.insert(this.Row);
                }
                catch
                {
                    throw;
                }
                // Cleared only once insert returns, so an insert that throws leaves the object
                // new.
                this.IsNew = false;
            }
            else
            {
                Database.Instance.CustomFile.update(this.Row);
            }
            // Re-snapshot after writing so IsDirty turns false and later audits compare against
            // the saved row.
            this.originalRow = this.row.Clone(false);
        }

        #region public Delete overrides
        public void Delete(bool hardDelete)
        {
            // Audit logging defaults to on.
            this.Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                if (!hardDelete)
                {
                    // Marking the row before auditing lets the update branch record isDeleted
                    // changing, e.g. from "False" to "True", together with any other unsaved
                    // edits.
                    this.row.isDeleted = true;
                }
                // With hardDelete true a loaded object takes the delete branch and logs all
                // original fields; with false it takes the update branch.
                this.PopulateAuditItems(hardDelete);

                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            // The hardDelete flag is passed through, so the same call either removes the row or
            // marks it deleted.
            Database.Instance.CustomFile.delete(this.Row.id, hardDelete);
        }
        #endregion


        private void PopulateAuditItems(bool hardDelete)
        {
            // Uses the ambient AuditContext user first, then the current claims principal.
            var identity = (AuditContext.Current?.User) ?? ClaimsPrincipal.Current.GetAuditLogUser();

            this.auditItems.Clear();

            // Nothing to compare when neither a row nor a snapshot exists.
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectType = AuditLog.GetLoggingType(this.LoggingType);
            var objectId = (this.Row != null) ? this.Row.id : this.originalRow.id;

            // only log entire original vs all populated new values Insert or Delete
            if (this.originalRow == null) // INSERT
            {
                // Never-saved object: each of the seven fields is logged with an empty old value.
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.CustomFile.Id, null, this.Row.id, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "key", AuditLogControlIds.CustomFile.Key, null, this.Row.key, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "etag", AuditLogControlIds.CustomFile.Etag, null, this.Row.etag, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "filename", AuditLogControlIds.CustomFile.Filename, null, this.Row.filename, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "mimeType", AuditLogControlIds.CustomFile.MimeType, null, this.Row.mimeType, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.CustomFile.ModSyncState, null, this.Row.modSyncState, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.CustomFile.IsDeleted, null, this.Row.isDeleted, logAll: true, auditLogActionId: auditLogActionId);
            }
            else if (this.Row == null || hardDelete) // DELETE Will log all fields
            {
                // Delete: every original field is logged with an empty new value, changed or not.
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.CustomFile.Id, this.originalRow.id, null, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "key", AuditLogControlIds.CustomFile.Key, this.originalRow.key, null, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "etag", AuditLogControlIds.CustomFile.Etag, this.originalRow.etag, null, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "filename", AuditLogControlIds.CustomFile.Filename, this.originalRow.filename, null, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "mimeType", AuditLogControlIds.CustomFile.MimeType, this.originalRow.mimeType, null, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.CustomFile.ModSyncState, this.originalRow.modSyncState, null, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.CustomFile.IsDeleted, this.originalRow.isDeleted, null, logAll: true, auditLogActionId: auditLogActionId);
            }
            // Update will log audit for fields that have changed
            else
            {
                // Update: only fields whose invariant string forms differ are logged, e.g. a
                // filename going from "a.png" to "b.png" yields one entry.
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id",  AuditLogControlIds.CustomFile.Id, this.originalRow.id, this.Row.id, logAll: false, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "key",  AuditLogControlIds.CustomFile.Key, this.originalRow.key, this.Row.key, logAll: false, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "etag",  AuditLogControlIds.CustomFile.Etag, this.originalRow.etag, this.Row.etag, logAll: false, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "filename",  AuditLogControlIds.CustomFile.Filename, this.originalRow.filename, this.Row.filename, logAll: false, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "mimeType",  AuditLogControlIds.CustomFile.MimeType, this.originalRow.mimeType, this.Row.mimeType, logAll: false, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState",  AuditLogControlIds.CustomFile.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, logAll: false, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted",  AuditLogControlIds.CustomFile.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, logAll: false, auditLogActionId: auditLogActionId);
            }
        }

        /// <summary>
        /// Null becomes an empty string on either side and other values use invariant formatting;
        /// an entry is added when logAll is set or the strings differ, stamped with the current
        /// system-clock instant.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldStr = (oldValue != null) ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            var newStr = (newValue != null) ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            if (logAll || oldStr != newStr)
            {
                var auditItem = new AuditLog.LogItems(
                    objectId, identity, auditLogControlId, objectProperty,
                    oldStr,
                    newStr,
                    SystemClock.Instance.GetCurrentInstant(),
                    null,
                    auditLogActionId);
                this.auditItems.Add(auditItem);
            }
        }
        /// <summary>
        /// Guid and Guid? arguments bind here; it compares the default Guid text and also hands the
        /// new Guid to the entry, where the object overload passes null.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldStr = (oldValue.HasValue) ? oldValue.Value.ToString() : string.Empty;
            var newStr = (newValue.HasValue) ? newValue.Value.ToString() : string.Empty;

            if (logAll || oldStr != newStr)
            {
                var auditItem = new AuditLog.LogItems(
                    objectId, identity, auditLogControlId, objectProperty,
                    oldStr,
                    newStr,
                    SystemClock.Instance.GetCurrentInstant(),
                    newValue,
                    auditLogActionId);
                this.auditItems.Add(auditItem);
            }
        }

    }
}
