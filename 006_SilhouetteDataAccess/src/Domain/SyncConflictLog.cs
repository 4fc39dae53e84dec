/*
 * Wraps one stored sync-conflict record row together with a snapshot of that row taken when it was
 * loaded or last saved. IsDirty and the audit diff both come from comparing the row with that
 * snapshot. Objects come from CreateNew, which builds an unsaved row, or from Load and the
 * SelectBy methods, which wrap rows fetched from Database.Instance.SyncConflictLog. Save and
 * Delete can first build audit entries through PopulateAuditItems and send them to AuditLog, and
 * only then write to the database. PopulateAuditItems logs an insert, a removal or a
 * field-by-field change, depending on which of the two rows exist.
 */
using Silhouette.AuditLog;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Globalization;

using System.Linq;
using System.Security.Claims;
using Silhouette.DataAccess.Audit;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Exposes the row's fields read-only. Apart from the snapshot, its only state is the IsNew
    /// flag and the audit list that is reused on each Save or Delete.
    /// </summary>
    public class SyncConflictLog : IDomainObject, INonSoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Values are stored in the row as their int numbers and cast back by ObjectType, so
        /// renumbering a member changes what existing rows read as.
        /// </summary>
        public enum ConflictLogObjectType
        {
            Patient = 1,
            Wound = 2,
            Series = 3,
            WoundState = 4,
            Order = 5
        }

        /// <summary>
        /// Stored as int in row.conflictType. Numbering starts at 0 here, unlike
        /// ConflictLogObjectType.
        /// </summary>
        public enum ConflictLogType
        {
            CentralChangeLatest = 0,
            ConnectChangeLatest = 1,
            CentralDataCorrection = 2,
            CentralParentObjectDeleted = 3,
        }

        /// <summary>
        /// The current row data, which every property reads from.
        /// </summary>
        private SyncConflictLog_rowdata row;

        /// <summary>
        /// A clone of the row as last loaded or saved. It is null for objects that have never been
        /// saved, and PopulateAuditItems treats that as an insert.
        /// </summary>
        private SyncConflictLog_rowdata originalRow;

        /// <summary>
        /// Filled by PopulateAuditItems and sent to AuditLog. It is cleared on every population, so
        /// entries from one call are never resent by the next.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        /// <summary>
        /// Instances can only be made through CreateNew or Load.
        /// </summary>
        private SyncConflictLog()
        {
        }

        public Guid ObjectId
        {
            get
            {
                return this.row.objectId;
            }
        }

        public ConflictLogObjectType ObjectType
        {
            get
            {
                // The cast is unchecked, so an int with no matching member yields an unnamed enum
                // value rather than an exception.
                return (ConflictLogObjectType)this.row.objectType;
            }
        }

        public ConflictLogType ConflictType
        {
            get
            {
                return (ConflictLogType)this.row.conflictType;
            }
        }

        public DateTime ConnectLastCentralChangeDate
        {
            get
            {
                return this.row.connectLastCentralChangeDate;
            }
        }

        public string DeviceId
        {
            get
            {
                return this.row.deviceId;
            }
        }

        public string Description
        {
            get
            {
                return this.row.description;
            }
        }

        /// <summary>
        /// Sets IsNew and assigns the row field directly, bypassing the Row setter, so originalRow
        /// stays null. Nothing reaches the database until Save is called.
        /// </summary>
        public static SyncConflictLog CreateNew(Guid objectId, ConflictLogObjectType objectType, ConflictLogType conflictLogType, DateTime connectLastCentralChangeDate, string deviceId, string description = null)
        {
            return new SyncConflictLog()
            {
                IsNew = true,
                row = new SyncConflictLog_rowdata
                {
                    conflictType = (int)conflictLogType,
                    description = description,
                    objectId = objectId,
                    objectType = (int)objectType,
                    connectLastCentralChangeDate = connectLastCentralChangeDate,
                    deviceId = deviceId
                }
            };
        }
        
        public static List<SyncConflictLog> SelectByConflictLogObjectType(ConflictLogObjectType conflictLogObjectType)
        {
            // Each fetched row is wrapped through Load(row), which takes a snapshot because IsNew
            // is false.
            return Database.Instance.SyncConflictLog.SelectByConflictLogObjectType(conflictLogObjectType).Select(Load).ToList();
        }

        public static List<SyncConflictLog> SelectByConflictLogType(ConflictLogType conflictLogType)
        {
            return Database.Instance.SyncConflictLog.SelectByConflictLogType(conflictLogType).Select(Load).ToList();
        }

        public static List<SyncConflictLog> SelectByObjectId(Guid objectId)
        {
            return Database.Instance.SyncConflictLog.SelectByObjectId(objectId).Select(Load).ToList();
        }

        public Guid Id
        {
            get { return Row.id; }
        }

        public LoggingType LoggingType
        {
            get { return LoggingType.SyncConflictLog; }
        }

        public SyncConflictLog_rowdata Row
        {
            get
            {
                return this.row;
            }

            // A snapshot is taken only for objects that are not new. Load relies on this, since a
            // fresh instance has IsNew false. For new objects, or for a null row, the snapshot is
            // cleared.
            internal set
            {
                this.row = value;
                if (value != null && !IsNew)
                {
                    this.originalRow = value.Clone(false);
                    return;
                }

                this.originalRow = null;
            }
        }

        /// <summary>
        /// Derived from the row's serverChangeDate, so it reads the value held in the current row,
        /// not in the snapshot.
        /// </summary>
        public Int64 Version { get { return this.Row.serverChangeDate.ToUnixTimeTicks(); } }

        public bool IsNew { get; protected set; }

        public bool IsDirty
        {
            get
            {
                // New objects always count as dirty. Otherwise the result depends on the row
                // class's Equals comparing the current row with its clone.
                return this.IsNew || !this.row.Equals(this.originalRow);
            }
        }

        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        public static SyncConflictLog Load(Guid id)
        {
            // Returns null when the select yields no row, because the row overload maps null to
            // null.
            return Load(Database.Instance.SyncConflictLog.select(id));
        }

        public static SyncConflictLog Load(SyncConflictLog_rowdata row)
        {
            if (row == null)
            {
                return null;
            }

            var t = new SyncConflictLog();
            // Assigned through the setter after construction, while IsNew is still false, so the
            // snapshot is taken here.
            t.Row = row;

            return t;
        }

        /// <summary>
        /// Audit entries are sent before the database write, so they are logged even if the insert
        /// or update then throws.
        /// </summary>
        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                // False selects insert logging for a new object (no snapshot) or a field diff for
                // a loaded one.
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
                    Database.Instance.SyncConflictLog.insert(this.Row);
                }
                catch (Exception)
                {
                    throw;
                }
                // Cleared only after the insert returns, so a later Save takes the update path.
                this.IsNew = false;
            }
            else
            {
                Database.Instance.SyncConflictLog.update(this.Row);
            }
            // Refreshes the snapshot, so IsDirty becomes false and the next audit diff starts from
            // the saved state.
            this.originalRow = row.Clone(false);
        }

        public void Delete()
        {
            this.Delete(true);
        }

        public void Delete(bool logChanges)
        {
            if (logChanges)
            {
                // Passing true sends an existing object down the removal branch, where each field
                // is logged with its old value and an empty new value.
                this.PopulateAuditItems(true);

                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            // The second argument is always true, so this type is removed outright. The object's
            // IsNew flag and snapshot are left as they were.
            Database.Instance.SyncConflictLog.delete(Row.id, true);
        }

        private void PopulateAuditItems(bool hardDelete)
        {
            // The user from the ambient audit context takes precedence, and the current claims
            // principal is used only when there is none.
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            this.auditItems.Clear();

            if (this.Row == null && this.originalRow == null)
            {
                return;
            }
            Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            string objectType = AuditLog.GetLoggingType(LoggingType);
            // Taken from the snapshot when the current row is null, so removals still carry the
            // id.
            Guid objectId = this.Row != null ? this.Row.id : this.originalRow.id;

            // No snapshot means an insert, so every field is logged with an empty old value.
            // default(Guid?) steers Guid fields to the Guid? overload, and all other fields go to
            // the object overload.
            if (originalRow == null)
            {
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.SyncConflictLog.Id, default(Guid?), this.Row.id, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "objectId", AuditLogControlIds.SyncConflictLog.ObjectId, default(Guid?), this.Row.objectId, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "objectType", AuditLogControlIds.SyncConflictLog.ObjectType, null, this.Row.objectType, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "conflictType", AuditLogControlIds.SyncConflictLog.ConflictType, null, this.Row.conflictType, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "description", AuditLogControlIds.SyncConflictLog.Description, null, this.Row.description, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "deviceId", AuditLogControlIds.SyncConflictLog.DeviceId, null, this.Row.deviceId, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "connectLastCentralChangeDate", AuditLogControlIds.SyncConflictLog.ConnectLastCentralChangeDate, null, this.Row.connectLastCentralChangeDate, true, auditLogActionId);
                return;
            }

            // A removal logs every original value against an empty new value.
            if (this.Row == null || hardDelete)
            {
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.SyncConflictLog.Id, this.originalRow.id, default(Guid?), true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "objectId", AuditLogControlIds.SyncConflictLog.ObjectId, this.originalRow.objectId, default(Guid?), true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "objectType", AuditLogControlIds.SyncConflictLog.ObjectType, this.originalRow.objectType, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "conflictType", AuditLogControlIds.SyncConflictLog.ConflictType, this.originalRow.conflictType, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "description", AuditLogControlIds.SyncConflictLog.Description, this.originalRow.description, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "deviceId", AuditLogControlIds.SyncConflictLog.DeviceId, this.originalRow.deviceId, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "connectLastCentralChangeDate", AuditLogControlIds.SyncConflictLog.ConnectLastCentralChangeDate, this.originalRow.connectLastCentralChangeDate, null, true, auditLogActionId);
                return;
            }

            // With logAll false, only fields whose string forms differ are logged. For example,
            // description changing from "a" to "b" gives one entry, and unchanged fields give
            // none.
            this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.SyncConflictLog.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, objectType, "objectId", AuditLogControlIds.SyncConflictLog.ObjectId, this.originalRow.objectId, this.Row.objectId, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, objectType, "objectType", AuditLogControlIds.SyncConflictLog.ObjectType, this.originalRow.objectType, this.Row.objectType, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, objectType, "conflictType", AuditLogControlIds.SyncConflictLog.ConflictType, this.originalRow.conflictType, this.Row.conflictType, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, objectType, "description", AuditLogControlIds.SyncConflictLog.Description, this.originalRow.description, this.Row.description, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, objectType, "deviceId", AuditLogControlIds.SyncConflictLog.DeviceId, this.originalRow.deviceId, this.Row.deviceId, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, objectType, "connectLastCentralChangeDate", AuditLogControlIds.SyncConflictLog.ConnectLastCentralChangeDate, this.originalRow.connectLastCentralChangeDate, this.Row.connectLastCentralChangeDate, false, auditLogActionId);
        }

        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Null becomes an empty string and other values use invariant-culture formatting, so
            // DateTime text does not depend on the thread culture. With logAll false, a null and
            // an empty string therefore compare equal and are not logged.
            string oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            string newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
            if (logAll || oldValueString != newValueString)
            {
                // Each entry gets its own current timestamp from the system clock. This overload
                // passes null where the Guid overload passes the new value.
                var logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                this.auditItems.Add(logItem);
            }
        }

        /// <summary>
        /// Guid overload. Values are formatted with Guid.ToString's default format, and the new
        /// Guid is also handed to LogItems.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            if (logAll || oldValueString != newValueString)
            {
                var logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(logItem);
            }
        }
    }
}
