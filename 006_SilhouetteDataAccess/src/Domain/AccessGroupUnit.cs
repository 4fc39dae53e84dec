/*
 * Wraps one row linking an access group to a unit as a domain object with the same lifecycle as
 * the access group object: load from Database.Instance, track edits against a cloned snapshot,
 * audit, then save or delete. The snapshot is absent for objects from CreateNew and is taken on
 * load and after each Save. PopulateAuditItems compares it with the current row to log all fields
 * as created, all as removed, or only the changed ones. The audit entries go to
 * AuditLog.LogChanges before each database write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using NodaTime;
using Newtonsoft.Json;

namespace Silhouette.DataAccess.Domain
{
    public class AccessGroupUnit: ISoftDeletableDomainObject
    {
        /// <summary>
        /// Refilled on each PopulateAuditItems call, and sent to AuditLog.LogChanges only when it
        /// is not empty.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        #region instance members

        /// <summary>
        /// The live row that Save inserts or updates.
        /// </summary>
        private RowClasses.AccessGroupUnit_rowdata row;
        /// <summary>
        /// Row state as last loaded or saved, or null for an unsaved object. IsDirty and the audit
        /// diff compare against it.
        /// </summary>
        private RowClasses.AccessGroupUnit_rowdata originalRow;

        #region public properties

        #endregion

        #endregion
        /// <summary>
        /// Sets only the two foreign keys, with no database access until Save. IsNew must be set
        /// before Row, or the setter would snapshot the fresh row and the first Save would audit an
        /// update instead of a creation.
        /// </summary>
        public static AccessGroupUnit CreateNew(Guid accessGroupId, Guid unitId)
        {
            var accessGroupUnit = new AccessGroupUnit();

            var accessGroupUnitRow = new RowClasses.AccessGroupUnit_rowdata();
            accessGroupUnitRow.accessGroupFk = accessGroupId;
            accessGroupUnitRow.unitFk = unitId;
            accessGroupUnit.IsNew = true;
            accessGroupUnit.Row = accessGroupUnitRow;

            return accessGroupUnit;
        }

        /// <summary>
        /// Queries by unit on every call and wraps each returned row with Load.
        /// </summary>
        public static IReadOnlyList<AccessGroupUnit> SelectByUnit(Guid unitId)
        {
            var result = Database.Instance.AccessGroupUnit.SelectByUnit(unitId)
                .Select(Load)
                .ToList();
            return result;
        }

        #region IDomainObject members

        public Guid Id { get { return Row.id; } }
        /// <summary>
        /// Converted by AuditLog.GetLoggingType into the object type recorded on audit entries.
        /// </summary>
        public LoggingType LoggingType
        {
            get { return LoggingType.AccessGroupUnit; }
        }

        public RowClasses.AccessGroupUnit_rowdata Row
        {
            get
            {
                return row;
            }
            // On a loaded object the assigned row is cloned as the baseline for later diffs. A new
            // object or a null row gets no baseline.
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
        /// The row's server change date expressed as Unix ticks.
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
        /// Always true while new. After that it relies on the row class's Equals against the
        /// snapshot.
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
        /// Only Guid.Empty is treated as undefined.
        /// </summary>
        public static bool IsUndefinedId(Guid id)
        {
            return (id.Equals(Guid.Empty));
        }

        public static AccessGroupUnit Load(Guid id)
        {
            return Load(Database.Instance.AccessGroupUnit.select(id));
        }

        /// <summary>
        /// A null row gives null. Otherwise the new instance is not marked new, so assigning Row
        /// snapshots it.
        /// </summary>
        public static AccessGroupUnit Load(AccessGroupUnit_rowdata row)
        {
            AccessGroupUnit result;

            if (row == null)
            {
                result = null;
            }
            else
            {
                result = new AccessGroupUnit();

                result.Row = row;
            }
            return result;
        }

        #endregion
        #region ISoftDeletableDomainObject Members

        /// <summary>
        /// Audit entries are logged before the database write. An insert failure propagates with
        /// IsNew still true. After a successful write the snapshot is re-cloned, so the next Save
        /// audits only later edits.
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
                    Database.Instance.AccessGroupUnit.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }
                IsNew = false;
            }
            else
            {
                Database.Instance.AccessGroupUnit.update(Row);
            }

            originalRow = row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            this.Delete(hardDelete, logChanges: true);
        }
        /// <summary>
        /// Only when logging is on is isDeleted set on the in-memory row, which lets the update
        /// diff record it for a soft delete. A hard delete logs all fields with old values and
        /// empty new ones. The database delete by row id always runs last.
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

            Database.Instance.AccessGroupUnit.delete(this.Row.id, hardDelete);
        }

    #endregion
    
        #region AuditLog

        private void PopulateAuditItems(bool hardDelete)
        {
            // Prefers the user on the ambient AuditContext and falls back to the current claims
            // principal.
            var identity = AuditContext.Current?.User
                ?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();

            auditItems.Clear();
            // Nothing can be audited without either a row or a snapshot.
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }

            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var loggingType = AuditLog.GetLoggingType(LoggingType);
            var objectId = this.Row != null ? this.Row.id : this.originalRow.id;

            // Creation: every field is logged with an empty old value, including both foreign
            // keys.
            if (this.originalRow == null)
            {
                AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.AccessGroupUnit.Id, default(Guid?), this.Row.id, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "unitFk", AuditLogControlIds.AccessGroupUnit.UnitFk, default(Guid?), this.Row.unitFk, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "accessGroupFk", AuditLogControlIds.AccessGroupUnit.AccessGroupFk, default(Guid?), this.Row.accessGroupFk, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.AccessGroupUnit.ModSyncState, null, this.Row.modSyncState, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "isDeleted", AuditLogControlIds.AccessGroupUnit.IsDeleted, null, this.Row.isDeleted, logAll: true, auditLogActionId);
            }
            else if (this.Row == null || hardDelete)
            {
                // Removal or hard delete: every field is logged from the snapshot with an empty
                // new value.
                AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.AccessGroupUnit.Id, this.originalRow.id, default(Guid?), logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "unitFk", AuditLogControlIds.AccessGroupUnit.UnitFk, this.originalRow.unitFk, default(Guid?), logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "accessGroupFk", AuditLogControlIds.AccessGroupUnit.AccessGroupFk, this.originalRow.accessGroupFk, default(Guid?), logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.AccessGroupUnit.ModSyncState, this.originalRow.modSyncState, null, logAll: true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "isDeleted", AuditLogControlIds.AccessGroupUnit.IsDeleted, this.originalRow.isDeleted, null, logAll: true, auditLogActionId);
            }
            else
            {
                // Update: only fields whose string forms differ produce entries. Moving the link
                // to another unit yields just one unitFk entry.
                AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.AccessGroupUnit.Id, this.originalRow.id, this.Row.id, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "unitFk", AuditLogControlIds.AccessGroupUnit.UnitFk, this.originalRow.unitFk, this.Row.unitFk, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "accessGroupFk", AuditLogControlIds.AccessGroupUnit.AccessGroupFk, this.originalRow.accessGroupFk, this.Row.accessGroupFk, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.AccessGroupUnit.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, logAll: false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, loggingType, "isDeleted", AuditLogControlIds.AccessGroupUnit.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, logAll: false, auditLogActionId);
            }
        }

        /// <summary>
        /// Invariant-culture formatting keeps bool and numeric text the same across locales. Null
        /// becomes an empty string before the comparison.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = default(Guid?))
        {
            var oldValueString = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            var newValueString = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

            if (logAll || oldValueString != newValueString)
            {
                var auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), default(Guid?), auditLogActionId);
                this.auditItems.Add(auditItem);
            }
        }

        /// <summary>
        /// Null Guids become empty strings, and the new Guid value is also handed to the log entry.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = default(Guid?))
        {
            var oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            if (logAll || oldValueString != newValueString)
            {
                // The timestamp is the current instant from the NodaTime system clock.
                var auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(auditItem);
            }
        }


        #endregion
    }
}
