using NodaTime;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Domain class for the DataArchive table, it is called from the UI code and
    /// uses the row class to update the database
    /// </summary>
    public class DataArchive :
        IDomainObject,
        ISoftDeletableDomainObject,
        IVersioned
    {
        /// <summary>
        /// Current field values; every property reads and writes this row directly.
        /// </summary>
        private DataArchive_rowdata row;
        /// <summary>
        /// Snapshot taken at load or after a save; null while the object is new. Audit and IsDirty
        /// compare the current row against it.
        /// </summary>
        private DataArchive_rowdata originalRow;

        /// <summary>
        /// Get the Name property
        /// </summary>
        public string Name
        {
            get { return row.name; }
        }

        /// <summary>
        /// Gets the OutputFilePath property
        /// </summary>
        public string OutputFilePath
        {
            get { return row.outputFilePath; }
        }

        /// <summary>
        /// Gets and sets the Status property
        /// </summary>
        public DataArchiveStatus Status
        {
            // Casts the stored int without a range check, so an unknown stored number comes back
            // as an undefined DataArchiveStatus value.
            get { return (DataArchiveStatus)row.status; }
            set { row.status = (int)value; }
        }

        /// <summary>
        /// Gets the CreatedByUserId property
        /// </summary>
        public Guid CreatedByUserId
        {
            get { return row.createdStaffUserFk; }
        }

        /// <summary>
        /// Gets the CreatedDate property
        /// </summary>
        public DateTime CreatedDate
        {
            // Set from the UTC clock in CreateNew, so values created here are in UTC.
            get { return row.createdDateTime; }
        }

        /// <summary>
        /// Gets the HangFireJobId property
        /// </summary>
        public string HangFireJobId
        {
            get { return row.hangFireJobId; }
            set { row.hangFireJobId = value; }
        }

        /// <summary>
        /// Selects all DataArchives
        /// </summary>
        /// <returns>All DataArchives in the system.</returns>
        public static IList<DataArchive> SelectAll()
        {
            // Each row becomes a domain object with its own baseline, so changes to any of them
            // are tracked separately.
            return Database.Instance.DataArchive.SelectAll().Select(Load).ToList();
        }

        /// <summary>
        /// Create a new DataArchive
        /// </summary>
        public static DataArchive CreateNew(Guid staffUserId, string name, string outputFilePath)
        {
            var self = new DataArchive();

            // No id is set here: the row's constructor gives it a new Guid, which the insert and
            // the create audit both use.
            var rowData = new DataArchive_rowdata
            {
                name = name,
                outputFilePath = outputFilePath,
                createdStaffUserFk = staffUserId,
                createdDateTime = SystemClock.Instance.GetCurrentInstant().ToDateTimeUtc(),
                status = (int)DataArchiveStatus.Queued
            };

            // IsNew must be set before Row, because the Row setter leaves originalRow null for new
            // objects, which makes the audit log every field as created.
            self.IsNew = true;
            self.Row = rowData;

            return self;
        }

        /// <summary>
        /// Gets the Id.
        /// </summary>
        /// <value>The Id.</value>
        public Guid Id
        {
            get { return Row.id; }
        }

        /// <summary>
        /// Gets the type of the logging.
        /// </summary>
        /// <value>The type of the logging.</value>
        public LoggingType LoggingType
        {
            get { return LoggingType.DataArchive; }
        }

        /// <summary>
        /// Gets the Row.  This property is intended to only be accessed by
        /// framework classes.  Data-access code should not directly use the
        /// Row.
        /// </summary>
        public DataArchive_rowdata Row
        {
            get { return row; }
            internal set
            {
                // Assigning a row to a loaded object resets the baseline, so changes made before
                // this point are no longer seen as dirty or audited.
                row = value;

                if (value != null && !IsNew)
                {
                    // Clone is kept separately so later edits to row do not also change the
                    // baseline.
                    originalRow = value.Clone(false);
                    return;
                }
                originalRow = null;
            }
        }

        /// <summary>
        /// Gets the Version.
        /// </summary>
        /// <value>The Version.</value>
        public long Version
        {
            // Derived from the server change date, so any saved change that moves that date yields
            // a new Version.
            get { return Row.serverChangeDate.ToUnixTimeTicks(); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is new.
        /// </summary>
        /// <value><c>true</c> if this instance is new; otherwise,
        /// <c>false</c>.</value>
        public bool IsNew { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this instance is dirty.
        /// </summary>
        /// <value><c>true</c> if this instance is dirty; otherwise,
        /// <c>false</c>.</value>
        public bool IsDirty
        {
            // For a new object originalRow is null; IsNew short-circuits so Equals is never asked
            // to compare against null in that case.
            get { return IsNew || !row.Equals(originalRow); }
        }

        /// <summary>
        /// Determines whether the specified id is an undefined Guid. <see cref="Guid.Empty"/>
        /// </summary>
        /// <returns><c>true</c> if the specified id is undefined; otherwise, <c>false</c>.</returns>
        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        /// <summary>
        /// Loads the class with this domain's Id
        /// </summary>
        /// <see cref="Load(Guid)"/>
        public static DataArchive Load(Guid id)
        {
            return Load(Database.Instance.DataArchive.select(id));
        }

        /// <summary>
        /// Loads the specified DataArchive.
        /// </summary>
        public static DataArchive Load(DataArchive_rowdata row)
        {
            if (row == null)
            {
                // A missing record gives null rather than an exception; callers must check.
                return null;
            }

            var self = new DataArchive
            {
                Row = row
            };
            return self;
        }

        // Since we are only storing the data in memory for the auditing we do
        // not need to store this information in a table so it should not need
        // to be mapped to a domain class.
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        /// <summary>
        /// Saves changes to this instance.
        /// </summary>
        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                // Audit entries are written before the database call, so a failed insert or update
                // can still leave audit entries behind.
                PopulateAuditItems();
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            if (IsNew)
            {
                try
                {
                    Database.Instance.DataArchive.insert(Row);
                }
                catch (System.Exception)
                {
                    throw;
                }
                // Only reached when insert succeeds; on failure the object stays new and a retry
                // inserts again.
                IsNew = false;
            }
            else
            {
                Database.Instance.DataArchive.update(Row);
            }

            // New baseline after the write, so a second Save with no edits logs no differences and
            // IsDirty becomes false.
            originalRow = row.Clone(false);
        }

        /// <summary>
        /// Deletes this instance, logging the changes.
        /// </summary>
        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        /// <summary>
        /// Deletes this instance, soft deleting it unless a hard delete is requested.
        /// </summary>
        /// <param name="hardDelete">If true the record will be completely removed from the database.</param>
        /// <param name="logChanges">A value indicating whether the changes should be logged.</param>
        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // A soft delete flips isDeleted in memory first so the diff shows isDeleted
                // changing from False to True. Without logging, the flag is left untouched in
                // memory.
                if (!hardDelete)
                {
                    // Just a soft delete, we can just save the normal audit items.
                    row.isDeleted = true;
                }
                // A hard delete logs every old value against an empty new value instead of a diff.
                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }
            // Runs after the audit; originalRow is not refreshed, so the object still looks dirty
            // after a soft delete.
            Database.Instance.DataArchive.delete(Row.id, hardDelete);
        }

        // It builds the auditLogItems object that has to be passed into the archive implementation.
        private void PopulateAuditItems(bool hardDelete = false)
        {
            // 1. Determine who the change is being made by and use that in the AddAuditItemIfrequired
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            // The list is reused per instance, so clearing stops entries from an earlier Save or
            // Delete being logged twice.
            auditItems.Clear();
            if ((Row == null) && (originalRow == null))
            {
                return;
            }
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            var loggingType = AuditLog.GetLoggingType(LoggingType);
            // Falls back to the baseline id when the current row is gone, so every entry keys to
            // the same record.
            var objectId = (Row != null) ? Row.id : originalRow.id;

            // No baseline means a newly created record: each field logs from empty to its new
            // value. Status logs as its number, so Queued logs as 0.
            if (originalRow == null)
            {
                AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.DataArchive.Id, null, Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "status", AuditLogControlIds.DataArchive.Status, null, Row.status, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "name", AuditLogControlIds.DataArchive.Name, null, Row.name, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "outputFilePath", AuditLogControlIds.DataArchive.OutputFilePath, null, Row.outputFilePath, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "hangFireJobId", AuditLogControlIds.DataArchive.HangFireJobId, null, Row.hangFireJobId, true, auditLogActionId);
                // createdDateTime goes through the invariant-culture string form, so the logged
                // text does not vary with the server culture.
                AddAuditItemIfRequired(identity, objectId, loggingType, "createdDateTime", AuditLogControlIds.DataArchive.CreatedDateTime, null, Row.createdDateTime, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "createdStaffUserFk", AuditLogControlIds.DataArchive.CreatedStaffUserFk, null, Row.createdStaffUserFk, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "isDeleted", AuditLogControlIds.DataArchive.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
            }
            else if ((Row == null) || hardDelete)
            {
                AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.DataArchive.Id, originalRow.id, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "status", AuditLogControlIds.DataArchive.Status, originalRow.status, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "name", AuditLogControlIds.DataArchive.Name, originalRow.name, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "outputFilePath", AuditLogControlIds.DataArchive.OutputFilePath, originalRow.outputFilePath, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "hangFireJobId", AuditLogControlIds.DataArchive.HangFireJobId, originalRow.hangFireJobId, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "createdDateTime", AuditLogControlIds.DataArchive.CreatedDateTime, originalRow.createdDateTime, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "createdStaffUserFk", AuditLogControlIds.DataArchive.CreatedStaffUserFk, originalRow.createdStaffUserFk, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "isDeleted", AuditLogControlIds.DataArchive.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
            }
            else
            {
                // Normal update: logAll is false, so only fields whose string form changed are
                // logged; a move from Queued to Completed logs "0" to "1".
                AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.DataArchive.Id, originalRow.id, Row.id, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "status", AuditLogControlIds.DataArchive.Status, originalRow.status, Row.status, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "name", AuditLogControlIds.DataArchive.Name, originalRow.name, Row.name, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "outputFilePath", AuditLogControlIds.DataArchive.OutputFilePath, originalRow.outputFilePath, Row.outputFilePath, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "hangFireJobId", AuditLogControlIds.DataArchive.HangFireJobId, originalRow.hangFireJobId, Row.hangFireJobId, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "createdDateTime", AuditLogControlIds.DataArchive.CreatedDateTime, originalRow.createdDateTime, Row.createdDateTime, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "createdStaffUserFk", AuditLogControlIds.DataArchive.CreatedStaffUserFk, originalRow.createdStaffUserFk, Row.createdStaffUserFk, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "isDeleted", AuditLogControlIds.DataArchive.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
            }
        }

        /// <summary>
        /// Generic overload; values are compared as invariant-culture strings, so a null and an
        /// empty string both count as empty and give no entry.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldValueAsString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            var newValueAsString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            if (logAll || (oldValueAsString != newValueAsString))
            {
                var auditLogItem = new AuditLog.LogItems(
                    objectId,
                    identity,
                    auditLogControlId,
                    objectProperty,
                    oldValueAsString,
                    newValueAsString,
                    SystemClock.Instance.GetCurrentInstant(),
                    null,
                    auditLogActionId
                );
                auditItems.Add(auditLogItem);
            }
        }

        /// <summary>
        /// Guid? overload, picked for id and createdStaffUserFk. Unlike the generic overload it
        /// also passes the new Guid to the log item.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldValueAsString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var newValueAsString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || (oldValueAsString != newValueAsString))
            {
                var auditLogItem = new AuditLog.LogItems(
                    objectId,
                    identity,
                    auditLogControlId,
                    objectProperty,
                    oldValueAsString,
                    newValueAsString,
                    SystemClock.Instance.GetCurrentInstant(),
                    newValue,
                    auditLogActionId
                );
                auditItems.Add(auditLogItem);
            }
        }
    }
}
