/*
 * Wraps one email template file row, with its file name, display name, subject and creation time,
 * as a domain object that supports creation, loading, saving and either soft or hard deletion with
 * optional audit logging. CreateNew builds an unsaved instance stamped with the current UTC time,
 * while the Load overloads wrap a database row and snapshot it into originalRow through the Row
 * setter. Save and Delete first have PopulateAuditItems compare row with originalRow, choosing an
 * add, delete or modify pass over all seven columns. They then pass the resulting entries to
 * AuditLog before calling Database.Instance. Each successful Save takes the snapshot again, so
 * IsDirty and the next audit start from the stored state.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using Silhouette.Shared.Security;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using System.Security.Claims;
using System.Linq;
using NodaTime;
using Silhouette.DataAccess.Framework;
using RowClasses = Silhouette.DataAccess.Domain.RowClasses;


namespace Silhouette.DataAccess.Domain
{

    /// <summary>
    /// Generated domain class for EmailTemplateFile
    /// </summary>
    public class EmailTemplateFile : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Private, so instances come only from CreateNew or Load(row), which set up row and
        /// originalRow in the way the audit passes depend on.
        /// </summary>
        private EmailTemplateFile()
        {
        }

        /// <summary>
        /// Current column values, edited by the property setters and written by Save.
        /// </summary>
        private RowClasses.EmailTemplateFile_rowdata row;
        /// <summary>
        /// Last stored state, null for an object made by CreateNew; the old values in audit entries
        /// come from here.
        /// </summary>
        private RowClasses.EmailTemplateFile_rowdata originalRow;
        /// <summary>
        /// Entries of the latest audit pass, cleared at its start and handed to
        /// AuditLog.LogChanges.
        /// </summary>
        readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        public string FileName
        {
            get { return row.fileName; }
            set { row.fileName = value; }
        }
        
        /// <summary>
        /// Maps to the row's createdDate; CreateNew fills it from the clock, and a null value is
        /// audited as an empty string.
        /// </summary>
        public DateTime? CreatedDateTime
        {
            get { return row.createdDate; }
            set { row.createdDate = value; }
        }
        
        public string DisplayFilename
        {
            get { return row.displayFilename; }
            set { row.displayFilename = value; }
        }
        
        public string Subject
        {
            get { return row.subject; }
            set { row.subject = value; }
        }
        

        /// <summary>
        /// Returns an unsaved object; nothing reaches the database until Save, which inserts it and
        /// logs every column as added.
        /// </summary>
        public static EmailTemplateFile CreateNew(
            string fileName,
            string displayFilename,
            string subject )
        {            
            // The object initializer assigns the row field rather than Row, skipping the setter,
            // so originalRow keeps its default null and the first audit takes the add pass.
            EmailTemplateFile instance = new EmailTemplateFile()
                                                {
                                                    IsNew = true,
                                                    row = new RowClasses.EmailTemplateFile_rowdata()
                                                                {                                                                      
                                                                    fileName = fileName,                                                                    
                                                                    createdDate = SystemClock.Instance.GetCurrentInstant().ToDateTimeUtc(),                                                                    
                                                                    displayFilename = displayFilename,                                                                    
                                                                    subject = subject
                                                                }
                                                };
            return instance;
        }
        #region IDomainObject Implementation

        /// <summary>
        /// Returns the Id column for this row
        /// </summary>
        public Guid Id
        {
            get { return Row.id; }
        }

        public LoggingType LoggingType => LoggingType.EmailTemplateFile;
        public RowClasses.EmailTemplateFile_rowdata Row
        {
            get { return row; }
            // For a loaded object the clone becomes the audit baseline. For null or new rows the
            // baseline is dropped, so the next audit treats every column as added.
            internal set
            {
                row = value;
                if (value != null && !IsNew)
                {
                    originalRow = value.Clone(false);
                }
                else
                {
                    originalRow = null;
                }
            }
        }

        /// <summary>
        /// Reads Row.serverChangeDate, so it throws when no row is set.
        /// </summary>
        public long Version { get { return Row.serverChangeDate.ToUnixTimeTicks(); } }

        #endregion

        #region ISoftDeletableDomainObject Implementation

        /// <summary>
        /// Indicates if the object is undefined.  An object is considered
        /// defined if it has an Id from the DB
        /// </summary>
        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        /// <summary>
        /// Loads a specific Instance of EmailTemplateFile from the database
        /// </summary>
        public static EmailTemplateFile Load(Guid id)
        {
            // If select yields null, the null check in Load(row) returns null as well.
            return Load(Database.Instance.EmailTemplateFile.select(id));
        }

        /// <summary>
        /// Loads a specific Instance of EmailTemplateFile from the database
        /// </summary>
        public static EmailTemplateFile Load(RowClasses.EmailTemplateFile_rowdata row)
        {
            if (row == null)
            {
                return null;
            }
            // Built through the private constructor with IsNew left false, so assigning Row
            // snapshots the row as stored.
            EmailTemplateFile obj = new EmailTemplateFile();
            obj.Row = row;
            return obj;
        }

        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                // Auditing runs first and writes its entries before the insert or update, so they
                // are logged even if the database call fails.
                PopulateAuditItems(false);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            // IsNew becomes false only once insert returns without throwing.
            if (IsNew)
            {
                try
                {
                    Database.Instance.EmailTemplateFile.insert(Row);
                }
                catch (Exception e)
                {
                    throw;
                }
                IsNew = false;
            }
            else
            {
                Database.Instance.EmailTemplateFile.update(Row);
            }
            // Resetting the baseline makes IsDirty false until the next edit. For example,
            // changing Subject afterwards makes the next modify pass log only subject.
            originalRow = row.Clone(false);
        }

        /// <summary>
        /// Always audits; a caller that wants no audit entries must call Delete(hardDelete, false).
        /// </summary>
        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // A soft delete marks the in-memory row before auditing. The modify pass then sees
                // isDeleted change from False to True and, if nothing else changed, logs only that
                // column.
                if (!hardDelete)
                {
                    row.isDeleted = true;
                }
                // hardDelete true forces the delete pass, which logs every column's old value with
                // an empty new value. A never-saved object still goes through the add pass because
                // originalRow is null.
                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }
            // The isDeleted flag is set only inside the logChanges block. With logChanges false,
            // the in-memory row keeps its old flag while the database call still receives
            // hardDelete.
            Database.Instance.EmailTemplateFile.delete(Row.id, hardDelete);
        }

        #endregion

        #region IAuditable Implementation

        public bool IsNew { get; protected set; }

        /// <summary>
        /// True for new objects whatever their content; for loaded ones it compares row with the
        /// snapshot through the row class's Equals.
        /// </summary>
        public bool IsDirty { get { return IsNew || !row.Equals(originalRow); } }

        #endregion
        private void PopulateAuditItems(bool hardDelete)
        {
            // Prefers the audit context user and falls back to the current claims principal only
            // when none is set.
            AuditLogUser identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            // Without this, the entries of a previous Save or Delete on the same instance would be
            // logged again.
            auditItems.Clear();

            //Early exit if both rows are null, nothing to do
            if (Row == null && originalRow == null)
            {
                return;
            }

            //Get these close to beginning, so any change to their access is consistent
            //for enture audit
            Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            string objectType = AuditLog.GetLoggingType(LoggingType);
 // Taken from the snapshot when Row is null, the only case where the live row cannot supply it.
 Guid objectId = Row != null ? Row.id : originalRow.id; 
            // A null snapshot means the object was never loaded or saved, so all seven columns are
            // logged as added with empty old values.
            if (originalRow == null)
            {
                //New Object Add
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "id",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.Id,
                                       default(Guid?),
                                       Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "fileName",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.FileName,
                                       null,
                                       Row.fileName, true, auditLogActionId);
                // createdDate goes to the object overload, so its text comes from Convert.ToString
                // with the invariant culture rather than the server culture.
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "createdDate",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.CreatedDate,
                                       null,
                                       Row.createdDate, true, auditLogActionId);
                // Booleans are logged as the text "True" or "False".
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "isDeleted",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.IsDeleted,
                                       null,
                                       Row.isDeleted, true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "modSyncState",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.ModSyncState,
                                       null,
                                       Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "displayFilename",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.DisplayFilename,
                                       null,
                                       Row.displayFilename, true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "subject",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.Subject,
                                       null,
                                       Row.subject, true, auditLogActionId);
            }
            else if (Row == null || hardDelete)
            {
                //Object is being deleted
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "id",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.Id,
                                       originalRow.id,
                                       default(Guid?), true, auditLogActionId);
                // Delete-pass entries keep the old text and leave the new side empty. Because
                // logAll is true, they are logged even when the old value was itself empty.
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "fileName",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.FileName,
                                       originalRow.fileName,
                                       null, true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "createdDate",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.CreatedDate,
                                       originalRow.createdDate,
                                       null, true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "isDeleted",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.IsDeleted,
                                       originalRow.isDeleted,
                                       null, true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "modSyncState",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.ModSyncState,
                                       originalRow.modSyncState,
                                       null, true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "displayFilename",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.DisplayFilename,
                                       originalRow.displayFilename,
                                       null, true, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "subject",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.Subject,
                                       originalRow.subject,
                                       null, true, auditLogActionId);
            }
            else
            {
                //Object is being Modified
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "id",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.Id,
                                       originalRow.id,
                                       Row.id, false, auditLogActionId);
                // Modify entries use logAll false. For example, fileName changing from "a.html" to
                // "b.html" is logged, while an unchanged subject produces no entry.
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "fileName",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.FileName,
                                       originalRow.fileName,
                                       Row.fileName, false, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "createdDate",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.CreatedDate,
                                       originalRow.createdDate,
                                       Row.createdDate, false, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "isDeleted",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.IsDeleted,
                                       originalRow.isDeleted,
                                       Row.isDeleted, false, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "modSyncState",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.ModSyncState,
                                       originalRow.modSyncState,
                                       Row.modSyncState, false, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "displayFilename",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.DisplayFilename,
                                       originalRow.displayFilename,
                                       Row.displayFilename, false, auditLogActionId);
                AddAuditItemIfRequired(identity,
                                       objectId,
                                       objectType,
                                       "subject",
                                       Silhouette.AuditLog.AuditLogControlIds.EmailTemplateFile.Subject,
                                       originalRow.subject,
                                       Row.subject, false, auditLogActionId);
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
                                            Guid? auditLogActionId = null)
        {
            // A null string and an empty string both become empty text, so changing one to the
            // other is not logged in the modify pass.
            string oldValueStr = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            string newValueStr = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            // In the add and delete passes every column is kept; in the modify pass only columns
            // whose text differs are kept.
            if (logAll || oldValueStr != newValueStr)
            {
                // The clock is read once per entry, so entries of one pass may differ slightly in
                // time.
                Instant now = SystemClock.Instance.GetCurrentInstant();                
                AuditLog.LogItems logItem = new AuditLog.LogItems(objectId, 
                                                                  identity, 
                                                                  auditLogControlId, 
                                                                  objectProperty, 
                                                                  oldValueStr, 
                                                                  newValueStr, 
                                                                  now, null, auditLogActionId);
                auditItems.Add(logItem);
            }
        }
        /// <summary>
        /// Used for the id column: a Guid argument converts better to Guid? than to object, so
        /// overload resolution picks this version.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity,
                                            Guid objectId,                                            
                                            string objectType, 
                                            string objectProperty,
                                            Guid auditLogControlId,
                                            Guid? oldValue,
                                            Guid? newValue,
                                            bool logAll,
                                            Guid? auditLogActionId = null)
        {
            // Default Guid text is stable, so comparing the strings is equivalent to comparing the
            // ids.
            string oldValueStr = oldValue != null ? oldValue.Value.ToString() : string.Empty;
            string newValueStr = newValue != null ? newValue.Value.ToString() : string.Empty;
            if (logAll || oldValueStr != newValueStr)
            {
                Instant now = SystemClock.Instance.GetCurrentInstant();                
                // Unlike the object overload, this one passes newValue as an extra argument, which
                // is null in the delete pass.
                AuditLog.LogItems logItem = new AuditLog.LogItems(objectId, 
                                                                  identity, 
                                                                  auditLogControlId, 
                                                                  objectProperty, 
                                                                  oldValueStr, 
                                                                  newValueStr, 
                                                                  now, 
                                                                  newValue, 
                                                                  auditLogActionId);
                auditItems.Add(logItem);
            }
        }
    }

}
