namespace Silhouette.DataAccess.Domain {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Security.Claims;

    using Framework;
    using RowClasses;
    using Silhouette.AuditLog;
    using Silhouette.DataAccess.Audit;
    using Silhouette.Shared.Security;

    /// <summary>
    /// Domain wrapper around a ProgressNoteRevisionSeries_rowdata row. It keeps a snapshot of the
    /// row as last loaded or saved, so that IsDirty and the audit log can compare current values
    /// against stored ones.
    /// </summary>
    public class ProgressNoteRevisionSeries : IDomainObject, ISoftDeletableDomainObject, IVersioned {
        /// <summary>
        /// Audit items are rebuilt on each save or delete. PopulateAuditItems clears the list
        /// first, so items never carry over between calls.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        private ProgressNoteRevisionSeries_rowdata row;
        /// <summary>
        /// A null originalRow means the object has never been persisted. PopulateAuditItems then
        /// logs every field as an insert, with empty old values.
        /// </summary>
        private ProgressNoteRevisionSeries_rowdata originalRow;

        public Guid Id => this.Row.id;

        /// <summary>
        /// Creates a new domain object and marks as new
        /// </summary>
        /// <param name="progressNoteRevisionId">The progress note revision containing the assessment that is going to be added</param>
        /// <param name="assessment">The assessment that is going to be added to the progress note revision</param>
        /// <returns>A new ProgressNoteRevisionSeries domain object which has been marked as new</returns>
        public static ProgressNoteRevisionSeries CreateNew(Guid progressNoteRevisionId, Series assessment) {
            if (assessment == null) {
                throw new ArgumentNullException(nameof(assessment));
            }

            // The series change date is captured at creation time. It records which version of the
            // assessment this revision was linked to.
            return new ProgressNoteRevisionSeries {
                IsNew = true,
                row = new ProgressNoteRevisionSeries_rowdata {
                    progressNoteRevisionFk = progressNoteRevisionId,
                    seriesFk = assessment.Id,
                    seriesServerChangeDate = assessment.Row.serverChangeDate.ToDateTimeUtc()
                }
            };
        }

        public static IList<ProgressNoteRevisionSeries_rowdata> SelectByProgressNoteRevision(Guid progressNoteRevisionId) {
            return Database.Instance.ProgressNoteRevisionSeries.SelectByProgressNoteRevision(progressNoteRevisionId);
        }

        public LoggingType LoggingType => LoggingType.ProgressNoteRevisionSeries;
        
        public ProgressNoteRevisionSeries_rowdata Row {
            get => this.row;
            // The snapshot is taken only for rows that are not new. Load builds the object without
            // IsNew, so loaded rows get a clone here. CreateNew sets IsNew before Row in its
            // initializer, so a new row leaves originalRow null.
            internal set {
                this.row = value;
                // The clone must be a separate copy. If it shared the instance with row, later
                // field edits would also change the snapshot, and IsDirty and the audit diff would
                // always see no change.
                if (this.row != null && !this.IsNew) {
                    this.originalRow = this.row.Clone(false);
                } else {
                    this.originalRow = null;
                }
            }
        }

        /// <summary>
        /// A 64-bit integer representing the serverChangeDate of this association between a progress note revision and assessment.
        /// This value can be passed to a client to then be sent back when making updates to detect edit conflicts.
        /// </summary>
        public long Version => this.Row.serverChangeDate.ToUnixTimeTicks();

        public bool IsNew { get; protected set; }

        /// <summary>
        /// New objects count as dirty even though originalRow is null. For saved objects, any
        /// difference between the live row and the snapshot, as judged by the row's Equals, makes
        /// the object dirty.
        /// </summary>
        public bool IsDirty => this.IsNew || !this.row.Equals(this.originalRow);

        /// <summary>
        /// Tests whether the given id is the undefined id used to represent new items.
        /// </summary>
        /// <param name="id">The id to test.</param>
        /// <returns>
        /// <c>true</c>, if the undefined id, or <c>false</c>, otherwise.
        /// </returns>
        public static bool IsUndefinedId(Guid id) {
            // Guid.Empty is the marker for an id that has not been assigned yet.
            return id.Equals(Guid.Empty);
        }

        /// <summary>
        /// Loads a single association between a <see cref="ProgressNoteRevision"/> and a <see cref="Series"/> by its identifier.
        /// </summary>
        /// <param name="id">The identifier of the progress note revision series.</param>
        /// <returns>Returns the progress note revision series identified by the given id.</returns>
        public static ProgressNoteRevisionSeries Load(Guid id) {
            return Load(Database.Instance.ProgressNoteRevisionSeries.select(id));
        }

        /// <summary>
        /// Loads a single progress note revision series by its row data.
        /// </summary>
        /// <param name="row">The row data of the progress note revision series.</param>
        /// <returns>Returns the progress note series identified by the given row data.</returns>
        public static ProgressNoteRevisionSeries Load(ProgressNoteRevisionSeries_rowdata row) {
            // A missing row gives a null object rather than an exception, so Load(Guid) returns
            // null when no row matches the id.
            if (row == null) {
                return null;
            }

            return new ProgressNoteRevisionSeries() { Row = row };
        }

        /// <summary>
        /// Saves this object and all child objects if not marked for deletion.
        /// </summary>
        /// <param name="logChanges">Indicates whether the changes should be saved in audit log table</param>
        public void Save(bool logChanges) {
            // The audit items are built and logged before the database write, while originalRow
            // still holds the stored values. If the order were reversed, the snapshot would
            // already equal the row and no changes would be recorded.
            if (logChanges) {
                this.PopulateAuditItems(false);

                if (this.auditItems.Count > 0) {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            // An insert only takes place while IsNew is true. A second Save after a successful
            // insert goes down the update path.
            if (this.IsNew) {
                try {
                    Database.Instance.ProgressNoteRevisionSeries.insert(this.Row);
                }
                catch (Exception) {
                    throw;
                }

                // IsNew is cleared only after insert returns. If insert throws, the object stays
                // new and a retry will attempt the insert again.
                this.IsNew = false;
            }
            else {
                Database.Instance.ProgressNoteRevisionSeries.update(this.Row);
            }

            // After a successful write, the snapshot is refreshed so that the next Save logs only
            // the changes made after this one.
            this.originalRow = this.row.Clone(false);
        }

        /// <summary>
        /// Deletes this object from data source. Soft deletes are written to audit log while hard deletes are not written to audit log.
        /// </summary>
        /// <param name="hardDelete">boolean indicating, if this object has to be hard deleted.</param>
        public void Delete(bool hardDelete) {
            this.Delete(hardDelete, true);
        }

        /// <summary>
        /// Deletes this object from data source
        /// </summary>
        /// <param name="hardDelete">boolean indicating, if this object has to be hard deleted.</param>
        /// <param name="logChanges">Indicates whether the delete should be saved in audit log table</param>
        public void Delete(bool hardDelete, bool logChanges) {
            // When logChanges is false, isDeleted is not set on the in-memory row. Only the
            // database delete call marks or removes the record.
            if (logChanges) {
                if (!hardDelete) {
                    // For a soft delete, isDeleted is set before the audit items are built, so the
                    // diff records the isDeleted flag flipping from false to true.
                    row.isDeleted = true;
                }

                // For a hard delete, every field is logged as removed, with its old value and an
                // empty new value. This happens even though the summary says hard deletes are not
                // logged.
                this.PopulateAuditItems(hardDelete);

                if (this.auditItems.Count > 0) {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            Database.Instance.ProgressNoteRevisionSeries.delete(this.Row.id, hardDelete);
        }

        /// <summary>
        /// Populates the list of items that need to be written in audit logging
        /// </summary>
        /// <param name="hardDelete">Boolean to indicate if the object is being hard deleted</param>
        private void PopulateAuditItems(bool hardDelete) {
            // The user from the ambient audit context takes priority. The current claims principal
            // is used only when no context user is set.
            var user = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            this.auditItems.Clear();

            // Nothing is logged when there is neither a current row nor a snapshot.
            if (this.Row == null && this.originalRow == null) {
                return;
            }

            Guid? auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            string loggingType = AuditLog.GetLoggingType(this.LoggingType);
            // The current row's id is used when there is a row. Otherwise the snapshot's id is
            // used, which covers the case of a removed row.
            Guid objectId = this.Row != null ? this.Row.id : this.originalRow.id;

            // No snapshot means the row was never stored. Every field is logged with logAll set to
            // true, so default values still appear in the log.
            if (this.originalRow == null) {
                AddAuditItemIfRequired(user, objectId, loggingType, "id", AuditLogControlIds.ProgressNoteRevisionSeries.Id, null, this.Row.id, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "progressNoteRevisionFk", AuditLogControlIds.ProgressNoteRevisionSeries.ProgressNoteRevisionFk, null, this.Row.progressNoteRevisionFk, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "seriesFk", AuditLogControlIds.ProgressNoteRevisionSeries.SeriesFk, null, this.Row.seriesFk, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "seriesServerChangeDate", AuditLogControlIds.ProgressNoteRevisionSeries.SeriesServerChangeDate, null, this.Row.seriesServerChangeDate, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "modSyncState", AuditLogControlIds.ProgressNoteRevisionSeries.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "isDeleted", AuditLogControlIds.ProgressNoteRevisionSeries.IsDeleted, null, this.Row.isDeleted, true, auditLogActionId);
                return;
            }

            // A removed row or a hard delete logs every stored field as cleared, whatever its
            // current value.
            if (this.Row == null || hardDelete) {
                AddAuditItemIfRequired(user, objectId, loggingType, "id", AuditLogControlIds.ProgressNoteRevisionSeries.Id, this.originalRow.id, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "progressNoteRevisionFk", AuditLogControlIds.ProgressNoteRevisionSeries.ProgressNoteRevisionFk, this.originalRow.progressNoteRevisionFk, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "seriesFk", AuditLogControlIds.ProgressNoteRevisionSeries.SeriesFk, this.originalRow.seriesFk, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "seriesServerChangeDate", AuditLogControlIds.ProgressNoteRevisionSeries.SeriesServerChangeDate, this.originalRow.seriesServerChangeDate, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "modSyncState", AuditLogControlIds.ProgressNoteRevisionSeries.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
                AddAuditItemIfRequired(user, objectId, loggingType, "isDeleted", AuditLogControlIds.ProgressNoteRevisionSeries.IsDeleted, this.originalRow.isDeleted, null, true, auditLogActionId);
                return;
            }

            // For an ordinary update, logAll is false, so only fields whose string form differs
            // are logged.
            AddAuditItemIfRequired(user, objectId, loggingType, "id", AuditLogControlIds.ProgressNoteRevisionSeries.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, "progressNoteRevisionFk", AuditLogControlIds.ProgressNoteRevisionSeries.ProgressNoteRevisionFk, this.originalRow.progressNoteRevisionFk, this.Row.progressNoteRevisionFk, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, "seriesFk", AuditLogControlIds.ProgressNoteRevisionSeries.SeriesFk, this.originalRow.seriesFk, this.Row.seriesFk, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, "seriesServerChangeDate", AuditLogControlIds.ProgressNoteRevisionSeries.SeriesServerChangeDate, this.originalRow.seriesServerChangeDate, this.Row.seriesServerChangeDate, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, "modSyncState", AuditLogControlIds.ProgressNoteRevisionSeries.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
            AddAuditItemIfRequired(user, objectId, loggingType, "isDeleted", AuditLogControlIds.ProgressNoteRevisionSeries.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, auditLogActionId);
        }

        /// <summary>
        /// Adds audit items to list if values are different
        /// </summary>
        /// <param name="identity">Object of type AuditLogUser containing username</param>
        /// <param name="objectId">The identifier of the object</param>
        /// <param name="objectType">The type of user control</param>
        /// <param name="objectProperty">The property of the object that changed</param>
        /// <param name="auditLogControlId">The AuditLogControlId of the object property</param>
        /// <param name="oldValue">Original value of object property</param>
        /// <param name="newValue">New value of object property</param>
        /// <param name="logAll">Boolean to indicate if we should log regardless of whether value has actually changed</param>
        /// <param name="auditLogActionId">The AuditLogActionId to differentiate between different types of edits being done on the same object type.</param>
        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null) {
            //Fix for warning message - Possible null value
            string oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            // Converting with the invariant culture keeps dates and numbers comparable across
            // server locales. Null becomes an empty string, so null and "" count as equal and are
            // not logged as a change.
            string newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            // Values are compared by their text. For example, two different objects that render
            // the same string are treated as unchanged.
            if (logAll || oldValueString != newValueString) {
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), auditLogActionId: auditLogActionId);
                this.auditItems.Add(item);
            }
        }

        /// <summary>
        /// Adds audit items to list if values are different
        /// </summary>
        /// <param name="identity">Object of type AuditLogUser containing username</param>
        /// <param name="objectId">The identifier of the object</param>
        /// <param name="objectType">The type of user control</param>
        /// <param name="objectProperty">The property of the object that changed</param>
        /// <param name="auditLogControlId">The AuditLogControlId of the object property</param>
        /// <param name="oldValue">Original value of object property</param>
        /// <param name="newValue">New value of object property</param>
        /// <param name="logAll">Boolean to indicate if we should log regardless of whether value has actually changed</param>
        /// <param name="auditLogActionId">The AuditLogActionId to differentiate between different types of edits being done on the same object type.</param>
        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null) {
            //Fix for warning message - Possible null value
            string oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            // Guid and null arguments resolve to this overload. A null Guid renders as an empty
            // string, the same as in the object overload.
            string newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || oldValueString != newValueString) {
                // Unlike the object overload, this one also passes the raw Guid new value to the
                // log item, alongside the text form.
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(item);
            }
        }
    }
}
