/*
 * Wraps one audit-log-action-type row as a domain object that can be created, loaded, saved and
 * deleted, and writes field-level audit entries for each write. The object holds two copies of the
 * row: the live row and a snapshot taken at load or after save. Save and Delete first compare the
 * two copies in PopulateAuditItems, which fills a shared item list through the two
 * AddAuditItemIfRequired overloads and hands it to AuditLog.LogChanges. Only after that do they
 * call the database. After a save, the snapshot is refreshed so that the next comparison starts
 * from the stored state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
    public class AuditLogActionType : IDomainObject, INonSoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Reused by every Save and Delete; PopulateAuditItems clears it first, so entries from an
        /// earlier call are never logged again.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
        /// <summary>
        /// originalRow is null while the object is new, and otherwise holds a clone of the last
        /// loaded or saved row; PopulateAuditItems and IsDirty compare against it.
        /// </summary>
        private AuditLogActionType_rowdata row, originalRow;

        /// <summary>
        /// Throws InvalidOperationException when objectId is given for a non-child action; for
        /// example, child true with objectId null is allowed, but child false with an objectId
        /// throws.
        /// </summary>
        public static AuditLogActionType CreateNew(AuditAction action, Guid auditLogActionId, bool child, Guid? objectId = null)
        {
            if (!child && objectId != null) throw new InvalidOperationException("The objectId should only be set for child actions");

            var a = new AuditLogActionType_rowdata
            {
                action = (int)action,
                auditLogActionFk = auditLogActionId,
                child = child,
                objectId = objectId,
            };

            // Assigns the field directly rather than the Row setter, so originalRow stays null and
            // the first logged Save records every field as a new value.
            return new AuditLogActionType { row = a, IsNew = true };
        }

        public static IReadOnlyList<AuditLogActionType> SelectByAuditLogAction(Guid auditLogActionId)
        {
            // ToList loads every row through Load(row) at once, so the result does not depend on
            // the data source being read again later.
            return Database.Instance.AuditLogActionType.SelectByAuditLogAction(auditLogActionId).Select(Load).ToList();
        }

        public AuditAction Action
        {
            get => (AuditAction)row.action;
            set => row.action = (int)value;
        }
        public bool IsChild
        {
            get => row.child;
            set => row.child = value;
        }
        /// <summary>
        /// Reads through Row, so it throws a NullReferenceException if no row has been set.
        /// </summary>
        public Guid Id => Row.id;
        public LoggingType LoggingType => LoggingType.AuditLogActionType;

        public AuditLogActionType_rowdata Row
        {
            get => row;
            internal set
            {
                row = value;
                // A clone is needed because the live row is edited in place; without it the
                // snapshot would always equal the row and no change would ever be detected.
                if (value != null && !IsNew)
                    originalRow = value.Clone(false);
                else
                    originalRow = null;
            }
        }
        /// <summary>
        /// The row's server change timestamp expressed as Unix ticks serves as the version number.
        /// </summary>
        public long Version => Row.serverChangeDate.ToUnixTimeTicks();
        public bool IsNew { get; protected set; }
        /// <summary>
        /// Uses the row type's Equals against the snapshot; a new object always counts as dirty
        /// because its snapshot is null.
        /// </summary>
        public bool IsDirty => IsNew || !row.Equals(originalRow);

        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        public static AuditLogActionType Load(Guid id)
        {
            // The cast picks the interface's select; a missing row comes back as null and
            // Load(row) passes that null through.
            return Load(((IDataAccessBase<AuditLogActionType_rowdata>)Database.Instance.AuditLogActionType).select(id));
        }

        public static AuditLogActionType Load(AuditLogActionType_rowdata row)
        {
            if (row == null) return null;
            // IsNew stays false here, so the Row setter takes a snapshot and later saves log only
            // changed fields.
            return new AuditLogActionType
            {
                Row = row
            };
        }

        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                // Audit entries are built and logged before the insert or update, so they are
                // already written even if the database call then throws.
                PopulateAuditItems(false);
                if (auditItems.Count > 0) AuditLog.LogChanges(auditItems);
            }

            if (IsNew)
            {
                try
                {
                    Database.Instance.AuditLogActionType.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }

                // Cleared only after a successful insert, so a failed insert leaves the object new
                // and a retry inserts again.
                IsNew = false;
            }
            else
                Database.Instance.AuditLogActionType.update(Row);

            // Refreshing the snapshot resets IsDirty and makes the next logged Save compare
            // against what was just written.
            originalRow = row.Clone(false);
        }

        public void Delete()
        {
            Delete(true);
        }

        public void Delete(bool logChanges)
        {
            if (logChanges)
            {
                // Passing true sends an already loaded or saved object down the hard-delete
                // branch, where each old value is logged against an empty new value.
                PopulateAuditItems(true);
                if (auditItems.Count > 0) AuditLog.LogChanges(auditItems);
            }

            ((IDataAccessBase<AuditLogActionType_rowdata>)Database.Instance.AuditLogActionType).delete(Row.id, true);
        }

        private void PopulateAuditItems(bool hardDelete)
        {
            // The user comes from the current audit context when there is one; otherwise it comes
            // from the thread's current claims principal.
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            auditItems.Clear();
            if (Row == null && originalRow == null) return;
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectTypeString = AuditLog.GetLoggingType(this.LoggingType);
            // Uses the snapshot's id when the live row is null, so entries still point at the
            // removed object.
            var objectId = Row != null ? Row.id : originalRow.id;
            // There are three cases. With no snapshot, every field is logged as new. With no live
            // row or on a delete, every field is logged as removed. Otherwise fields are compared
            // and only those whose strings differ are logged.
            if (originalRow == null)
            {
                // Log all
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "id", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.Id, default(Guid?), Row.id, true, auditLogActionId);
                // default(object) and default(Guid?) are typed on purpose: they choose which
                // AddAuditItemIfRequired overload the compiler binds, and Guid fields go to the
                // Guid? version.
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "action", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.Action, default(object), Row.action, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "auditLogActionFk", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.AuditLogActionFk, default(Guid?), Row.auditLogActionFk, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "child", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.Child, default(object), Row.child, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "objectId", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.ObjectId, default(Guid?), Row.objectId, true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.ModSyncState, default(object), Row.modSyncState, true, auditLogActionId);
            }
            else if (Row == null || hardDelete)
            {
                // Hard delete
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "id", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.Id, originalRow.id, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "action", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.Action, originalRow.action, default(object), true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "auditLogActionFk", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.AuditLogActionFk, originalRow.auditLogActionFk, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "child", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.Child, originalRow.child, default(object), true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "objectId", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.ObjectId, originalRow.objectId, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.ModSyncState, originalRow.modSyncState, default(object), true, auditLogActionId);
            }
            else
            {
                // Update existing
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "id", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.Id, originalRow.id, Row.id, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "action", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.Action, originalRow.action, Row.action, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "auditLogActionFk", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.AuditLogActionFk, originalRow.auditLogActionFk, Row.auditLogActionFk, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "child", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.Child, originalRow.child, Row.child, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "objectId", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.ObjectId, originalRow.objectId, Row.objectId, false, auditLogActionId);
                AddAuditItemIfRequired(identity, objectId, objectTypeString, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.AuditLogActionType.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
            }
        }

        /// <summary>
        /// Values are turned into strings with the invariant culture and null becomes empty, so
        /// action 3 logs as "3" and child true as "True".
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldValueString = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            var newValueString = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

            // When logAll is false an entry is added only if the strings differ; for example,
            // action 3 to 3 adds nothing, but 3 to 4 adds one item.
            if (logAll || oldValueString != newValueString)
            {
                AuditLog.LogItems g = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                auditItems.Add(g);
            }
        }

        /// <summary>
        /// Null becomes an empty string, so a Guid that changes from null to a value counts as a
        /// change.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldValueStringGuid = oldValue != null ? ((Guid)oldValue).ToString() : string.Empty;
            var newValueStringGuid = newValue != null ? ((Guid)newValue).ToString() : string.Empty;

            if (logAll || oldValueStringGuid != newValueStringGuid)
            {
                // Unlike the object overload, this one also passes the new Guid value itself to
                // LogItems, where the object overload passes null.
                AuditLog.LogItems lg = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueStringGuid, newValueStringGuid, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                auditItems.Add(lg);
            }
        }
    }
}
