/*
 * Wraps one stored progress note revision row as a domain object that can be created, loaded,
 * saved, deleted and audited. Static finders call the Database.Instance repository and turn
 * returned rows into objects through Load, which also takes a snapshot of the row. Each instance
 * keeps a working row and that snapshot, and both IsDirty and the audit diff compare the two. Save
 * and Delete first turn that comparison into audit items for AuditLog, then write to the
 * repository. Save then takes a fresh snapshot, so later diffs start from the saved state.
 */
namespace Silhouette.DataAccess.Domain {
using Framework = Silhouette.DataAccess.Framework;
using DataTypes = Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;
using Silhouette.AuditLog;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Linq;

    public class ProgressNoteRevision : Framework.IDomainObject, Framework.ISoftDeletableDomainObject, Framework.IVersioned
    {
        /// <summary>
        /// Reused buffer of audit entries. PopulateAuditItems clears it on every call, so it only
        /// holds the entries for the current Save or Delete.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
        private RowClasses.ProgressNoteRevision_rowdata row;
        /// <summary>
        /// Snapshot of the row as last loaded or saved. It stays null while the object is new, and
        /// PopulateAuditItems reads that null as an insert.
        /// </summary>
        private RowClasses.ProgressNoteRevision_rowdata originalRow;
        public Guid PatientId { get { return Row.PatientId; } }
        public NodaTime.ZonedDateTime GeneratedDate
        {
            get
            {
                return Row.GeneratedDate;
            }
            set
            {
                Row.GeneratedDate = value;
            }
        }
        public Guid ProgressNoteId { get { return Row.progressNoteFk; } }
        public string FileName { get { return Row.fileName; } }
        public string SignedByName { get { return Row.signedByName; } }
        public Guid SignedByStaffUserId { get { return Row.signedByStaffUserFk; } }
        public int Revision { get { return Row.revision; } }
        public string TimeZoneId { get { return Row.timeZoneId; } }
        public Guid CreatedInUnitId { get { return Row.CreatedInUnitId; } }

        /// <summary>
        /// Builds an unsaved revision tied to the given note, copying the note's Id, PatientId and
        /// CreatedInUnitId into the new row.
        /// </summary>
        public static ProgressNoteRevision CreateNew(ProgressNote progressNote, int revision, NodaTime.ZonedDateTime generatedDate, string fileName, Guid signedByStaffUserId, string signedByName)
        {
            if (progressNote == null)
            {
                throw new ArgumentNullException("progressNote");
            }
            // The revision is stored as a short, so it must lie in 1 to 32767. For example, 0 or
            // 40000 throws before any row is built.
            if (revision > Int16.MaxValue || revision < 1)
            {
                throw new ArgumentOutOfRangeException("revision", $"Must be between 1 and {Int16.MaxValue}");
            }
            // The row field is assigned directly rather than through Row, so no snapshot is taken
            // and originalRow stays null. The first Save therefore logs every column as newly
            // created.
            return new ProgressNoteRevision
            {
                IsNew = true,
                row = new RowClasses.ProgressNoteRevision_rowdata
                {
                    progressNoteFk = progressNote.Id,
                    GeneratedDate = generatedDate,
                    revision = (short)revision,
                    signedByName = signedByName,
                    signedByStaffUserFk = signedByStaffUserId,
                    fileName = fileName,
                    PatientId = progressNote.PatientId,
                    CreatedInUnitId = progressNote.CreatedInUnitId
                }
            };
        }

        /// <summary>
        /// Passes the search text, paging, sort and user straight to the repository and returns its
        /// result rows as they are, not as domain objects.
        /// </summary>
        public static PaginatedDataset<DataTypes.ProgressNoteSearchResultRow> Search(string searchText, int offset, int fetch, DataTypes.ProgressNoteSortExpression sortExpression, SilhouetteUserInfo user)
        {
            return Database.Instance.ProgressNoteRevision.Search(searchText, offset, fetch, sortExpression, user);
        }

        public static IReadOnlyList<ProgressNoteRevision> SelectByPatient(Guid patientId, ProgressNoteFilter filter)
        {
            // Each returned row goes through Load, so every item carries its own snapshot and
            // starts out not dirty.
            return Database.Instance.ProgressNoteRevision.SelectByPatient(patientId, filter)
                .Select(Load).ToList();
        }

        public static IReadOnlyList<ProgressNoteRevision> SelectByProgressNote(Guid progressNoteId, bool excludeCurrent = false)
        {
            return Database.Instance.ProgressNoteRevision.SelectByProgressNote(progressNoteId, excludeCurrent)
                .Select(Load).ToList();
        }

        public static ProgressNoteRevision Select(Guid progressNoteId, int revision)
        {
            // Load turns a null row from the repository into a null result instead of an object.
            return Load(Database.Instance.ProgressNoteRevision.Select(progressNoteId, revision));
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
            get { return LoggingType.ProgressNoteRevision; }
        }

        public RowClasses.ProgressNoteRevision_rowdata Row
        {
            get
            {
                return row;
            }
            internal set
            {
                row = value;
                // A stored row is cloned so later edits to Row can be compared with the loaded
                // values. A new object keeps no snapshot, which makes the audit treat it as an
                // insert.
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
                // The version is the server change timestamp expressed as NodaTime ticks since the
                // Unix epoch, so a changed timestamp gives a different version.
                return Row.serverChangeDate.ToUnixTimeTicks();
            }
        }

        public bool IsNew { get; protected set; }
        public bool IsDirty
        {
            get
            {
                // A new object always counts as dirty. Otherwise the object is dirty once the row
                // no longer equals the snapshot taken at load or save.
                return IsNew || !row.Equals(originalRow);
            }
        }

        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        public static ProgressNoteRevision Load(Guid id)
        {
            // Fetches by key through the generic data access interface and hands the result to the
            // row overload, so a missing row yields null.
            return Load(((Framework.IDataAccessBase<RowClasses.ProgressNoteRevision_rowdata>)Database.Instance.ProgressNoteRevision).select(id));
        }
        public static ProgressNoteRevision Load(RowClasses.ProgressNoteRevision_rowdata row)
        {
            if (row == null)
            {
                return null;
            }
            // IsNew is still false at this point, so assigning Row below takes the snapshot.
            var d = new ProgressNoteRevision();
            d.Row = row;
            return d;
        }

        public void Save(bool logChanges)
        {
            // Audit items are built before the write, while originalRow still holds the old state.
            // After the re-snapshot at the end, the row would equal the snapshot and the diff
            // would be empty.
            if (logChanges)
            {
                PopulateAuditItems(false);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }
            // A new object is inserted once and then marked as stored, so the next Save updates
            // instead of inserting again.
            if (IsNew)
            {
                try
                {
                    Database.Instance.ProgressNoteRevision.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }
                IsNew = false;
            }
            else
            {
                Database.Instance.ProgressNoteRevision.update(Row);
            }
            // The fresh snapshot makes IsDirty false, and the next audit records only changes made
            // after this save.
            originalRow = row.Clone(false);
        }

        /// <summary>
        /// Always writes audit entries for the deletion.
        /// </summary>
        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // A soft delete sets isDeleted on the in-memory row first, so the update diff
                // below records isDeleted changing. This flag is set only when logChanges is true.
                if (!hardDelete)
                {
                    row.isDeleted = true;
                }
                // With hardDelete true, the audit takes the removal branch and logs every column
                // with an empty new value.
                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }
            ((Framework.IDataAccessBase<RowClasses.ProgressNoteRevision_rowdata>)Database.Instance.ProgressNoteRevision).delete(Row.id, hardDelete);
        }
        private void PopulateAuditItems(bool hardDelete)
        {
            // The acting user comes from the current audit context when it has one; otherwise it
            // comes from the current claims principal.
            var ident = Audit.AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            auditItems.Clear();

            // With neither a working row nor a snapshot there is nothing to compare. The buffer
            // stays empty, so callers skip AuditLog.
            if (Row == null && originalRow == null)
            {
                return;
            }
            var auditLogActionId = Audit.AuditContext.Current?.AuditAction?.AuditLogActionId;
            string type = AuditLog.GetLoggingType(LoggingType);
            // The logged object id comes from the working row, or from the snapshot when the row
            // is gone.
            var objId = Row != null ? Row.id : originalRow.id;
            if (originalRow == null)
            {
                // Insert: there is no snapshot, so all ten columns are logged with empty old
                // values and the row's values as new.
                AddAuditItemIfRequired(ident, objId, type, "id", AuditLogControlIds.ProgressNoteRevision.Id, default(Guid?), Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "progressNoteFk", AuditLogControlIds.ProgressNoteRevision.ProgressNoteFk, default(Guid?), Row.progressNoteFk, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "revision", AuditLogControlIds.ProgressNoteRevision.Revision, null, Row.revision, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "generatedDate", AuditLogControlIds.ProgressNoteRevision.GeneratedDate, null, Row.generatedDate, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "timeZoneId", AuditLogControlIds.ProgressNoteRevision.TimeZoneId, null, Row.timeZoneId, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "fileName", AuditLogControlIds.ProgressNoteRevision.FileName, null, Row.fileName, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "signedByStaffUserFk", AuditLogControlIds.ProgressNoteRevision.SignedByStaffUserFk, default(Guid?), Row.signedByStaffUserFk, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "signedByName", AuditLogControlIds.ProgressNoteRevision.SignedByName, null, Row.signedByName, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "modSyncState", AuditLogControlIds.ProgressNoteRevision.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "isDeleted", AuditLogControlIds.ProgressNoteRevision.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
            }
            else if (Row == null || hardDelete)
            {
                // Removal, meaning the row is gone or this is a hard delete: every column is
                // logged with the snapshot value as old and an empty new value.
                AddAuditItemIfRequired(ident, objId, type, "id", AuditLogControlIds.ProgressNoteRevision.Id, originalRow.id, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "progressNoteFk", AuditLogControlIds.ProgressNoteRevision.ProgressNoteFk, originalRow.progressNoteFk, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "revision", AuditLogControlIds.ProgressNoteRevision.Revision, originalRow.revision, null, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "generatedDate", AuditLogControlIds.ProgressNoteRevision.GeneratedDate, originalRow.generatedDate, null, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "timeZoneId", AuditLogControlIds.ProgressNoteRevision.TimeZoneId, originalRow.timeZoneId, null, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "fileName", AuditLogControlIds.ProgressNoteRevision.FileName, originalRow.fileName, null, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "signedByStaffUserFk", AuditLogControlIds.ProgressNoteRevision.SignedByStaffUserFk, originalRow.signedByStaffUserFk, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "signedByName", AuditLogControlIds.ProgressNoteRevision.SignedByName, originalRow.signedByName, null, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "modSyncState", AuditLogControlIds.ProgressNoteRevision.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "isDeleted", AuditLogControlIds.ProgressNoteRevision.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
            }
            else
            {
                // Update: logAll is false, so only columns whose text differs are logged. For
                // example, revision 3 to 5 gives "3" and "5" and is logged, while an unchanged
                // fileName is skipped.
                AddAuditItemIfRequired(ident, objId, type, "id", AuditLogControlIds.ProgressNoteRevision.Id, originalRow.id, Row.id, false, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "progressNoteFk", AuditLogControlIds.ProgressNoteRevision.ProgressNoteFk, originalRow.progressNoteFk, Row.progressNoteFk, false, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "revision", AuditLogControlIds.ProgressNoteRevision.Revision, originalRow.revision, Row.revision, false, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "generatedDate", AuditLogControlIds.ProgressNoteRevision.GeneratedDate, originalRow.generatedDate, Row.generatedDate, false, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "timeZoneId", AuditLogControlIds.ProgressNoteRevision.TimeZoneId, originalRow.timeZoneId, Row.timeZoneId, false, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "fileName", AuditLogControlIds.ProgressNoteRevision.FileName, originalRow.fileName, Row.fileName, false, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "signedByStaffUserFk", AuditLogControlIds.ProgressNoteRevision.SignedByStaffUserFk, originalRow.signedByStaffUserFk, Row.signedByStaffUserFk, false, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "signedByName", AuditLogControlIds.ProgressNoteRevision.SignedByName, originalRow.signedByName, Row.signedByName, false, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "modSyncState", AuditLogControlIds.ProgressNoteRevision.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
                AddAuditItemIfRequired(ident, objId, type, "isDeleted", AuditLogControlIds.ProgressNoteRevision.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
            }
        }
        /// <summary>
        /// Handles values that are not Guids. Calls that pass Guid or Guid? values go to the other
        /// overload, because Guid? is the more specific parameter type.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = default(Guid?))
        {
            // Values are compared as invariant-culture strings, with null turned into an empty
            // string, so a null and an empty string count as equal.
            var oldStr = oldValue != null
                ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture)
                : string.Empty;
            var newStr = newValue != null
                ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture)
                : string.Empty;
            // logAll forces an entry even when both strings match, which the insert and removal
            // branches rely on.
            if (logAll || oldStr != newStr)
            {
                // Each entry is stamped with the current clock instant at the moment it is built,
                // and its newValueObjectId is left null.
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
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = default(Guid?))
        {
            // Guid values are formatted with Guid.ToString, and an absent value becomes an empty
            // string.
            var oldStr = oldValue.HasValue
                ? oldValue.Value.ToString()
                : string.Empty;
            var newStr = newValue.HasValue
                ? newValue.Value.ToString()
                : string.Empty;
            if (logAll || oldStr != newStr)
            {
                // Unlike the object overload, this passes the new Guid through as
                // newValueObjectId, which is null in the removal branch.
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
