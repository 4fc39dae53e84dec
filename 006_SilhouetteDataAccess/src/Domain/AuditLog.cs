/*
 * Wraps one audit-log database row as a domain object, tracks whether it is new or changed since
 * it was loaded, and persists it through Database.Instance.AuditLog. Instances come from CreateNew
 * or Load, which assign Row; for existing rows the Row setter keeps a cloned snapshot in
 * originalRow, which IsDirty and PopulateAuditItems compare against. Save and Delete can first
 * turn the difference between snapshot and current row into a list of per-property LogItems and
 * hand it to LogChanges, then insert, update or delete the row. Save ends by refreshing the
 * snapshot, so a repeated Save diffs against what was just written. The nested LogItems class
 * carries one property change.
 */
namespace Silhouette.DataAccess.Domain
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Security.Claims;

    using NodaTime;

    using Silhouette.AuditLog;
    using Silhouette.DataAccess.Audit;
    using Silhouette.DataAccess.Domain.RowClasses;
    using Silhouette.DataAccess.Framework;
    using Silhouette.Shared.Security;

    #endregion

    //
    // Domain object for AuditLog
    //
    public class AuditLog : IDomainObject, INonSoftDeletableDomainObject, IVersioned
    {
        #region Fields

        /// <summary>
        /// Current data record; every property reads from it and Save passes it to the database
        /// layer.
        /// </summary>
        private AuditLog_rowdata row;

        /// <summary>
        /// Snapshot of row taken when an existing record is assigned and after each Save; it is
        /// null for records built by CreateNew, and PopulateAuditItems treats a null snapshot as an
        /// insert.
        /// </summary>
        private AuditLog_rowdata originalRow;

        /// <summary>
        /// Buffer of pending property changes, reused across calls; PopulateAuditItems clears it
        /// first, so it holds only the changes found by the latest Save or Delete.
        /// </summary>
        private readonly List<LogItems> auditItems = new List<LogItems>();

        #endregion

        #region Constructor

        /// <summary>
        /// Internal, so outside code obtains instances through CreateNew or Load, both of which
        /// assign Row.
        /// </summary>
        internal AuditLog()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Logs the changes.
        /// </summary>
        /// <param name="items">The items.</param>
        public static void LogChanges(List<LogItems> items)
        {
            // Forwards to the database layer; when called from Save or Delete the list is this
            // instance's auditItems buffer.
            Database.Instance.AuditLog.LogChanges(items);
        }

        public static int CountForObjectPropertyObjectId(Guid objectId, string objectProperty)
        {
            // Counts stored entries for the given object id and property name via the database
            // layer.
            return Database.Instance.AuditLog.CountForObjectPropertyObjectId(objectId, objectProperty);
        }

        public static List<AuditLog_rowdata> SelectForObjectPropertyObjectId(Guid objectId, string objectProperty)
        {
            // Same lookup as the count above, but returns the raw rows rather than AuditLog domain
            // objects.
            return Database.Instance.AuditLog.SelectForObjectPropertyObjectId(objectId, objectProperty);
        }

        #endregion

        #region

        /// <summary>
        /// Builds an unsaved record from the given values; newValueObjectId defaults to null when
        /// omitted.
        /// </summary>
        internal static AuditLog CreateNew(
            Guid auditLogControlFk,
            Guid objectId,
            Guid? staffUserFk,
            string clientId,
            string oldValue,
            string newValue,
            Instant logDateTime,
            Guid? newValueObjectId = default)
        {
            AuditLog auditLog = new AuditLog();

            AuditLog_rowdata row = new AuditLog_rowdata();

            row.auditLogControlFK = auditLogControlFk;
            row.objectId = objectId;
            row.staffUserFk = staffUserFk;
            row.clientId = clientId;
            row.oldValue = oldValue;
            row.newValue = newValue;
            // Stored as a UTC DateTime converted from the NodaTime Instant.
            row.changedDate = logDateTime.ToDateTimeUtc();
            row.newValueObjectId = newValueObjectId;
            // IsNew must be set before Row is assigned: the Row setter checks IsNew, so this order
            // leaves originalRow null and the first Save inserts and audits every field as added;
            // with the order swapped the setter would snapshot the new row as if it had been
            // loaded.
            auditLog.IsNew = true;

            auditLog.Row = row;

            return auditLog;
        }

        public static string GetLoggingType(LoggingType type)
        {
            // Returns the enum member name, so LoggingType.AuditLog gives "AuditLog";
            // PopulateAuditItems passes this as the object type description.
            var lookupValue = type.ToString();
            return lookupValue;
        }
        #endregion

        #region Object Properties

        //
        // Get the ID for the new database object
        //
        public Guid Id
        {
            // Read straight from Row; CreateNew does not assign an id, so it holds whatever the
            // row type defaults to until the database layer fills it.
            get { return Row.id; }
        }

        //
        // The type of Log entry
        //
        public LoggingType LoggingType
        {
            get
            {
                // Fixed for this class; every entry this object writes is described with this
                // type.
                return Domain.LoggingType.AuditLog;
            }
        }

        //
        // Data record for this object
        //
        public AuditLog_rowdata Row
        {
            get { return row; }

            // Assigning a row resets change tracking: existing records get a fresh snapshot, new
            // records or a null value clear it.
            internal set
            {
                row = value;
                // if its not a new record then
                // create a clone of the original data row
                if (value != null && !IsNew)
                {
                    // A separate copy, so later edits to row do not alter the snapshot IsDirty
                    // compares against.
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
                // Derived from the row's serverChangeDate as Unix-epoch ticks, so two loads of the
                // same unchanged row report the same version.
                return Row.serverChangeDate.ToUnixTimeTicks();
            }
        }


        /// <summary>
        /// True after CreateNew, false after Load, and cleared by Save once an insert succeeds.
        /// </summary>
        public bool IsNew { get; protected set; }

        public bool IsDirty
        {
            get
            {
                // A new record always counts as dirty; otherwise the row type's Equals decides
                // against the snapshot.
                return IsNew || !row.Equals(originalRow);
            }
        }
        #endregion

        public static bool IsUndefinedId(Guid id)
        {
            // True only for Guid.Empty.
            return id.Equals(Guid.Empty);
        }

        #region Object Methods

        public static AuditLog Load(Guid id)
        {
            // Yields null when the select returns no row, because the overload below maps a null
            // row to null.
            return Load(Database.Instance.AuditLog.select(id));
        }

        /// <summary>
        /// IsNew stays false here, so assigning Row takes a snapshot and the loaded object starts
        /// clean.
        /// </summary>
        public static AuditLog Load(AuditLog_rowdata row)
        {
            if (row == null)
            {
                return null;
            }

            AuditLog auditLog = new AuditLog();

            auditLog.Row = row;
            return auditLog;
        }


        public void Save(bool logChanges)
        {


            // if Log Changes is true then log changes
            // first as the data will be overwritten when the
            // save occurs.
            if (logChanges)
            {
                // Runs before the write; with hardDelete false, a missing snapshot logs every
                // field as added, otherwise only fields whose values differ.
                this.PopulateAuditItems(false);

                // Nothing is sent when no field changed, for example a Save with no edits on a
                // loaded record.
                if (auditItems.Count > 0)
                {
                    LogChanges(auditItems);
                }
            }
            // if this is a new record, then insert it
            if (IsNew)
            {
                try
                {
                    Database.Instance.AuditLog.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }
                // Reached only if the insert did not throw, so a failed insert leaves the object
                // new and a later Save attempts the insert again.
                IsNew = false;
            }

            // if its an existing record, then update it
            else
            {
                // Existing records are written back in place; the audit items for this update were
                // already sent above.
                Database.Instance.AuditLog.update(Row);
            }

            // protect against a second save() call, in case this
            // object is not regenerated
            originalRow = row.Clone(false);
        }

        public void Delete()
        {
            // The parameterless form always audits the deletion.
            this.Delete(true);
        }

        public void Delete(bool logChanges)
        {

            if (logChanges)
            {
                // hardDelete true logs every field of the snapshot as removed, even when the
                // current row still holds values.
                this.PopulateAuditItems(true);

                if (auditItems.Count > 0)
                {
                    LogChanges(auditItems);
                }
            }

            // Deletes by the current row's id; the audit entries were written first, while the row
            // still existed.
            Database.Instance.AuditLog.delete(this.Row.id, true);
        }

        #endregion


        #region Private


        /// <summary>
        /// Chooses one of three shapes by snapshot and Row: added (no snapshot), removed (no Row,
        /// or hardDelete), or changed; each shape covers the same eleven fields.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            // Prefers the user from the current AuditContext and falls back to the ClaimsPrincipal
            // of the current thread when there is no context.
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            auditItems.Clear();

            // With neither row nor snapshot there is nothing to compare, so the buffer is left
            // empty.
            if (Row == null && originalRow == null)
            {
                return;
            }

            
            
            // Null when there is no current AuditContext or it carries no action.
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            string loggingTypeDescription = GetLoggingType(LoggingType);
            // Falls back to the snapshot's id when Row is null, so removed records are still
            // attributed to their id.
            Guid objectId = Row != null ? Row.id : originalRow.id;

            if (originalRow == null)
            {
                // Added shape: logAll is true, so all eleven fields produce an item with an empty
                // old value, even fields that are null. Fields typed Guid or Guid? bind to the
                // Guid? overload; the rest go to the object overload.
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "id", AuditLogControlIds.AuditLog.Id, null, Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "auditLogControlFK", AuditLogControlIds.AuditLog.AuditLogControlFK, null, Row.auditLogControlFK, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "objectId", AuditLogControlIds.AuditLog.ObjectId, null, Row.objectId, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "oldValue", AuditLogControlIds.AuditLog.OldValue, null, Row.oldValue, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "newValue", AuditLogControlIds.AuditLog.NewValue, null, Row.newValue, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "newValueObjectId", AuditLogControlIds.AuditLog.NewValueObjectId, null, Row.newValueObjectId, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "staffUserFk", AuditLogControlIds.AuditLog.StaffUserFk, null, Row.staffUserFk, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "changedDate", AuditLogControlIds.AuditLog.ChangedDate, null, Row.changedDate, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "modSyncState", AuditLogControlIds.AuditLog.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "auditLogActionFk", AuditLogControlIds.AuditLog.AuditLogActionFk, null, Row.auditLogActionFk, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "clientId", AuditLogControlIds.AuditLog.ClientId, null, Row.clientId, true, auditLogActionId);
            }
            else if (Row == null || hardDelete)
            {
                // Removed shape: each field's snapshot value becomes the old value and the new
                // value is empty, again logged unconditionally.
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "id", AuditLogControlIds.AuditLog.Id, originalRow.id, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "auditLogControlFK", AuditLogControlIds.AuditLog.AuditLogControlFK, originalRow.auditLogControlFK, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "objectId", AuditLogControlIds.AuditLog.ObjectId, originalRow.objectId, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "oldValue", AuditLogControlIds.AuditLog.OldValue, originalRow.oldValue, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "newValue", AuditLogControlIds.AuditLog.NewValue, originalRow.newValue, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "newValueObjectId", AuditLogControlIds.AuditLog.NewValueObjectId, originalRow.newValueObjectId, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "staffUserFk", AuditLogControlIds.AuditLog.StaffUserFk, originalRow.staffUserFk, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "changedDate", AuditLogControlIds.AuditLog.ChangedDate, originalRow.changedDate, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "modSyncState", AuditLogControlIds.AuditLog.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "auditLogActionFk", AuditLogControlIds.AuditLog.AuditLogActionFk, originalRow.auditLogActionFk, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "clientId", AuditLogControlIds.AuditLog.ClientId, originalRow.clientId, null, true, auditLogActionId);
            }
            else
            {
                // Changed shape: logAll is false, so only fields whose string forms differ are
                // logged; if just newValue went from "a" to "b", exactly one item results.
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "id", AuditLogControlIds.AuditLog.Id, originalRow.id, Row.id, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "auditLogControlFK", AuditLogControlIds.AuditLog.AuditLogControlFK, originalRow.auditLogControlFK, Row.auditLogControlFK, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "objectId", AuditLogControlIds.AuditLog.ObjectId, originalRow.objectId, Row.objectId, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "oldValue", AuditLogControlIds.AuditLog.OldValue, originalRow.oldValue, Row.oldValue, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "newValue", AuditLogControlIds.AuditLog.NewValue, originalRow.newValue, Row.newValue, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "newValueObjectId", AuditLogControlIds.AuditLog.NewValueObjectId, originalRow.newValueObjectId, Row.newValueObjectId, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "staffUserFk", AuditLogControlIds.AuditLog.StaffUserFk, originalRow.staffUserFk, Row.staffUserFk, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "changedDate", AuditLogControlIds.AuditLog.ChangedDate, originalRow.changedDate, Row.changedDate, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "modSyncState", AuditLogControlIds.AuditLog.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "auditLogActionFk", AuditLogControlIds.AuditLog.AuditLogActionFk, originalRow.auditLogActionFk, Row.auditLogActionFk, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingTypeDescription, "clientId", AuditLogControlIds.AuditLog.ClientId, originalRow.clientId, Row.clientId, false, auditLogActionId);
            }
        }

        /// <summary>
        /// Overload for non-Guid values; objectType is accepted but not used in the body.
        /// </summary>
        private void AddAuditItemIfRequired(
            AuditLogUser identity,
            Guid objectId,
            string objectType,
            string objectProperty,
            Guid auditLogControlId,
            object oldValue,
            object newValue,
            bool logAll,
            Guid? auditLogActionId = default)
        {

            // Null becomes an empty string and other values are formatted with the invariant
            // culture, so dates and numbers compare the same regardless of thread culture; a null
            // and an empty string therefore count as equal.
            var oldString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            var newString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            if (logAll || oldString != newString)
            {
                // The timestamp is taken per item at call time, so items from one batch can carry
                // slightly different instants.
                LogItems item = new LogItems(
                        objectId: objectId,
                        identity: identity,
                        auditLogControlId: auditLogControlId,
                        objectProperty: objectProperty,
                        oldValue: oldString,
                        newValue: newString,
                        logDateTime: SystemClock.Instance.GetCurrentInstant(),
                        auditLogActionId: auditLogActionId);

                auditItems.Add(item);
            }
        }

        /// <summary>
        /// Guid? overload; it differs from the object overload by also passing newValue as
        /// NewValueObjectId, which is therefore null for removed fields.
        /// </summary>
        private void AddAuditItemIfRequired(
            AuditLogUser identity,
            Guid objectId,
            string objectType,
            string objectProperty,
            Guid auditLogControlId,
            Guid? oldValue,
            Guid? newValue,
            bool logAll,
            Guid? auditLogActionId = default)
        {

            // Guid.ToString gives the same culture-independent text for equal values, so equal ids
            // never produce an item when logAll is false.
            var oldString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var newString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || oldString != newString)
            {
                LogItems item = new LogItems(
                        objectId: objectId,
                        identity: identity,
                        auditLogControlId: auditLogControlId,
                        objectProperty: objectProperty,
                        oldValue: oldString,
                        newValue: newString,
                        logDateTime: SystemClock.Instance.GetCurrentInstant(),
                        newValueObjectId: newValue,
                        auditLogActionId: auditLogActionId);

                auditItems.Add(item);
            }
        }
        #endregion

        #region Nested type: LogItems

        /// <summary>
        /// Plain mutable holder for one property change; built by the AddAuditItemIfRequired
        /// overloads and consumed by LogChanges.
        /// </summary>
        public class LogItems
        {
            #region Constructor

            /// <summary>
            /// Copies each argument into its property; the two optional ids default to null.
            /// </summary>
            public LogItems(
                Guid objectId,
                AuditLogUser identity,
                Guid auditLogControlId,
                string objectProperty,
                string oldValue,
                string newValue,
                Instant logDateTime,
                Guid? newValueObjectId = default,
                Guid? auditLogActionId = default)
            {
                this.ObjectId = objectId;
                this.Identity = identity;
                this.AuditLogControlId = auditLogControlId;
                this.ObjectProperty = objectProperty;
                this.OldValue = oldValue;
                this.NewValue = newValue;
                this.LogDateTime = logDateTime;
                this.NewValueObjectId = newValueObjectId;
                this.AuditLogActionId = auditLogActionId;
            }

            #endregion

            #region Properties

            public Guid ObjectId { get; set; }

            public AuditLogUser Identity { get; set; }

            public Guid AuditLogControlId { get; set; }

            public string ObjectProperty { get; set; }

            /// <summary>
            /// Empty string for added fields and for null old values; never null when built by this
            /// class.
            /// </summary>
            public string OldValue { get; set; }

            public string NewValue { get; set; }

            /// <summary>
            /// Set only by the Guid? overload; null for fields logged through the object overload.
            /// </summary>
            public Guid? NewValueObjectId { get; set; }

            public Guid? AuditLogActionId { get; set; }

            public Instant LogDateTime { get; set; }

            #endregion
        }

        #endregion
    }
}
