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
    /// Domain class for the Dashboard table, it is called from the UI code and
    /// uses the row class to update the database
    /// </summary>
    public class Dashboard :
        IDomainObject,
        ISoftDeletableDomainObject,
        IVersioned
    {
        /// <summary>
        /// Current field values; every property reads and writes this row directly.
        /// </summary>
        private Dashboard_rowdata row;
        /// <summary>
        /// Snapshot taken at load or after a save; null while the object is new. Audit and IsDirty
        /// compare the current row against it.
        /// </summary>
        private Dashboard_rowdata originalRow;

        /// <summary>
        /// Gets and sets the Name property
        /// </summary>
        public string Name
        {
            get { return row.name; }
            set { row.name = value; }
        }

        /// <summary>
        /// Gets and sets the Template property
        /// </summary>
        public string Template
        {
            get { return row.template; }
            set { row.template = value; }
        }

        /// <summary>
        /// Gets and sets the IsDeleted property
        /// </summary>
        public bool IsDeleted
        {
            get { return row.isDeleted; }
            set { row.isDeleted = value; }
        }

        /// <summary>
        /// Gets the ETag.
        /// </summary>
        /// <value>The ETag.</value>
        public string ETag
        {
            // Derived from the server change date, so any saved change that moves that date yields
            // a new ETag. Same value as Version, as a string.
            get { return row.serverChangeDate.ToUnixTimeTicks().ToString(); }
        }

        /// <summary>
        /// Create a new Dashboard
        /// </summary>
        public static Dashboard CreateNew(Guid id, string name, string template)
        {
            var self = new Dashboard();
            var rowData = new Dashboard_rowdata
            {
                id = id,
                name = name,
                template = template
            };
            // IsNew must be set before Row, because the Row setter leaves originalRow null for new
            // objects, which makes the audit log every field as created.
            self.IsNew = true;
            self.Row = rowData;

            return self;
        }

        /// <summary>
        /// Selects all Dashboard.
        /// </summary>
        /// <returns>All Dashboard as a read-only collection.</returns>
        public static IReadOnlyList<Dashboard> SelectAll()
        {
            return Database.Instance.Dashboard.SelectAll()
                .Select(Load)
                .ToList();
        }

        /// <summary>
        /// Load a Dashboard
        /// </summary>
        public static Dashboard Load(Guid id, bool includeDeleted)
        {
            return Load(Database.Instance.Dashboard.select(id, includeDeleted));
        }

        /// <summary>
        /// Get all dashboards available to the user
        /// </summary>
        public static IReadOnlyList<Dashboard> GetUsableDashboardsByUser(Guid staffUserId)
        {
            return Database.Instance.Dashboard.GetUsableDashboardsByUser(staffUserId)
                .Select(Load)
                .ToList();
        }

        /// <summary>
        /// Gets the Id.
        /// </summary>
        /// <value>The Id.</value>
        public Guid Id
        {
            // Throws if Row is null; Load never builds an instance without a row.
            get { return Row.id; }
        }

        /// <summary>
        /// Gets the type of the logging.
        /// </summary>
        /// <value>The type of the logging.</value>
        public LoggingType LoggingType
        {
            get { return LoggingType.Dashboard; }
        }

        /// <summary>
        /// Gets the Row.  This property is intended to only be accessed by
        /// framework classes.  Data-access code should not directly use the
        /// Row.
        /// </summary>
        public Dashboard_rowdata Row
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
        public static Dashboard Load(Guid id)
        {
            return Load(Database.Instance.Dashboard.select(id));
        }

        /// <summary>
        /// Loads the specified Dashboard.
        /// </summary>
        public static Dashboard Load(Dashboard_rowdata row)
        {
            if (row == null)
            {
                // A missing record gives null rather than an exception; callers must check.
                return null;
            }

            var self = new Dashboard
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
                    Database.Instance.Dashboard.insert(Row);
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
                Database.Instance.Dashboard.update(Row);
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
                // memory and only the database is updated.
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
            Database.Instance.Dashboard.delete(Row.id, hardDelete);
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
            // Null when no audit context or action is set; entries are then written without an
            // action id.
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            var loggingType = AuditLog.GetLoggingType(LoggingType);
            // Falls back to the baseline id when the current row is gone, so every entry keys to
            // the same record.
            var objectId = (Row != null) ? Row.id : originalRow.id;

            // No baseline means a newly created record: each field logs from empty to its new
            // value, whether or not it is set.
            if (originalRow == null)
            {
                AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.Dashboard.Id, null, Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "name", AuditLogControlIds.Dashboard.Name, null, Row.name, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "template", AuditLogControlIds.Dashboard.Template, null, Row.template, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.Dashboard.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "isDeleted", AuditLogControlIds.Dashboard.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
            }
            else if ((Row == null) || hardDelete)
            {
                AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.Dashboard.Id, originalRow.id, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "name", AuditLogControlIds.Dashboard.Name, originalRow.name, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "template", AuditLogControlIds.Dashboard.Template, originalRow.template, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.Dashboard.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "isDeleted", AuditLogControlIds.Dashboard.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
            }
            else
            {
                // Normal update: logAll is false, so only fields whose string form changed are
                // logged.
                AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.Dashboard.Id, originalRow.id, Row.id, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "name", AuditLogControlIds.Dashboard.Name, originalRow.name, Row.name, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "template", AuditLogControlIds.Dashboard.Template, originalRow.template, Row.template, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.Dashboard.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "isDeleted", AuditLogControlIds.Dashboard.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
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
        /// Guid? overload, picked for id and the foreign keys. Unlike the generic overload it also
        /// passes the new Guid to the log item.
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
