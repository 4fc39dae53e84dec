/*
 * Wraps one pin row that links a staff user to a patient and carries a soft-delete flag, as a
 * domain object that tracks changes against a snapshot and writes an audit trail. CreateNew
 * produces a new object with no snapshot, while Load and SelectByUser wrap fetched rows and take a
 * snapshot through the Row setter. Save and Delete build audit items from the difference between
 * the live row and the snapshot when asked to log, send them, then write through
 * Database.Instance. Save afterwards refreshes the snapshot. The keys and the deleted flag are
 * writable, so a pin can be soft-deleted or restored by setting IsDeleted and calling Save.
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
    public class StaffUserPatientShortlistPin : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        public Guid PatientId
        {
            // Writes straight into the row. The change shows in IsDirty and in the next logged
            // Save as an old/new pair.
            get => Row.patientFk;
            set => Row.patientFk = value;
        }

        public Guid StaffUserId
        {
            get => Row.staffUserFk;
            set => Row.staffUserFk = value;
        }

        public bool IsDeleted
        {
            // Setting this and calling Save marks the row deleted through an update. Delete(false)
            // sets the same flag but goes through the database delete call.
            get => Row.isDeleted;
            set => Row.isDeleted = value;
        }

        /// <summary>
        /// IsNew is set before Row, so no snapshot is taken. The first Save then inserts the row,
        /// and a logged Save records all five fields as added.
        /// </summary>
        public static StaffUserPatientShortlistPin CreateNew(Guid staffUserId, Guid patientId)
        {
            return new StaffUserPatientShortlistPin
            {
                IsNew = true,
                Row = new StaffUserPatientShortlistPin_rowdata
                {
                    patientFk = patientId,
                    staffUserFk = staffUserId
                }
            };
        }

        public static IReadOnlyList<StaffUserPatientShortlistPin> SelectByUser(Guid staffUserId, bool includeDeleted = false)
        {
            // includeDeleted is passed on to the database layer, and each returned row is wrapped
            // by Load with its own snapshot.
            return Database.Instance.StaffUserPatientShortlistPin.SelectByUser(staffUserId, includeDeleted)
                .Select(Load).ToList();
        }

        public Guid Id => Row.id;
        public LoggingType LoggingType => LoggingType.StaffUserPatientShortlistPin;

        public StaffUserPatientShortlistPin_rowdata Row
        {
            get => row;
            internal set
            {
                // A non-null row on an object that is not new is cloned into originalRow as the
                // audit and dirty-check baseline. Otherwise the baseline is cleared.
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
        /// Unix ticks of the server change date, so a newer change stamp gives a larger version.
        /// </summary>
        public long Version => Row.serverChangeDate.ToUnixTimeTicks();
        public bool IsNew { get; protected set; }

        public bool IsDirty
        {
            get
            {
                // A new pin counts as dirty. Otherwise the row class's Equals decides against the
                // snapshot.
                return IsNew 
                       || !row.Equals(originalRow);
            }
        }

        private StaffUserPatientShortlistPin_rowdata row;
        private StaffUserPatientShortlistPin_rowdata originalRow;
        /// <summary>
        /// Rebuilt by each PopulateAuditItems call, which clears it first.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        public static bool IsUndefinedId(Guid id) => id.Equals(Guid.Empty);

        /// <summary>
        /// Fetches by id and wraps the result, and a null row gives null.
        /// </summary>
        public static StaffUserPatientShortlistPin Load(Guid id) => Load(Database.Instance.StaffUserPatientShortlistPin.select(id));

        public static StaffUserPatientShortlistPin Load(StaffUserPatientShortlistPin_rowdata row)
        {
            if (row == null)
                return null;

            // IsNew is false at this point, so the Row setter stores a snapshot.
            var item = new StaffUserPatientShortlistPin
            {
                Row = row
            };

            return item;
        }

        public void Save(bool logChanges)
        {
            // Auditing happens before the insert or update, so items are sent even if the write
            // then fails.
            if (logChanges)
            {
                PopulateAuditItems(hardDelete: false);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            if (IsNew)
            {
                try
                {
                    Database.Instance.StaffUserPatientShortlistPin.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }

                // Clearing IsNew after the insert makes the next Save an update.
                IsNew = false;
            }
            else
            {
                Database.Instance.StaffUserPatientShortlistPin.update(Row);
            }

            // The snapshot now matches what was written, so the next diff covers only later edits.
            originalRow = row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, logChanges: true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            // When logChanges is false, the flag is not touched in memory and only the database
            // call runs.
            if (logChanges)
            {
                if (!hardDelete)
                {
                    // Marked before the diff so the audit records isDeleted changing for a soft
                    // delete.
                    row.isDeleted = true;
                }

                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            Database.Instance.StaffUserPatientShortlistPin.delete(Row.id, hardDelete);
        }

        /// <summary>
        /// Handles three cases. Without a snapshot, every field is logged with an empty old value.
        /// For a hard delete or a missing live row, every field is logged from the snapshot with an
        /// empty new value. Otherwise only fields whose text changed are logged.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            // Prefers the audit context's user, then falls back to the current claims principal.
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            auditItems.Clear();

            if (Row == null && originalRow == null)
                return;

            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectType = AuditLog.GetLoggingType(LoggingType);
            // Takes the object id from the live row when present, otherwise from the snapshot.
            var objectId = Row != null ? Row.id : originalRow.id;
            if (originalRow == null)
            {
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.StaffUserPatientShortlistPin.Id, null, Row.id, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "staffUserFk", AuditLogControlIds.StaffUserPatientShortlistPin.StaffUserFk, null, Row.staffUserFk, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "patientFk", AuditLogControlIds.StaffUserPatientShortlistPin.PatientFk, null, Row.patientFk, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.StaffUserPatientShortlistPin.ModSyncState, null, Row.modSyncState, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.StaffUserPatientShortlistPin.IsDeleted, null, Row.isDeleted, logAll: true, auditLogActionId);
            }
            else if (Row == null || hardDelete)
            {
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.StaffUserPatientShortlistPin.Id, originalRow.id, null, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "staffUserFk", AuditLogControlIds.StaffUserPatientShortlistPin.StaffUserFk, originalRow.staffUserFk, null, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "patientFk", AuditLogControlIds.StaffUserPatientShortlistPin.PatientFk, originalRow.patientFk, null, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.StaffUserPatientShortlistPin.ModSyncState, originalRow.modSyncState, null, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.StaffUserPatientShortlistPin.IsDeleted, originalRow.isDeleted, null, logAll: true, auditLogActionId);
            }
            else // Save with row and originalRow
            {
                // Example: after setting IsDeleted to true on a loaded pin and saving, only one
                // item is added, for isDeleted, with old "False" and new "True".
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.StaffUserPatientShortlistPin.Id, originalRow.id, Row.id, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "staffUserFk", AuditLogControlIds.StaffUserPatientShortlistPin.StaffUserFk, originalRow.staffUserFk, Row.staffUserFk, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "patientFk", AuditLogControlIds.StaffUserPatientShortlistPin.PatientFk, originalRow.patientFk, Row.patientFk, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.StaffUserPatientShortlistPin.ModSyncState, originalRow.modSyncState, Row.modSyncState, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.StaffUserPatientShortlistPin.IsDeleted, originalRow.isDeleted, Row.isDeleted, logAll: false, auditLogActionId);
            }
        }

        /// <summary>
        /// Used for the fields that do not bind to Guid?. Values become invariant-culture text, a
        /// bool becomes "True" or "False", and null becomes an empty string.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldString = oldValue == null ? string.Empty : Convert.ToString(oldValue, CultureInfo.InvariantCulture);
            var newString = newValue == null ? string.Empty : Convert.ToString(newValue, CultureInfo.InvariantCulture);
            // Unchanged text is skipped unless logAll asks for every field.
            if (logAll || oldString != newString)
            {
                var logItem = new AuditLog.LogItems(
                    objectId,
                    identity,
                    auditLogControlId,
                    objectProperty,
                    oldString,
                    newString,
                    SystemClock.Instance.GetCurrentInstant(),
                    auditLogActionId: auditLogActionId);

                auditItems.Add(logItem);
            }
        }

        /// <summary>
        /// The Guid keys bind here instead of to the object overload. Each value is logged in the
        /// Guid's default hyphenated text, with the new Guid also passed through to the log item.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var newString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            // For a new or deleted pin, logAll forces an item even when the old and new text
            // match.
            if (logAll || oldString != newString)
            {
                var logItem = new AuditLog.LogItems(
                    objectId,
                    identity,
                    auditLogControlId,
                    objectProperty,
                    oldString,
                    newString,
                    SystemClock.Instance.GetCurrentInstant(),
                    newValue,
                    auditLogActionId);

                auditItems.Add(logItem);
            }
        }
    }
}
