using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Audit;
using Silhouette.Shared.Security;
using System.Security.Claims;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Domain wrapper around one patient note row. It keeps a clone of the row as last read or
    /// saved, so changes can be detected and audited field by field against that snapshot.
    /// </summary>
    public class PatientNote : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Rebuilt from scratch by every PopulateAuditItems call, so it only ever holds the items
        /// for the current save or delete.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        private PatientNote_rowdata row;

        /// <summary>
        /// Null while the object is new. PopulateAuditItems treats a null snapshot as a creation
        /// and logs every field with an empty old value.
        /// </summary>
        private PatientNote_rowdata originalRow;

        public Guid PatientId
        {
            get => this.row.patientFk;

            set => this.row.patientFk = value;
        }

        public Guid AssessmentTypeId => this.row.AssessmentTypeId;

        public Int32 DefinitionVersion => this.Row.DefinitionVersion;

        public Guid AssessmentTypeVersionId
        {
            get => this.Row.assessmentTypeVersionFk;

            set => this.Row.assessmentTypeVersionFk = value;
        }

        /// <summary>
        /// Returns null when no row comes back, because the row overload of Load maps null to null.
        /// </summary>
        public static PatientNote Load(Guid id, Boolean includeDeleted) => Load(Database.Instance.PatientNote.select(id, includeDeleted));

        /// <summary>
        /// Every row returned becomes a loaded, non-new object with its own snapshot.
        /// </summary>
        public static IReadOnlyList<PatientNote> SelectByPatient(Guid patientId) => Database.Instance.PatientNote.SelectByPatient(patientId).Select(Load).ToList();

        /// <summary>
        /// Builds an unsaved note. The row field is assigned directly rather than through Row, so
        /// originalRow stays null, and IsNew is true. Nothing reaches the database until Save.
        /// </summary>
        public static PatientNote CreateNew(Guid patientId, Guid assessmentTypeVersionId)
        {
            var rowData = new PatientNote_rowdata
            {
                patientFk = patientId,
                assessmentTypeVersionFk = assessmentTypeVersionId
            };

            // IsNew is set before row in this initializer. Even if the Row setter were used here,
            // the snapshot would still be null for a new object.
            return new PatientNote
            {
                IsNew = true,
                row = rowData
            };
        }

        /// <summary>
        /// Returns null when the patient has no note for the assessment type.
        /// </summary>
        public static PatientNote SelectByPatientAndAssessmentType(Guid patientId, Guid assessmentTypeId)
        {
            var row = Database.Instance.PatientNote.SelectByPatientAndAssessmentType(patientId, assessmentTypeId);
            return Load(row);
        }

        #region Implementation of IDomainObject

        public Guid Id => this.Row.id;

        public LoggingType LoggingType => LoggingType.PatientNote;

        /// <summary>
        /// Access to the underlying database row containing this PatientNote's data. External code should never need to do anything with these, but might do.
        /// </summary>
        public PatientNote_rowdata Row
        {
            get => this.row;
            internal set
            {
                this.row = value;
                // A snapshot is taken only for rows that already exist in the database. For a new
                // object, IsDirty relies on IsNew and the audit trail logs a creation.
                if (value != null && !this.IsNew)
                {
                    // The snapshot must be a separate copy. If it shared the instance, edits made
                    // through the properties would also change the snapshot, and no difference
                    // would ever be found.
                    this.originalRow = value.Clone(false);
                }
                else
                {
                    this.originalRow = null;
                }
            }
        }

        /// <summary>
        /// The row's server change date, expressed in Unix ticks, serves as the version number. It
        /// changes only when that date changes.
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
        /// Loads the data for a PatientNote database row from the database.
        /// </summary>
        /// <param name="id">The id of the PatientNote in the database.</param>
        /// <returns>Returns the loaded PatientNote object.</returns>
        public static PatientNote Load(Guid id) => Load(Database.Instance.PatientNote.select(id));

        /// <summary>
        /// Loads a PatientNote from the database via a PatientNote_rowdata object.
        /// </summary>
        /// <param name="row">A PatientNote_rowdata that represents the row to load.</param>
        /// <returns>Returns the loaded PatientNote object.</returns>
        public static PatientNote Load(PatientNote_rowdata row)
        {
            // A missing row becomes null rather than an empty object, so callers must check for
            // null.
            if (row == null)
            {
                return null;
            }

            // The object initializer runs while IsNew is false, so the setter clones the row as
            // the baseline snapshot.
            return new PatientNote { Row = row };
        }

        /// <summary>
        /// Saves a PatientNote to the database.
        /// </summary>
        public void Save(Boolean logChanges)
        {
            // If there's any audit trail items to write, save them to the database.
            if (logChanges)
            {
                // Audit items are built and written before the insert or update. If the database
                // write then throws, the audit entries are already recorded.
                this.PopulateAuditItems(false);
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            if (this.IsNew)
            {
                // This catch only rethrows. On failure IsNew stays true and the snapshot is not
                // refreshed.
                try
                {
                    Database.Instance.PatientNote.insert(this.Row);
                }
                catch (Exception)
                {
                    throw;
                }
                // Cleared only after a successful insert, so a later Save issues an update instead
                // of a second insert.
                this.IsNew = false;
            }
            else
            {
                Database.Instance.PatientNote.update(this.Row);
            }

            // The snapshot is refreshed after writing, so the next Save audits only changes made
            // after this one.
            this.originalRow = this.row.Clone(false);
        }

        /// <summary>
        /// Deletes a PatientNote
        /// </summary>
        public void Delete(Boolean hardDelete) => this.Delete(hardDelete, true);

        /// <summary>
        /// Deletes a PatientNote
        /// </summary>
        public void Delete(Boolean hardDelete, Boolean logChanges)
        {
            // Log the deletion
            if (logChanges)
            {
                // For a soft delete, isDeleted is set before the audit diff, so the trail records
                // its change. Without logging, the flag is not set in memory; only the database
                // delete call marks the row.
                if (!hardDelete)
                {
                    this.row.isDeleted = true;
                }
                // A hard delete logs every snapshot field with an empty new value, whatever has
                // changed.
                this.PopulateAuditItems(hardDelete);
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            //Delete the actual row
            Database.Instance.PatientNote.delete(this.Row.id, hardDelete);
        }

        #endregion

        #region Private methods

        private void PopulateAuditItems(Boolean hardDelete)
        {
            // The ambient audit context's user takes priority. The current claims principal is
            // used only when no context user is set.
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
            // Taken from the row when there is one, otherwise from the snapshot, so deletions of a
            // detached row still carry an id.
            Guid objectId = this.Row != null ? this.Row.id : this.originalRow.id;

            // Creation: each field is logged with logAll, so even default values appear in the
            // trail.
            if (this.originalRow == null)
            {
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.id), AuditLogControlIds.PatientNote.Id, null, this.Row.id, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.patientFk), AuditLogControlIds.PatientNote.PatientFk, null, this.Row.patientFk, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.assessmentTypeVersionFk), AuditLogControlIds.PatientNote.AssessmentTypeVersionFk, null, this.Row.assessmentTypeVersionFk, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.modSyncState), AuditLogControlIds.PatientNote.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.isDeleted), AuditLogControlIds.PatientNote.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
            }
            else if (this.Row == null || hardDelete)
            {
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.id), AuditLogControlIds.PatientNote.Id, this.originalRow.id, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.patientFk), AuditLogControlIds.PatientNote.PatientFk, this.originalRow.patientFk, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.assessmentTypeVersionFk), AuditLogControlIds.PatientNote.AssessmentTypeVersionFk, this.originalRow.assessmentTypeVersionFk, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.modSyncState), AuditLogControlIds.PatientNote.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.isDeleted), AuditLogControlIds.PatientNote.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
            }
            else
            {
                // Update: logAll is false, so only fields whose string forms differ produce items.
                // If nothing changed, no audit write happens.
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.id), AuditLogControlIds.PatientNote.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.patientFk), AuditLogControlIds.PatientNote.PatientFk, this.originalRow.patientFk, this.Row.patientFk, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.assessmentTypeVersionFk), AuditLogControlIds.PatientNote.AssessmentTypeVersionFk, this.originalRow.assessmentTypeVersionFk, this.Row.assessmentTypeVersionFk, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.modSyncState), AuditLogControlIds.PatientNote.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, nameof(this.Row.isDeleted), AuditLogControlIds.PatientNote.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);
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
            // Invariant culture keeps logged numbers and flags identical regardless of the server
            // locale. Null is logged as an empty string, so null and an empty value compare equal.
            var oldValueAsString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : String.Empty;
            var newValueAsString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : String.Empty;

            // Create the audit log item
            if (logAll || oldValueAsString != newValueAsString)
            {
                // Passes null where the Guid overload passes the new value. Only Guid fields
                // supply that argument.
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueAsString, newValueAsString, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                this.auditItems.Add(item);
            }
        }

        /// <summary>
        /// Guid fields bind to this overload, including id and foreign keys, and the null literals
        /// used for creation and removal. Empty string again stands for no value.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, String objectType, String objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, Boolean logAll, Guid? auditLogActionId = null)
        {
            var oldValueAsString = oldValue.HasValue ? oldValue.Value.ToString() : String.Empty;
            var newValueAsString = newValue.HasValue ? newValue.Value.ToString() : String.Empty;

            // Create the audit log item
            if (logAll || oldValueAsString != newValueAsString)
            {
                // The new Guid value is passed through as well, so Guid changes carry the
                // referenced id beside the string form.
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueAsString, newValueAsString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(item);
            }
        }

        #endregion
    }
}
