/*
 * Represents one assignment of a role to a staff user. Its row is read and written through
 * Database.Instance, and each change is audited. Rows come back through Load, which clones a
 * baseline, while CreateNew leaves the baseline null to mark the object as new. Save and Delete
 * compare the baseline with the current row to build audit items, hand them to
 * AuditLog.LogChanges, and then call the database; Save then refreshes the baseline. RoleId writes
 * straight into the row, so a change to it shows up in IsDirty and in the next update audit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// A staff user role.
    /// </summary>
    public class StaffUserRole : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Live row that Save writes and RoleId edits.
        /// </summary>
        private StaffUserRole_rowdata row;
        /// <summary>
        /// Baseline used to decide dirtiness and which fields the update audit records. It is null
        /// for an object created by CreateNew until its first Save.
        /// </summary>
        private StaffUserRole_rowdata originalRow;

        /// <summary>
        /// The initializer sets IsNew before Row, so the Row setter skips the clone. The insert
        /// audit then logs every field with empty old values.
        /// </summary>
        public static StaffUserRole CreateNew(Guid staffUserId, Guid roleId)
        {
            return new StaffUserRole
            {
                IsNew = true,
                Row = new StaffUserRole_rowdata
                {
                    roleFk = roleId,
                    staffUserFk = staffUserId
                }
            };
        }

        /// <summary>
        /// Every row for the user comes back wrapped through Load(row), each with its own baseline.
        /// </summary>
        public static IList<StaffUserRole> SelectByUserId(Guid userId)
        {
            return Database.Instance.StaffUserRole.SelectByUserId(userId).Select(Load).ToList();
        }

        /// <summary>
        /// Setting this changes the row directly. For example, moving from role A to role B makes
        /// IsDirty true and puts a roleFk item with old A and new B in the next audited Save.
        /// </summary>
        public Guid RoleId
        {
            get { return this.Row.roleFk; }
            set { this.Row.roleFk = value; }
        }

        /// <summary>
        /// Returns null when the data layer finds no row for this role and user pair.
        /// </summary>
        public static StaffUserRole SelectByRoleAndStaffUser(Guid roleId, Guid staffUserId)
        {
            StaffUserRole_rowdata rolesRow = Database.Instance.StaffUserRole.SelectByRoleAndUser(roleId, staffUserId);
            return Load(rolesRow);
        }

        public Guid Id
        {
            get { return this.Row.id; }
        }

        public LoggingType LoggingType
        {
            get { return LoggingType.StaffUserRole; }
        }

        /// <summary>
        /// Cloning only for loaded objects keeps new objects free of a baseline, which is how
        /// PopulateAuditItems tells an insert from an update.
        /// </summary>
        public StaffUserRole_rowdata Row
        {
            get { return this.row; }
            internal set
            {
                this.row = value;

                if (value != null && !this.IsNew)
                {
                    // clone the structure, so we can compare afterwards
                    // in order to determine whether there were any changes
                    this.originalRow = value.Clone(false);
                }
                else
                {
                    this.originalRow = null;
                }
            }
        }

        /// <summary>
        /// Tick count of the row's serverChangeDate. It reads Row, so it needs a row to be set.
        /// </summary>
        public long Version
        {
            get { return this.Row.serverChangeDate.ToUnixTimeTicks(); }
        }

        public bool IsNew
        {
            get;
            protected set;
        }

        /// <summary>
        /// True for new objects. Otherwise true when the row class's Equals finds a difference from
        /// the baseline.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                var isDirty = this.IsNew;
                if (!isDirty)
                {
                    isDirty = !(this.row.Equals(this.originalRow));
                }

                return isDirty;
            }
        }

        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        /// <summary>
        /// Looks the id up and goes through Load(row), so an unknown id gives null.
        /// </summary>
        public static StaffUserRole Load(Guid id)
        {
            return Load(Database.Instance.StaffUserRole.select(id));
        }

        public static StaffUserRole Load(StaffUserRole_rowdata row)
        {
            if (row == null)
            {
                return null;
            }

            return new StaffUserRole
            {
                Row = row
            };
        }

        /// <summary>
        /// Auditing comes first, then the insert or update, then a fresh baseline clone. If the
        /// database call throws, the audit entries are already written.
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

            // The new flag is cleared only once insert has returned, so a failed insert leaves the
            // object still marked new.
            if (this.IsNew)
            {
                try
                {
                    Database.Instance.StaffUserRole.insert(this.Row);
                }
                catch (Exception)
                {
                    throw;
                }

                this.IsNew = false;
            }
            else
            {
                Database.Instance.StaffUserRole.update(this.Row);
            }

            // clone the updated structure, so we can compare afterwards
            // in order to determine whether there were any changes
            this.originalRow = this.row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            this.Delete(hardDelete, true);
        }

        /// <summary>
        /// The logging path marks the row deleted in memory before the diff for a soft delete, so
        /// isDeleted appears as a changed field. A hard delete logs all fields as removed. Without
        /// logging, only the database delete runs.
        /// </summary>
        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                if (!hardDelete)
                {
                    this.row.isDeleted = true;
                }

                this.PopulateAuditItems(hardDelete);

                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            Database.Instance.StaffUserRole.delete(this.Row.id, hardDelete);
        }

        /// <summary>
        /// Builds no items when there is neither a row nor a baseline. Otherwise it logs all fields
        /// as added, all fields as removed, or only the fields whose text differs, depending on
        /// which rows are present and whether the delete is hard.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            // Prefers the user from the audit context and falls back to the current claims
            // principal.
            AuditLogUser identity = AuditContext.Current?.User ?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();
            this.auditItems.Clear();

            if (this.Row == null && this.originalRow == null)
            {
                return;
            }

            Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            string loggingType = AuditLog.GetLoggingType(this.LoggingType);
            // Uses the baseline's id when the current row is null.
            Guid objectId = this.Row != null ? this.Row.id : this.originalRow.id;

            // Insert case: old values are empty, and each field is logged because logAll is true.
            if (this.originalRow == null)
            {
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRole_rowdata.id), AuditLogControlIds.StaffUserRole.Id, default(Guid?), this.Row.id, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRole_rowdata.staffUserFk), AuditLogControlIds.StaffUserRole.StaffUserFk, default(Guid?), this.Row.staffUserFk, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRole_rowdata.roleFk), AuditLogControlIds.StaffUserRole.RoleFk, default(Guid?), this.Row.roleFk, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRole_rowdata.modSyncState), AuditLogControlIds.StaffUserRole.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRole_rowdata.isDeleted), AuditLogControlIds.StaffUserRole.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);

                return;
            }

            // Hard delete or missing row: each field is logged with its baseline value as the old
            // value and an empty new value.
            if (this.Row == null || hardDelete)
            {
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRole_rowdata.id), AuditLogControlIds.StaffUserRole.Id, this.originalRow.id, default(Guid?), true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRole_rowdata.staffUserFk), AuditLogControlIds.StaffUserRole.StaffUserFk, this.originalRow.staffUserFk, default(Guid?), true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRole_rowdata.roleFk), AuditLogControlIds.StaffUserRole.RoleFk, this.originalRow.roleFk, default(Guid?), true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRole_rowdata.modSyncState), AuditLogControlIds.StaffUserRole.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRole_rowdata.isDeleted), AuditLogControlIds.StaffUserRole.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);

                return;
            }

            // Update case with logAll false. For example, if only isDeleted went from False to
            // True, just that one item is added.
            this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRole_rowdata.id), AuditLogControlIds.StaffUserRole.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRole_rowdata.staffUserFk), AuditLogControlIds.StaffUserRole.StaffUserFk, this.originalRow.staffUserFk, this.Row.staffUserFk, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRole_rowdata.roleFk), AuditLogControlIds.StaffUserRole.RoleFk, this.originalRow.roleFk, this.Row.roleFk, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRole_rowdata.modSyncState), AuditLogControlIds.StaffUserRole.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRole_rowdata.isDeleted), AuditLogControlIds.StaffUserRole.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);
        }

        /// <summary>
        /// Converts non-Guid values with the invariant culture and turns null into an empty string
        /// before comparing them as text.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldValueString = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            string newValueString = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

            if (logAll || oldValueString != newValueString)
            {
                var auditItem = new AuditLog.LogItems(auditLogControlId: auditLogControlId, objectId: objectId, oldValue: oldValueString, newValue: newValueString, logDateTime: NodaTime.SystemClock.Instance.GetCurrentInstant(), objectProperty: objectProperty, identity: identity, auditLogActionId: auditLogActionId);
                this.auditItems.Add(auditItem);
            }
        }

        /// <summary>
        /// Guid fields come here. A missing value turns into an empty string, and the new Guid is
        /// also kept as newValueObjectId on the log item.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || oldValueString != newValueString)
            {
                var auditItem = new AuditLog.LogItems(auditLogControlId: auditLogControlId, objectId: objectId, oldValue: oldValueString, newValue: newValueString, logDateTime: NodaTime.SystemClock.Instance.GetCurrentInstant(), newValueObjectId: newValue, objectProperty: objectProperty, identity: identity, auditLogActionId: auditLogActionId);
                this.auditItems.Add(auditItem);
            }
        }

        /// <summary>
        /// Rebuilt on each PopulateAuditItems call, then handed to AuditLog.LogChanges when it is
        /// not empty.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
    }
}
