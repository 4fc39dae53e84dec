/*
 * Wraps one access group row (name, description, and whether it can reach all units) as a domain
 * object that loads, tracks, saves and deletes that row through Database.Instance. A clone of the
 * row, taken at load and after each save, is the baseline. IsDirty compares against it, and
 * PopulateAuditItems diffs against it to build the per-field audit entries. Save and Delete pass
 * those entries to AuditLog.LogChanges before they write to the database. Objects from CreateNew
 * have no baseline, so their first save inserts the row and logs every field as created. Later
 * saves update the row and log only the fields that changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using NodaTime;

using Silhouette.Security.Cryptography;
namespace Silhouette.DataAccess.Domain
{
    public class AccessGroup: ISoftDeletableDomainObject
    {
        /// <summary>
        /// Audit entries for the current Save or Delete. PopulateAuditItems clears and refills it
        /// on each call, so entries never carry over between calls.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        #region instance members

        /// <summary>
        /// The live row. The public properties read from it, and Save writes it.
        /// </summary>
        private RowClasses.AccessGroup_rowdata row;
        /// <summary>
        /// Snapshot of the row as last loaded or saved, or null while the object is new. It is the
        /// "before" side of both IsDirty and the audit diff.
        /// </summary>
        private RowClasses.AccessGroup_rowdata originalRow;

        #region public properties

        public string Name
        {
            get
            {
                return Row.name;
            }
        }

        public string Description
        {
            get
            {
                return Row.description;
            }
        }

        public bool CanAccessAllUnits
        {
            get
            {
                return Row.canAccessAllUnits;
            }
        }

        #endregion

        /// <summary>
        /// Builds an unsaved group without touching the database. IsNew is set before Row so that
        /// the Row setter leaves originalRow null. If the two lines were swapped, the fresh row
        /// would be snapshotted and the first Save would audit it as an unchanged update instead of
        /// a creation.
        /// </summary>
        public static AccessGroup CreateNew(string name, string description, bool canAccessAll)
        {
            var accessGroup = new AccessGroup();

            var accessGroupRow = new RowClasses.AccessGroup_rowdata();
            accessGroupRow.name = name;
            accessGroupRow.description = description;
            accessGroupRow.canAccessAllUnits = canAccessAll;
            accessGroup.IsNew = true;
            accessGroup.Row = accessGroupRow;

            return accessGroup;
        }

        /// <summary>
        /// Runs a query for this group's Id on every call and wraps each link row with
        /// AccessGroupUnit.Load. Nothing is cached.
        /// </summary>
        public List<Domain.AccessGroupUnit> GetAccessGroupUnits()
        {
            var result = Database.Instance.AccessGroupUnit.SelectAllByAccessGroup(this.Id)
            .Select(Domain.AccessGroupUnit.Load)
            .ToList();
            return result;
        }

        /// <summary>
        /// A null name is rejected with ArgumentException before any query. A null row from the
        /// lookup becomes a null result through Load.
        /// </summary>
        internal static AccessGroup LoadByName(string name)
        {
            if (name == null) throw new ArgumentException("Clinical access name should not be null.", "name");
            return AccessGroup.Load(Database.Instance.AccessGroup.SelectByName(name));
        }

        /// <summary>
        /// Returns raw row objects rather than domain objects, so callers get no change tracking or
        /// auditing from them.
        /// </summary>
        internal static List<AccessGroup_rowdata> Select()
        {
            return Database.Instance.AccessGroup.select();
        }

        /// <summary>
        /// Each row found for the user is wrapped through Load, and the array is exposed only as a
        /// read-only list.
        /// </summary>
        public static IReadOnlyList<AccessGroup> SelectByUser(Guid staffUserId)
        {
            return Database.Instance.AccessGroup
                .SelectByUser(staffUserId)
                .Select(Load)
                .ToArray();
        }

        #endregion

        #region IDomainObject members

        public Guid Id { get { return Row.id; } }
        /// <summary>
        /// PopulateAuditItems passes this to AuditLog.GetLoggingType to label the object type on
        /// each audit entry.
        /// </summary>
        public LoggingType LoggingType
        {
            get { return LoggingType.AccessGroup; }
        }

        public RowClasses.AccessGroup_rowdata Row
        {
            get
            {
                return row;
            }
            // Assigning a row to a loaded object clones it as the new baseline, so later edits are
            // measured from this point. For a new object, or a null row, the baseline is cleared
            // instead.
            internal set
            {
                row = value;
                if ((value != null) &&
                    !IsNew)
                {
                    originalRow = value.Clone(false);
                }
                else
                {
                    originalRow = null;
                }
            }
        }

        /// <summary>
        /// Derived from the row's server change date as Unix ticks, so it moves whenever that date
        /// changes.
        /// </summary>
        public long Version
        {
            get
            {
                return Row.serverChangeDate.ToUnixTimeTicks();
            }
        }

        public bool IsNew { get; protected set; }

        /// <summary>
        /// A new object always reports dirty. Otherwise the answer comes from the row class's
        /// Equals against the snapshot.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                var result = IsNew;

                if (result == false)
                {
                    result = (row.Equals(originalRow) == false);
                }
                return result;
            }
        }
        #endregion

        #region IDomainObject static members

        /// <summary>
        /// Only Guid.Empty counts as undefined.
        /// </summary>
        public static bool IsUndefinedId(Guid id)
        {
            return (id.Equals(Guid.Empty));
        }

        public static AccessGroup Load(Guid id)
        {
            return Load(Database.Instance.AccessGroup.select(id));
        }

        /// <summary>
        /// A null row gives null. Otherwise the object is not new, so assigning Row takes the
        /// baseline snapshot.
        /// </summary>
        public static AccessGroup Load(AccessGroup_rowdata row)
        {
            AccessGroup result;

            if (row == null)
            {
                result = null;
            }
            else
            {
                result = new AccessGroup();

                result.Row = row;
            }
            return result;
        }

        #endregion
        #region ISoftDeletableDomainObject Members

        /// <summary>
        /// Audit entries are built and logged before the insert or update, from the difference
        /// between the snapshot and the current row. If the insert throws, the exception propagates
        /// and IsNew stays true, so the next Save tries to insert again.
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

            if (IsNew)
            {
                try
                {
                    Database.Instance.AccessGroup.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }
                IsNew = false;
            }
            else
            {
                Database.Instance.AccessGroup.update(Row);
            }

            // Refreshing the snapshot after the write means the next Save diffs only edits made
            // after this one.
            originalRow = row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            this.Delete(hardDelete, logChanges: true);
        }
        /// <summary>
        /// For a soft delete with logging on, isDeleted is set on the row first so the update diff
        /// records it; with no other edits that is one entry, False to True. A hard delete logs
        /// every field with its old value and an empty new value. The database delete runs after
        /// logging, keyed by the row id.
        /// </summary>
        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                if (!hardDelete)
                {
                    this.row.isDeleted = true;
                }

                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            Database.Instance.AccessGroup.delete(this.Row.id, hardDelete);
        }
        #endregion

        #region AuditLog

        private void PopulateAuditItems(bool hardDelete)
        {
            // The user comes from the ambient AuditContext when one is set, and otherwise from the
            // current claims principal.
            var identity = AuditContext.Current?.User
                ?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();

            auditItems.Clear();
            // With neither a row nor a snapshot there is nothing to compare, so the list stays
            // empty.
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }

            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var loggingType = AuditLog.GetLoggingType(LoggingType);
            var objectId = this.Row != null ? this.Row.id : this.originalRow.id;

            // Creation: with no snapshot, every field is logged with an empty old value.
            if (this.originalRow == null)
            {
                AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.AccessGroup.Id, default(Guid?), this.Row.id, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "name", AuditLogControlIds.AccessGroup.Name, null, this.Row.name, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "description", AuditLogControlIds.AccessGroup.Description, null, this.Row.description, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "canAccessAllUnits", AuditLogControlIds.AccessGroup.CanAccessAllUnits, null, this.Row.canAccessAllUnits, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.AccessGroup.ModSyncState, null, this.Row.modSyncState, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "isDeleted", AuditLogControlIds.AccessGroup.IsDeleted, null, this.Row.isDeleted, logAll: true, auditLogActionId);
            }
            else if (this.Row == null || hardDelete)
            {
                // Removal, either because the row is gone or because of a hard delete: every field
                // is logged with its snapshot value as old and an empty new value.
                AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.AccessGroup.Id, this.originalRow.id, default(Guid?), logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "name", AuditLogControlIds.AccessGroup.Name, this.originalRow.name, null, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "description", AuditLogControlIds.AccessGroup.Description, this.originalRow.description, null, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "canAccessAllUnits", AuditLogControlIds.AccessGroup.CanAccessAllUnits, this.originalRow.canAccessAllUnits, null, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.AccessGroup.ModSyncState, this.originalRow.modSyncState, null, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "isDeleted", AuditLogControlIds.AccessGroup.IsDeleted, this.originalRow.isDeleted, null, logAll: true, auditLogActionId);
            }
            else
            {
                // Update: logAll is false, so only fields whose string forms differ are logged.
                // Changing only name from "A" to "B" yields a single entry.
                AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.AccessGroup.Id, this.originalRow.id, this.Row.id, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "name", AuditLogControlIds.AccessGroup.Name, this.originalRow.name, this.Row.name, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "description", AuditLogControlIds.AccessGroup.Description, this.originalRow.description, this.Row.description, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "canAccessAllUnits", AuditLogControlIds.AccessGroup.CanAccessAllUnits, this.originalRow.canAccessAllUnits, this.Row.canAccessAllUnits, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.AccessGroup.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "isDeleted", AuditLogControlIds.AccessGroup.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, logAll: false, auditLogActionId);
            }
        }

        /// <summary>
        /// Formats values with the invariant culture, so bools become "True"/"False" whatever the
        /// locale. Null maps to an empty string, so a description going from null to "" compares
        /// equal and is not logged as an update.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = default(Guid?))
        {
            var oldValueString = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            var newValueString = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

            if (logAll || oldValueString != newValueString)
            {
                // Each entry is stamped with the current instant from the NodaTime system clock.
                var auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), default(Guid?), auditLogActionId);
                this.auditItems.Add(auditItem);
            }
        }

        /// <summary>
        /// Guid overload: a null Guid maps to an empty string, and, unlike the object overload, the
        /// new Guid itself is also passed into the log entry.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = default(Guid?))
        {
            var oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            if (logAll || oldValueString != newValueString)
            {
                var auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(auditItem);
            }
        }
        

        #endregion
    }
}
