/*
 * Wraps one stored row that links a progress note revision to an assessment type, and lets it be
 * created, loaded, saved, deleted and audited. Load wraps a repository row and takes a snapshot of
 * it, while CreateNew builds an unsaved row with no snapshot. Save and Delete diff the working row
 * against that snapshot into a reused audit buffer, pass any entries to AuditLog, then write
 * through Database.Instance. Save takes a fresh snapshot after writing, so IsDirty and later diffs
 * start from the saved state.
 */
namespace Silhouette.DataAccess.Domain {
using Framework = Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using Silhouette.AuditLog;
using System;
using System.Collections.Generic;
using System.Security.Claims;

    public class ProgressNoteRevisionAssessmentType : Framework.IDomainObject, Framework.ISoftDeletableDomainObject, Framework.IVersioned
    {
        /// <summary>
        /// Reused audit buffer. PopulateAuditItems clears it on every call, so it holds only the
        /// current operation's entries.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
        private RowClasses.ProgressNoteRevisionAssessmentType_rowdata row;
        /// <summary>
        /// Row as last loaded or saved. It is null for a new object, which the audit reads as an
        /// insert.
        /// </summary>
        private RowClasses.ProgressNoteRevisionAssessmentType_rowdata originalRow;

        /// <summary>
        /// Stores the two ids exactly as given. Because the row field is set directly, originalRow
        /// stays null and the first Save logs all five columns as created.
        /// </summary>
        public static ProgressNoteRevisionAssessmentType CreateNew(Guid progressNoteRevisionId, Guid assessmentTypeId)
        {
            return new ProgressNoteRevisionAssessmentType
            {
                IsNew = true,
                row = new RowClasses.ProgressNoteRevisionAssessmentType_rowdata
                {
                    progressNoteRevisionFk = progressNoteRevisionId,
                    assessmentTypeFk = assessmentTypeId
                }
            };
        }

        /// <summary>
        /// Returns raw rows rather than domain objects. A row must be wrapped with Load before it
        /// can be saved, deleted or audited.
        /// </summary>
        public static IList<RowClasses.ProgressNoteRevisionAssessmentType_rowdata> SelectByProgressNoteRevision(Guid progressNoteRevisionId)
        {
            return Database.Instance.ProgressNoteRevisionAssessmentType.SelectByProgressNoteRevision(progressNoteRevisionId);
        }

        public Guid Id
        {
            get
            {
                return Row.id;
            }

        }

        public LoggingType LoggingType
        {
            get { return LoggingType.ProgressNoteRevisionAssessmentType; }
        }

        public RowClasses.ProgressNoteRevisionAssessmentType_rowdata Row
        {
            get
            {
                return row;
            }
            internal set
            {
                row = value;
                // Stored rows are cloned so later edits can be diffed against them. New objects
                // keep no snapshot.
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

        public long Version
        {
            get
            {
                // The version is the server change timestamp as NodaTime ticks since the Unix
                // epoch.
                return Row.serverChangeDate.ToUnixTimeTicks();
            }
        }

        public bool IsNew { get; protected set; }
        public bool IsDirty
        {
            get
            {
                // A new object is always dirty. Otherwise the object is dirty when the row differs
                // from its snapshot.
                return IsNew || !row.Equals(originalRow);
            }
        }

        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        public static ProgressNoteRevisionAssessmentType Load(Guid id)
        {
            // Fetches by key through the generic data access interface. A missing row comes back
            // as null from the row overload.
            return Load(((Framework.IDataAccessBase<RowClasses.ProgressNoteRevisionAssessmentType_rowdata>)Database.Instance.ProgressNoteRevisionAssessmentType).select(id));
        }
        public static ProgressNoteRevisionAssessmentType Load(RowClasses.ProgressNoteRevisionAssessmentType_rowdata row)
        {
            if (row == null)
            {
                return null;
            }
            // IsNew is false here, so the Row setter below takes the snapshot.
            var d = new ProgressNoteRevisionAssessmentType();
            d.Row = row;
            return d;
        }

        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                // Audit items are built before the write and the re-snapshot, since afterwards the
                // row would equal its snapshot and nothing would be logged.
                PopulateAuditItems(false);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }
            // Inserted once, then marked as stored so later saves update instead.
            if (IsNew)
            {
                try
                {
                    Database.Instance.ProgressNoteRevisionAssessmentType.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }
                IsNew = false;
            }
            else
            {
                Database.Instance.ProgressNoteRevisionAssessmentType.update(Row);
            }
            // The fresh snapshot clears IsDirty and becomes the baseline for the next audit.
            originalRow = row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // A soft delete sets isDeleted on the row before the diff, so the entry shows
                // isDeleted changing. This happens only when logging is on.
                if (!hardDelete)
                {
                    row.isDeleted = true;
                }
                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }
            ((Framework.IDataAccessBase<RowClasses.ProgressNoteRevisionAssessmentType_rowdata>)Database.Instance.ProgressNoteRevisionAssessmentType).delete(Row.id, hardDelete);
        }
        private void PopulateAuditItems(bool hardDelete)
        {
            // The user comes from the audit context when present; otherwise it comes from the
            // current claims principal.
            var ident = Audit.AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            auditItems.Clear();

            // With no row and no snapshot, nothing is logged and the buffer stays empty.
            if (Row == null && originalRow == null)
            {
                return;
            }
            var auditLogActionId = Audit.AuditContext.Current?.AuditAction?.AuditLogActionId;
            string type = AuditLog.GetLoggingType(LoggingType);
            var objId = Row != null ? Row.id : originalRow.id;
            // Insert: five entries are written with empty old values and the row's values as new.
            if (originalRow == null)
            {
                AddAuditItemIfRequired(ident, objId, type, "id", AuditLogControlIds.ProgressNoteRevisionAssessmentType.Id, default(Guid?), Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "progressNoteRevisionFk", AuditLogControlIds.ProgressNoteRevisionAssessmentType.ProgressNoteRevisionFk, default(Guid?), Row.progressNoteRevisionFk, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "assessmentTypeFk", AuditLogControlIds.ProgressNoteRevisionAssessmentType.AssessmentTypeFk, default(Guid?), Row.assessmentTypeFk, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "modSyncState", AuditLogControlIds.ProgressNoteRevisionAssessmentType.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "isDeleted", AuditLogControlIds.ProgressNoteRevisionAssessmentType.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
            }
            else if (Row == null || hardDelete)
            {
                // Row gone or hard delete: the five snapshot values are logged as old, with empty
                // new values.
                AddAuditItemIfRequired(ident, objId, type, "id", AuditLogControlIds.ProgressNoteRevisionAssessmentType.Id, originalRow.id, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "progressNoteRevisionFk", AuditLogControlIds.ProgressNoteRevisionAssessmentType.ProgressNoteRevisionFk, originalRow.progressNoteRevisionFk, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "assessmentTypeFk", AuditLogControlIds.ProgressNoteRevisionAssessmentType.AssessmentTypeFk, originalRow.assessmentTypeFk, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "modSyncState", AuditLogControlIds.ProgressNoteRevisionAssessmentType.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "isDeleted", AuditLogControlIds.ProgressNoteRevisionAssessmentType.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
            }
            else
            {
                // Update: only columns whose text changed are logged. For example, a new
                // assessmentTypeFk logs both Guid strings and carries the new Guid as
                // newValueObjectId.
                AddAuditItemIfRequired(ident, objId, type, "id", AuditLogControlIds.ProgressNoteRevisionAssessmentType.Id, originalRow.id, Row.id, false, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "progressNoteRevisionFk", AuditLogControlIds.ProgressNoteRevisionAssessmentType.ProgressNoteRevisionFk, originalRow.progressNoteRevisionFk, Row.progressNoteRevisionFk, false, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "assessmentTypeFk", AuditLogControlIds.ProgressNoteRevisionAssessmentType.AssessmentTypeFk, originalRow.assessmentTypeFk, Row.assessmentTypeFk, false, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "modSyncState", AuditLogControlIds.ProgressNoteRevisionAssessmentType.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "isDeleted", AuditLogControlIds.ProgressNoteRevisionAssessmentType.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
            }
        }
        /// <summary>
        /// Used for modSyncState and isDeleted. Values are compared as invariant-culture strings
        /// with null as empty, and entries carry no newValueObjectId.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = default(Guid?))
        {
            var oldStr = oldValue != null
                ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture)
                : string.Empty;
            var newStr = newValue != null
                ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture)
                : string.Empty;
            if (logAll || oldStr != newStr)
            {
                var item = new AuditLog.LogItems(objectId: objectId,
                    identity: identity,
                    auditLogControlId: auditLogControlId,
                    objectProperty: objectProperty,
                    oldValue: oldStr,
                    newValue: newStr,
                    logDateTime: NodaTime.SystemClock.Instance.GetCurrentInstant(),
                    newValueObjectId: null, auditLogActionId: auditLogActionId);
                auditItems.Add(item);
            }
        }
        /// <summary>
        /// Chosen for the Guid columns. Absent values become empty strings, and the new Guid is
        /// passed on as newValueObjectId.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = default(Guid?))
        {
            var oldStr = oldValue.HasValue
                ? oldValue.Value.ToString()
                : string.Empty;
            var newStr = newValue.HasValue
                ? newValue.Value.ToString()
                : string.Empty;
            if (logAll || oldStr != newStr)
            {
                var item = new AuditLog.LogItems(objectId: objectId,
                    identity: identity,
                    auditLogControlId: auditLogControlId,
                    objectProperty: objectProperty,
                    oldValue: oldStr,
                    newValue: newStr,
                    logDateTime: NodaTime.SystemClock.Instance.GetCurrentInstant(),
                    newValueObjectId: newValue, auditLogActionId: auditLogActionId);
                auditItems.Add(item);
            }
        }
    }
}
