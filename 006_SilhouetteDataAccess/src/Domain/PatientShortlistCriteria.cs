using System;
using System.Collections.Generic;
using System.Globalization;
using Silhouette.DataAccess.Domain.RowClasses;
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Audit;
using Silhouette.Shared.Security;
using System.Security.Claims;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Shortlist settings: either one default row or a row per staff user, identified by
    /// staffUserFk. Change tracking and auditing work the same way as for patient notes.
    /// </summary>
    public class PatientShortlistCriteria : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Cleared and refilled on each save or delete, so it holds only the items for the current
        /// operation.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        private PatientShortlistCriteria_rowdata row;

        /// <summary>
        /// Null for new objects, which the audit code treats as a creation.
        /// </summary>
        private PatientShortlistCriteria_rowdata originalRow;

        /// <summary>
        /// Like the other setters here, this writes straight into the row. It throws if Row is
        /// null, and the change is audited only when Save compares against the snapshot.
        /// </summary>
        public Int32 AssignedToUnitWithinDays
        {
            get => this.Row.assignedToUnitWithinDays;

            set => this.Row.assignedToUnitWithinDays = value;
        }

        public Int32 PinsExpireAfterDays
        {
            get => this.Row.pinsExpireAfterDays;

            set => this.Row.pinsExpireAfterDays = value;
        }

        public Int32 ViewedWithinDays
        {
            get => this.Row.viewedWithinDays;

            set => this.Row.viewedWithinDays = value;
        }

        /// <summary>
        /// Returns null when the database has no default row.
        /// </summary>
        public static PatientShortlistCriteria GetDefaultFilter()
        {
            return Load(Database.Instance.PatientShortlistCriteria.GetDefaultFilter());
        }

        /// <summary>
        /// Creates a new PatientShortlistCriteria object
        /// </summary>
        /// <returns>PatientShortlistCriteria object</returns>
        public static PatientShortlistCriteria CreateNew(Int32 assignedToUnitWithinDays, Int32 viewedWithinDays, Int32 pinsExpireAfterDays, Guid? userId = null)
        {
            // IsNew is set before Row in the initializer, so the setter sees a new object and
            // leaves originalRow null. If the order were swapped, a clone would be taken and the
            // object would be audited as an update.
            return new PatientShortlistCriteria
            {
                IsNew = true,
                Row = new PatientShortlistCriteria_rowdata
                {
                    assignedToUnitWithinDays = assignedToUnitWithinDays,
                    pinsExpireAfterDays = pinsExpireAfterDays,
                    viewedWithinDays = viewedWithinDays,
                    staffUserFk = userId
                }
            };
        }

        /// <summary>
        /// Returns null when the user has no personal row. Falling back to the default filter is up
        /// to the caller.
        /// </summary>
        public static PatientShortlistCriteria GetUserFilter(Guid userId)
        {
            return Load(Database.Instance.PatientShortlistCriteria.GetUserFilter(userId));
        }

        #region Implementation of IDomainObject

        public Guid Id => this.Row.id;

        public LoggingType LoggingType => LoggingType.PatientShortlistCriteria;

        /// <summary>
        /// Access to the underlying database row containing this PatientShortlistCriteria's data. External code should never need to do anything with these, but might do.
        /// </summary>
        public PatientShortlistCriteria_rowdata Row
        {
            get => this.row;
            internal set
            {
                this.row = value;
                // A snapshot is taken only for rows that already exist in the database. New rows
                // have none, so they audit as creations.
                if (value != null && !this.IsNew)
                {
                    // The clone must be a separate copy. If it were the same instance, edits would
                    // alter the baseline too, and neither IsDirty nor the audit trail would see
                    // any change.
                    this.originalRow = value.Clone(false);
                }
                else
                {
                    this.originalRow = null;
                }
            }
        }

        /// <summary>
        /// The row's server change date, in Unix ticks, serves as the version.
        /// </summary>
        public Int64 Version => this.Row.serverChangeDate.ToUnixTimeTicks();

        /// <summary>
        /// True if the data has not yet been written to the database
        /// </summary>
        public Boolean IsNew { get; protected set; }

        /// <summary>
        /// Gets whether or not the data held in this instance has changed from what is in the database.
        /// </summary>
        public Boolean IsDirty => this.IsNew || !this.row.Equals(this.originalRow);

        /// <summary>
        /// Gets whether or not the given id string is an id which doesn't represent a row in the database.
        /// </summary>
        /// <param name="id">The id to check.</param>
        /// <returns>Whether or not the given id string is an id which doesn't represent a row in the database.</returns>
        public static Boolean IsUndefinedId(Guid id) => id.Equals(Guid.Empty);

        /// <summary>
        /// Loads the data for a PatientShortlistCriteria database row from the database.
        /// </summary>
        /// <param name="id">The id of the PatientShortlistCriteria in the database.</param>
        /// <returns>Returns the loaded PatientShortlistCriteria object.</returns>
        public static PatientShortlistCriteria Load(Guid id) => Load(Database.Instance.PatientShortlistCriteria.select(id));

        /// <summary>
        /// Loads a PatientShortlistCriteria from the database via a PatientShortlistCriteria_rowdata object.
        /// </summary>
        /// <param name="row">A PatientShortlistCriteria_rowdata that represents the row to load.</param>
        /// <returns>Returns the loaded PatientShortlistCriteria object.</returns>
        public static PatientShortlistCriteria Load(PatientShortlistCriteria_rowdata row)
        {
            if (row == null)
            {
                return null;
            }

            // The object is constructed with IsNew false, so this assignment records the loaded
            // row as the baseline.
            return new PatientShortlistCriteria { Row = row };
        }

        /// <summary>
        /// Saves a PatientShortlistCriteria to the database.
        /// </summary>
        public void Save(Boolean logChanges)
        {
            // If there's any audit trail items to write, save them to the database.
            if (logChanges)
            {
                // Audit entries are written before the database call, so a failed insert or update
                // still leaves them recorded.
                this.PopulateAuditItems(false);
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            if (this.IsNew)
            {
                // The catch only rethrows. If the insert fails, the object stays new and a retry
                // inserts again.
                try
                {
                    Database.Instance.PatientShortlistCriteria.insert(this.Row);
                }
                catch (Exception)
                {
                    throw;
                }
                // Cleared only after a successful insert, so later saves issue updates.
                this.IsNew = false;
            }
            else
            {
                Database.Instance.PatientShortlistCriteria.update(this.Row);
            }

            // The baseline is reset after writing, so the next Save diffs only against what was
            // just saved.
            this.originalRow = this.row.Clone(false);
        }

        /// <summary>
        /// Deletes a PatientShortlistCriteria
        /// </summary>
        public void Delete(Boolean hardDelete) => this.Delete(hardDelete, true);

        /// <summary>
        /// Deletes a PatientShortlistCriteria
        /// </summary>
        public void Delete(Boolean hardDelete, Boolean logChanges)
        {
            // Log the deletion
            if (logChanges)
            {
                // For a soft delete, the flag is set first, so the update-style diff records
                // isDeleted going from false to true. With logging off, the in-memory row is left
                // unchanged.
                if (!hardDelete)
                {
                    this.row.isDeleted = true;
                }
                // For a hard delete, every snapshot field is logged as removed.
                this.PopulateAuditItems(hardDelete);
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            //Delete the actual row
            Database.Instance.PatientShortlistCriteria.delete(this.Row.id, hardDelete);
        }

        #endregion

        #region Private methods

        private void PopulateAuditItems(Boolean hardDelete)
        {
            // The audit context user wins. The claims principal is the fallback.
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            // Clear the audit items.
            this.auditItems.Clear();

            // If both current and original rows are null, nothing to do.
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }

            Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            String objectType = AuditLog.GetLoggingType(this.LoggingType);
            // The snapshot id is used when the row is null, so removals still carry an object id.
            Guid objectId = this.Row != null ? this.Row.id : this.originalRow.id;

            // Creation: all seven fields are logged unconditionally, including a null staffUserFk,
            // which is logged as an empty string.
            if (this.originalRow == null)
            {
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.id), AuditLogControlIds.PatientShortlistCriteria.Id, null, this.Row.id, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.viewedWithinDays), AuditLogControlIds.PatientShortlistCriteria.ViewedWithinDays, null, this.Row.viewedWithinDays, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.assignedToUnitWithinDays), AuditLogControlIds.PatientShortlistCriteria.AssignedToUnitWithinDays, null, this.Row.assignedToUnitWithinDays, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.pinsExpireAfterDays), AuditLogControlIds.PatientShortlistCriteria.PinsExpireAfterDays, null, this.Row.pinsExpireAfterDays, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.staffUserFk), AuditLogControlIds.PatientShortlistCriteria.StaffUserFk, null, this.Row.staffUserFk, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.modSyncState), AuditLogControlIds.PatientShortlistCriteria.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.isDeleted), AuditLogControlIds.PatientShortlistCriteria.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
            }
            else if (this.Row == null || hardDelete)
            {
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.id), AuditLogControlIds.PatientShortlistCriteria.Id, this.originalRow.id, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.viewedWithinDays), AuditLogControlIds.PatientShortlistCriteria.ViewedWithinDays, this.originalRow.viewedWithinDays, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.assignedToUnitWithinDays), AuditLogControlIds.PatientShortlistCriteria.AssignedToUnitWithinDays, this.originalRow.assignedToUnitWithinDays, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.pinsExpireAfterDays), AuditLogControlIds.PatientShortlistCriteria.PinsExpireAfterDays, this.originalRow.pinsExpireAfterDays, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.staffUserFk), AuditLogControlIds.PatientShortlistCriteria.StaffUserFk, this.originalRow.staffUserFk, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.modSyncState), AuditLogControlIds.PatientShortlistCriteria.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.isDeleted), AuditLogControlIds.PatientShortlistCriteria.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
            }
            else
            {
                // Update: only differing fields are logged. For example, changing viewedWithinDays
                // from 7 to 14 yields one item with the values "7" and "14".
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.id), AuditLogControlIds.PatientShortlistCriteria.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.viewedWithinDays), AuditLogControlIds.PatientShortlistCriteria.ViewedWithinDays, this.originalRow.viewedWithinDays, this.Row.viewedWithinDays, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.assignedToUnitWithinDays), AuditLogControlIds.PatientShortlistCriteria.AssignedToUnitWithinDays, this.originalRow.assignedToUnitWithinDays, this.Row.assignedToUnitWithinDays, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.pinsExpireAfterDays), AuditLogControlIds.PatientShortlistCriteria.PinsExpireAfterDays, this.originalRow.pinsExpireAfterDays, this.Row.pinsExpireAfterDays, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.staffUserFk), AuditLogControlIds.PatientShortlistCriteria.StaffUserFk, this.originalRow.staffUserFk, this.Row.staffUserFk, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.modSyncState), AuditLogControlIds.PatientShortlistCriteria.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.isDeleted), AuditLogControlIds.PatientShortlistCriteria.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);
            }
        }

        /// <summary>
        /// Adds an audit log item to the audit log
        /// </summary>
        /// <param name="identity">The user making the change.</param>
        /// <param name="objectId">Id of the object of the audit entry.</param>
        /// <param name="objectType">The type of object.</param>
        /// <param name="objectProperty">The property of the object</param>
        /// <param name="auditLogControlId">The control id associated with this property, if applicable.</param>
        /// <param name="oldValue">The old value of the object property.</param>
        /// <param name="newValue">The new value of the object property.</param>
        /// <param name="logAll">Log even if no change.</param>
        /// <param name="auditLogActionId">The action Id (if known)</param>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, String objectType, String objectProperty, Guid auditLogControlId, Object oldValue, Object newValue, Boolean logAll, Guid? auditLogActionId = null)
        {
            // Invariant culture gives the day counts a fixed format. A null value becomes an empty
            // string, so it is indistinguishable from an empty value.
            var oldValueAsString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : String.Empty;
            var newValueAsString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : String.Empty;

            // Create the audit log item
            if (logAll || oldValueAsString != newValueAsString)
            {
                // The value argument is null here. Only the Guid overload forwards a typed new
                // value.
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueAsString, newValueAsString, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                this.auditItems.Add(item);
            }
        }

        /// <summary>
        /// Handles id and staffUserFk, whose null becomes an empty string. With logAll false, a
        /// null kept as null produces no item.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, String objectType, String objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, Boolean logAll, Guid? auditLogActionId = null)
        {
            var oldValueAsString = oldValue.HasValue ? oldValue.Value.ToString() : String.Empty;
            var newValueAsString = newValue.HasValue ? newValue.Value.ToString() : String.Empty;

            // Create the audit log item
            if (logAll || oldValueAsString != newValueAsString)
            {
                // The nullable Guid is passed alongside its string form, so a cleared staffUserFk
                // passes null here.
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueAsString, newValueAsString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(item);
            }
        }

        #endregion
    }
}
