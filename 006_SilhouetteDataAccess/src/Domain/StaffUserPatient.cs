/*
 * Wraps one database row that links a staff user to a patient, holding an access status and a
 * count of invalid access attempts, as a domain object that tracks its own changes and writes an
 * audit trail. Objects come either from CreateNew, which marks them new, or from Load and the
 * Select methods, which wrap rows fetched through Database.Instance. The Row setter keeps a cloned
 * snapshot in originalRow, and IsDirty and PopulateAuditItems compare the live row against it.
 * Save and Delete build and send audit items first when asked to log, then write to the database.
 * Save also refreshes the snapshot afterwards.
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
   public class StaffUserPatient : IDomainObject, ISoftDeletableDomainObject, IVersioned
   {

       /// <summary>
       /// Read-only: the staff user and patient keys come only from CreateNew or from a loaded row.
       /// </summary>
       public Guid UserId
       {
           get => Row.staffUserFk;
       }

       public Guid PatientId
       {
           get => Row.patientFk;
       }

        /// <summary>
        /// The row stores the status as a short, so reading casts the stored number back to the
        /// enum even when no named member matches it.
        /// </summary>
        public StaffUserPatientAccessStatus AccessStatus
        {
            get => (StaffUserPatientAccessStatus) Row.accessStatus;
            set => Row.accessStatus = (short)value;
        }

       /// <summary>
       /// Starts at 0 for a link made by CreateNew, and a logged Save records each change to it.
       /// </summary>
       public int InvalidAccessAttempts
       {
           get => Row.invalidAccessAttempts;
           set => Row.invalidAccessAttempts = value;
       }

       /// <summary>
       /// IsNew is assigned before Row in the initializer, so the Row setter sees a new object and
       /// leaves originalRow null. The first Save then inserts the row and audits every field with
       /// an empty old value.
       /// </summary>
       public static StaffUserPatient CreateNew(Guid userId, Guid patientId, StaffUserPatientAccessStatus accessStatus)
        {
            return new StaffUserPatient
            {
                IsNew = true,
                Row = new StaffUserPatient_rowdata
                {
                    staffUserFk = userId,
                    patientFk = patientId,
                    accessStatus = (short)accessStatus,
                    invalidAccessAttempts = 0
                    
                }
            };
        }

        /// <summary>
        /// Each fetched row goes through Load, so every returned object starts with its own
        /// snapshot as the baseline for later changes.
        /// </summary>
        public static IList<StaffUserPatient> SelectByPatientId(Guid patientId)
        {
            return Database.Instance.StaffUserPatient
                .SelectByPatientId(patientId)
                .Select(Load).ToList();
        }

       public static IList<StaffUserPatient> SelectByUserId(Guid userId)
       {
           return Database.Instance.StaffUserPatient
               .SelectByUserId(userId)
               .Select(Load).ToList();
       }

       public static int GetTotalAssociatedPatientsCount(Guid homeUserId)
       {
           // Only the number is returned; no rows are loaded or wrapped.
           return Database.Instance.StaffUserPatient.GetTotalAssociatedPatientsCount(homeUserId);
       }

       public static StaffUserPatient SelectByUserAndPatient(Guid userId, Guid patientId)
       {
           // A null row from the database layer becomes null here, because Load maps null to null.
           return Load(Database.Instance.StaffUserPatient.SelectByUserAndPatient(userId, patientId));
       }

        /// <summary>
        /// Reused between calls: PopulateAuditItems clears it before filling, so it holds only the
        /// items built by the latest logged Save or Delete.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();


        public Guid Id => Row.id;
        public LoggingType LoggingType => LoggingType.StaffUserPatient;

        public StaffUserPatient_rowdata Row
        {
            get => row;
            // On an object that is not new, a non-null row is cloned into originalRow as the
            // baseline for IsDirty and the audit diff. A new object or a null row clears the
            // baseline, so the audit treats every field as added.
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
        /// Turns the server change date into Unix ticks, so a newer change stamp gives a larger
        /// number.
        /// </summary>
        public long Version => Row.serverChangeDate.ToUnixTimeTicks();
        public bool IsNew { get; protected set; }

        public bool IsDirty
        {
            get
            {
                // A new object counts as dirty. Otherwise the result depends on the row class's
                // Equals against the snapshot.
                return IsNew 
                    || !row.Equals(originalRow);
            }
        }

        private StaffUserPatient_rowdata row;
        private StaffUserPatient_rowdata originalRow;

        /// <summary>
        /// Guid.Empty is treated as "no id".
        /// </summary>
        public static bool IsUndefinedId(Guid id) => id.Equals(Guid.Empty);
        public static StaffUserPatient Load(Guid id) => Load(Database.Instance.StaffUserPatient.select(id));

        /// <summary>
        /// IsNew is still false here, so assigning Row takes the snapshot.
        /// </summary>
        public static StaffUserPatient Load(StaffUserPatient_rowdata row)
        {
            if (row == null)
            {
                return null;
            }

            var item = new StaffUserPatient
            {
                Row = row
            };

            return item;
        }

        public void Save(bool logChanges)
        {
            // Audit items are built and sent before the database write, and only when logChanges
            // is true.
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
                    Database.Instance.StaffUserPatient.insert(Row);
                }
                catch (Exception) { throw; }

                // Once the insert returns, the object stops being new, so the next Save updates
                // the row instead.
                IsNew = false;
            }
            else
            {
                Database.Instance.StaffUserPatient.update(Row);
            }

            // The saved state becomes the new baseline, so a later logged Save with no edits finds
            // every field's text equal and logs nothing.
            originalRow = row.Clone(false);

        }

        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            // When logging is off, the in-memory row is left unchanged and only the database
            // delete runs.
            if (logChanges)
            {
                if (!hardDelete)
                {
                    // The flag is set in memory before auditing, so the diff records isDeleted
                    // going from "False" to "True".
                    row.isDeleted = true;
                }

                PopulateAuditItems(hardDelete: hardDelete);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            // The database layer receives only the id and the hard/soft flag.
            Database.Instance.StaffUserPatient.delete(Row.id, hardDelete);
        }

        /// <summary>
        /// Uses one of three shapes. With no snapshot, every field is logged with an empty old
        /// value. With a missing live row or a hard delete, every field is logged from the snapshot
        /// with an empty new value. Otherwise only fields whose text changed are logged.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            // Uses the user from the current audit context, and falls back to the user taken from
            // the current claims principal.
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            auditItems.Clear();

            if (Row == null && originalRow == null)
                return;

            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectType = AuditLog.GetLoggingType(LoggingType);
            // Takes the id from whichever row exists, so the items still get an object id when the
            // live row is missing.
            var objectId = Row != null ? Row.id : originalRow.id;
            if (originalRow == null)
            {
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.StaffUserPatient.Id, null, Row.id, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "staffUserFk", AuditLogControlIds.StaffUserPatient.StaffUserFk, null, Row.staffUserFk, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "patientFk", AuditLogControlIds.StaffUserPatient.PatientFk, null, Row.patientFk, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "accessStatus", AuditLogControlIds.StaffUserPatient.AccessStatus, null, Row.accessStatus, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "invalidAccessAttempts", AuditLogControlIds.StaffUserPatient.InvalidAccessAttempts, null, Row.invalidAccessAttempts, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.StaffUserPatient.IsDeleted, null, Row.isDeleted, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.StaffUserPatient.ModSyncState, null, Row.modSyncState, logAll: true, auditLogActionId);
            }
            else if (Row == null || hardDelete)
            {
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.StaffUserPatient.Id, originalRow.id, null, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "staffUserFk", AuditLogControlIds.StaffUserPatient.StaffUserFk, originalRow.staffUserFk, null, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "patientFk", AuditLogControlIds.StaffUserPatient.PatientFk, originalRow.patientFk, null, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "accessStatus", AuditLogControlIds.StaffUserPatient.AccessStatus, originalRow.accessStatus, null, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "invalidAccessAttempts", AuditLogControlIds.StaffUserPatient.InvalidAccessAttempts, originalRow.invalidAccessAttempts, null, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.StaffUserPatient.IsDeleted, originalRow.isDeleted, null, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.StaffUserPatient.ModSyncState, originalRow.modSyncState, null, logAll: true, auditLogActionId);
            }
            else // Save with row and originalRow
            {
                // Example: if invalidAccessAttempts went from 2 to 3 and nothing else changed, a
                // single item is added, with old "2" and new "3".
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.StaffUserPatient.Id, originalRow.id, Row.id, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "staffUserFk", AuditLogControlIds.StaffUserPatient.StaffUserFk, originalRow.staffUserFk, Row.staffUserFk, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "patientFk", AuditLogControlIds.StaffUserPatient.PatientFk, originalRow.patientFk, Row.patientFk, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "accessStatus", AuditLogControlIds.StaffUserPatient.AccessStatus, originalRow.accessStatus, Row.accessStatus, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "invalidAccessAttempts", AuditLogControlIds.StaffUserPatient.InvalidAccessAttempts, originalRow.invalidAccessAttempts, Row.invalidAccessAttempts, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.StaffUserPatient.IsDeleted, originalRow.isDeleted, Row.isDeleted, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.StaffUserPatient.ModSyncState, originalRow.modSyncState, Row.modSyncState, logAll: false, auditLogActionId);
            }
        }

        /// <summary>
        /// Handles the non-Guid fields such as the short status, the int counter and the bool flag.
        /// Values become text in the invariant culture, so a bool logs as "True" or "False", and
        /// null becomes an empty string.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldString = oldValue == null ? string.Empty : Convert.ToString(oldValue, CultureInfo.InvariantCulture);
            var newString = newValue == null ? string.Empty : Convert.ToString(newValue, CultureInfo.InvariantCulture);
            // With logAll, every field is logged even when it is unchanged. Otherwise equal text
            // means no item is added.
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
        /// Binds the Guid keys, because a Guid argument converts better to Guid? than to object,
        /// and so does a null paired with a Guid. Values use the Guid's default hyphenated text,
        /// and the new Guid is also passed to the log item.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var newString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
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
