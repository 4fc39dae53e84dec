/*
 * Wraps one clinical export row as a domain object that can be created, loaded, saved and deleted,
 * writing a field-level audit trail as it goes. Every property reads and writes straight through
 * to the current row, while a second copy taken at load or save time is the baseline for change
 * detection. Save and Delete first build audit entries by comparing that baseline with the current
 * row, send them to the audit log, and only then call the database. A new export starts as Queued,
 * with its creation time stamped in UTC, and counts as new until its first insert returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Export;
using Silhouette.Shared.Security;
using NodaTime;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Instances only come from CreateNew or Load, both of which set IsNew and Row in the order the
    /// snapshot logic needs.
    /// </summary>
    public class ClinicalExport : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// row is the copy callers edit; originalRow is the last loaded or saved state, and is null
        /// while the object is new.
        /// </summary>
        private ClinicalExport_rowdata row;
        private ClinicalExport_rowdata originalRow;
        /// <summary>
        /// Reused buffer for audit entries; PopulateAuditItems clears it on every call, so it only
        /// holds the entries from the latest Save or Delete.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        private ClinicalExport() { }

        // DO Properties
        public ClinicalExportStatus Status { get => (ClinicalExportStatus)this.row.status; set => row.status = (int)value; }
        /// <summary>
        /// ExportType and Type read and write the same exportType column, so setting either one
        /// changes both.
        /// </summary>
        public ClinicalExportType ExportType { get => (ClinicalExportType)this.Row.exportType; set => row.exportType = (int)value; }
        public Guid AssessmentTypeVersionId { get => row.assessmentTypeVersionFk; set => row.assessmentTypeVersionFk = value; }
        public Guid? PatientId { get => row.patientFk; set => row.patientFk = value; }
        public Guid StaffUserId { get => row.staffUserFk; set => row.staffUserFk = value; }
        public string FileName { get => row.fileName; set => row.fileName = value; }
        public string HangfireJobId { get => row.hangFireJobId; set => row.hangFireJobId = value; }
        public DateTimeOffset? From { get => row.fromDateTime; set => row.fromDateTime = value; }
        public DateTimeOffset? To { get => row.toDateTime; set => row.toDateTime = value; }
        public ClinicalExportType Type { get => (ClinicalExportType)this.row.exportType; set => row.exportType = (int)value; }
        /// <summary>
        /// Set once in CreateNew from the system clock and not settable through this class.
        /// </summary>
        public DateTime CreatedDateTimeUtc => row.createdDateTime;
        public bool IsDataArchive => row.isDataArchive;

        // Static methods
        public static List<ClinicalExport> SelectByStaffUser(Guid staffUserId, DateTime maximumAgeOfClinicalExportUtc, bool includeDeleted = false)
        {
            // Each returned row goes through Load, so every result gets its own baseline snapshot
            // and starts with IsNew false.
            return Database.Instance.ClinicalExport.SelectByStaffUser(staffUserId, maximumAgeOfClinicalExportUtc, includeDeleted).Select(Load).ToList();
        }

        public static List<ClinicalExport> SelectRecordsCreatedBefore(DateTime createdDateTimeUtc, bool includeDeleted = false)
        {
            return Database.Instance.ClinicalExport.SelectRecordsCreatedBefore(createdDateTimeUtc, includeDeleted).Select(Load).ToList();
        }

        // Factory methods
        public static ClinicalExport CreateNew(Guid staffUserId, ClinicalExportType exportType, Guid assessmentTypeVersionId, OffsetDateTime? from, OffsetDateTime? to, Guid? patientId, bool isDataArchive = false)
        {
            ClinicalExport clinicalExport = new ClinicalExport();
            // The OffsetDateTime bounds become DateTimeOffset with the same offset; a null bound
            // stays null.
            var row = new ClinicalExport_rowdata()
            {
                staffUserFk = staffUserId,
                exportType = (int)exportType,
                assessmentTypeVersionFk = assessmentTypeVersionId,
                fromDateTime = from?.ToDateTimeOffset(),
                toDateTime = to?.ToDateTimeOffset(),
                createdDateTime = NodaTime.SystemClock.Instance.GetCurrentInstant().ToDateTimeUtc(),
                patientFk = patientId,
                status = (int)ClinicalExportStatus.Queued,
                isDataArchive = isDataArchive
            };
            // IsNew must be set before Row: with IsNew true the setter leaves originalRow null,
            // which makes the first Save audit every field as new. Reversed, the setter would
            // snapshot the row and the first Save would log only differences.
            clinicalExport.IsNew = true;
            clinicalExport.Row = row;
            return clinicalExport;
        }

        // IDomainObject implementation
        public Guid Id => this.Row.id;
        public LoggingType LoggingType { get { return LoggingType.ClinicalExport; } }
        public ClinicalExport_rowdata Row
        {
            get { return row; }
            // Assigning a row resets the baseline: a loaded object gets a clone of it, while a new
            // object or a null row gets none. Later edits touch row only, so the clone keeps the
            // values as they were when assigned.
            internal set
            {
                this.row = value;
                if (value != null && !IsNew)
                {
                    this.originalRow = value.Clone(false);
                }
                else
                {
                    this.originalRow = null;
                }
            }
        }
        /// <summary>
        /// Exposes the row's server change date as ticks since the Unix epoch, for use as a version
        /// number.
        /// </summary>
        public long Version => row.serverChangeDate.ToUnixTimeTicks();
        public bool IsNew { get; protected set; }
        /// <summary>
        /// True for any unsaved object; otherwise it relies on the row class's Equals to compare
        /// the edited row with the baseline.
        /// </summary>
        public bool IsDirty => this.IsNew || !this.row.Equals(this.originalRow);
        /// <summary>
        /// Guid.Empty marks an id that has not been set.
        /// </summary>
        public static bool IsUndefinedId(Guid id) => id.Equals(Guid.Empty);

        public static ClinicalExport Load(Guid id)
        {
            // If the database lookup returns null, so does this, through the null check in
            // Load(row).
            return Load(Database.Instance.ClinicalExport.select(id));
        }

        public static ClinicalExport Load(ClinicalExport_rowdata row)
        {
            // Null in, null out, so callers can pass a lookup result straight through.
            if (row == null)
                return null;
            var clinicalExport = new ClinicalExport();
            // IsNew is still false here, so the Row setter clones the row as the baseline.
            clinicalExport.Row = row;
            return clinicalExport;
        }

        public void Save(bool logChanges)
        {
            // Audit entries are built and written before the database call, from the row as it
            // stands then; with logChanges false no entry is made at all.
            if (logChanges)
            {
                this.PopulateAuditItems(false);
                if (auditItems.Count > 0)
                    AuditLog.LogChanges(auditItems);
            }
            if (IsNew)
            {
                try
                {
                    Database.Instance.ClinicalExport.insert(this.Row);
                }
                catch (Exception)
                {
                    throw;
                }
                // Reached only if insert returns normally; if it throws, IsNew stays true and a
                // later Save tries the insert again.
                IsNew = false;
            }
            else
                Database.Instance.ClinicalExport.update(this.Row);

            // Refreshes the baseline so the next Save compares against what was just written.
            this.originalRow = this.row.Clone(false);
        }

        public void Delete(bool hardDelete)
        {
            // Logs the deletion by default.
            Delete(hardDelete, true);
        }

        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // For a soft delete the flag is set before auditing, so the change branch records
                // isDeleted going from "False" to "True". A hard delete instead takes the branch
                // that logs every field's baseline value with an empty new value.
                if (!hardDelete)
                    row.isDeleted = true;

                this.PopulateAuditItems(hardDelete);
                if (auditItems.Count > 0)
                    AuditLog.LogChanges(auditItems);
            }
            // The id and the hardDelete flag are passed to the database layer, which performs the
            // delete.
            Database.Instance.ClinicalExport.delete(this.Row.id, hardDelete);
        }

        private void PopulateAuditItems(bool hardDelete)
        {
            // Uses the user on the ambient audit context when there is one, and otherwise the
            // current claims principal.
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            auditItems.Clear();
            // With neither a current row nor a baseline there is nothing to compare, so the buffer
            // stays empty.
            if (this.Row == null && this.originalRow == null)
                return;
            Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectType = AuditLog.GetLoggingType(this.LoggingType);
            // Taken from the current row when present, else from the baseline, so entries still
            // carry an id when the row is null.
            Guid objectId = this.Row != null ? this.Row.id : this.originalRow.id;

            // Three cases: no baseline (a new object) logs every field with empty old values; a
            // missing row or hard delete logs every baseline value with empty new values;
            // otherwise only fields whose text form differs are logged.
            if (originalRow == null)
            {
                // Log all
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.ClinicalExport.Id, null, this.Row.id, true, auditLogActionId);
                // int, bool, date and string values such as this one bind to the object overload,
                // while Guid and Guid? values such as id and the foreign keys bind to the Guid?
                // overload.
                this.AddAuditItemIfRequired(identity, objectId, objectType, "exportType", AuditLogControlIds.ClinicalExport.ExportType, null, this.Row.exportType, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "status", AuditLogControlIds.ClinicalExport.Status, null, this.Row.status, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "createdDateTime", AuditLogControlIds.ClinicalExport.CreatedDateTime, null, this.Row.createdDateTime, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "fromDateTime", AuditLogControlIds.ClinicalExport.FromDateTime, null, this.Row.fromDateTime, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "toDateTime", AuditLogControlIds.ClinicalExport.ToDateTime, null, this.Row.toDateTime, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "fileName", AuditLogControlIds.ClinicalExport.FileName, null, this.Row.fileName, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "hangFireJobId", AuditLogControlIds.ClinicalExport.HangFireJobId, null, this.Row.hangFireJobId, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "patientFk", AuditLogControlIds.ClinicalExport.PatientFk, null, this.Row.patientFk, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "staffUserFk", AuditLogControlIds.ClinicalExport.StaffUserFk, null, this.Row.staffUserFk, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.ClinicalExport.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "isDataArchive", AuditLogControlIds.ClinicalExport.IsDataArchive, null, this.Row.isDataArchive, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "assessmentTypeVersionFk", AuditLogControlIds.ClinicalExport.AssessmentTypeVersionFk, null, this.Row.assessmentTypeVersionFk, true, auditLogActionId);
            }
            else if (Row == null || hardDelete)
            {
                // Log all
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.ClinicalExport.Id, this.originalRow.id, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "exportType", AuditLogControlIds.ClinicalExport.ExportType, this.originalRow.exportType, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "status", AuditLogControlIds.ClinicalExport.Status, this.originalRow.status, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "createdDateTime", AuditLogControlIds.ClinicalExport.CreatedDateTime, this.originalRow.createdDateTime, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "fromDateTime", AuditLogControlIds.ClinicalExport.FromDateTime, this.originalRow.fromDateTime, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "toDateTime", AuditLogControlIds.ClinicalExport.ToDateTime, this.originalRow.toDateTime, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "fileName", AuditLogControlIds.ClinicalExport.FileName, this.originalRow.fileName, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "hangFireJobId", AuditLogControlIds.ClinicalExport.HangFireJobId, this.originalRow.hangFireJobId, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "patientFk", AuditLogControlIds.ClinicalExport.PatientFk, this.originalRow.patientFk, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "staffUserFk", AuditLogControlIds.ClinicalExport.StaffUserFk, this.originalRow.staffUserFk, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.ClinicalExport.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "isDataArchive", AuditLogControlIds.ClinicalExport.IsDataArchive, this.originalRow.isDataArchive, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "assessmentTypeVersionFk", AuditLogControlIds.ClinicalExport.AssessmentTypeVersionFk, this.originalRow.assessmentTypeVersionFk, null, true, auditLogActionId);
            }
            else
            {
                // Log only changes
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.ClinicalExport.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "exportType", AuditLogControlIds.ClinicalExport.ExportType, this.originalRow.exportType, this.Row.exportType, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "status", AuditLogControlIds.ClinicalExport.Status, this.originalRow.status, this.Row.status, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "createdDateTime", AuditLogControlIds.ClinicalExport.CreatedDateTime, this.originalRow.createdDateTime, this.Row.createdDateTime, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "fromDateTime", AuditLogControlIds.ClinicalExport.FromDateTime, this.originalRow.fromDateTime, this.Row.fromDateTime, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "toDateTime", AuditLogControlIds.ClinicalExport.ToDateTime, this.originalRow.toDateTime, this.Row.toDateTime, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "fileName", AuditLogControlIds.ClinicalExport.FileName, this.originalRow.fileName, this.Row.fileName, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "hangFireJobId", AuditLogControlIds.ClinicalExport.HangFireJobId, this.originalRow.hangFireJobId, this.Row.hangFireJobId, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "patientFk", AuditLogControlIds.ClinicalExport.PatientFk, this.originalRow.patientFk, this.Row.patientFk, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "staffUserFk", AuditLogControlIds.ClinicalExport.StaffUserFk, this.originalRow.staffUserFk, this.Row.staffUserFk, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.ClinicalExport.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "isDataArchive", AuditLogControlIds.ClinicalExport.IsDataArchive, this.originalRow.isDataArchive, this.Row.isDataArchive, false, auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "assessmentTypeVersionFk", AuditLogControlIds.ClinicalExport.AssessmentTypeVersionFk, this.originalRow.assessmentTypeVersionFk, this.Row.assessmentTypeVersionFk, false, auditLogActionId);
            }
        }

        /// <summary>
        /// Values are turned into invariant-culture strings so the comparison and the stored text
        /// don't depend on the thread's culture. Null becomes an empty string, so a null fileName
        /// and an empty one count as unchanged. Example: status 0 to 2 gives "0" against "2", which
        /// differ, so an entry is added.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldVal = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            string newVal = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            if (logAll || (oldVal != newVal))
            {
                // Each entry is stamped with the current instant from the system clock, with no
                // Guid value attached.
                AuditLog.LogItems logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldVal, newVal, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                auditItems.Add(logItem);
            }
        }

        /// <summary>
        /// Same rule for Guid columns: the Guid text is compared, and the new Guid itself is handed
        /// to LogItems, where the object overload passes null.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            string oldVal = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            string newVal = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || (oldVal != newVal))
            {
                AuditLog.LogItems logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldVal, newVal, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                auditItems.Add(logItem);
            }
        }
    }
}
