/*
 * Links one clinical export to one unit as a row-backed domain object, with a load, save, delete
 * and field-audit lifecycle. Only the two foreign keys are exposed, both read-only. CreateNew
 * fills the row field directly, not through Row, so no snapshot is taken and the first Save audits
 * every field as new. Save and Delete compare the edited row with the snapshot taken at load or
 * save, write audit entries for the four columns, then call the database.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Keeps an editable row and a baseline copy; the baseline is null until the object is loaded
    /// or saved.
    /// </summary>
    public class ClinicalExportUnit : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        private ClinicalExportUnit_rowdata row;
        private ClinicalExportUnit_rowdata originalRow;
        /// <summary>
        /// Shared buffer refilled by each PopulateAuditItems call and then passed to the audit log.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        /// <summary>
        /// Instances come only from CreateNew or Load.
        /// </summary>
        private ClinicalExportUnit() { }

        // DO Properties
        public Guid ClinicalExportId => row.clinicalExportFk;
        /// <summary>
        /// Both keys are fixed at creation; this class offers no way to repoint the link.
        /// </summary>
        public Guid UnitId => row.unitFk;

        // Static methods
        public static List<ClinicalExportUnit> SelectByClinicalExport(Guid clinicalExportId, bool includeDeleted = false) =>
            Database.Instance.ClinicalExportUnit.SelectByClinicalExport(clinicalExportId, includeDeleted).Select(Load).ToList();

        // Factory methods
        public static ClinicalExportUnit CreateNew(Guid clinicalExportId, Guid unitId) =>
            new ClinicalExportUnit()
            {
                IsNew = true,
                row = new ClinicalExportUnit_rowdata
                {
                    unitFk = unitId,
                    clinicalExportFk = clinicalExportId
                }
            };

        // IDomainObject implementation
        public Guid Id => this.Row.id;
        /// <summary>
        /// Picks the logging type that PopulateAuditItems turns into the audit object type.
        /// </summary>
        public LoggingType LoggingType { get { return LoggingType.ClinicalExportUnit; } }
        public ClinicalExportUnit_rowdata Row
        {
            get { return row; }
            // A loaded object gets a cloned baseline; a new object or a null row gets none, which
            // switches auditing to the log-all branch.
            internal set
            {
                this.row = value;
                if (value != null && !IsNew)
                {
                    this.originalRow = value.Clone(false);
                }
                else
                {
                    this.originalRow = null;
                }
            }
        }
        /// <summary>
        /// Row's server change date as Unix-epoch ticks.
        /// </summary>
        public long Version => row.serverChangeDate.ToUnixTimeTicks();
        public bool IsNew { get; protected set; }
        /// <summary>
        /// Always dirty before the first save; afterwards it depends on the row class's Equals.
        /// </summary>
        public bool IsDirty => this.IsNew || !this.row.Equals(this.originalRow);
        public static bool IsUndefinedId(Guid id) => id.Equals(Guid.Empty);

        public static ClinicalExportUnit Load(Guid id)
        {
            // Yields null when the lookup returns null.
            return Load(Database.Instance.ClinicalExportUnit.select(id));
        }

        public static ClinicalExportUnit Load(ClinicalExportUnit_rowdata row)
        {
            if (row == null)
                return null;
            var clinicalExportUnit = new ClinicalExportUnit();
            // IsNew is false for a loaded object, so this assignment creates the baseline.
            clinicalExportUnit.Row = row;
            return clinicalExportUnit;
        }

        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                // Auditing happens before the insert or update, from the unsaved row.
                this.PopulateAuditItems(false);
                if (auditItems.Count > 0)
                    AuditLog.LogChanges(auditItems);
            }
            if (IsNew)
            {
                try
                {
                    Database.Instance.ClinicalExportUnit.insert(this.Row);
                }
                catch (Exception)
                {
                    throw;
                }
                // Only cleared once insert returns; a failed insert leaves the object new.
                IsNew = false;
            }
            else
                Database.Instance.ClinicalExportUnit.update(this.Row);

            // New baseline, so the next Save audits only later edits.
            this.originalRow = this.row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // Soft delete: marking the row first lets the change branch log isDeleted flipping
                // to "True".
                if (!hardDelete)
                    row.isDeleted = true;

                this.PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                    AuditLog.LogChanges(auditItems);
            }
            Database.Instance.ClinicalExportUnit.delete(this.Row.id, hardDelete);
        }

        private void PopulateAuditItems(bool hardDelete)
        {
            // Ambient audit user first, then the current claims principal.
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            auditItems.Clear();
            if (this.Row == null && this.originalRow == null)
                return;
            Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectType = AuditLog.GetLoggingType(this.LoggingType);
            // Falls back to the baseline's id when the current row is null.
            Guid objectId = this.Row != null ? this.Row.id : this.originalRow.id;

            // With no baseline every column is logged with empty old values; a hard delete or null
            // row logs every baseline value with empty new values; otherwise only columns whose
            // text changed.
            if (originalRow == null)
            {
                // Log all
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.ClinicalExportUnit.Id, null, this.Row.id, true, auditLogActionId);
                // Guid columns bind to the Guid? overload; the bool isDeleted binds to the object
                // overload.
                this.AddAuditItemIfRequired(identity, objectId, objectType, "clinicalExportFk", AuditLogControlIds.ClinicalExportUnit.ClinicalExportFk, null, this.Row.clinicalExportFk, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "unitFk", AuditLogControlIds.ClinicalExportUnit.UnitFk, null, this.Row.unitFk, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.ClinicalExportUnit.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
            }
            else if (Row == null || hardDelete)
            {
                // Log all
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.ClinicalExportUnit.Id, this.originalRow.id, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "clinicalExportFk", AuditLogControlIds.ClinicalExportUnit.ClinicalExportFk, this.originalRow.clinicalExportFk, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "unitFk", AuditLogControlIds.ClinicalExportUnit.UnitFk, this.originalRow.unitFk, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.ClinicalExportUnit.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
            }
            else
            {
                // Log only changes
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.ClinicalExportUnit.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "clinicalExportFk", AuditLogControlIds.ClinicalExportUnit.ClinicalExportFk, this.originalRow.clinicalExportFk, this.Row.clinicalExportFk, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "unitFk", AuditLogControlIds.ClinicalExportUnit.UnitFk, this.originalRow.unitFk, this.Row.unitFk, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.ClinicalExportUnit.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);
            }
        }

        /// <summary>
        /// Null becomes an empty string and other values invariant-culture text. Example: isDeleted
        /// false to true compares "False" with "True", so an entry is added.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldVal = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            string newVal = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            if (logAll || (oldVal != newVal))
            {
                AuditLog.LogItems logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldVal, newVal, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                auditItems.Add(logItem);
            }
        }

        /// <summary>
        /// Compares Guid text and also passes the new Guid to the audit entry; an empty Guid?
        /// becomes an empty string.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldVal = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newVal = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || (oldVal != newVal))
            {
                AuditLog.LogItems logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldVal, newVal, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                auditItems.Add(logItem);
            }
        }
    }
}
