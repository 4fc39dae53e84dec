/*
 * Wraps one row linking a data archive to a unit, tracking whether it is new or changed and
 * writing field-level audit entries when it is saved or deleted. Objects come either from
 * CreateNew, which marks them new and takes no snapshot, or from Load, which keeps a clone of the
 * loaded row as originalRow. Save and Delete first call PopulateAuditItems, which compares Row
 * against that snapshot and fills the shared auditItems list through AddAuditItemIfRequired. They
 * then hand the row to Database.Instance, and a successful Save refreshes the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
    public class DataArchiveUnit : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        private RowClasses.DataArchiveUnit_rowdata row;
        /// <summary>
        /// Snapshot of the row as last loaded or saved; it is null while the object is new, which
        /// PopulateAuditItems reads as an insert.
        /// </summary>
        private RowClasses.DataArchiveUnit_rowdata originalRow;

        public Guid UnitId => row.unitFk;

        public static DataArchiveUnit CreateNew(Guid dataArchiveId, Guid unitId)
        {
            // IsNew is assigned before Row in the initializer, so the Row setter sees IsNew true
            // and leaves originalRow null; swapping the two would take a snapshot, and the first
            // save would then be audited as an update with no differences.
            return new DataArchiveUnit { IsNew = true, row = new RowClasses.DataArchiveUnit_rowdata { dataArchiveFk = dataArchiveId, unitFk = unitId } };
        }

        #region Implementation of IDomainObject

        public Guid Id
        {
            get
            {
                return Row.id;
            }
        }

        public LoggingType LoggingType
        {
            get
            {
                return LoggingType.DataArchiveUnit;
            }
        }

        public RowClasses.DataArchiveUnit_rowdata Row
        {
            get
            {
                return row;
            }
            internal set
            {
                row = value;
                // Only a non-null row on an existing object gets a snapshot, taken from
                // value.Clone(false) at the moment of assignment.
                if (value != null && IsNew == false)
                {
                    originalRow = value.Clone(false);
                }
                else
                {
                    originalRow = null;
                }
            }
        }

        #endregion

        #region Implementation of IVersioned

        public long Version
        {
            get
            {
                // Derives the version from the row's server change timestamp as Unix ticks, so the
                // version moves whenever that timestamp changes.
                return Row.serverChangeDate.ToUnixTimeTicks();
            }
        }

        #endregion

        #region Implementation of IDomainObjectIdentifiable

        public bool IsNew { get; protected set; }

        public bool IsDirty
        {
            get
            {
                // A new object is always dirty; otherwise the result rests on how the row type's
                // Equals compares row with the snapshot.
                return IsNew || !row.Equals(originalRow);
            }
        }

        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }
        #endregion

        #region DomainObject access methods

        public static DataArchiveUnit Load(Guid id)
        {
            // Goes through the row overload below, so a select that yields no row gives null.
            return Load(Database.Instance.DataArchiveUnit.select(id));
        }

        public static DataArchiveUnit Load(RowClasses.DataArchiveUnit_rowdata row)
        {
            if (row == null)
            {
                return null;
            }
            return new DataArchiveUnit { Row = row };
        }
        #endregion


        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                // Auditing runs before the write because it needs the old snapshot, which is
                // replaced at the end of this method; an empty list after the call means no
                // tracked field differs.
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
                    Database.Instance.DataArchiveUnit.insert(Row);
                }
                catch (Exception)
                {

                    throw;
                }
                
                IsNew = false;
            }
            else
            {
                Database.Instance.DataArchiveUnit.update(Row);
            }
            // Refreshing the snapshot makes IsDirty compare against the saved state and makes the
            // next audited save report only edits made after this one.
            originalRow = row.Clone(false);

        }

        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // A soft delete marks isDeleted in memory before auditing, so the update branch of
                // PopulateAuditItems records just that change; a hard delete logs every old value
                // with an empty new value. With logChanges false only the database call runs.
                if (!hardDelete)
                {
                    row.isDeleted = true;
                }
                PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }
            Database.Instance.DataArchiveUnit.delete(Row.id, hardDelete);

        }

		private void PopulateAuditItems(bool hardDelete)
		{
			// Prefers the user of the current audit context and falls back to the user derived
			// from the current claims principal.
			var identity = AuditContext.Current?.User ?? ClaimsPrincipalExtensions.GetAuditLogUser(System.Security.Claims.ClaimsPrincipal.Current);
			// Cleared on each call because the list is a field shared by Save and Delete; without
			// this, entries from an earlier call would be logged again.
			auditItems.Clear();
			if (Row == null && originalRow == null)
			{
				return;
			}

            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectType = AuditLog.GetLoggingType(this.LoggingType);
			var objectId = Row != null ? Row.id : originalRow.id;
            // No snapshot means insert, a missing row or a hard delete means delete, otherwise
            // update; insert and delete pass logAll true and record every field, while update
            // records only fields whose text differs.
            if (originalRow == null) // insert
			{
				AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.DataArchiveUnit.Id, null, Row.id, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "dataArchiveFk", Silhouette.AuditLog.AuditLogControlIds.DataArchiveUnit.DataArchiveFk, null, Row.dataArchiveFk, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "unitFk", Silhouette.AuditLog.AuditLogControlIds.DataArchiveUnit.UnitFk, null, Row.unitFk, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.DataArchiveUnit.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
			}
			else if (Row == null || hardDelete) // delete
			{
				AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.DataArchiveUnit.Id, originalRow.id, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "dataArchiveFk", Silhouette.AuditLog.AuditLogControlIds.DataArchiveUnit.DataArchiveFk, originalRow.dataArchiveFk, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "unitFk", Silhouette.AuditLog.AuditLogControlIds.DataArchiveUnit.UnitFk, originalRow.unitFk, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.DataArchiveUnit.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
			}
			else
			{
				AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.DataArchiveUnit.Id, originalRow.id, Row.id, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "dataArchiveFk", Silhouette.AuditLog.AuditLogControlIds.DataArchiveUnit.DataArchiveFk, originalRow.dataArchiveFk, Row.dataArchiveFk, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "unitFk", Silhouette.AuditLog.AuditLogControlIds.DataArchiveUnit.UnitFk, originalRow.unitFk, Row.unitFk, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.DataArchiveUnit.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
			}
		}

		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

		/// <summary>
		/// Handles values that are not Guids, such as isDeleted: each side becomes
		/// invariant-culture text, null becomes an empty string, and no typed value is passed to
		/// the log item. For example isDeleted going from false to true compares "False" with
		/// "True" and adds an entry.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
		{
			string oldData = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
			string newData = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

			if (logAll || oldData != newData)
			{
				var auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldData, newData, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
				auditItems.Add(auditItem);
			}
		}
		/// <summary>
		/// Fields typed Guid, such as id and unitFk, bind here because C# prefers the Guid?
		/// conversion over boxing to object; the text uses the default hyphenated Guid format, and
		/// newValue is also passed to the log item.
		/// </summary>
		private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
		{
			string oldData = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
			string newData = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

			if (logAll || oldData != newData)
			{
				var auditItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldData, newData, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
				auditItems.Add(auditItem);
			}
		}
	}
}
