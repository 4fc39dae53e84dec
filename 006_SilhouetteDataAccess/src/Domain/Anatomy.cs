/*
 * Wraps one anatomy row as a domain object that loads, creates, saves and deletes it through
 * Database.Instance.Anatomy, and writes per-field audit entries for changes. The live row and a
 * cloned snapshot, originalRow, are the shared state. The snapshot is taken when a loaded row is
 * assigned and again after each Save, and both IsDirty and the audit diff compare against it.
 * Static methods either return raw rows or wrap them through Load, which builds the object with
 * IsNew false, while CreateNew sets IsNew first so no snapshot exists. Save and Delete call
 * PopulateAuditItems before touching the database, and it picks a new-record, hard-delete or
 * changed-fields branch depending on which rows are present.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Claims;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
    public class Anatomy : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Current, editable state; Code is the only public setter that changes it, and Delete may
        /// set isDeleted on it.
        /// </summary>
        private Anatomy_rowdata row;
        /// <summary>
        /// Snapshot of the row as last loaded or saved; it is null for a new object, which is how
        /// PopulateAuditItems knows to log every field as created.
        /// </summary>
        private Anatomy_rowdata originalRow;
        
        /// <summary>
        /// Reused buffer: PopulateAuditItems clears it on each call, so it only holds the entries
        /// for the current Save or Delete.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        #region Properties
        public string Text
        {
            get
            {
                return row.text;
            }
        }
        public string Abbreviation
        {
            get
            {
                return row.abbreviation;
            }
        }
        public int Level
        {
            get
            {
                return row.level;
            }
        }
        public Guid? ParentId
        {
            get
            {
                return row.parentId;
            }
        }
        public int SortOrder
        {
            get
            {
                return row.sortOrder;
            }
        }
        public bool AllowText
        {
            get
            {
                return row.allowText;
            }
        }
        public string DisplayText
        {
            get
            {
                return row.displayText;
            }
        }

        public string Code
        {
            get
            {
                return row.code;
            }
            set
            {
                row.code = value;
            }
        }

        public const int MaximumCodeLength = 128;

        #endregion

        #region Constructors

        private Anatomy() {}
        #endregion

        #region Selection and Retrieval
        /// <summary>
        /// Returns raw rows rather than Anatomy objects; wrap one with Load(row) to get change
        /// tracking and auditing.
        /// </summary>
        public static List<Anatomy_rowdata> Select()
        {
            return ((IDataAccessBase<Anatomy_rowdata>)Database.Instance.Anatomy).select();
        }

        /// <summary>
        /// includeDeleted is passed straight to the data layer, so callers that need soft-deleted
        /// rows must ask for them explicitly.
        /// </summary>
        public static Anatomy_rowdata GetAnatomy(Guid anatomyId, bool includeDeleted = false)
        {
            return ((IDataAccessBase<Anatomy_rowdata>)Database.Instance.Anatomy).select(anatomyId, includeDeleted);
        }

        public static List<Anatomy_rowdata> GetByParentAndLevel(Guid parentId, int level)
        {
            return Database.Instance.Anatomy.SelectByParentAndLevel(parentId, level);
        }

        public static Anatomy CreateNew(Guid parentId, int level)
        {
            // IsNew is set in the initializer before Row is assigned, so the Row setter sees a new
            // object and leaves originalRow null; assigning Row first would snapshot the blank row
            // and the first Save would log only a diff instead of every field.
            Anatomy result = new Anatomy
            {
                IsNew = true
            };
            Anatomy_rowdata rowData = new Anatomy_rowdata { text = string.Empty, abbreviation = string.Empty, displayText = string.Empty, level = level, parentId = parentId };
            // The row already carries level and parentId when it is handed to GetNextSortOrder,
            // and the result is written back before the row is attached to the object.
            rowData.sortOrder = Database.Instance.Anatomy.GetNextSortOrder(rowData);
            result.Row = rowData;
            return result;
        }
        #endregion

        public static NodaTime.Instant? GetMostRecentUpdateTime()
        {
           return Database.Instance.Anatomy.GetMostRecentUpdateTime();
        }

        public Guid Id { get { return Row.id; } }
        public LoggingType LoggingType { get { return LoggingType.Anatomy; } }
        public Anatomy_rowdata Row
        {
            get { return row; }
            internal set
            {
                row = value;
                // A non-null row on an existing object is cloned, so later edits to row do not
                // reach the snapshot; a new object or a null row clears the snapshot.
                if (value != null && !IsNew)
                    originalRow = value.Clone(false);
                else
                    originalRow = null;
            }
        }

        /// <summary>
        /// Derived from the row's server change date as Unix-epoch ticks, so two reads of the same
        /// saved row give the same number.
        /// </summary>
        public long Version { get { return Row.serverChangeDate.ToUnixTimeTicks(); } }

        public bool IsNew { get; protected set; }

        public bool IsDirty
        {
            // A new object is always dirty; otherwise the result rests on Anatomy_rowdata.Equals
            // between the live row and the snapshot, so right after Load or Save it stays false
            // until a field changes.
            get { return IsNew || !row.Equals(originalRow); }
        }
        public static bool IsUndefinedId(Guid id) { return id.Equals(Guid.Empty); }

        public static Anatomy Load(Guid id)
        {
            // A missing id yields a null row from select, which Load(row) turns into a null result
            // rather than an empty object.
            return Load(((IDataAccessBase<Anatomy_rowdata>)Database.Instance.Anatomy).select(id));
        }
        public static Anatomy Load(Anatomy_rowdata row)
        {
            if (row == null) return null;
            Anatomy obj = new Anatomy();
            obj.Row = row;
            return obj;
        }
        public static Anatomy Load(Guid id, bool includeDeleted)
        {
            return Load(((IDataAccessBase<Anatomy_rowdata>)Database.Instance.Anatomy).select(id, includeDeleted));
        }
        public static bool HasChildren(Guid id)
        {
            return Database.Instance.Anatomy.HasChildren(id);
        }

        public void Save(bool logChanges)
        {
            // Logging runs before the insert or update and diffs against the snapshot from the
            // last Load or Save; a new object has no snapshot, so it takes the new-record branch
            // and records every field.
            if (logChanges)
            {
                PopulateAuditItems(false);
                if (auditItems.Count > 0)
                    AuditLog.LogChanges(auditItems);
            }
            
            if (IsNew)
            {
                try
                {
                    Database.Instance.Anatomy.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }
                // IsNew turns false only after insert returns; if insert throws, the object stays
                // new and a later Save inserts again.
                IsNew = false;
            }
            else
            {
                Database.Instance.Anatomy.update(Row);
            }
            // Refreshing the snapshot makes IsDirty false and makes the next audit diff start from
            // the values just saved.
            originalRow = row.Clone(false);
        }
        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }
        public void Delete(bool hardDelete, bool logChanges)
        {         
            // With logChanges false, the soft-delete flag is not set on the in-memory row; only
            // the data-layer delete call runs.
            if (logChanges)
            {
                if (!hardDelete)
                {
                    // Setting isDeleted before PopulateAuditItems lets the changed-fields branch
                    // record it, e.g. a snapshot value of false and a row value of true give one
                    // isDeleted entry from "False" to "True".
                    row.isDeleted = true;
                }
                // A hard delete takes the second branch and records each field's old value against
                // an empty new value.
                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                    AuditLog.LogChanges(auditItems);
            }

            ((IDataAccessBase<Anatomy_rowdata>)Database.Instance.Anatomy).delete(Row.id, hardDelete);
        }

        private void PopulateAuditItems(bool hardDelete)
        {
            // Prefers the user on the ambient AuditContext and falls back to the current claims
            // principal.
            var claimIdentity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            auditItems.Clear();
            // Both rows null leaves the list empty, so the callers' Count check skips logging.
            if (Row == null && originalRow == null) return;
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectType = AuditLog.GetLoggingType(LoggingType);
            // Row?.id is null only when Row is null, so in that case the id comes from the
            // snapshot.
            Guid objId = (Row?.id != null)
                ? (Guid)Row?.id
                : originalRow.id;
            if (originalRow == null)
            {
                //This is a new record
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "id", AuditLogControlIds.Anatomy.Id, null, Row.id, true, auditLogActionId);
                // Every field is recorded because logAll is true, even empty ones: text is
                // string.Empty from CreateNew, so it yields an entry from "" to "".
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "parentId", AuditLogControlIds.Anatomy.ParentId, null, Row.parentId, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "text", AuditLogControlIds.Anatomy.Text, null, Row.text, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "abbreviation", AuditLogControlIds.Anatomy.Abbreviation, null, Row.abbreviation, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "level", AuditLogControlIds.Anatomy.Level, null, Row.level, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "sortOrder", AuditLogControlIds.Anatomy.SortOrder, null, Row.sortOrder, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "allowText", AuditLogControlIds.Anatomy.AllowText, null, Row.allowText, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "modSyncState", AuditLogControlIds.Anatomy.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "isDeleted", AuditLogControlIds.Anatomy.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "xCoordinate", AuditLogControlIds.Anatomy.XCoordinate, null, Row.xCoordinate, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "yCoordinate", AuditLogControlIds.Anatomy.YCoordinate, null, Row.yCoordinate, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "code", AuditLogControlIds.Anatomy.Code, null, Row.code, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "displayText", AuditLogControlIds.Anatomy.DisplayText, null, Row.displayText, true, auditLogActionId);

                return;
            }
            else if (Row == null || hardDelete)
            {
                 //This record is being hard-deleted
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "id", AuditLogControlIds.Anatomy.Id, originalRow.id, null, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "parentId", AuditLogControlIds.Anatomy.ParentId, originalRow.parentId, null, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "text", AuditLogControlIds.Anatomy.Text, originalRow.text, null, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "abbreviation", AuditLogControlIds.Anatomy.Abbreviation, originalRow.abbreviation, null, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "level", AuditLogControlIds.Anatomy.Level, originalRow.level, null, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "sortOrder", AuditLogControlIds.Anatomy.SortOrder, originalRow.sortOrder, null, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "allowText", AuditLogControlIds.Anatomy.AllowText, originalRow.allowText, null, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "modSyncState", AuditLogControlIds.Anatomy.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "isDeleted", AuditLogControlIds.Anatomy.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "xCoordinate", AuditLogControlIds.Anatomy.XCoordinate, originalRow.xCoordinate, null, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "yCoordinate", AuditLogControlIds.Anatomy.YCoordinate, originalRow.yCoordinate, null, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "code", AuditLogControlIds.Anatomy.Code, originalRow.code, null, true, auditLogActionId);
                AddAuditItemIfRequired(claimIdentity, objId, objectType, "displayText", AuditLogControlIds.Anatomy.DisplayText, originalRow.displayText, null, true, auditLogActionId);

                return;
            }

            //Row and originalRow are not null
            AddAuditItemIfRequired(claimIdentity, objId, objectType, "id", AuditLogControlIds.Anatomy.Id, originalRow.id, Row.id, false, auditLogActionId);
            AddAuditItemIfRequired(claimIdentity, objId, objectType, "parentId", AuditLogControlIds.Anatomy.ParentId, originalRow.parentId, Row.parentId, false, auditLogActionId);
            AddAuditItemIfRequired(claimIdentity, objId, objectType, "text", AuditLogControlIds.Anatomy.Text, originalRow.text, Row.text, false, auditLogActionId);
            AddAuditItemIfRequired(claimIdentity, objId, objectType, "abbreviation", AuditLogControlIds.Anatomy.Abbreviation, originalRow.abbreviation, Row.abbreviation, false, auditLogActionId);
            AddAuditItemIfRequired(claimIdentity, objId, objectType, "level", AuditLogControlIds.Anatomy.Level, originalRow.level, Row.level, false, auditLogActionId);
            AddAuditItemIfRequired(claimIdentity, objId, objectType, "sortOrder", AuditLogControlIds.Anatomy.SortOrder, originalRow.sortOrder, Row.sortOrder, false, auditLogActionId);
            AddAuditItemIfRequired(claimIdentity, objId, objectType, "allowText", AuditLogControlIds.Anatomy.AllowText, originalRow.allowText, Row.allowText, false, auditLogActionId);
            AddAuditItemIfRequired(claimIdentity, objId, objectType, "modSyncState", AuditLogControlIds.Anatomy.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
            AddAuditItemIfRequired(claimIdentity, objId, objectType, "isDeleted", AuditLogControlIds.Anatomy.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
            AddAuditItemIfRequired(claimIdentity, objId, objectType, "xCoordinate", AuditLogControlIds.Anatomy.XCoordinate, originalRow.xCoordinate, Row.xCoordinate, false, auditLogActionId);
            AddAuditItemIfRequired(claimIdentity, objId, objectType, "yCoordinate", AuditLogControlIds.Anatomy.YCoordinate, originalRow.yCoordinate, Row.yCoordinate, false, auditLogActionId);
            AddAuditItemIfRequired(claimIdentity, objId, objectType, "code", AuditLogControlIds.Anatomy.Code, originalRow.code, Row.code, false, auditLogActionId);
            AddAuditItemIfRequired(claimIdentity, objId, objectType, "displayText", AuditLogControlIds.Anatomy.DisplayText, originalRow.displayText, Row.displayText, false, auditLogActionId);
        }

        /// <summary>
        /// Formats both values with the invariant culture, so numbers and booleans compare the same
        /// under any thread culture, and maps null to an empty string; a code going from null to ""
        /// therefore counts as unchanged and is skipped when logAll is false.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty,
                                            Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldValueStr = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            string newValueStr = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            if (logAll || oldValueStr != newValueStr)
            {
                // Each entry gets its own timestamp from the system clock, and this overload
                // passes null in the slot where the Guid overload passes newValue.
                AuditLog.LogItems x = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueStr, newValueStr, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                auditItems.Add(x);
            }
        }
        /// <summary>
        /// Guid and Guid? arguments, such as id and parentId, bind here rather than to the object
        /// overload, because Guid? is the more specific conversion target.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty,
                                            Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Guid.ToString gives the hyphenated 36-character form, and an absent value becomes an
            // empty string just as in the object overload.
            string oldValueStr = oldValue != null ? oldValue.ToString() : string.Empty;
            string newValueStr = newValue != null ? newValue.ToString() : string.Empty;

            if (logAll || oldValueStr != newValueStr)
            {
                // Unlike the object overload, the new Guid value itself is passed alongside its
                // string form.
                AuditLog.LogItems x = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueStr, newValueStr, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                auditItems.Add(x);
            }
        }
    }
}
