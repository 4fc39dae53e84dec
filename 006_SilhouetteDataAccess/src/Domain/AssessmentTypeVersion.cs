using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using System.Security.Claims;
using Silhouette.Shared.Security;
using NodaTime;
using AuditLogControlIds = Silhouette.AuditLog.AuditLogControlIds;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Provides a means of maintaining a version of an assessment type definition.
    /// There will always be an Active version and optionally a Draft version.  Once
    /// the Draft is published, it becomes the Active version.
    /// </summary>
    public class AssessmentTypeVersion : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Holds the entries built by the last PopulateAuditItems call; cleared and refilled on
        /// each Save or Delete that logs, so it never carries items from an earlier call.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        /// <summary>
        /// Definition version stored for a Draft, so a draft's composite key is (assessment type
        /// id, -1) and never clashes with a numbered published version.
        /// </summary>
        public const int DraftDefinitionVersion = -1;

        /// <summary>The import's and export's name for <see cref="DraftDefinitionVersion"/>.</summary>
        public const int DraftVersion = DraftDefinitionVersion;

        /// <summary>
        /// Represents the row being operated on.
        /// </summary>
        AssessmentTypeVersion_rowdata row;

        /// <summary>
        /// Represents the original row (if any) being operated on => used for dirty/change tracking only.
        /// </summary>
        AssessmentTypeVersion_rowdata originalRow;


        /// <summary>
        /// Version type for each assessment type version.
        /// </summary>
        public AssessmentTypeVersionType VersionType
        {
            // Stored as a short in the row; the setter narrows the enum, so enum values must stay
            // within short range.
            get { return (AssessmentTypeVersionType)Row.versionType; }
            set { Row.versionType = (short)value; }
        }

        /// <summary>
        /// Number linked to the definition version. Will be -1 if Draft
        /// </summary>
        public int DefinitionVersion
        {
            get { return Row.definitionVersion; }
            set { Row.definitionVersion = value; }
        }

        /// <summary>
        /// Name template for report created by this assessment type
        /// </summary>
        public string ReportNameTemplate
        {
            get { return Row.reportNameTemplate; }
            set { Row.reportNameTemplate = value; }
        }


        /// <summary>
        /// Order index when displayed in the Workspace assessment type list
        /// </summary>
        public int OrderIndex
        {
            get { return Row.OrderIndex; }
        }


        /// <summary>
        /// Assessment type type
        /// </summary>
        public AssessmentType.Type AssessmentTypeType
        {
            get { return (AssessmentType.Type)Row.Type; }
        }

        public AssessmentType.ApplicationRights ApplicationRights
        {
            get { return (AssessmentType.ApplicationRights)Row.ApplicationRights; }
        }

        /// <summary>
        /// Abbreviation to display for the assessment type in the workspace
        /// </summary>
        public string Abbreviation
        {
            get { return Row.Abbreviation; }
        }


        /// <summary>
        /// When this assessment type was published
        /// </summary>
        public DateTime? PublishDate
        {
            get { return Row.publishDate; }
            set { Row.publishDate = value; }
        }

        /// <summary>
        /// When this assessment type was retired
        /// </summary>
        public DateTime? RetiredDate
        {
            get { return Row.retiredDate; }
            set { Row.retiredDate = value; }
        }


        /// <summary>
        /// Name of the assessment type definition.
        /// </summary>
        public string Name
        {
            get { return Row.name; }
            set { Row.name = value; }
        }

        /// <summary>
        /// Description of the assessment type definition.
        /// </summary>
        public string Description
        {
            get { return Row.description; }
            set { Row.description = value; }
        }


        /// <summary>
        /// Gets the Assessment Type ID
        /// </summary>
        public Guid AssessmentTypeId
        {
            get { return Row.assessmentTypeFk; }
            set { Row.assessmentTypeFk = value; }
        }

        /// <summary>
        /// Composite key.
        /// </summary>
        public AssessmentTypeVersionId AssessmentTypeVersionId
        {
            // Built fresh on each read from AssessmentTypeId and DefinitionVersion, so changing
            // either changes the key; a draft yields version -1.
            get { return new AssessmentTypeVersionId(this.AssessmentTypeId, this.DefinitionVersion); }
        }


        /// <summary>
        /// ID pointing to a report template dictating a report layout.
        /// </summary>
        public Guid? ReportTemplateId
        {
            get { return Row.reportTemplateFk; }
            set { Row.reportTemplateFk = value; }
        }

        /// <summary>
        /// Indicates whether an in progress note can be included when creating an assessment and viewing a report.
        /// </summary>
        public bool CanIncludeInProgressNote
        {
            get { return Row.CanIncludeInProgressNote; }
            set { Row.CanIncludeInProgressNote = value; }
        }

        /// <summary>
        /// Whether to include all notes as a block of text at the end of the report (true) or to just include 
        /// in-progress notes (false).
        /// </summary>
        public bool IsAllNotesIncluded
        {
            get { return Row.IsAllNotesIncluded; }
            set { Row.IsAllNotesIncluded = value; }
        }

        /// <summary>
        /// Loads an AssessmentTypeVersion from the database.  Will return null if the row could not be found.
        /// </summary>
        public static AssessmentTypeVersion Load(AssessmentTypeVersionId assessmentTypeVersionId, bool includeDeleted = false)
        {
            // Row lookup by composite key; a missing row gives null through Load(row) rather than
            // an exception. Soft-deleted rows are skipped unless includeDeleted is true.
            return Load(Database.Instance.AssessmentTypeVersion.Select(assessmentTypeVersionId, includeDeleted));
        }

        /// <summary>
        /// Creates a new instance of the object ready to be saved to the database.
        /// </summary>
        public static AssessmentTypeVersion CreateNew(Guid assessmentTypeId, int version, AssessmentTypeVersionType versionType, string name, string description = "")
        {
            // IsNew is set before the other properties so that the Row setter leaves originalRow
            // null; the audit code then treats the object as created and logs every field.
            return new AssessmentTypeVersion()
            {
                IsNew = true,
                Row = new AssessmentTypeVersion_rowdata(),
                AssessmentTypeId = assessmentTypeId,
                DefinitionVersion = version,
                VersionType = versionType,
                Name = name,
                Description = description
            };
        }

        /// <summary>
        /// Returns the active assessment type version definition for assessment type
        /// </summary>
        public static AssessmentTypeVersion GetActive(Guid assessmentTypeId)
        {
            // No row gives a null result, so callers must handle a missing Active version.
            var row = Database.Instance.AssessmentTypeVersion.GetForVersionType(assessmentTypeId, AssessmentTypeVersionType.Active);

            return Load(row);
        }

        /// <summary>
        /// Returns the draft version of an assessment type version definition for a given
        /// assessment type. Null if one does not exist.
        /// </summary>
        public static AssessmentTypeVersion GetDraft(Guid assessmentTypeId)
        {
            var row = Database.Instance.AssessmentTypeVersion.GetForVersionType(assessmentTypeId, AssessmentTypeVersionType.Draft);
            
            return Load(row);
        }

        /// <summary>
        /// Retrieves the Active definition versions of the assessment types.
        /// </summary>
        public static IReadOnlyList<AssessmentTypeVersion> GetAllActive()
        {
            var versions = Database.Instance.AssessmentTypeVersion.GetAllForVersionType(AssessmentTypeVersionType.Active);
            // Each row is wrapped as an already-saved object, with its own original snapshot for
            // dirty tracking.
            return versions.Select(Load).ToList();
        }

        /// <summary>
        /// Retrieves the Draft definition versions of the assessment types.
        /// </summary>
        public static IReadOnlyList<AssessmentTypeVersion> GetAllDraft()
        {
            var versions = Database.Instance.AssessmentTypeVersion.GetAllForVersionType(AssessmentTypeVersionType.Draft);
            return versions.Select(Load).ToList();
        }

        /// <summary>
        /// Returns all the versions (both draft and published) from a given assessment type ID.
        /// </summary>
        public static IReadOnlyList<AssessmentTypeVersion> GetByAssessmentType(Guid assessmentTypeId)
        {
            var versions = Database.Instance.AssessmentTypeVersion.GetByAssessmentType(assessmentTypeId);

            return versions.Select(Load).ToList();
        }


        /// <summary>
        /// Returns all the assessment type versions that are assigned to the specified report template ID
        /// </summary>
        public static IReadOnlyList<AssessmentTypeVersion> GetByReportTemplate(Guid reportTemplateId)
        {
            var versions = Database.Instance.AssessmentTypeVersion.GetByReportTemplate(reportTemplateId);

            return versions.Select(Load).ToList();
        }


        /// <summary>
        /// Returns the latest (the ones with the highest version number) active ones for each assessment type
        /// </summary>
        public static IReadOnlyList<AssessmentTypeVersion> GetLatestPublishedAssessmentTypeVersions()
        {
            // Each row becomes one object; the highest-version choice per type is made by the data
            // layer.
            return Database.Instance.AssessmentTypeVersion.GetLatestPublishedAssessmentTypeVersions().Select(Load).ToList();
        }


        /// <summary>
        /// Returns the ID of the underlying datarow.
        /// </summary>
        public Guid Id { get { return Row.id; } }

        /// <summary>
        /// Returns the LoggingType of the domain object.
        /// </summary>
        public LoggingType LoggingType
        {
            get { return LoggingType.AssessmentTypeVersion; }
        }

        /// <summary>
        /// Internal access to the row being operated on. Allows use of extension methods.
        /// </summary>
        public AssessmentTypeVersion_rowdata Row
        {
            get { return row; }
            // Internal so only the data layer and this assembly can swap the row, which also
            // resets change tracking.
            internal set
            {
                row = value;
                // The snapshot is taken only for rows that already exist; a new object keeps
                // originalRow null, which PopulateAuditItems reads as a creation.
                if (value != null && !IsNew)
                {
                    // take a clone of the row and set it to be the "original" for checking dirty
                    originalRow = value.Clone(false);
                }
                else
                {
                    originalRow = null;
                }
            }
        }


        /// <summary>
        /// Returns the current version of the underlying datarow.
        /// </summary>
        public long Version
        {
            // Concurrency token taken from the row's server change date as Unix ticks, so it
            // changes whenever the server stamps a new change date.
            get { return Row.serverChangeDate.ToUnixTimeTicks(); }
        }

        /// <summary>
        /// Returns whether the object has been saved to the database or not.
        /// </summary>
        public bool IsNew { get; protected set; }


        /// <summary>
        /// Returns whether an object has been altered since its creation or last save.  This
        /// only checks the immediate row object and not any 1-many children etc.  IsNew is
        /// also in-scope for this function => its a convenience.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                // A new object always counts as dirty, so row comparison is skipped for it.
                bool dirty = IsNew;

                if (!dirty)
                {
                    // Relies on the row type's Equals to compare field values against the
                    // snapshot; with reference equality a loaded object would always be dirty.
                    dirty = !row.Equals(originalRow);
                }

                return dirty;
            }
        }

        /// <summary>
        /// Tests whether a passed in Guid represents an undefined ID (Guid.Empty).
        /// </summary>
        public static bool IsUndefinedId(Guid id)
        {
            // Guid.Empty is the only value treated as undefined.
            return id.Equals(Guid.Empty);
        }


        /// <summary>
        /// Loads the data object from the Database using the ID as the lookup.
        /// </summary>
        public static AssessmentTypeVersion Load ( Guid id )
        {
            // The cast reaches the generic select on the base data-access interface, separate from
            // the composite-key Select used above.
            return Load(((IDataAccessBase<AssessmentTypeVersion_rowdata>)Database.Instance.AssessmentTypeVersion).select ( id ));
        }

        /// <summary>
        /// Creates a new instance of the object from a data row.
        /// </summary>
        public static AssessmentTypeVersion Load ( AssessmentTypeVersion_rowdata row )
        {
            // Null input gives null so list loaders and lookups pass a missing row through.
            if ( row == null )
            {
                return null;
            }
            // IsNew stays false here, so the Row setter snapshots the row as original.
            return new AssessmentTypeVersion { Row = row };
        }

        /// <summary>
        /// Saves the object (insert or update) to the database.
        /// </summary>
        /// <param name="logChanges">Whether to create audit log entries or not</param>
        public void Save(bool logChanges)
        {
			// Audit items are built before the write, comparing the snapshot with the pending row;
			// once originalRow is refreshed below, the differences are gone.
			if (logChanges)
			{
                // create audit log entries for the changes
                PopulateAuditItems(false);
                // An update with no changed field logs nothing; a creation always logs every
                // field.
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
            }

            if (IsNew)
            {
                try
                {
                    Database.Instance.AssessmentTypeVersion.insert(Row);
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
            {
                // The row snapshot below is refreshed after the write so that later IsDirty and
                // audit comparisons start from the saved state.
                Database.Instance.AssessmentTypeVersion.update(Row);
            }

			// take a clone of the updated row and set it to be the "original" for checking dirty
			this.originalRow = this.row.Clone(false);
        }

       /// <summary>
        /// Deletes the AssessmentTypeVersion row from the database.
        /// </summary>
        public void Delete(bool hardDelete)
        {
            // Audit logging is on by default for this overload.
            Delete(hardDelete, true);
        }

       /// <summary>
        /// Deletes the AssessmentTypeVersion row from the database.
        /// </summary>
        public void Delete(bool hardDelete, bool logChanges)
        {
			if (logChanges)
			{
                // if performing a soft delete, make sure the isDeleted flag is set
                if (!hardDelete)
                {
                    // The flag is set only when logging, so the audit shows isDeleted changing to
                    // true; without logging the row object keeps its old flag and the data layer
                    // performs the delete.
                    this.row.isDeleted = true;
                }
               
				// create audit log entries for the changes
				this.PopulateAuditItems(hardDelete);
                // A soft delete with nothing else changed still logs the isDeleted change.
                if (auditItems.Count > 0)
                {
                    AuditLog.LogChanges(auditItems);
                }
			}

			((IDataAccessBase<AssessmentTypeVersion_rowdata>)Database.Instance.AssessmentTypeVersion).delete(this.Row.id, hardDelete);
        }

        /// <summary>
        /// Populates the audit log list with the changed values.
        /// </summary>
        private void PopulateAuditItems(bool hardDelete)
        {
            // try to get the user information from the current audit context, and if not available
            // fall back to the ClaimsPrincipal details
            var identity = Audit.AuditContext.Current?.User ?? System.Security.Claims.ClaimsPrincipal.Current.GetAuditLogUser();

            // Cleared first so a second Save or Delete does not resend earlier entries.
            this.auditItems.Clear();

            // Nothing to log when there is neither a current nor an original row.
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }

            // Groups entries under the current audit action when one exists; otherwise entries
            // carry no action id.
            Guid? logActionId = Audit.AuditContext.Current?.AuditAction?.AuditLogActionId;
            string objectType = AuditLog.GetLoggingType(LoggingType);
            // Falls back to the snapshot id when the current row is gone, as in a delete.
            Guid objectId = Row != null ? Row.id : originalRow.id;

            // a new item was created
            if (this.originalRow == null)
            {
                // create an audit log for each non-restricted property
                // don't log the serverChangeDate or userChangeDate properties => these
                // properties are a generic part of Silhouette tables and just used internally for
                // syncing with CAL
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.AssessmentTypeVersion.Id, null, (Guid?)Row.id, true, logActionId);
                // Creation branch: old values are null and logAll is true, so every field is
                // logged even when empty.
                AddAuditItemIfRequired(identity, objectId, objectType, "definitionVersion", AuditLogControlIds.AssessmentTypeVersion.DefinitionVersion, null, (object)Row.definitionVersion, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "versionType", AuditLogControlIds.AssessmentTypeVersion.VersionType, null, (object)Row.versionType, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "assessmentTypeFk", AuditLogControlIds.AssessmentTypeVersion.AssessmentTypeFk, null, (Guid?)Row.assessmentTypeFk, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "reportTemplateFk", AuditLogControlIds.AssessmentTypeVersion.ReportTemplateFk, null, Row.reportTemplateFk, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "reportNameTemplate", AuditLogControlIds.AssessmentTypeVersion.ReportNameTemplate, null, (object)Row.reportNameTemplate, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "name", AuditLogControlIds.AssessmentTypeVersion.Name, null, (object)Row.name, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "description", AuditLogControlIds.AssessmentTypeVersion.Description, null, (object)Row.description, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "publishDate", AuditLogControlIds.AssessmentTypeVersion.PublishDate, null, (object)Row.publishDate, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.AssessmentTypeVersion.ModSyncState, null, (object)Row.modSyncState, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.AssessmentTypeVersion.IsDeleted, null, (object)Row.isDeleted, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "retiredDate", AuditLogControlIds.AssessmentTypeVersion.RetiredDate, null, (object)Row.retiredDate, true, logActionId);
            }
            // an existing item was deleted
            else if (this.Row == null || hardDelete)
            {
                // create an audit log for each non-restricted property
                // don't log the serverChangeDate or userChangeDate properties
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.AssessmentTypeVersion.Id, (Guid?)originalRow.id, null, true, logActionId);
                // Delete branch: a hard delete logs every original value as removed, even though
                // Row is still set; a soft delete falls to the change branch.
                AddAuditItemIfRequired(identity, objectId, objectType, "definitionVersion", AuditLogControlIds.AssessmentTypeVersion.DefinitionVersion, (object)originalRow.definitionVersion, null, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "versionType", AuditLogControlIds.AssessmentTypeVersion.VersionType, (object)originalRow.versionType, null, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "assessmentTypeFk", AuditLogControlIds.AssessmentTypeVersion.AssessmentTypeFk, (Guid?)originalRow.assessmentTypeFk, null, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "reportTemplateFk", AuditLogControlIds.AssessmentTypeVersion.ReportTemplateFk, originalRow.reportTemplateFk, null, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "reportNameTemplate", AuditLogControlIds.AssessmentTypeVersion.ReportNameTemplate, (object)originalRow.reportNameTemplate, null, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "name", AuditLogControlIds.AssessmentTypeVersion.Name, (object)originalRow.name, null, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "description", AuditLogControlIds.AssessmentTypeVersion.Description, (object)originalRow.description, null, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "publishDate", AuditLogControlIds.AssessmentTypeVersion.PublishDate, (object)originalRow.publishDate, null, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.AssessmentTypeVersion.ModSyncState, (object)originalRow.modSyncState, null, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.AssessmentTypeVersion.IsDeleted, (object)originalRow.isDeleted, null, true, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "retiredDate", AuditLogControlIds.AssessmentTypeVersion.RetiredDate, (object)originalRow.retiredDate, null, true, logActionId);
            }
            // an existing item was changed
            else
            {
                // create an audit log for each non-restricted property that has changed
                // don't log the serverChangeDate or userChangeDate properties
                AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.AssessmentTypeVersion.Id, (Guid?)originalRow.id, (Guid?)Row.id, false, logActionId);
                // Change branch: logAll is false, so only fields whose string forms differ are
                // logged.
                AddAuditItemIfRequired(identity, objectId, objectType, "definitionVersion", AuditLogControlIds.AssessmentTypeVersion.DefinitionVersion, (object)originalRow.definitionVersion, (object)Row.definitionVersion, false, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "versionType", AuditLogControlIds.AssessmentTypeVersion.VersionType, (object)originalRow.versionType, (object)Row.versionType, false, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "assessmentTypeFk", AuditLogControlIds.AssessmentTypeVersion.AssessmentTypeFk, (Guid?)originalRow.assessmentTypeFk, (Guid?)Row.assessmentTypeFk, false, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "reportTemplateFk", AuditLogControlIds.AssessmentTypeVersion.ReportTemplateFk, originalRow.reportTemplateFk, Row.reportTemplateFk, false, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "reportNameTemplate", AuditLogControlIds.AssessmentTypeVersion.ReportNameTemplate, (object)originalRow.reportNameTemplate, (object)Row.reportNameTemplate, false, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "name", AuditLogControlIds.AssessmentTypeVersion.Name, (object)originalRow.name, (object)Row.name, false, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "description", AuditLogControlIds.AssessmentTypeVersion.Description, (object)originalRow.description, (object)Row.description, false, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "publishDate", AuditLogControlIds.AssessmentTypeVersion.PublishDate, (object)originalRow.publishDate, (object)Row.publishDate, false, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.AssessmentTypeVersion.ModSyncState, (object)originalRow.modSyncState, (object)Row.modSyncState, false, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "isDeleted", AuditLogControlIds.AssessmentTypeVersion.IsDeleted, (object)originalRow.isDeleted, (object)Row.isDeleted, false, logActionId);
                AddAuditItemIfRequired(identity, objectId, objectType, "retiredDate", AuditLogControlIds.AssessmentTypeVersion.RetiredDate, (object)originalRow.retiredDate, (object)Row.retiredDate, false, logActionId);
            }
        }

        /// <summary>
        /// Adds an LogItems instance to the local auditItems collection for each changed database value.
        /// See overloads for different data types.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // convert the old and new values to strings
            string currentValue = (oldValue == null) ? string.Empty : Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture);
            // Invariant culture keeps dates and numbers in one format, so comparisons and stored
            // text do not vary with the server's locale. Null and empty string compare equal here,
            // so a change from null to empty is not logged.
            string newVal = (newValue == null) ? string.Empty : Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture);

            // Comparison is on strings, so values with the same text form count as unchanged.
            if (logAll || (currentValue != newVal))
            {
                // create the AuditLog Service DTO class and add to collection
                AuditLog.LogItems logItem = new AuditLog.LogItems(objectId,
                                                                  identity,
                                                                  auditLogControlId,
                                                                  objectProperty,
                                                                  currentValue,
                                                                  newVal,
                                                                  SystemClock.Instance.GetCurrentInstant(),
                                                                  auditLogActionId: auditLogActionId);
                // The timestamp is taken per entry, so entries from one call may differ slightly
                // in time.
                auditItems.Add(logItem);
            }
        }

        /// <summary>
        /// Adds an LogItems instance to the local auditItems collection for any changed database values.
        /// Overload that handles audit control property lookups (Guid? values).
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // convert the old and new values to strings
            string currentValue = (oldValue.HasValue) ? oldValue.Value.ToString() : string.Empty;
            // Guid values are compared in their default string form; a missing value becomes an
            // empty string.
            string newVal = (newValue.HasValue) ? newValue.Value.ToString() : string.Empty;

            if (logAll || (currentValue != newVal))
            {
                // create the AuditLog Service DTO class and add to collection
                AuditLog.LogItems logItem = new AuditLog.LogItems(objectId,
                                                                  identity,
                                                                  auditLogControlId,
                                                                  objectProperty,
                                                                  currentValue,
                                                                  newVal,
                                                                  SystemClock.Instance.GetCurrentInstant(),
                                                                  newValueObjectId: newValue,
                                                                  auditLogActionId: auditLogActionId);
                // The new Guid also goes in as the audit control value, so the log can resolve the
                // referenced object; for deletions it is null.
                auditItems.Add(logItem);
            }
        }
    }
}
