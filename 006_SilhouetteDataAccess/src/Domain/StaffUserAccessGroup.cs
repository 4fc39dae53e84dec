/*
 * Wraps one link row between a staff user and an access group in a tracked domain object. Static
 * methods fetch rows through Database.Instance.StaffUserAccessGroup and turn each one into an
 * object through Load, which snapshots the row as originalRow. CreateNew instead marks the object
 * new and takes no snapshot. Save and Delete can first build audit items by comparing row with
 * originalRow and log them through AuditLog, and only then call the data layer. After Save the
 * snapshot is taken again, so IsDirty and later audit diffs count from the last saved state.
 */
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
using NodaTime;
using Silhouette.Common.Util;

namespace Silhouette.DataAccess.Domain
{
    public class StaffUserAccessGroup : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Current, editable column values. The properties read and write this directly.
        /// </summary>
        private Silhouette.DataAccess.Domain.RowClasses.StaffUserAccessGroup_rowdata row;

        /// <summary>
        /// Baseline taken on load and again after each Save. It is null while the object is new,
        /// and IsDirty and PopulateAuditItems compare row against it.
        /// </summary>
        private Silhouette.DataAccess.Domain.RowClasses.StaffUserAccessGroup_rowdata originalRow;

        /// <summary>
        /// Maps each returned row through Load(row) and builds a list, so callers can enumerate the
        /// result more than once.
        /// </summary>
        public static IList<Silhouette.DataAccess.Domain.StaffUserAccessGroup> SelectByUserId(System.Guid userId)
        {
            return System.Linq.Enumerable.ToList<Silhouette.DataAccess.Domain.StaffUserAccessGroup>(System.Linq.Enumerable.Select<Silhouette.DataAccess.Domain.RowClasses.StaffUserAccessGroup_rowdata, Silhouette.DataAccess.Domain.StaffUserAccessGroup>(Silhouette.DataAccess.Domain.Database.Instance.StaffUserAccessGroup.SelectByUserId(userId), new System.Func<Silhouette.DataAccess.Domain.RowClasses.StaffUserAccessGroup_rowdata, Silhouette.DataAccess.Domain.StaffUserAccessGroup>(Silhouette.DataAccess.Domain.StaffUserAccessGroup.Load)));
        }

        public static Silhouette.DataAccess.Domain.StaffUserAccessGroup CreateNew(System.Guid staffUserId, System.Guid accessGroupId)
        {
            // The initializer sets IsNew before Row, so the Row setter sees IsNew as true and
            // leaves originalRow null. If the two were swapped, a snapshot would be taken, the
            // first audit pass would diff identical rows and would log nothing for the insert.
            return new Silhouette.DataAccess.Domain.StaffUserAccessGroup
            {
                IsNew = true,
                Row = new Silhouette.DataAccess.Domain.RowClasses.StaffUserAccessGroup_rowdata
                {
                    accessGroupFk = accessGroupId,
                    staffUserFk = staffUserId
                }
            };
        }

        /// <summary>
        /// The setter changes row only, so a new group id shows in IsDirty and appears as a diff
        /// item on the next audited Save.
        /// </summary>
        public System.Guid AccessGroupId
        {
            get
            {
                return this.Row.accessGroupFk;
            }
            set
            {
                this.Row.accessGroupFk = value;
            }
        }

        /// <summary>
        /// If the data layer returns no row, Load(null) makes this method return null.
        /// </summary>
        public static Silhouette.DataAccess.Domain.StaffUserAccessGroup SelectByAccessGroupAndUser(System.Guid accessGroupId, System.Guid staffUserId)
        {
            Silhouette.DataAccess.Domain.RowClasses.StaffUserAccessGroup_rowdata row = Silhouette.DataAccess.Domain.Database.Instance.StaffUserAccessGroup.SelectByAccessGroupAndUser(accessGroupId, staffUserId);
            return Silhouette.DataAccess.Domain.StaffUserAccessGroup.Load(row);
        }

        /// <summary>
        /// Hands the call straight to the data layer and returns its ids without building any
        /// domain objects.
        /// </summary>
        public static IReadOnlyList<System.Guid> GetAccessGroupIntersection(System.Guid user1Id, System.Guid user2Id)
        {
            return Silhouette.DataAccess.Domain.Database.Instance.StaffUserAccessGroup.GetAccessGroupIntersection(user1Id, user2Id);
        }

        /// <summary>
        /// PopulateAuditItems turns this into the object type string through
        /// AuditLog.GetLoggingType.
        /// </summary>
        public LoggingType LoggingType
        {
            get
            {
                return LoggingType.StaffUserAccessGroup;
            }
        }

        public System.Guid Id
        {
            get
            {
                return this.Row.id;
            }
        }

        /// <summary>
        /// A non-null row given to an object that is not new is cloned into originalRow, so later
        /// edits to row leave the baseline alone. A null row, or a row given to a new object,
        /// clears the baseline.
        /// </summary>
        public Silhouette.DataAccess.Domain.RowClasses.StaffUserAccessGroup_rowdata Row
        {
            get
            {
                return this.row;
            }
            internal set
            {
                this.row = value;
                if (value != null && !this.IsNew)
                {
                    this.originalRow = value.Clone(false);
                    return;
                }
                this.originalRow = null;
            }
        }

        /// <summary>
        /// Read from the row's serverChangeDate and converted by ToUnixTimeTicks.
        /// </summary>
        public long Version
        {
            get
            {
                return this.Row.serverChangeDate.ToUnixTimeTicks();
            }
        }

        public bool IsNew { get; protected set; }

        /// <summary>
        /// A new object always counts as dirty. Otherwise it is dirty when row.Equals(originalRow)
        /// is false.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                bool isNew = this.IsNew;
                if (!isNew)
                {
                    isNew = !this.row.Equals(this.originalRow);
                }
                return isNew;
            }
        }

        public static bool IsUndefinedId(System.Guid id)
        {
            return id.Equals(System.Guid.Empty);
        }

        /// <summary>
        /// Reads through the select of the IDataAccessBase interface. When select returns null,
        /// this method returns null too.
        /// </summary>
        public static Silhouette.DataAccess.Domain.StaffUserAccessGroup Load(System.Guid id)
        {
            return Silhouette.DataAccess.Domain.StaffUserAccessGroup.Load(((IDataAccessBase<Silhouette.DataAccess.Domain.RowClasses.StaffUserAccessGroup_rowdata>)Silhouette.DataAccess.Domain.Database.Instance.StaffUserAccessGroup).select(id));
        }

        /// <summary>
        /// The initializer leaves IsNew false, so the Row setter snapshots the row. A null row
        /// returns null rather than an empty object.
        /// </summary>
        public static Silhouette.DataAccess.Domain.StaffUserAccessGroup Load(Silhouette.DataAccess.Domain.RowClasses.StaffUserAccessGroup_rowdata row)
        {
            if (row == null)
            {
                return null;
            }
            return new Silhouette.DataAccess.Domain.StaffUserAccessGroup
            {
                Row = row
            };
        }

        /// <summary>
        /// Audit items are built and logged before the write, while originalRow still holds the
        /// state from before the save. A new object is inserted and an existing one is updated.
        /// Either way the row is then cloned again, so the next audited Save reports only the edits
        /// made after this one.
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
            if (this.IsNew)
            {
                try
                {
                    Silhouette.DataAccess.Domain.Database.Instance.StaffUserAccessGroup.insert(this.Row);
                }
                catch (System.Exception)
                {
                    throw;
                }
                // IsNew is cleared only after insert returns, so an insert that throws leaves the
                // object marked new and a second Save tries the insert again.
                this.IsNew = false;
            }
            else
            {
                Silhouette.DataAccess.Domain.Database.Instance.StaffUserAccessGroup.update(this.Row);
            }
            this.originalRow = this.row.Clone(false);
        }

        /// <summary>
        /// This overload always logs changes.
        /// </summary>
        public void Delete(bool hardDelete)
        {
            this.Delete(hardDelete, true);
        }

        /// <summary>
        /// For a soft delete with logging, isDeleted is set on row before the audit pass, so the
        /// diff branch records isDeleted going from "False" to "True". A hard delete takes the
        /// branch that logs every old value with an empty new value. Without logging, row is left
        /// as it is and only the data-layer delete runs.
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
            ((IDataAccessBase<Silhouette.DataAccess.Domain.RowClasses.StaffUserAccessGroup_rowdata>)Silhouette.DataAccess.Domain.Database.Instance.StaffUserAccessGroup).delete(this.Row.id, hardDelete);
        }

        /// <summary>
        /// The audit user comes from AuditContext.Current when it is set, and otherwise from the
        /// current claims principal. With no snapshot, every column is logged as created with an
        /// empty old value. With a null row or a hard delete, every snapshot column is logged with
        /// an empty new value. Otherwise only columns whose text differs are logged. Example:
        /// accessGroupFk changed from A to B gives one item with old A and new B, and the other
        /// four columns add nothing.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            AuditLogUser identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            // The list is cleared first so that items from an earlier Save or Delete are not
            // logged a second time.
            this.auditItems.Clear();
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }
            Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            string loggingType = AuditLog.GetLoggingType(this.LoggingType);
            // Falls back to the snapshot id when row is null.
            Guid objectId = (this.Row != null) ? this.Row.id : this.originalRow.id;
            if (this.originalRow == null)
            {
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.StaffUserAccessGroup.Id, null, new Guid?(this.Row.id), true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "staffUserFk", AuditLogControlIds.StaffUserAccessGroup.StaffUserFk, null, new Guid?(this.Row.staffUserFk), true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "accessGroupFk", AuditLogControlIds.StaffUserAccessGroup.AccessGroupFk, null, new Guid?(this.Row.accessGroupFk), true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.StaffUserAccessGroup.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "isDeleted", AuditLogControlIds.StaffUserAccessGroup.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
                return;
            }
            if ((this.Row == null) || hardDelete)
            {
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.StaffUserAccessGroup.Id, new Guid?(this.originalRow.id), null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "staffUserFk", AuditLogControlIds.StaffUserAccessGroup.StaffUserFk, new Guid?(this.originalRow.staffUserFk), null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "accessGroupFk", AuditLogControlIds.StaffUserAccessGroup.AccessGroupFk, new Guid?(this.originalRow.accessGroupFk), null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.StaffUserAccessGroup.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, loggingType, "isDeleted", AuditLogControlIds.StaffUserAccessGroup.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
                return;
            }
            this.AddAuditItemIfRequired(identity, objectId, loggingType, "id", AuditLogControlIds.StaffUserAccessGroup.Id, new Guid?(this.originalRow.id), new Guid?(this.Row.id), false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, loggingType, "staffUserFk", AuditLogControlIds.StaffUserAccessGroup.StaffUserFk, new Guid?(this.originalRow.staffUserFk), new Guid?(this.Row.staffUserFk), false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, loggingType, "accessGroupFk", AuditLogControlIds.StaffUserAccessGroup.AccessGroupFk, new Guid?(this.originalRow.accessGroupFk), new Guid?(this.Row.accessGroupFk), false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, loggingType, "modSyncState", AuditLogControlIds.StaffUserAccessGroup.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
            this.AddAuditItemIfRequired(identity, objectId, loggingType, "isDeleted", AuditLogControlIds.StaffUserAccessGroup.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);
        }

        /// <summary>
        /// Values become invariant-culture strings, and null becomes an empty string, so null and
        /// empty compare equal and add no item unless logAll is set. Example: isDeleted going from
        /// false to true gives "False" and "True", which differ, so an item is added. The item's
        /// extra value slot is null in this overload.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string x = (oldValue != null) ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            string y = (newValue != null) ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
            if (logAll || x != y)
            {
                AuditLog.LogItems item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, x, y, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                this.auditItems.Add(item);
            }
        }

        /// <summary>
        /// Overload resolution picks this one for the Guid? arguments. It compares the default
        /// string form of each id, and unlike the object overload it also passes newValue into the
        /// log item.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string x = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string y = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            if (logAll || x != y)
            {
                AuditLog.LogItems item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, x, y, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(item);
            }
        }

        /// <summary>
        /// One list shared by every audit pass: PopulateAuditItems clears it,
        /// AddAuditItemIfRequired fills it, and Save or Delete hand it to AuditLog.LogChanges.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
    }
}
