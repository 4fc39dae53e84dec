/*
 * Holds one user's default unit filter as a wrapped row, exposing a stored JSON list of unit ids,
 * a shortlist flag and an optional date of birth through typed properties. Objects are built by
 * CreateNew, which marks them new and writes every value into a fresh row, or by Load and
 * GetByUserId, which keep a clone of the loaded row as the comparison snapshot. Save and Delete
 * build field-level audit entries by diffing Row against that snapshot in PopulateAuditItems, log
 * them, then pass the row to Database.Instance. Save refreshes the snapshot afterwards so later
 * audits start from the saved state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
    public class DefaultUnitFilter : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        private RowClasses.DefaultUnitFilter_rowdata row;
        /// <summary>
        /// Snapshot of the row as last loaded or saved; null while new, which PopulateAuditItems
        /// treats as an insert.
        /// </summary>
        private RowClasses.DefaultUnitFilter_rowdata originalRow;

        public Guid UserFk => Row.userFk;

        /// <summary>
        /// The ids live in Row.units as JSON text; two ids, for example, are stored as a JSON array
        /// of two quoted Guid strings.
        /// </summary>
        public Guid[] Units
        {
            get
            {
                try
                {
                    // Any parse failure, including a null or malformed units string, yields an
                    // empty array instead of an exception; the JSON text null deserializes to a
                    // null array, which is returned as is.
                    return JsonConvert.DeserializeObject<Guid[]>(Row.units);
                }
                catch
                {
                    return new Guid[0];
                }
            }
            set
            {
                // Serializing a null array produces the text null, which the getter reads back as
                // null rather than as an empty array.
                var x = JsonConvert.SerializeObject(value);
                Row.units = x ?? string.Empty;
            }
        }

        public bool ApplyShortlistFilter
        {
            get { return Row.ApplyShortlistFilter; }
            set
            {
                Row.ApplyShortlistFilter = value;
            }
        }

        public LocalDate? DateOfBirth
        {
            // The row stores a nullable DateTime; reading keeps only its calendar date, so any
            // time part on the row is ignored, and writing stores midnight with an unspecified
            // kind.
            get => row.dateOfBirth.HasValue ? (LocalDate?)LocalDate.FromDateTime(row.dateOfBirth.Value) : null;
            set => Row.dateOfBirth = value?.ToDateTimeUnspecified();
        }

        public static DefaultUnitFilter CreateNew(Guid userFk, Guid[] unitFilter, bool applyShortlistFilter, LocalDate? dob = null)
        {
            // IsNew precedes Row so no snapshot is taken, and Row has to be set before the
            // assignments below because each of those setters writes through Row.
            var filter = new DefaultUnitFilter
            {
                IsNew = true,
                Row = new RowClasses.DefaultUnitFilter_rowdata
                {
                    userFk = userFk
                }
            };
            filter.Units = unitFilter;
            filter.DateOfBirth = dob;
            filter.ApplyShortlistFilter = applyShortlistFilter;
            return filter;
        }

        public static DefaultUnitFilter GetByUserId(Guid userId)
        {
            // Returns null when the lookup yields no row, since Load maps a null row to null.
            return Load(Database.Instance.DefaultUnitFilter.GetByUserId(userId));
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
                return LoggingType.DefaultUnitFilter;
            }
        }

        public RowClasses.DefaultUnitFilter_rowdata Row
        {
            get
            {
                return row;
            }
            internal set
            {
                row = value;
                // Only a non-null row on an existing object gets a snapshot, taken from
                // value.Clone(false) at assignment; a new object keeps originalRow null.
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
                // The version is the server change timestamp in Unix ticks, so it changes whenever
                // the server updates that timestamp.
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
                // New objects are always dirty; loaded ones depend on how the row type's Equals
                // compares row with the snapshot.
                return IsNew || !row.Equals(originalRow);
            }
        }

        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }
        #endregion

        #region DomainObject access methods

        public static DefaultUnitFilter Load(Guid id)
        {
            // Delegates to the row overload, so a select that returns no row gives null.
            return Load(Database.Instance.DefaultUnitFilter.select(id));
        }

        public static DefaultUnitFilter Load(RowClasses.DefaultUnitFilter_rowdata row)
        {
            if (row == null)
            {
                return null;
            }
            return new DefaultUnitFilter { Row = row };
        }
        #endregion


        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                // Must run before the database call and the snapshot refresh below, because it
                // diffs Row against the old snapshot; an empty list means nothing to log.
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
                    Database.Instance.DefaultUnitFilter.insert(Row);
                }
                catch (Exception)
                {

                    throw;
                }
                
                IsNew = false;
            }
            else
            {
                Database.Instance.DefaultUnitFilter.update(Row);
            }
            // Resetting the snapshot lets IsDirty and the next audited save compare against what
            // was just written.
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
                // For a soft delete with logging, isDeleted is set first so the update branch
                // records its change from false to true; a hard delete logs every old field value
                // against an empty new value instead.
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
            Database.Instance.DefaultUnitFilter.delete(Row.id, hardDelete);

        }

		private void PopulateAuditItems(bool hardDelete)
		{
			// Takes the audit context's user when present, otherwise the user built from the
			// current claims principal.
			var identity = AuditContext.Current?.User ?? ClaimsPrincipalExtensions.GetAuditLogUser(System.Security.Claims.ClaimsPrincipal.Current);
			// The list is shared by Save and Delete, so clearing it keeps earlier entries from
			// being logged twice.
			auditItems.Clear();
			if (Row == null && originalRow == null)
			{
				return;
			}

            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectType = AuditLog.GetLoggingType(this.LoggingType);
			var objectId = Row != null ? Row.id : originalRow.id;
            // No snapshot selects insert and a missing row or hard delete selects delete, both
            // logging all fields; otherwise only fields whose text changed are logged.
            if (originalRow == null) // insert
			{
				AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.Id, null, Row.id, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "userFk", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.UserFk, null, Row.userFk, true, auditLogActionId);
				// Units are audited as the raw JSON string, so the same ids in a different order
				// give different text and produce an update entry.
				AddAuditItemIfRequired(identity, objectId, objectType, "units", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.Units, null, Row.units, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.ModSyncState, null, Row.modSyncState, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.IsDeleted, null, Row.isDeleted, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "ApplyShortlistFilter", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.ApplyShortlistFilter, null, Row.ApplyShortlistFilter, true, auditLogActionId);
				// dateOfBirth goes through the object overload and is recorded as
				// invariant-culture text, with an empty string when there is no date.
				AddAuditItemIfRequired(identity, objectId, objectType, "dateOfBirth", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.DateOfBirth, null, Row.dateOfBirth, true, auditLogActionId);
			}
			else if (Row == null || hardDelete) // delete
			{
				AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.Id, originalRow.id, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "userFk", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.UserFk, originalRow.userFk, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "units", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.Units, originalRow.units, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.ModSyncState, originalRow.modSyncState, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.IsDeleted, originalRow.isDeleted, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "ApplyShortlistFilter", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.ApplyShortlistFilter, originalRow.ApplyShortlistFilter, null, true, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "dateOfBirth", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.DateOfBirth, originalRow.dateOfBirth, null, true, auditLogActionId);
			}
			else
			{
				AddAuditItemIfRequired(identity, objectId, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.Id, originalRow.id, Row.id, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "userFk", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.UserFk, originalRow.userFk, Row.userFk, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "units", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.Units, originalRow.units, Row.units, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.ModSyncState, originalRow.modSyncState, Row.modSyncState, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.IsDeleted, originalRow.isDeleted, Row.isDeleted, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "ApplyShortlistFilter", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.ApplyShortlistFilter, originalRow.ApplyShortlistFilter, Row.ApplyShortlistFilter, false, auditLogActionId);
				AddAuditItemIfRequired(identity, objectId, objectType, "dateOfBirth", Silhouette.AuditLog.AuditLogControlIds.DefaultUnitFilter.DateOfBirth, originalRow.dateOfBirth, Row.dateOfBirth, false, auditLogActionId);
			}
		}

		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

		/// <summary>
		/// Turns both values into invariant-culture text, null becoming an empty string; with
		/// logAll false an entry is added only when the texts differ, and no typed value is passed
		/// on.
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
		/// Guid fields such as id and userFk bind here, since C# prefers the Guid? conversion over
		/// boxing to object; the default hyphenated text is compared and newValue is passed to the
		/// log item as well.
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
