/*
 * Wraps one stored system-event row (event type, data payload, related object id, and created and
 * processed times) together with a snapshot of the row as it was last loaded or saved. CreateNew
 * stamps the creation time from the system clock in UTC and leaves the event unprocessed. The
 * select methods fetch events, for example unprocessed ones of one type in a batch or for one
 * object, and wrap each row through Load. Setting ProcessedDateTime writes straight into the row,
 * so the next Save audits it as a changed field and updates the database. Delete can be soft or
 * hard, and a soft delete marks isDeleted before auditing when changes are logged.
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
    /// Reads go through the row, and only ProcessedDateTime is writable from outside. Unlike
    /// SyncConflictLog, this type supports soft deletion.
    /// </summary>
    public class SystemEvent : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// The current row data that every property reads, and that ProcessedDateTime writes.
        /// </summary>
        private SystemEvent_rowdata row;
        /// <summary>
        /// A clone of the row as last loaded or saved. It is null until a new object is saved, and
        /// PopulateAuditItems reads that as an insert.
        /// </summary>
        private SystemEvent_rowdata originalRow;

        /// <summary>
        /// Rebuilt by each PopulateAuditItems call and then sent to AuditLog.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        private SystemEvent()
        {
        }

        public SilhouetteSystemEvent SilhouetteSystemEvent
        {
            get
            {
                // An unchecked cast of the stored int. A number with no matching member comes back
                // as an unnamed enum value.
                return (SilhouetteSystemEvent)this.row.eventType;
            }
        }

        public string Data
        {
            get
            {
                return this.row.data;
            }
        }

        public Guid ObjectId
        {
            get
            {
                return this.row.objectId;
            }
        }

        public Instant CreatedDateTime
        {
            get
            {
                return DateHelper.ToInstantFromUtc(this.row.createdDate);
            }
        }

        public Instant? ProcessedDateTime
        {
            get
            {
                // A null processedDate maps to a null Instant.
                return this.row.processedDate.HasValue ? DateHelper.ToInstantFromUtc(this.row.processedDate.Value) : (Instant?)null;
            }
            set
            {
                // Null clears the date. Any other value is stored as a UTC DateTime, and the
                // IsDirty comparison against the snapshot sees the change.
                this.row.processedDate = value?.ToDateTimeUtc();
            }
        }

        /// <summary>
        /// processedDate is not set, so a new event starts out unprocessed. createdDate is taken
        /// once here from the system clock as UTC. The row is assigned directly, so no snapshot
        /// exists until Save.
        /// </summary>
        public static SystemEvent CreateNew(SilhouetteSystemEvent eventType, string data, Guid objectId)
        {
            return new SystemEvent()
            {
                IsNew = true,
                row = new SystemEvent_rowdata
                {
                    eventType = (int)eventType,
                    data = data,
                    createdDate = NodaTime.SystemClock.Instance.GetCurrentInstant().ToDateTimeUtc(),
                    objectId = objectId
                }
            };
        }
        
        public static IList<SystemEvent> SelectAll(SilhouetteSystemEvent? eventType = null, bool includeProcessedEvents = false, bool includeDeleted = false)
        {
            // The filters are passed unchanged to the database layer, and each returned row is
            // wrapped by Load.
            return Database.Instance.SystemEvent.SelectAll(eventType, includeProcessedEvents, includeDeleted).Select(Load).ToList();
        }

        public static IList<SystemEvent> SelectNonProcessedByEventType(SilhouetteSystemEvent eventType, int batchSize)
        {
            // batchSize is passed through to the database call as is.
            return Database.Instance.SystemEvent.SelectNonProcessedByEventType(eventType, batchSize).Select(Load).ToList();
        }

        public static SystemEvent SelectNonProcessedByEventType(SilhouetteSystemEvent eventType, Guid objectId)
        {
            // Returns null when the database call yields no row, since Load maps null to null.
            return Load(Database.Instance.SystemEvent.SelectNonProcessedByEventType(eventType, objectId));
        }

        public Guid Id
        {
            get { return Row.id; }
        }

        public LoggingType LoggingType
        {
            get { return LoggingType.SystemEvent; }
        }

        public SystemEvent_rowdata Row
        {
            get
            {
                return this.row;
            }

            // The snapshot is taken only for objects that are not new, which is the case for fresh
            // instances in Load. A null row also clears it.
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
        /// Derived from the current row's serverChangeDate, so it fails if Row is null.
        /// </summary>
        public Int64 Version { get { return this.Row.serverChangeDate.ToUnixTimeTicks(); } }

        public bool IsNew { get; protected set; }

        public bool IsDirty
        {
            get
            {
                // Always true for new objects. Otherwise it relies on the row class's Equals
                // comparing the current row with its clone.
                return this.IsNew || !this.row.Equals(this.originalRow);
            }
        }

        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        public static SystemEvent Load(Guid id)
        {
            return Load(Database.Instance.SystemEvent.select(id));
        }

        public static SystemEvent Load(SystemEvent_rowdata row)
        {
            if (row == null)
            {
                return null;
            }

            var t = new SystemEvent();
            // Uses the setter while IsNew is still false, so the loaded state becomes the audit
            // baseline.
            t.Row = row;

            return t;
        }

        /// <summary>
        /// Auditing happens before the write, so entries are already sent if the insert or update
        /// throws.
        /// </summary>
        public void Save(bool logChanges)
        {
            if (logChanges)
            {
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
                    Database.Instance.SystemEvent.insert(this.Row);
                }
                catch (Exception)
                {
                    throw;
                }
                // Cleared only after a successful insert, so the next Save updates instead.
                this.IsNew = false;
            }
            else
            {
                Database.Instance.SystemEvent.update(this.Row);
            }
            // The snapshot is refreshed after the write, so IsDirty turns false and later diffs
            // start from the saved row.
            this.originalRow = row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            // Always logs changes.
            this.Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // Setting isDeleted before populating means a soft delete is audited as an update.
                // For example, the only entry is isDeleted changing from "False" to "True",
                // assuming no other field changed.
                if (hardDelete == false)
                {
                    row.isDeleted = true;
                }
                // When hardDelete is true this takes the removal branch instead, logging every old
                // value against an empty one.
                this.PopulateAuditItems(hardDelete);

                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            // The database layer receives the flag and decides between soft and hard removal. The
            // object's own flags and snapshot are not changed here.
            Database.Instance.SystemEvent.delete(Row.id, hardDelete);
        }

        private void PopulateAuditItems(bool hardDelete)
        {
            // The ambient audit context user is preferred, and the claims principal is used only
            // as a fallback.
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            this.auditItems.Clear();

            if (this.Row == null && this.originalRow == null)
            {
                return;
            }
            Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            string objectType = AuditLog.GetLoggingType(LoggingType);
            // Falls back to the snapshot's id when the current row is null.
            Guid objectId = this.Row != null ? this.Row.id : this.originalRow.id;

            if (originalRow == null)
            {
                // An insert logs every field with an empty old value. The id and objectId use
                // default(Guid?) to reach the Guid? overload, and the rest go through the object
                // overload.
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.SystemEvent.Id, default(Guid?), this.Row.id, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "eventType", AuditLogControlIds.SystemEvent.EventType, null, this.Row.eventType, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "data", AuditLogControlIds.SystemEvent.Data, null, this.Row.data, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "createdDate", AuditLogControlIds.SystemEvent.CreatedDate, null, this.Row.createdDate, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "processedDate", AuditLogControlIds.SystemEvent.ProcessedDate, null, this.Row.processedDate, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.SystemEvent.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.SystemEvent.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "objectId", AuditLogControlIds.SystemEvent.ObjectId, default(Guid?), this.Row.objectId, true, auditLogActionId);
                return;
            }

            if (this.Row == null || hardDelete)
            {
                // A removal logs each original value against an empty new value, with logAll
                // forcing an entry even where the strings match.
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.SystemEvent.Id, this.originalRow.id, default(Guid?), true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "eventType", AuditLogControlIds.SystemEvent.EventType, this.originalRow.eventType, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "data", AuditLogControlIds.SystemEvent.Data, this.originalRow.data, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "createdDate", AuditLogControlIds.SystemEvent.CreatedDate, this.originalRow.createdDate, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "processedDate", AuditLogControlIds.SystemEvent.ProcessedDate, this.originalRow.processedDate, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.SystemEvent.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.SystemEvent.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "objectId", AuditLogControlIds.SystemEvent.ObjectId, this.originalRow.objectId, default(Guid?), true, auditLogActionId);
                return;
            }

            // An update logs only fields whose formatted strings differ. Setting ProcessedDateTime
            // on a loaded event, for example, yields a single processedDate entry going from empty
            // to the new date.
            this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.SystemEvent.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, objectType, "eventType", AuditLogControlIds.SystemEvent.EventType, this.originalRow.eventType, this.Row.eventType, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, objectType, "data", AuditLogControlIds.SystemEvent.Data, this.originalRow.data, this.Row.data, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, objectType, "createdDate", AuditLogControlIds.SystemEvent.CreatedDate, this.originalRow.createdDate, this.Row.createdDate, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, objectType, "processedDate", AuditLogControlIds.SystemEvent.ProcessedDate, this.originalRow.processedDate, this.Row.processedDate, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.SystemEvent.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.SystemEvent.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, objectType, "objectId", AuditLogControlIds.SystemEvent.ObjectId, this.originalRow.objectId, this.Row.objectId, false, auditLogActionId);
        }

        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Null becomes an empty string, and anything else uses invariant-culture text, so
            // dates and booleans format the same on any thread culture.
            string oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            string newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
            if (logAll || oldValueString != newValueString)
            {
                // Each entry takes its own timestamp from the system clock. This overload passes
                // null where the Guid overload passes the new value.
                var logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                this.auditItems.Add(logItem);
            }
        }

        /// <summary>
        /// Guid values are formatted with the default Guid.ToString format, and the new Guid is
        /// also handed to LogItems.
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
