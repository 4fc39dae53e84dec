/*
 * Wraps one database row of a patient-attribute user list and saves it with a field-level audit
 * trail. The Row setter keeps two copies: the live row that callers edit, and a snapshot clone
 * taken when a loaded row is assigned or after each save. IsDirty and the audit diff both compare
 * those two copies. Save and Delete first build audit items from that comparison and write them to
 * the audit log when asked, and only then call the database table. A new row logs every field from
 * empty, a hard delete logs every field to empty, and an update logs only the fields whose text
 * changed.
 */
using System;
using System.Globalization;
using System.Security.Claims;

using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using NodaTime;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using Silhouette.AuditLog;

namespace Silhouette.DataAccess.Domain
{
    public partial class PatientAttributeUserList
    {
        public Guid Id
        {
            // Reads straight from Row, so this throws if Row is null.
            get { return Row.id; }
        }

        /// <summary>
        /// PopulateAuditItems passes this to AuditLog.GetLoggingType to get the type string for
        /// audit items.
        /// </summary>
        public LoggingType LoggingType => LoggingType.PatientAttributeUserList;

        private PatientAttributeUserList_rowdata row;
        public PatientAttributeUserList_rowdata Row
        {
            get { return row; }
            // A row that already exists gets a snapshot clone so later edits can be diffed against
            // it. For a new object or a null row the snapshot is cleared, which makes the next
            // audit treat every field as created.
            internal set
            {
                row = value;
                if (value != null && !IsNew)
                    originalRow = value.Clone(false);
                else
                    originalRow = null;
            }
        }


        /// <summary>
        /// Snapshot of the last loaded or saved state. Null means nothing has been stored through
        /// this object yet.
        /// </summary>
        private PatientAttributeUserList_rowdata originalRow;
        /// <summary>
        /// Exposes the row's server change time as Unix ticks, so two reads of the same row compare
        /// equal only while that time is unchanged.
        /// </summary>
        public long Version => Row.serverChangeDate.ToUnixTimeTicks();

        public bool IsNew { get; protected set; }

        public bool IsDirty
        {
            // A new object is always dirty; otherwise the row's Equals against the snapshot
            // decides.
            get { return IsNew || !row.Equals(originalRow); }
        }

        public static bool IsUndefinedId(Guid id)
        {
            // Guid.Empty is treated as no id.
            return (id == Guid.Empty);
        }

        public static PatientAttributeUserList Load(Guid id)
        {
            // Looks the id up in the table and wraps the result; a null row from the table gives a
            // null object through the other overload.
            return Load(Database.Instance.PatientAttributeUserList.select(id));
        }

        public static PatientAttributeUserList Load(PatientAttributeUserList_rowdata row)
        {
            if (row == null)
                return null;
            var obj = new PatientAttributeUserList();
            // Goes through the Row setter while IsNew is still false, so a snapshot is taken and
            // the object starts clean.
            obj.Row = row;
            return obj;
        }

        public void Save(bool logChanges)
        {
            // Audit items are built and written before the database call, so they are already
            // logged if the insert or update then throws.
            if (logChanges)
            {
                // Passing false keeps the audit on the create or update branch, never the removal
                // branch.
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
					Database.Instance.PatientAttributeUserList.insert(Row);
				}
				catch (Exception)
				{
					throw;
				}
				// After a successful insert the object is no longer new, so the next Save takes
				// the update path.
				IsNew = false;
			}
			else
			{
				Database.Instance.PatientAttributeUserList.update(Row);
			}
			// Refreshing the snapshot makes IsDirty false, and the next Save logs only fields
			// changed after this one.
			originalRow = row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            // Convenience overload that always writes the audit entries.
            Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // Setting the flag before the audit makes a soft delete show up in the update diff
                // as isDeleted going from "False" to "True". The flag is set only inside this
                // logging branch.
                if (!hardDelete) row.isDeleted = true;

                PopulateAuditItems(hardDelete);

                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }
            // The table call receives just the id and the hard/soft flag. The in-memory Row and
            // its snapshot are left as they are.
            Database.Instance.PatientAttributeUserList.delete(Row.id, hardDelete);
        }

        /// <summary>
        /// Reused buffer that PopulateAuditItems clears on each call, so each Save or Delete logs
        /// only its own items.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
        private void PopulateAuditItems(bool hardDelete)
        {
            // Prefers the user on the ambient audit context and falls back to the current claims
            // principal.
            var auditLogUser = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            auditItems.Clear();

            if (Row == null && originalRow == null)
            {
                // nothing to do
                return;
            }

            // Attached to every item; null when there is no audit context or no action on it.
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            var type = AuditLog.GetLoggingType(LoggingType);
            // When Row has been cleared, the snapshot still supplies the object id.
            Guid objectId = Row != null ? Row.id : originalRow.id;
            if (originalRow == null)
            {
                // Insert case: every field is logged with an empty old value. Arguments given
                // default(Guid?) bind to the Guid? overload, and those given a null literal bind
                // to the object overload.
                AddAuditItemIfRequired(auditLogUser, objectId, type, "id", AuditLogControlIds.PatientAttributeUserList.Id, default(Guid?), Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "patientAttributeFk", AuditLogControlIds.PatientAttributeUserList.PatientAttributeFk, default(Guid?), Row.patientAttributeFk, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "staffUserFk", AuditLogControlIds.PatientAttributeUserList.StaffUserFk, default(Guid?), Row.staffUserFk, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "name", AuditLogControlIds.PatientAttributeUserList.Name, null, Row.name, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "isDeleted", AuditLogControlIds.PatientAttributeUserList.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "modSyncState", AuditLogControlIds.PatientAttributeUserList.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
            }
            else if (Row == null || hardDelete)
            {
                // Removal case, where the row is gone or the delete is hard: every field is logged
                // from its stored value to an empty new value.
                AddAuditItemIfRequired(auditLogUser, objectId, type, "id", AuditLogControlIds.PatientAttributeUserList.Id, originalRow.id, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "patientAttributeFk", AuditLogControlIds.PatientAttributeUserList.PatientAttributeFk, originalRow.patientAttributeFk, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "staffUserFk", AuditLogControlIds.PatientAttributeUserList.StaffUserFk, originalRow.staffUserFk, default(Guid?), true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "name", AuditLogControlIds.PatientAttributeUserList.Name, originalRow.name, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "isDeleted", AuditLogControlIds.PatientAttributeUserList.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "modSyncState", AuditLogControlIds.PatientAttributeUserList.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
            }
            else
            {
                // Update case: logAll is false, so only fields whose text changed are logged. For
                // example, name "Ward A" to "Ward B" yields one item and unchanged ids yield none.
                AddAuditItemIfRequired(auditLogUser, objectId, type, "id", AuditLogControlIds.PatientAttributeUserList.Id, originalRow.id, Row.id, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "patientAttributeFk", AuditLogControlIds.PatientAttributeUserList.PatientAttributeFk, originalRow.patientAttributeFk, Row.patientAttributeFk, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "staffUserFk", AuditLogControlIds.PatientAttributeUserList.StaffUserFk, originalRow.staffUserFk, Row.staffUserFk, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "name", AuditLogControlIds.PatientAttributeUserList.Name, originalRow.name, Row.name, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "isDeleted", AuditLogControlIds.PatientAttributeUserList.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
                AddAuditItemIfRequired(auditLogUser, objectId, type, "modSyncState", AuditLogControlIds.PatientAttributeUserList.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
            }
        }

        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Both values become invariant-culture text, with null becoming empty. An item is
            // added when logAll is set or the texts differ; a bool going from false to true
            // compares "False" with "True" and is logged.
            string originalValue = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            string updatedValue = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            if (logAll || originalValue != updatedValue)
            {
                var logItem = new AuditLog.LogItems(
                objectId,
                identity,
                auditLogControlId,
                objectProperty,
                 originalValue,
                 updatedValue,
                    SystemClock.Instance.GetCurrentInstant(),
                    auditLogActionId: auditLogActionId
                    );

                auditItems.Add(logItem);
            }
        }

        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Nullable Guids are compared by their default string form, with no value counting as
            // empty. The item built here also carries the new value itself.
            string originalValue = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string updatedValue = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || originalValue != updatedValue)
            {
                var logItem = new AuditLog.LogItems(
                objectId,
                identity,
                auditLogControlId,
                objectProperty,
                 originalValue,
                 updatedValue,
                 SystemClock.Instance.GetCurrentInstant(),
                 newValue,
                 auditLogActionId: auditLogActionId
                 );

                auditItems.Add(logItem);
            }
        }
    }
}
