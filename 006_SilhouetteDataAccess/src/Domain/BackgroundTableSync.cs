/*
 * Models a queued table-sync job as a database row wrapped in a domain object with audited
 * changes. Create builds a new job in Waiting state, and GetPending loads the waiting jobs in
 * order. Save inserts or updates the row, and Delete always removes it outright. Both compare the
 * live row with a snapshot taken at load or at the last save, and log the resulting audit entries
 * before the database write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NodaTime;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
    public class BackgroundTableSync : IDomainObject, INonSoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// The live row read by Id, Version and GetPending's sort. Create and Load always set it.
        /// </summary>
        private BackgroundTableSync_rowdata row;
        /// <summary>
        /// The snapshot behind audit diffs and IsDirty. It is null for a job that has never been
        /// saved.
        /// </summary>
        private BackgroundTableSync_rowdata originalRow;

        /// <summary>
        /// The row stores these values as a short. GetPending matches on the number for Waiting, so
        /// renumbering members would change which stored rows count as pending.
        /// </summary>
        public enum BackgroundTableSyncState
        {
            Waiting = 0,
            Processing = 1,
            Failed = 2,
        }

        /// <summary>
        /// The job starts in Waiting. IsNew is set before Row in the initializer, so the Row setter
        /// sees IsNew as true and takes no snapshot. As a result, the first Save audits this
        /// job as a creation.
        /// </summary>
        public static BackgroundTableSync Create(string name, string tempName, string where, int order)
        {
            var item = new BackgroundTableSync()
            {
                IsNew = true,
                Row = new BackgroundTableSync_rowdata()
                {
                    name = name,
                    tempName = tempName,
                    where = where,
                    state = (short)BackgroundTableSyncState.Waiting,
                    order = order
                }
            };

            return item;
        }

        /// <summary>
        /// Fetches every row, keeps those whose state equals Waiting in memory, loads each one,
        /// then sorts by order ascending. OrderBy is stable, so jobs with the same order keep the
        /// sequence select returned. For example, orders 3, 1, 3 come back as 1, 3, 3.
        /// </summary>
        public static List<BackgroundTableSync> GetPending()
        {
            return Database.Instance.BackgroundTableSync.select()
                .Where(a => a.state == (short)BackgroundTableSyncState.Waiting)
                .Select(Load)
                .OrderBy(a => a.row.order)
                .ToList();
        }

        #region Generic Domain Methods

        public Guid Id
        {
            get { return Row.id; }
        }

        public LoggingType LoggingType
        {
            get { return LoggingType.BackgroundTableSync; }
        }

        public BackgroundTableSync_rowdata Row
        {
            get
            {
                return row;
            }
            internal set
            {
                row = value;
                // A loaded job gets a Clone(false) snapshot as its audit baseline. A new job or a
                // null row clears it, so the next audit records a creation.
                if (value != null && !IsNew)
                    originalRow = value.Clone(false);
                else
                    originalRow = null;
            }
        }

        public long Version
        {
            // Changes whenever the row's serverChangeDate changes.
            get { return Row.serverChangeDate.ToUnixTimeTicks(); }
        }

        /// <summary>
        /// Stays true until the insert in Save returns, and decides between insert and update.
        /// </summary>
        public bool IsNew { get; protected set; }

        public bool IsDirty
        {
            get { return IsNew || !row.Equals(originalRow); }
        }


        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        public static BackgroundTableSync Load(Guid id)
        {
            return Load(Database.Instance.BackgroundTableSync.select(id));
        }

        /// <summary>
        /// Returns null for a null row. Otherwise the snapshot is taken, because IsNew is false on
        /// a fresh instance.
        /// </summary>
        public static BackgroundTableSync Load(BackgroundTableSync_rowdata row)
        {
            if (row == null)
                return null;
            BackgroundTableSync item = new BackgroundTableSync();
            item.Row = row;
            return item;
        }

        /// <summary>
        /// Audit entries are built and logged before the database write, against the snapshot from
        /// before this call.
        /// </summary>
        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                PopulateAuditItems();

                if (auditItems.Count > 0)
                    AuditLog.LogChanges(auditItems);
            }

            if (IsNew)
            {
                try
                {
                    // If insert throws, IsNew stays true, so a retried Save inserts again. Any
                    // audit entries already logged remain.
                    Database.Instance.BackgroundTableSync.insert(Row);
                }
                catch (Exception)
                {
                    throw;
                }
                IsNew = false;
            }
            else
                Database.Instance.BackgroundTableSync.update(Row);
            // Sets the baseline to the stored row, so the next audit sees only later edits.
            originalRow = row.Clone(false);
        }

        /// <summary>
        /// Always writes audit entries.
        /// </summary>
        public void Delete()
        {
            Delete(true);
        }

        /// <summary>
        /// The job is always hard deleted. PopulateAuditItems(true) records every field with an
        /// empty new value for a saved job. A job that was never saved has no snapshot, and because
        /// that check comes first, it is recorded as a creation instead.
        /// </summary>
        public void Delete(bool logChanges)
        {
            if (logChanges)
            {
                PopulateAuditItems(true);

                if (auditItems.Count > 0)
                    AuditLog.LogChanges(auditItems);
            }

            Database.Instance.BackgroundTableSync.delete(Row.id, true);
        }

        /// <summary>
        /// With no snapshot, all fields are logged with empty old values. With no row or on a hard
        /// delete, all fields are logged with empty new values. Otherwise a field is logged only
        /// when its text changed, so an order going from 2 to 5 gives one entry.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete = false)
        {
            var user = DataAccess.Audit.AuditContext.Current?.User ?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();

            auditItems.Clear();
            if (Row == null && originalRow == null) return;

            var auditLogActionId = DataAccess.Audit.AuditContext.Current?.AuditAction?.AuditLogActionId;
            var loggingType = AuditLog.GetLoggingType(LoggingType);
            // After the early return above, one of the rows exists, so an id is always found.
            var objectId = Row?.id ?? originalRow.id;

            if (originalRow == null)
            {
                // Row.id binds to the Guid? overload; the string, short and int fields go to the
                // object overload.
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.id), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.Id, null, Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.name), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.Name, null, Row.name, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.tempName), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.TempName, null, Row.tempName, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.where), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.Where, null, Row.where, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.state), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.State, null, Row.state, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.modSyncState), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(Row.order), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.Order, null, Row.order, true, auditLogActionId);
                return;
            }

            if (Row == null || hardDelete)
            {
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.id), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.Id, originalRow.id, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.name), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.Name, originalRow.name, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.tempName), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.TempName, originalRow.tempName, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.where), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.Where, originalRow.where, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.state), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.State, originalRow.state, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.modSyncState), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.order), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.Order, originalRow.order, null, true, auditLogActionId);
                return;
            }

            // Each call logs only when the old and new text differ, because logAll is false.
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.id), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.Id, originalRow.id, Row.id, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.name), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.Name, originalRow.name, Row.name, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.tempName), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.TempName, originalRow.tempName, Row.tempName, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.where), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.Where, originalRow.where, Row.where, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.state), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.State, originalRow.state, Row.state, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.modSyncState), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, nameof(originalRow.order), Silhouette.AuditLog.AuditLogControlIds.BackgroundTableSync.Order, originalRow.order, Row.order, false, auditLogActionId);
        }

        private void AddAuditItemIfRequired(Silhouette.Shared.Security.AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = default)
        {
            // Invariant-culture text keeps comparisons independent of thread culture. Null becomes
            // an empty string, so null and empty compare equal.
            string oldVal = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            string newVal = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

            if (logAll || oldVal != newVal)
            {
                var ali = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldVal, newVal, SystemClock.Instance.GetCurrentInstant(), default(Guid?), auditLogActionId);

                auditItems.Add(ali);
            }
        }

        private void AddAuditItemIfRequired(Silhouette.Shared.Security.AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = default)
        {
            // Guids compare in their default string form, and the new Guid is also handed to
            // LogItems.
            string oldVal = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newVal = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || oldVal != newVal)
            {
                var ali = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldVal, newVal, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);

                auditItems.Add(ali);
            }
        }

        /// <summary>
        /// Cleared at the start of each PopulateAuditItems call, so it only ever holds the entries
        /// for one Save or Delete.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
        #endregion
    }
}
