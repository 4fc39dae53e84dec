/*
 * Wraps one link row between a staff user and a recipient group. Rows are read and written through
 * Database.Instance. Edits are tracked against a cloned snapshot, and audit entries are written on
 * save and delete. The static queries wrap each row through Load, which takes the snapshot;
 * CreateNew skips the snapshot, so the object counts as new. Save and Delete first compare the
 * snapshot with the current row to build audit items, pass them to AuditLog.LogChanges, and only
 * then call the database. After Save the snapshot is taken again, so IsDirty and later diffs start
 * from the saved state.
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
    /// A staff user-recipient group.
    /// </summary>
    public class StaffUserRecipientGroup : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// The current row. Callers' edits land here, and this is what Save writes and what Delete
        /// takes the id from.
        /// </summary>
        private StaffUserRecipientGroup_rowdata row;
        /// <summary>
        /// Snapshot taken when a row is assigned to a loaded object, or after Save. It stays null
        /// while the object is new, and PopulateAuditItems reads a null snapshot as an insert.
        /// </summary>
        private StaffUserRecipientGroup_rowdata originalRow;

        /// <summary>
        /// IsNew is set before Row in the initializer, so the Row setter sees a new object and
        /// leaves originalRow null. Swapping the two would take a snapshot and make the first save
        /// audit as an update. Only the two foreign keys are filled in here.
        /// </summary>
        public static StaffUserRecipientGroup CreateNew(Guid staffUserId, Guid recipientGroupId)
        {
            return new StaffUserRecipientGroup
            {
                IsNew = true,
                Row = new StaffUserRecipientGroup_rowdata
                {
                    staffUserFk = staffUserId,
                    recipientGroupFk = recipientGroupId
                }
            };
        }

        /// <summary>
        /// Paging needs both values or neither. Offset 20 with fetch 10 is accepted; offset 20 with
        /// no fetch throws before any query runs.
        /// </summary>
        public static List<StaffUserRecipientGroup> SelectByRecipientGroupId(Guid recipientGroupId, int? offset = null, int? fetch = null, bool includeDeleted = false)
        {
            if ((offset.HasValue && !fetch.HasValue) || (!offset.HasValue && fetch.HasValue))
            {
                throw new InvalidOperationException("Offset and fetch cannot be provided independently.");
            }

            // Each row is wrapped by Load(row), so every result starts clean with its own
            // snapshot.
            return Database.Instance.StaffUserRecipientGroup.SelectByRecipientGroupId(recipientGroupId, offset, fetch, includeDeleted).Select(Load).ToList();
        }

        public static List<StaffUserRecipientGroup> SelectByStaffUserId(Guid staffUserId, bool includeDeleted)
        {
            return Database.Instance.StaffUserRecipientGroup.SelectByStaffUserId(staffUserId, includeDeleted).Select(Load).ToList();
        }

        /// <summary>
        /// Returns the count straight from the data layer without building any objects.
        /// </summary>
        public static int CountRecipientGroupsByStaffUser(Guid staffUserId, bool includeDeleted = false)
        {
            return Database.Instance.StaffUserRecipientGroup.CountRecipientGroupsByStaffUser(staffUserId, includeDeleted);
        }

        public Guid Id
        {
            get { return this.Row.id; }
        }

        public LoggingType LoggingType
        {
            get { return LoggingType.StaffUserRecipientGroup; }
        }

        /// <summary>
        /// Assigning a row to a loaded object clones it as the baseline for IsDirty and the audit
        /// diff. On a new object, or for a null value, the baseline is cleared.
        /// </summary>
        public StaffUserRecipientGroup_rowdata Row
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
        /// Derived from the row's serverChangeDate as a tick count, so Row must be set before this
        /// is read.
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
        /// New objects are always dirty. Otherwise the current row is compared with the snapshot
        /// through the row class's Equals, so a field changed and then set back reads as clean.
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

        /// <summary>
        /// Guid.Empty is treated as an id that has not been assigned.
        /// </summary>
        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        /// <summary>
        /// Returns null through Load(row) when select returns no row for the id.
        /// </summary>
        public static StaffUserRecipientGroup Load(Guid id)
        {
            return Load(Database.Instance.StaffUserRecipientGroup.select(id));
        }

        public static StaffUserRecipientGroup Load(StaffUserRecipientGroup_rowdata row)
        {
            if (row == null)
            {
                return null;
            }

            return new StaffUserRecipientGroup
            {
                Row = row
            };
        }

        /// <summary>
        /// Audit items are built and written before the insert or update runs. With logChanges
        /// false nothing is audited, but the row is still saved.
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

            // IsNew turns false only after insert returns. If insert throws, it stays true, so a
            // later Save tries the insert again and audits as a new object.
            if (this.IsNew)
            {
                try
                {
                    Database.Instance.StaffUserRecipientGroup.insert(this.Row);
                }
                catch (Exception)
                {
                    throw;
                }

                this.IsNew = false;
            }
            else
            {
                Database.Instance.StaffUserRecipientGroup.update(this.Row);
            }

            // clone the updated structure, so we can compare afterwards
            // in order to determine whether there were any changes
            this.originalRow = this.row.Clone(false);
        }

        /// <summary>
        /// Deletes with auditing switched on.
        /// </summary>
        public void Delete(bool hardDelete)
        {
            this.Delete(hardDelete, true);
        }

        /// <summary>
        /// On the logging path, a soft delete sets isDeleted on the in-memory row first, so the
        /// diff records it changing from the snapshot's value, for example False to True. A hard
        /// delete instead logs every field with an empty new value. The delete call itself receives
        /// only the id and the flag.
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

            Database.Instance.StaffUserRecipientGroup.delete(this.Row.id, hardDelete);
        }

        /// <summary>
        /// Chooses one of three cases. With no snapshot it is an insert, and every field is logged
        /// with an empty old value. With no current row, or on a hard delete, every field is logged
        /// with an empty new value. Otherwise only fields whose string forms differ are logged.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            // The audit context's user is used first, with the current claims principal as the
            // fallback. This runs before the early return, so the identity is resolved even when
            // nothing gets logged.
            AuditLogUser identity = AuditContext.Current?.User ?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();
            // The list is reused across calls, so it is emptied before each build.
            this.auditItems.Clear();

            if (this.Row == null && this.originalRow == null)
            {
                return;
            }

            Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            string loggingType = AuditLog.GetLoggingType(this.LoggingType);
            // Taken from the current row when there is one, otherwise from the snapshot, so a row
            // that is gone still reports its id.
            Guid objectId = this.Row != null ? this.Row.id : this.originalRow.id;

            if (this.originalRow == null)
            {
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRecipientGroup_rowdata.staffUserFk), AuditLogControlIds.StaffUserRecipientGroup.StaffUserFk, default(Guid?), this.Row.staffUserFk, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRecipientGroup_rowdata.id), AuditLogControlIds.StaffUserRecipientGroup.Id, default(Guid?), this.Row.id, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRecipientGroup_rowdata.recipientGroupFk), AuditLogControlIds.StaffUserRecipientGroup.RecipientGroupFk, default(Guid?), this.Row.recipientGroupFk, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRecipientGroup_rowdata.isDeleted), AuditLogControlIds.StaffUserRecipientGroup.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRecipientGroup_rowdata.modSyncState), AuditLogControlIds.StaffUserRecipientGroup.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);

                return;
            }

            if (this.Row == null || hardDelete)
            {
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRecipientGroup_rowdata.staffUserFk), AuditLogControlIds.StaffUserRecipientGroup.StaffUserFk, this.originalRow.staffUserFk, default(Guid?), true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRecipientGroup_rowdata.id), AuditLogControlIds.StaffUserRecipientGroup.Id, this.originalRow.id, default(Guid?), true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRecipientGroup_rowdata.recipientGroupFk), AuditLogControlIds.StaffUserRecipientGroup.RecipientGroupFk, this.originalRow.recipientGroupFk, default(Guid?), true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRecipientGroup_rowdata.isDeleted), AuditLogControlIds.StaffUserRecipientGroup.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRecipientGroup_rowdata.modSyncState), AuditLogControlIds.StaffUserRecipientGroup.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);

                return;
            }

            // Update case. logAll is false, so an unchanged recipientGroupFk gives two equal
            // strings and no item, while isDeleted going from False to True adds one.
            this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRecipientGroup_rowdata.staffUserFk), AuditLogControlIds.StaffUserRecipientGroup.StaffUserFk, this.originalRow.staffUserFk, this.Row.staffUserFk, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRecipientGroup_rowdata.id), AuditLogControlIds.StaffUserRecipientGroup.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRecipientGroup_rowdata.recipientGroupFk), AuditLogControlIds.StaffUserRecipientGroup.RecipientGroupFk, this.originalRow.recipientGroupFk, this.Row.recipientGroupFk, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRecipientGroup_rowdata.isDeleted), AuditLogControlIds.StaffUserRecipientGroup.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, loggingType, nameof(StaffUserRecipientGroup_rowdata.modSyncState), AuditLogControlIds.StaffUserRecipientGroup.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
        }

        /// <summary>
        /// Used for non-Guid fields such as isDeleted. Values are formatted with the invariant
        /// culture, so a bool becomes True or False on any machine, and null becomes an empty
        /// string.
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
        /// The key fields bind to this overload because they convert to Guid?. An absent Guid
        /// becomes an empty string, and the new Guid is also passed on as newValueObjectId.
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
        /// Shared by PopulateAuditItems, both AddAuditItemIfRequired overloads and the LogChanges
        /// calls. It holds only the items from the latest build.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
    }
}
