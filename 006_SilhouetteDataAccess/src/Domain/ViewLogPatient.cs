namespace Silhouette.DataAccess.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Security.Claims;

    using DataAccess.Audit;


    using AuditLogUser = Silhouette.Shared.Security.AuditLogUser;

    using Framework;

    using NodaTime;

    using RowClasses;

    using Silhouette.Shared.Security;

    /// <summary>
    /// Represents a patient linked to a single view log row.
    /// </summary>
	public class ViewLogPatient : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
        #region Fields

        /// <summary>
        /// The auditable element rows.
        /// </summary>
        private readonly System.Collections.Generic.List<AuditLog.LogItems> auditItems = new System.Collections.Generic.List<AuditLog.LogItems>();

        /// <summary>
        /// The auditable element row.
        /// </summary>
        private Silhouette.DataAccess.Domain.RowClasses.ViewLogPatient_rowdata row;

        /// <summary>
        /// The original auditable element row.
        /// </summary>
        private Silhouette.DataAccess.Domain.RowClasses.ViewLogPatient_rowdata originalRow;

        #endregion

        #region Ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewLogPatient"/> class.
        /// </summary>
        private ViewLogPatient()
        {
                 
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Builds a new instance of the <see cref="ViewLogPatient"/> class.
        /// </summary>
        /// <param name="viewLogId">The view log Id. Can't be null.</param>
        /// <param name="patientId">The patient of the viewlog. Can't be null.</param>
        /// <param name="deviceId">The device, if known</param>
        /// <returns>The new instance</returns>
        public static ViewLogPatient CreateNew(Guid viewLogId, Guid patientId, Guid? deviceId = null)
        {
            // The backing field is set directly rather than through the Row setter, so no snapshot
            // is taken and originalRow stays null. The first save is therefore audited as an add.
            // The device is optional and is stored as null when it is not supplied.
            var viewLogPatient = new ViewLogPatient { IsNew = true, row = new ViewLogPatient_rowdata { viewLogFk = viewLogId, patientFk = patientId, deviceFk = deviceId } };
            return viewLogPatient;
        }

        /// <summary>
        /// Returns a list of the view log patients for the given viewLogId
        /// </summary>
        /// <param name="viewLogId">The viewlog to load</param>        
        /// <returns>The specified view patients for the given viewlog</returns>
        public static List<ViewLogPatient> SelectByViewLogId(Guid viewLogId)
        {
            // Each row becomes an existing, not-new object whose snapshot is taken on load.
            var rows = Database.Instance.ViewLogPatient.SelectByViewLogId(viewLogId);
            return rows.Select(Load).ToList();
        }

        /// <summary>
        /// Returns a list of view log patients for the given patientId
        /// </summary>
        /// <param name="patientId">The patient to load</param>        
        /// <returns>The <see cref="ViewLogPatient"/> list for the given patient</returns>
        public static List<ViewLogPatient> SelectByPatientId(Guid patientId)
        {
            // This returns every link row the data layer gives for the patient. Any filtering of
            // soft-deleted rows depends on that layer.
            var rows = Database.Instance.ViewLogPatient.SelectByPatientId(patientId);
            return rows.Select(Load).ToList();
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
                return Silhouette.DataAccess.Domain.LoggingType.ViewLogPatient;
            }
        }

        /// <summary>
        /// Gets or sets the row data.
        /// </summary>
        /// <value>
        /// The row.
        /// </value>
        public Silhouette.DataAccess.Domain.RowClasses.ViewLogPatient_rowdata Row
        {
            get
            {
                return this.row;
            }

            // The setter takes a snapshot only for existing rows. A new or null row leaves
            // originalRow null, which PopulateAuditItems treats as an add.
            internal set
            {
                this.row = value;
                if (value != null && !this.IsNew)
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
        /// Gets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public long Version
        {
            get
            {
                // The version is serverChangeDate as ticks since the Unix epoch.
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
                // A new object is always dirty. An existing one is dirty when its row differs from
                // the last snapshot.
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
        public static ViewLogPatient Load(Guid id)
        {
            // If no row is found this returns null.
            return Load(((IDataAccessBase<ViewLogPatient_rowdata>)Database.Instance.ViewLogPatient).select(id));
        }

        /// <summary>
        /// Builds the object around the given row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>The object</returns>
        public static ViewLogPatient Load(ViewLogPatient_rowdata row)
        {
            if (row == null)
            {
                return null;
            }

            var obj = new ViewLogPatient();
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
                // The audit items are built before the write, so they compare against the snapshot
                // taken before this save.
                this.PopulateAuditItems(false);
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            if (this.IsNew)
            {
                try
                {
                    Database.Instance.ViewLogPatient.insert(this.Row);
                }
                catch (Exception)
                {
                    throw;
                }

                // IsNew is cleared only after a successful insert. A failed insert leaves the
                // object new.
                this.IsNew = false;
            }
            else
            {
                Database.Instance.ViewLogPatient.update(this.Row);
            }

            // The snapshot is refreshed so that later audits and IsDirty measure against the state
            // just saved.
            this.originalRow = this.row.Clone(false);
        }

        /// <summary>
        /// Deletes the object.
        /// </summary>
        /// <param name="hardDelete">If set to <c>true</c> changes will be hard deleted.</param>
        public void Delete(bool hardDelete)
        {
            // Every delete through this overload writes audit entries.
            this.Delete(hardDelete, true);
        }

        /// <summary>
        /// Deletes the object.
        /// </summary>
        /// <param name="hardDelete">If set to <c>true</c> changes will be hard deleted.</param>
        /// <param name="logChanges">If set to <c>true</c> we will log the changes to auditLog</param>
        public void Delete(bool hardDelete, bool logChanges)
        {    
            if (logChanges)
            {
                // The flag is set before the audit items are built, so the update diff records
                // isDeleted going from False to True. Only this change and any other edits made
                // since the last save are logged.
                if (!hardDelete)
                {
                    this.row.isDeleted = true;
                }
  
                // For a hard delete every field is logged with an empty new value. For a soft
                // delete only the changed fields are logged.
                this.PopulateAuditItems(hardDelete);
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            ((IDataAccessBase<ViewLogPatient_rowdata>)Database.Instance.ViewLogPatient).delete(this.Row.id, hardDelete);
        }
        
        /// <summary>
        /// Populate the AuditLogItems for this row based on either new, hard delete, or updated.
        /// </summary>
        /// <param name="hardDelete">If set to <c>true</c> uses the original row.</param>
        private void PopulateAuditItems(bool hardDelete)
        {
            // An identity on the audit context takes precedence over the claims principal of the
            // current thread.
            AuditLogUser identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            // The list is cleared so that items from an earlier call are not sent again.
            this.auditItems.Clear();

            // Do nothing if both row are null
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }

            // This is null when there is no audit context or no action, and the items are then
            // left unlinked.
            Guid? loginAuditID = AuditContext.Current?.AuditAction?.AuditLogActionId;

            var objectType = AuditLog.GetLoggingType(this.LoggingType);

            // Get identifier
            Guid id = this.Row != null ? this.Row.id : this.originalRow.id;

            // A null snapshot means the object was never saved, so all fields are logged with
            // empty old values.
            if (this.originalRow == null)
            {
                // Adding a new object
                this.AddAuditItemIfRequired(identity, id, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.Id, null, this.Row.id, true, loginAuditID);
                // Guid and Guid? fields, including the optional deviceFk, bind to the Guid?
                // overload. isDeleted and modSyncState go through the object overload.
                this.AddAuditItemIfRequired(identity, id, objectType, "patientFk", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.PatientFk, null, this.Row.patientFk, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "viewLogFk", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.ViewLogFk, null, this.Row.viewLogFk, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.IsDeleted, null, this.Row.isDeleted, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.ModSyncState, null, this.Row.modSyncState, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "deviceFk", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.DeviceFk, null, this.Row.deviceFk, true, loginAuditID);
            }
            else if (this.Row == null || hardDelete)
            {
                // Hard delete: row properties are null
                this.AddAuditItemIfRequired(identity, id, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.Id, this.originalRow.id, null, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "patientFk", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.PatientFk, this.originalRow.patientFk, null, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "viewLogFk", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.ViewLogFk, this.originalRow.viewLogFk, null, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.IsDeleted, this.originalRow.isDeleted, null, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.ModSyncState, this.originalRow.modSyncState, null, true, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "deviceFk", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.DeviceFk, this.originalRow.deviceFk, null, true, loginAuditID);
            }
            else
            {
                // Update
                this.AddAuditItemIfRequired(identity, id, objectType, "id", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.Id, this.originalRow.id, this.Row.id, false, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "patientFk", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.PatientFk, this.originalRow.patientFk, this.Row.patientFk, false, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "viewLogFk", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.ViewLogFk, this.originalRow.viewLogFk, this.Row.viewLogFk, false, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "isDeleted", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "modSyncState", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, loginAuditID);
                this.AddAuditItemIfRequired(identity, id, objectType, "deviceFk", Silhouette.AuditLog.AuditLogControlIds.ViewLogPatient.DeviceFk, this.originalRow.deviceFk, this.Row.deviceFk, false, loginAuditID);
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
            // The invariant culture keeps the text stable across locales, so a bool is logged as
            // True or False. Null becomes an empty string and compares equal to an empty value.
            string currentValue = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            // Compare
            if (logAll || previousValue != currentValue)
            {
                // The entry time comes from the clock at the moment the item is built.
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
            // Guid text uses the default format, so equal Guids always compare equal as strings.
            string currentValue = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
                    
            // Compare
            if (logAll || previousValue != currentValue)
            {
                // The new Guid value is also passed through to the log item. It is null on a hard
                // delete, or when deviceFk is unset.
                AuditLog.LogItems logItem = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, previousValue, currentValue, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(logItem);
            }
        }

        #endregion
	}
}
