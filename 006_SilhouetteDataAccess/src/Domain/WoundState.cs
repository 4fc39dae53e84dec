/*
 * Wraps one wound-state database row in a domain object that tracks whether the object is new and
 * keeps a cloned snapshot of the row as it was last loaded or saved. The static selectors fetch
 * rows through Database.Instance.WoundState and hand each one to Load, which assigns Row and so
 * takes the snapshot. CreateNew instead builds an unsaved row with no snapshot. Save and Delete
 * first compare the current row with the snapshot in PopulateAuditItems, send any entries to
 * AuditLog.LogChanges, and then call the data-access layer; Save then refreshes the snapshot. The
 * auditItems list is shared state that is cleared at the start of every audit pass.
 */
using Silhouette.Common.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.AuditLog;
using NodaTime;
using SystemTime = Silhouette.Common.Util.SystemTime;
using System.Diagnostics.Contracts;
using System.Data;
using Silhouette.DataAccess.Domain.RowClasses;
using System.Security.Claims;
using System.Globalization;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using Silhouette.DataAccess.Audit;

namespace Silhouette.DataAccess.Domain
{
    public class WoundState : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Current row that the getters and setters read and write; edits made here are what Save
        /// persists.
        /// </summary>
        private WoundState_rowdata row;
        /// <summary>
        /// Clone of the row as last loaded or saved, or null for an unsaved object;
        /// PopulateAuditItems compares against it and IsDirty compares with it.
        /// </summary>
        private WoundState_rowdata originalRow;
        /// <summary>
        /// Reused buffer of audit entries, refilled by each PopulateAuditItems call and read
        /// straight after by Save or Delete.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        /// <summary>
        /// Private, so instances come only from CreateNew or Load, which both set a row.
        /// </summary>
        private WoundState()
        {
        }

        public Guid AttributeLookupId
        {
            get
            {
                return this.Row.attributeLookupFk;
            }
            set
            {
                this.Row.attributeLookupFk = value;
            }
        }

        public Guid AssessmentTypeVersionId
        {
            get { return row.assessmentTypeVersionFk; }
            set { row.assessmentTypeVersionFk = value; }
        }

        public bool HasSeriesId => Row.seriesFk.HasValue;

        public Guid WoundId => Row.woundFk;

        public Guid? SeriesId => Row.seriesFk;

        public ZonedDateTime Date => Row.CreationDate;

        public string TimeZoneId => Row.timeZoneId;

        /// <summary>
        /// There is no setter; Delete sets the underlying flag for a soft delete.
        /// </summary>
        public bool IsDeleted
        {
            get
            {
                return this.Row.isDeleted;
            }
        }

        /// <summary>
        /// The row field is assigned directly rather than through Row, so no snapshot is taken and
        /// the first audited Save logs every field as created. The central change date is read from
        /// the SystemTime.UtcNow delegate when the object is created, not when it is saved.
        /// </summary>
        public static WoundState CreateNew(Guid attributeLookupId, Guid woundId, Guid? seriesId, ZonedDateTime date, Guid assessmentTypeVersionId)
        {
            return new WoundState
            {
                IsNew = true,
                row = new WoundState_rowdata
                    {
                        attributeLookupFk = attributeLookupId,
                        woundFk = woundId,
                        seriesFk = seriesId,
                        CreationDate = date,
                        lastCentralChangeDate = SystemTime.UtcNow.Invoke(),
                        assessmentTypeVersionFk = assessmentTypeVersionId
                    }
            };
        }

        /// <summary>
        /// Each returned row is wrapped by Load, so every object in the list has its own snapshot;
        /// includeDeleted is passed through to the data-access query.
        /// </summary>
        public static List<WoundState> SelectByWoundAndSeriesId(Guid woundId, Guid? seriesId, bool includeDeleted = false)
        {
            return Database.Instance.WoundState.SelectByWoundAndSeriesId(woundId, seriesId, includeDeleted).Select(Load).ToList();
        }

        /// <summary>
        /// Returns null when the data-access call yields no row, because Load maps a null row to
        /// null.
        /// </summary>
        public static WoundState SelectBySeriesId(Guid seriesId, bool includeDeleted = false)
        {
            return Load(Database.Instance.WoundState.SelectBySeriesId(seriesId, includeDeleted));
        }

        /// <summary> Select the latest wound state for the given wound. </summary>
        public static WoundState SelectLatestForWound(Guid woundId, bool includeDeleted = false)
        {
            return Load(Database.Instance.WoundState.SelectLatestForWound(woundId, includeDeleted));
        }

        /// <summary> Select the first wound state for the given wound. </summary>
        public static WoundState SelectInitialForWound(Guid woundId)
        {
            return Load(Database.Instance.WoundState.SelectInitialForWound(woundId));
        }

        public static WoundState Load(Guid id, bool includeDeleted)
        {
            // The cast reaches select through the generic IDataAccessBase interface; a null result
            // comes back as a null object.
            return Load(((IDataAccessBase<WoundState_rowdata>)Database.Instance.WoundState).select(id, includeDeleted));
        }

        public static List<WoundState> SelectByPatientId(Guid patientId, bool includeDeleted = false)
        {
            return Database.Instance.WoundState.SelectByPatientId(patientId, includeDeleted).Select(Load).ToList();
        }

        public Guid Id => Row.id;

        /// <summary>
        /// PopulateAuditItems turns this into the object-type string through
        /// AuditLog.GetLoggingType.
        /// </summary>
        public LoggingType LoggingType => LoggingType.WoundState;

        /// <summary>
        /// Assigning a non-null row to an object that is not new also clones it into the snapshot,
        /// so later edits show up as differences. Assigning null, or assigning while IsNew is true,
        /// clears the snapshot, so the next audit treats the row as newly created.
        /// </summary>
        public WoundState_rowdata Row
        {
            get
            {
                return row;
            }
            internal set
            {
                row = value;
                if (value != null && !IsNew)
                {
                    originalRow = value.Clone(false);
                    return;
                }
                originalRow = null;
            }
        }

        /// <summary>
        /// Server change instant expressed in 100-nanosecond ticks since the Unix epoch; an instant
        /// one second after the epoch gives 10,000,000.
        /// </summary>
        public long Version => Row.serverChangeDate.ToUnixTimeTicks();

        public bool IsNew { get; protected set; }

        /// <summary>
        /// A new object is always dirty. Otherwise the result depends on the row type's Equals
        /// comparison against the snapshot.
        /// </summary>
        public bool IsDirty => IsNew || !row.Equals(originalRow);

        /// <summary>
        /// Guid.Empty marks an id that has not been assigned.
        /// </summary>
        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        public static WoundState Load(Guid id)
        {
            return Load(((IDataAccessBase<WoundState_rowdata>)Database.Instance.WoundState).select(id));
        }

        /// <summary>
        /// The object initializer goes through the Row setter while IsNew is still false, and that
        /// is what takes the snapshot.
        /// </summary>
        public static WoundState Load(WoundState_rowdata row)
        {
            if (row == null)
            {
                return null;
            }
            return new WoundState { Row = row };
        }

        /// <summary>
        /// The audit comparison runs against the old snapshot before the write, and the snapshot is
        /// replaced only afterwards; refreshing it first would make every audited update log
        /// nothing. With logChanges false, nothing is logged but the row is still written.
        /// </summary>
        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                PopulateAuditItems(false);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }
            // A new object is inserted once and then switches to update mode, so a second Save
            // issues an update.
            if (IsNew)
            {
                Database.Instance.WoundState.insert(Row);
                IsNew = false;
            }
            else
            {
                Database.Instance.WoundState.update(Row);
            }
            // Refreshing the snapshot makes the next audited Save report only edits made after
            // this one.
            originalRow = row.Clone(false);
        }

        /// <summary>
        /// Logging is on by default.
        /// </summary>
        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        /// <summary>
        /// For a logged soft delete, isDeleted is set on the in-memory row before the audit pass,
        /// so the update comparison records the flag going from False to True. A hard delete logs
        /// every snapshot value as removed. The data-access delete receives only the id and the
        /// hardDelete flag.
        /// </summary>
        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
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
            ((IDataAccessBase<WoundState_rowdata>)Database.Instance.WoundState).delete(Row.id, hardDelete);
        }

        private void PopulateAuditItems(bool hardDelete)
        {
            // The user comes from the ambient AuditContext when one is present, otherwise from the
            // current claims principal.
            AuditLogUser user = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            // Clearing first ensures that entries from an earlier Save or Delete on the same
            // object are not sent again.
            auditItems.Clear();
            if (Row == null && originalRow == null)
            {
                return;
            }
            // Null when there is no audit context or action, in which case the entries carry no
            // action id.
            Guid? actionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            string objectType = AuditLog.GetLoggingType(this.LoggingType);
            Guid objectId = Row != null ? Row.id : originalRow.id;

            // With no snapshot, every field is logged with an empty old value and logAll set, even
            // when it holds a default.
            if (originalRow == null)
            {
                AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.WoundState.Id, null, (Guid?)Row.id, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "attributeLookupFk", AuditLogControlIds.WoundState.AttributeLookupFk, null, (Guid?)Row.attributeLookupFk, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "woundFk", AuditLogControlIds.WoundState.WoundFk, null, (Guid?)Row.woundFk, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "seriesFk", AuditLogControlIds.WoundState.SeriesFk, null, Row.seriesFk, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "timeZoneId", AuditLogControlIds.WoundState.TimeZoneId, null, (object)Row.timeZoneId, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "date", AuditLogControlIds.WoundState.Date, null, (object)Row.date, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.WoundState.IsDeleted, null, (object)Row.isDeleted, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "modSyncState", AuditLogControlIds.WoundState.ModSyncState, null, (object)Row.modSyncState, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "lastCentralChangeDate", AuditLogControlIds.WoundState.LastCentralChangeDate, null, (object)Row.lastCentralChangeDate, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "assessmentTypeVersionFk", AuditLogControlIds.WoundState.AssessmentTypeVersionFk, null, (Guid?)Row.assessmentTypeVersionFk, true, actionId);
                return;
            }

            // Deletion branch: the snapshot's values become the old values and every new value is
            // empty.
            if (Row == null || hardDelete)
            {
                AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.WoundState.Id, (Guid?)originalRow.id, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "attributeLookupFk", AuditLogControlIds.WoundState.AttributeLookupFk, (Guid?)originalRow.attributeLookupFk, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "woundFk", AuditLogControlIds.WoundState.WoundFk, (Guid?)originalRow.woundFk, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "seriesFk", AuditLogControlIds.WoundState.SeriesFk, originalRow.seriesFk, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "timeZoneId", AuditLogControlIds.WoundState.TimeZoneId, (object)originalRow.timeZoneId, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "date", AuditLogControlIds.WoundState.Date, (object)originalRow.date, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.WoundState.IsDeleted, (object)originalRow.isDeleted, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "modSyncState", AuditLogControlIds.WoundState.ModSyncState, (object)originalRow.modSyncState, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "lastCentralChangeDate", AuditLogControlIds.WoundState.LastCentralChangeDate, (object)originalRow.lastCentralChangeDate, null, true, actionId);
                AddAuditItemIfRequired(user, objectId, objectType, "assessmentTypeVersionFk", AuditLogControlIds.WoundState.AssessmentTypeVersionFk, (Guid?)originalRow.assessmentTypeVersionFk, null, true, actionId);
                return;
            }

            // Update branch: logAll is false, so only fields whose text differs are kept. A
            // seriesFk going from null to a Guid logs an empty old text and the Guid's text. A
            // timeZoneId going from null to an empty string logs nothing, because both render as
            // empty.
            AddAuditItemIfRequired(user, objectId, objectType, "id", AuditLogControlIds.WoundState.Id, (Guid?)originalRow.id, (Guid?)Row.id, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "attributeLookupFk", AuditLogControlIds.WoundState.AttributeLookupFk, (Guid?)originalRow.attributeLookupFk, (Guid?)Row.attributeLookupFk, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "woundFk", AuditLogControlIds.WoundState.WoundFk, (Guid?)originalRow.woundFk, (Guid?)Row.woundFk, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "seriesFk", AuditLogControlIds.WoundState.SeriesFk, originalRow.seriesFk, Row.seriesFk, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "timeZoneId", AuditLogControlIds.WoundState.TimeZoneId, (object)originalRow.timeZoneId, (object)Row.timeZoneId, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "date", AuditLogControlIds.WoundState.Date, (object)originalRow.date, (object)Row.date, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "isDeleted", AuditLogControlIds.WoundState.IsDeleted, (object)originalRow.isDeleted, (object)Row.isDeleted, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "modSyncState", AuditLogControlIds.WoundState.ModSyncState, (object)originalRow.modSyncState, (object)Row.modSyncState, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "lastCentralChangeDate", AuditLogControlIds.WoundState.LastCentralChangeDate, (object)originalRow.lastCentralChangeDate, (object)Row.lastCentralChangeDate, false, actionId);
            AddAuditItemIfRequired(user, objectId, objectType, "assessmentTypeVersionFk", AuditLogControlIds.WoundState.AssessmentTypeVersionFk, (Guid?)originalRow.assessmentTypeVersionFk, (Guid?)Row.assessmentTypeVersionFk, false, actionId);
        }

        /// <summary>
        /// Overload for plain values. Null becomes an empty string and anything else is formatted
        /// with the invariant culture, so numbers and dates render the same whatever the thread
        /// culture. No typed value is attached to the entry.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldText = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            string newText = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
            // When logAll is true, an entry is added even if the two texts are equal.
            if (logAll || oldText != newText)
            {
                auditItems.Add(new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldText, newText, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId));
            }
        }

        /// <summary>
        /// Chosen for Guid? arguments, including a null literal paired with a Guid?. The text uses
        /// the Guid's default hyphenated format, and the new Guid itself is also passed to the log
        /// entry.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldText = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newText = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            if (logAll || oldText != newText)
            {
                auditItems.Add(new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldText, newText, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId));
            }
        }
    }
}
