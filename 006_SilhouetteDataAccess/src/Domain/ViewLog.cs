namespace Silhouette.DataAccess.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Security.Claims;

    using Audit;


    using AuditLogUser = Silhouette.Shared.Security.AuditLogUser;

    using Framework;

    using NodaTime;

    using RowClasses;

    using Silhouette.Shared.Security;

    /// <summary>
    /// Represents a single row from the view_log table.
    /// </summary>
	public class ViewLog : IDomainObject, INonSoftDeletableDomainObject, IVersioned
	{
        #region Fields

        /// <summary>
        /// The auditable element rows.
        /// </summary>
        private readonly System.Collections.Generic.List<AuditLog.LogItems> auditItems = new System.Collections.Generic.List<AuditLog.LogItems>();

        /// <summary>
        /// The auditable element row.
        /// </summary>
        private Silhouette.DataAccess.Domain.RowClasses.ViewLog_rowdata row;

        /// <summary>
        /// The original auditable element row.
        /// </summary>
        private Silhouette.DataAccess.Domain.RowClasses.ViewLog_rowdata originalRow;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Activity Type
        /// </summary>
        public Silhouette.DataAccess.Domain.ViewLogActivityType ActivityType
        {
            get
            {
                // This is a plain cast with no range check, so a stored integer with no matching
                // enum member still comes back as that number.
                return (ViewLogActivityType)this.row.activityType;
            }
        }

        #endregion

        #region Ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewLog"/> class.
        /// </summary>
        private ViewLog()
        {
                 
        }
        #endregion
        #region Static Methods

        /// <summary>
        /// Returns the number of views for this patient
        /// </summary>
        /// <param name="patientId">The id of the patient</param>
        /// <returns>The row count</returns>
        public static int Count(Guid patientId)
        {
            // The counting is done by the data layer for this patient. Nothing in this method
            // limits or checks the result.
            return Database.Instance.ViewLog.CountForPatient(patientId);
        }

        /// <summary>
        /// Returns a list of All Viewlogs for the given patientId
        /// </summary>
        /// <param name="patientId">The patient to load</param>
        /// <param name="fetch">The number of records to fetch</param>
        /// <param name="offset">The offset to load from</param>
        /// <param name="activityType">Optional activity type filter</param>
        /// <returns>The specified view logs for the given page information</returns>
        public static List<ViewLog> Select(Guid patientId, int fetch, int offset, Silhouette.DataAccess.Domain.ViewLogActivityType? activityType = null)
        {
            // Paging is passed through unchanged: fetch is the page size and offset is the number
            // of rows skipped. For example, fetch 20 with offset 40 asks for the third page. A
            // null activityType means no filter.
            var rows = Database.Instance.ViewLog.Select(patientId, fetch, offset, activityType);
            // Each row goes through Load(ViewLog_rowdata), so every object comes back not new,
            // with a snapshot of its loaded state.
            return rows.Select(Load).ToList();
        }

        /// <summary>
        /// Logs a single record view
        /// </summary>
        /// <param name="patientId">The id of the patient who's record was viewed</param>
        /// <param name="user">The identity of the viewer</param>
        /// <param name="activityType">The type of activity this view log represents</param>
        public static void Log(Guid patientId, AuditLogUser user, Silhouette.DataAccess.Domain.ViewLogActivityType activityType = ViewLogActivityType.ViewPatient)
        {
            // The identity is checked here as well as in CreateNew so the error names this
            // method's argument before anything is written.
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            // The ViewLog row is saved first because the patient link below takes its id from this
            // object. Both saves pass false, so no field-level audit entries are written for a
            // routine record view.
            var viewLog = ViewLog.CreateNew(user);
            // This is the stored integer for the activity type. The ActivityType property casts it
            // back to the enum.
            viewLog.Row.activityType = (int)activityType;
            viewLog.Save(false);

            // This links the new view log to the patient. The patient count and the paged select
            // read view logs for a patient, so a log saved without this link would not appear
            // there.
            var viewLogPatient = ViewLogPatient.CreateNew(viewLog.Id, patientId);
            viewLogPatient.Save(false);
        }

        /// <summary>
        /// Creates a new view log for the given user.
        /// </summary>
        /// <param name="user">The user</param>
        /// <returns>The new ViewLog</returns>
        public static ViewLog CreateNew(AuditLogUser user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            // The private constructor leaves IsNew false, so IsNew must be set before Row is
            // assigned.
            var viewLog = new ViewLog();
            // The viewed time comes from the NodaTime system clock and is stored as a UTC
            // DateTime. The staff user and client come from the caller's audit identity.
            var row = new ViewLog_rowdata
            {
                staffUserFk = user.StaffUserId,
                clientId = user.ClientId,
                viewedDate = SystemClock.Instance.GetCurrentInstant().ToDateTimeUtc()
            };
            
            // This must come before the Row assignment. If Row were set first, its setter would
            // take a snapshot as originalRow, and the first audit would be treated as an update
            // rather than an add.
            viewLog.IsNew = true;
            viewLog.Row = row;
            return viewLog;
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public Guid Id
        {
            get
            {
                // Id throws NullReferenceException while Row is null.
                return this.Row.id;
            }
        }

        /// <summary>
        /// Gets the logging type.
        /// </summary>
        /// <value>
        /// The logging type.
        /// </value>
        public Silhouette.DataAccess.Domain.LoggingType LoggingType
        {
            get
            {
                return Silhouette.DataAccess.Domain.LoggingType.ViewLog;
            }
        }

        /// <summary>
        /// Gets or sets the row data.
        /// </summary>
        /// <value>
        /// The row.
        /// </value>
        public Silhouette.DataAccess.Domain.RowClasses.ViewLog_rowdata Row
        {
            get
            {
                return this.row;
            }

            // The setter takes a snapshot of the row for audit diffs and IsDirty, but only for
            // rows that already exist. A new or null row leaves originalRow null, which
            // PopulateAuditItems treats as an add.
            internal set
            {
                this.row = value;
                if (value != null && !this.IsNew)
                {
                    // The snapshot is a clone, so later edits to Row do not also change the
                    // baseline used for comparison.
                    this.originalRow = value.Clone(false);
                }
                else
                {
                    this.originalRow = null;
                }
            }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public long Version
        {
            get
            {
                // The version is serverChangeDate expressed as ticks since the Unix epoch. It
                // changes whenever the stored change date changes.
                return this.Row.serverChangeDate.ToUnixTimeTicks();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is new.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is new; otherwise, <c>false</c>.
        /// </value>
        public bool IsNew { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this instance is dirty.
        /// </summary>
        /// <value><c>true</c> if this instance is dirty; otherwise, <c>false</c>.</value>
        public bool IsDirty
        {
            get
            {
                // A new object is always dirty. An existing one is dirty when its row no longer
                // equals the snapshot taken at load or at the last save.
                bool isDirty = this.IsNew;

                if (!isDirty)
                {
                    isDirty = !this.row.Equals(this.originalRow);
                }

                return isDirty;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Determines whether the specified id is undefined.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns><c>true</c> if the specified id is undefined; otherwise, <c>false</c>.</returns>
        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        /// <summary>
        /// Loads the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>The object</returns>
        public static ViewLog Load(Guid id)
        {
            // If the select finds no row it returns null, and Load then returns null rather than
            // throwing.
            return Load(((IDataAccessBase<ViewLog_rowdata>)Database.Instance.ViewLog).select(id));
        }

        /// <summary>
        /// Builds the object around the given row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>The object</returns>
        public static ViewLog Load(ViewLog_rowdata row)
        {
            if (row == null)
            {
                return null;
            }

            // IsNew stays false here, so the Row setter records the loaded values as the original
            // snapshot.
            var obj = new ViewLog();
            obj.Row = row;
            return obj;
        }

        /// <summary>
        /// Saves or updates the object.
        /// </summary>
        /// <param name="logChanges">If set to <c>true</c> changes will be logged to the auditlog table</param>
        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                // The audit items are built before the database write, while originalRow still
                // holds the state before the save. The old and new values compared are therefore
                // the ones actually changed by this save.
                this.PopulateAuditItems(false);
                // Nothing is sent when no item was produced. An update in which no field changed
                // yields an empty list.
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            if (this.IsNew)
            {
                try
                {
                    Database.Instance.ViewLog.insert(this.Row);
                }
                catch (Exception)
                {
                    throw;
                }

                // IsNew is cleared only after the insert returns. If the insert throws, the object
                // stays new and the next Save will attempt an insert again.
                this.IsNew = false;
            }
            else
            {
                Database.Instance.ViewLog.update(this.Row);
            }

            // The snapshot is refreshed after every write, so the next audit diff and IsDirty are
            // measured against what was just saved.
            this.originalRow = this.row.Clone(false);
        }

        /// <summary>
        /// Deletes the object.
        /// </summary>
        public void Delete()
        {
            // A view log has no soft delete. Both overloads remove the row permanently, and this
            // one always writes audit entries.
            this.Delete(true);
        }

        /// <summary>
        /// Deletes the object.
        /// </summary>
        /// <param name="logChanges">If set to <c>true</c> we will log the changes to auditLog</param>
        public void Delete(bool logChanges)
        {
            if (logChanges)
            {           
                // Passing true makes every field get logged with its old value and an empty new
                // value.
                this.PopulateAuditItems(true);
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            ((IDataAccessBase<ViewLog_rowdata>)Database.Instance.ViewLog).delete(this.Row.id, true);
        }
        
        /// <summary>
        /// Populate the AuditLogItems for this row based on either new, hard delete, or updated.
        /// </summary>
        /// <param name="hardDelete">If set to <c>true</c> uses the original row.</param>
        private void PopulateAuditItems(bool hardDelete)
        {
            // An identity on the current audit context takes precedence. The claims principal of
            // the current thread is used only when there is no audit context or it carries no
            // user.
            AuditLogUser identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            // The list is cleared so that items from an earlier save or delete on this instance
            // are never sent a second time.
            this.auditItems.Clear();

            // Do nothing if both row are null
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }

            // This is null when there is no audit context or no action. The items are then logged
            // without being linked to an action.
            Guid? loginAuditID = AuditContext.Current?.AuditAction?.AuditLogActionId;

            var objectType = AuditLog.GetLoggingType(this.LoggingType);

            // Get identifier
            Guid id = this.Row != null ? this.Row.id : this.originalRow.id;

            // A null snapshot means the object was created in memory and never saved. Every field
            // is logged with an empty old value.
            if (this.originalRow == null)
            {
                // Adding a new object
                this.AddAuditItemIfRequired(identity, id, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.ViewLog.Id, null, this.Row.id, true, loginAuditID);
                // Fields whose type is Guid or Guid? bind to the Guid? overload. Other field types
                // bind to the object overload.
                this.AddAuditItemIfRequired(identity, id, objectType, "staffUserFk", Silhouette.AuditLog.AuditLogControlIds.ViewLog.StaffUserFk, null, this.Row.staffUserFk, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "viewedDate", Silhouette.AuditLog.AuditLogControlIds.ViewLog.ViewedDate, null, this.Row.viewedDate, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.ViewLog.ModSyncState, null, this.Row.modSyncState, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "activityType", Silhouette.AuditLog.AuditLogControlIds.ViewLog.ActivityType, null, this.Row.activityType, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "clientId", Silhouette.AuditLog.AuditLogControlIds.ViewLog.ClientId, null, this.Row.clientId, true, loginAuditID);
            }
            else if (this.Row == null || hardDelete)
            {
                // Hard delete: row properties are null
                this.AddAuditItemIfRequired(identity, id, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.ViewLog.Id, this.originalRow.id, null, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "staffUserFk", Silhouette.AuditLog.AuditLogControlIds.ViewLog.StaffUserFk, this.originalRow.staffUserFk, null, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "viewedDate", Silhouette.AuditLog.AuditLogControlIds.ViewLog.ViewedDate, this.originalRow.viewedDate, null, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.ViewLog.ModSyncState, this.originalRow.modSyncState, null, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "activityType", Silhouette.AuditLog.AuditLogControlIds.ViewLog.ActivityType, this.originalRow.activityType, null, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "clientId", Silhouette.AuditLog.AuditLogControlIds.ViewLog.ClientId, this.originalRow.clientId, null, true, loginAuditID);
            }
            else
            {
                // Update
                this.AddAuditItemIfRequired(identity, id, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.ViewLog.Id, this.originalRow.id, this.Row.id, false, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "staffUserFk", Silhouette.AuditLog.AuditLogControlIds.ViewLog.StaffUserFk, this.originalRow.staffUserFk, this.Row.staffUserFk, false, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "viewedDate", Silhouette.AuditLog.AuditLogControlIds.ViewLog.ViewedDate, this.originalRow.viewedDate, this.Row.viewedDate, false, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.ViewLog.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "activityType", Silhouette.AuditLog.AuditLogControlIds.ViewLog.ActivityType, this.originalRow.activityType, this.Row.activityType, false, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "clientId", Silhouette.AuditLog.AuditLogControlIds.ViewLog.ClientId, this.originalRow.clientId, this.Row.clientId, false, loginAuditID);
            }
        }

        /// <summary>
        /// Adds to log item to the AuditLogItems if the oldValue and newValue are different.
        /// </summary>
        /// <param name="identity">The identity that has made the change</param>
        /// <param name="objectId">The object to log the change on</param>
        /// <param name="objectType">The type of object</param>
        /// <param name="objectProperty">The object property that has been changed</param>
        /// <param name="auditLogControlId">The audit log control id</param>
        /// <param name="oldValue">The previous value of the property</param>
        /// <param name="newValue">The new value of the property</param>
        /// <param name="logAll">Ignore if oldValue and newValue are different and always log record</param>
        /// <param name="auditLogActionId">The optional AuditLogActionId this change relates to</param>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Convert
            string previousValue = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            // Both values are turned into text with the invariant culture, so numbers and dates
            // compare and store the same way whatever the server locale. Null becomes an empty
            // string, which means null and an empty value count as equal.
            string currentValue = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            // Compare
            if (logAll || previousValue != currentValue)
            {
                // The entry time is taken from the clock at the moment the item is built, not at
                // the moment it is written.
                AuditLog.LogItems logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, previousValue, currentValue, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                this.auditItems.Add(logItem);
            }
        }

        /// <summary>
        /// Adds to log item to the AuditLogItems if the oldValue and newValue are different.
        /// </summary>
        /// <param name="identity">The identity that has made the change</param>
        /// <param name="objectId">The object to log the change on</param>
        /// <param name="objectType">The type of object</param>
        /// <param name="objectProperty">The object property that has been changed</param>
        /// <param name="auditLogControlId">The audit log control id</param>
        /// <param name="oldValue">The previous value of the property</param>
        /// <param name="newValue">The new value of the property</param>
        /// <param name="logAll">Ignore if oldValue and newValue are different and always log record</param>
        /// <param name="auditLogActionId">The optional AuditLogActionId this change relates to</param>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // Convert
            string previousValue = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            // Guid text uses the default "D" format, for example 8 hex groups such as
            // xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx, so equal Guids always compare equal as
            // strings.
            string currentValue = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
                    
            // Compare
            if (logAll || previousValue != currentValue)
            {
                // Unlike the object overload, this one also passes the new Guid value itself to
                // the log item. It is null on a delete.
                AuditLog.LogItems logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, previousValue, currentValue, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(logItem);
            }
        }

        #endregion
	}
}
