/*
 * Wraps an AttributeFile_rowdata record for an uploaded file and tracks its persistence state by
 * keeping a cloned snapshot of the row as it was loaded or last saved. The static finders fetch
 * rows from Database.Instance.AttributeFile and pass each through Load, so every loaded object
 * starts with a baseline snapshot. Save and Delete first build audit items by comparing that
 * snapshot with the current row, then call the data access layer. After a successful save the
 * snapshot is refreshed, so IsDirty and the next audit diff are measured against what was last
 * written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NodaTime;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using CultureInfo = System.Globalization.CultureInfo;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Attribute file (attribute versions)
    /// </summary>
    public class AttributeFile : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        // The file types that have a thumbnail for quick listing in UI
        public static readonly HashSet<FileAttributeFileTypes> FileTypesWithThumbnails = new HashSet
            <FileAttributeFileTypes>
        {
            FileAttributeFileTypes.Image,
            FileAttributeFileTypes.Pdf
        };

        // Private variables
        private AttributeFile_rowdata row;
        /// <summary>
        /// Baseline copy used by IsDirty and PopulateAuditItems; it stays null while the object is
        /// new, which makes auditing log every field as newly created.
        /// </summary>
        private AttributeFile_rowdata originalRow;

        /// <summary>
        /// Reused buffer: PopulateAuditItems clears it on each call before refilling, so it only
        /// ever holds the items of the latest Save or Delete.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        #region Constructors
        private AttributeFile()
        {
        }

        /// <summary>
        /// The object initializer sets IsNew before Row, and that order matters: the Row setter
        /// then sees IsNew as true and leaves originalRow null instead of cloning a baseline.
        /// </summary>
        public static AttributeFile CreateNew(Guid fileId, string fileName, FileAttributeFileTypes fileType,
            string mimeType, DateTime uploadedDate)
        {
            return new AttributeFile
            {
                IsNew = true,
                Row = new AttributeFile_rowdata
                {
                    fileName = fileName,
                    fileType = (int)fileType,
                    id = fileId,
                    mimeType = mimeType,
                    uploadedDate = uploadedDate
                }
            };
        }
        #endregion

        #region Public properties
        public string FileName
        {
            get { return Row.fileName; }
            set { Row.fileName = value; }
        }

        public FileAttributeFileTypes FileType
        {
            // The type is stored as an int; casting an int with no matching enum member yields an
            // unnamed enum value rather than an error.
            get { return (FileAttributeFileTypes)Row.fileType; }
            set { Row.fileType = (int)value; }
        }

        public string MimeType
        {
            get { return Row.mimeType; }
            set { Row.mimeType = value; }
        }

        public string FileSystemFileName
        {
            get
            {
                // Path.GetExtension keeps the dot and the original casing, e.g. FileName
                // "scan.PDF" gives "<Id>.PDF"; a name with no extension gives just the Id.
                return $"{Id}{System.IO.Path.GetExtension(FileName)}";
            }
        }

        public DateTime UploadedDate
        {
            get { return Row.uploadedDate; }
            set { Row.uploadedDate = value; }
        }

        public bool SupportsThumbnail
        {
            // True only for Image and Pdf; any other file type reports no thumbnail.
            get { return FileTypesWithThumbnails.Contains(FileType); }
        }

        public string ThumbnailFileSystemFileName
        {
            get
            {
                // The thumbnail name always ends in .jpg whatever the source type, so a Pdf file's
                // thumbnail is still "<Id>_thumbnail.jpg".
                return $"{Id}_thumbnail.jpg";
            }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// The argument is passed straight through; each returned row is wrapped by Load, so the
        /// objects are not new and carry a baseline snapshot.
        /// </summary>
        public static IReadOnlyList<AttributeFile> GetByPatientAttributeId(Guid noteId)
        {
            return Database.Instance.AttributeFile.GetByPatientAttributeId(noteId).Select(Load).ToList();
        }

        public static IReadOnlyList<AttributeFile> GetByWoundAttributeId(Guid noteId)
        {
            return Database.Instance.AttributeFile.GetByWoundAttributeId(noteId).Select(Load).ToList();
        }

        public static List<AttributeFile> SelectNewOrModifiedAttributeFiles()
        {
            return Database.Instance.AttributeFile.selectNewOrModified().Select(Load).ToList();
        }

        /// <summary>
        /// The cutoff is handed to the data access query unchanged; the selection itself happens
        /// there.
        /// </summary>
        public static IReadOnlyList<AttributeFile> SelectOrphanedAttributeFiles(DateTime olderThanOrEqualToDateTimeUtc)
        {
            return Database.Instance.AttributeFile.SelectOrphanedAttributeFiles(olderThanOrEqualToDateTimeUtc).Select(Load).ToList();
        }

        #endregion

        #region Public Properties

        public Guid Id
        {
            get { return Row.id; }
        }

        public LoggingType LoggingType { get { return LoggingType.AttributeFile; } }

        /// <summary>
        /// Assigning a row on an existing object clones it into originalRow, which sets the
        /// baseline later used for dirty checks and audit diffs.
        /// </summary>
        public AttributeFile_rowdata Row
        {
            get { return row; }
            internal set
            {
                row = value;

                // For entities that are not new, clone the row object for comparison
                if (value != null && IsNew == false) originalRow = value.Clone(false);
                else originalRow = null;
            }
        }



        public long Version
        {
            // Derived from the row's server change date, so the version changes only when that
            // stored date changes.
            get { return Row.serverChangeDate.ToUnixTimeTicks(); }
        }

 
        // Is the object new (not yet persisted)?
        public bool IsNew { get; protected set; }

        // Is the entity dirty?
        public bool IsDirty
        {
            // New objects are always dirty; otherwise the result depends on how the row type's
            // Equals compares the current row with its snapshot.
            get { return IsNew || !row.Equals(originalRow); }
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Returns true if the ID is undefined
        /// </summary>
        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        // Static methods
        public static AttributeFile Load(Guid id)
        {
            // Reads through the IDataAccessBase interface; a missing id comes back as a null row,
            // which Load turns into a null result.
            return Load(((IDataAccessBase<AttributeFile_rowdata>)Database.Instance.AttributeFile).select(id));
        }

        public static AttributeFile Load(AttributeFile_rowdata row)
        {

            if (row == null) return null;

            // IsNew is still false here, so the Row setter clones the row and the object counts as
            // existing and clean.
            AttributeFile obj = new AttributeFile { Row = row };

            return obj;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Persists the object to the database which results in an insert operation
        /// if the object is new and an update operation if the object exists.
        /// </summary>
        public void Save(bool logChanges)
        {
            // Audit items are built and written before the database call, while originalRow still
            // holds the pre-save values needed for the diff.
            if (logChanges)
            {
                PopulateAuditItems(false);
                if (auditItems.Count > 0) AuditLog.LogChanges(auditItems);
            }

            if (IsNew)
            {
                try
                {
                    Database.Instance.AttributeFile.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }
                // IsNew is cleared only after insert returns, so if insert throws the object stays
                // new and a later Save tries the insert again.
                IsNew = false;
            }
            else Database.Instance.AttributeFile.update(Row);

            // Refreshing the snapshot makes IsDirty false and makes the next audit diff start from
            // the saved values.
            originalRow = row.Clone(false);
        }

        /// <summary>
        /// Marks the object for deletion
        /// </summary>
        public void Delete(bool hardDelete)
        {
            // Keeps the default of logging the change.
            Delete(hardDelete, true);
        }

        /// <summary>
        /// Marks the object for deletion
        /// </summary>
        public void Delete(bool hardDelete, bool logChanges)
        {
            // isDeleted is only set on the in-memory row inside this branch; the database delete
            // receives just the id and the hardDelete flag.
            if (logChanges)
            {
                // Update the soft deleted flag before logging
                if (!hardDelete) row.isDeleted = true;

                // Populate the audit log items
                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0) AuditLog.LogChanges(auditItems);
            }

            // Perform the delete in the DB
            ((IDataAccessBase<AttributeFile_rowdata>)Database.Instance.AttributeFile).delete(Row.id, hardDelete);
        }

        #endregion

        #region Audit Log methods
        /// <summary>
        /// Picks one of three shapes: creation (no snapshot) logs every field with an empty old
        /// value; hard delete or missing row logs every original value with an empty new value;
        /// otherwise only fields whose text changed are logged.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            // The user comes from the current audit context when one exists; otherwise it falls
            // back to the user of the current claims principal.
            var identity = AuditContext.Current?.User ?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();
            auditItems.Clear();

            if (Row == null && originalRow == null)
                return;

            // Null when there is no audit context or it has no action, in which case items carry
            // no action id.
            Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            string objectType = AuditLog.GetLoggingType(LoggingType);
            // Falls back to the snapshot's id because Row may be null at this point.
            Guid objectId = Row != null ? Row.id : originalRow.id;

            if (originalRow == null)
            {
                // The id is a Guid, so this call binds to the Guid? overload; the other fields
                // below bind to the object overload.
                AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.Id, default, Row.id,                                     true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "fileName", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.FileName, default, Row.fileName,        true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "fileType", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.FileType, default, Row.fileType,        true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "mimeType", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.MimeType, default, Row.mimeType,        true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "uploadedDate", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.UploadedDate, default, Row.uploadedDate,  true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.IsDeleted, default, Row.isDeleted,           true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.ModSyncState, default, Row.modSyncState,     true, auditLogActionId);
                return;
            }

            // A soft delete does not take this path; it goes to the diff below, where only the
            // changed isDeleted field is logged.
            if (Row == null || hardDelete)
            {
                AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.Id, originalRow.id, default,                                        true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "fileName", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.FileName, originalRow.fileName, default,           true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "fileType", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.FileType, originalRow.fileType, default,           true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "mimeType", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.MimeType, originalRow.mimeType, default,           true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "uploadedDate", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.UploadedDate, originalRow.uploadedDate, default,     true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.IsDeleted, originalRow.isDeleted, default,              true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.ModSyncState, originalRow.modSyncState, default,        true, auditLogActionId);
                return;
            }

            AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.Id, originalRow.id, Row.id,                                              false, auditLogActionId);
            AddAuditItemIfRequired(identity, objectId, objectType, "fileName", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.FileName, originalRow.fileName, Row.fileName,                 false, auditLogActionId);
            AddAuditItemIfRequired(identity, objectId, objectType, "fileType", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.FileType, originalRow.fileType, Row.fileType,                 false, auditLogActionId);
            AddAuditItemIfRequired(identity, objectId, objectType, "mimeType", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.MimeType, originalRow.mimeType, Row.mimeType,                 false, auditLogActionId);
            AddAuditItemIfRequired(identity, objectId, objectType, "uploadedDate", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.UploadedDate, originalRow.uploadedDate, Row.uploadedDate,     false, auditLogActionId);
            AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.IsDeleted, originalRow.isDeleted, Row.isDeleted,                 false, auditLogActionId);
            AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AttributeFile.ModSyncState, originalRow.modSyncState, Row.modSyncState,     false, auditLogActionId);
        }

        /// <summary>
        /// Compares old and new values as invariant-culture strings, so a value and its boxed copy,
        /// or two equal dates, produce no item unless logAll is set; e.g. fileType 2 to 2 is
        /// skipped, 2 to 3 gives "2" and "3".
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType,
            string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll,
            Guid? auditLogActionId = null)
        {
            // Null becomes an empty string, so null and an empty file name count as equal and are
            // not logged as a change.
            string oldValueString = oldValue != null
                ? Convert.ToString(oldValue, CultureInfo.InvariantCulture)
                : string.Empty;
            string newValueString = newValue != null
                ? Convert.ToString(newValue, CultureInfo.InvariantCulture)
                : string.Empty;

            if (logAll || (oldValueString != newValueString))
            {
                // Each item is stamped with the current instant from the NodaTime system clock, so
                // items from one call may differ slightly in time.
                AuditLog.LogItems item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(),
                    null, auditLogActionId);

                auditItems.Add(item);
            }
        }

        /// <summary>
        /// Guid overload: formats with Guid.ToString, and unlike the object overload it also passes
        /// the new value itself to LogItems in place of null.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType,
            string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll,
            Guid? auditLogActionId = null)
        {
            string oldValueString = oldValue != null ? oldValue.Value.ToString() : string.Empty;
            string newValueString = newValue != null ? newValue.Value.ToString() : string.Empty;

            // With logAll false, an unchanged id (the usual case on update) produces no item.
            if (logAll || (oldValueString != newValueString))
            {
                AuditLog.LogItems item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(),
                    newValue, auditLogActionId);

                auditItems.Add(item);
            }
        }

        #endregion
    }
}
