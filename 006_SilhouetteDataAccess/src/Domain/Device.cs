using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Claims;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Domain object for a registered device, with the same change tracking and auditing rules as
    /// DetectedFiducial.
    /// </summary>
    public class Device : IDomainObject
        , ISoftDeletableDomainObject
        
        , IVersioned
    {
		#region Edit methods
		/// <summary>
		/// Create a new instance of the Device class
		/// </summary>
		public static Device CreateNew(string deviceId, Guid? id = null)
        {
            // Object initializers run in written order. IsNew is set before Row, so the Row setter
            // leaves originalRow null and the first Save audits an insert. Swapping the two would
            // take a snapshot and audit an update instead.
            return new Device()
            {
                IsNew = true
                ,Row = new RowClasses.Device_rowdata()
                {
                    id = id ?? Guid.NewGuid()
                    , deviceId = deviceId
                }
            };
        }

        #endregion	// Edit methods
		#region Concurrency control members
		

		public Guid Id
        {
            get { return this.Row.id; }
        }

		public LoggingType LoggingType
        {
            get { return LoggingType.Device; }
        }

		private RowClasses.Device_rowdata row;
		private RowClasses.Device_rowdata originalRow;
		
		

		/// <summary>
		/// Gets or internally sets the row data object holding the current values of the domain object. Unless the
		/// domain object is new, a copy of the row is kept as the original row for change tracking.
		/// </summary>
		public Silhouette.DataAccess.Domain.RowClasses.Device_rowdata Row
		{
			get { return this.row; }
			internal set
			{
				this.row = value;
                // Only loaded objects get a snapshot. A null snapshot marks the object as not yet
                // saved, for both IsDirty and the audit.
                this.originalRow = (value != null && this.IsNew == false) ? value.Clone(false) : null;
			}
		}


		public long Version
		{
			// The version follows the server change date, not local edits.
			get { return this.Row.serverChangeDate.ToUnixTimeTicks(); }
		}


		#endregion	// Concurrency control members

		#region Persistence methods

		public bool IsNew
		{
			get;
			protected set;
		}


		public bool IsDirty
		{
			// A new object is always dirty. Otherwise the row's Equals decides, comparing against
			// the snapshot.
			get { return this.IsNew || this.row.Equals(this.originalRow) == false; }
		}

		/// <summary>
		/// Gets a value that indicates whether the primary key of the domain object is undefined.
		/// </summary>
		public static bool IsUndefinedId(Guid id)
		{
			return id.Equals(Guid.Empty);
		}

		public static Device Load(Guid id)
		{
			return Load(Database.Instance.Device.select(id));
		}

		/// <summary>
		/// Loads an existing domain object. This method assumes that the data row passed in has been read from the
		/// database. In other words, this is not to create a new Device domain object.
		/// </summary>
		public static Device Load(Silhouette.DataAccess.Domain.RowClasses.Device_rowdata row)
		{
			// A null row, for example an unknown id, gives null.
			if (row == null)
				return null;

                Device newInstance = new Device();
                newInstance.Row = row;
                return newInstance;
		}


		/// <summary>
		/// Saves changes to or inserts this domain object depending on whether the IsNew property indicates this is the
		/// first time it's been saved.
		/// </summary>
		public void Save(bool logChanges)
		{
			// The audit is logged before the database write. A failed write still leaves its log
			// entries.
			if (logChanges)
            {
                this.PopulateAuditItems(false);

                if (this.auditItems.Count > 0)
                    AuditLog.LogChanges(this.auditItems);
            }

            if (this.IsNew)
			{
				
				try
				{
					Database.Instance.Device.insert(this.Row);
				}
				catch (Exception e)
				{
					throw;
				}
				// This is reached only after a successful insert. On failure the object stays new,
				// and a retry inserts again.
				this.IsNew = false;
			}
			else
			{
                Database.Instance.Device.update(this.Row);
			}

            // The snapshot is taken again after the write, so the next save logs only later
            // changes.
            this.originalRow = this.row.Clone(false);
		}


		public void Delete(bool hardDelete)
		{
			this.Delete(hardDelete, true);
		}

		public void Delete(bool hardDelete, bool logChanges)
		{
            if (logChanges)
            {
                // Setting the flag first makes the audit record isDeleted changing from false to
                // true.
                if (hardDelete == false)
                    this.row.isDeleted = true;

                this.PopulateAuditItems(hardDelete);

                if (this.auditItems.Count > 0)
                    AuditLog.LogChanges(this.auditItems);
            }

        	                    // Row must not be null here, since its id is read.
        	                    Database.Instance.Device.delete(this.Row.id, hardDelete);
		}
		#endregion	// Persistence methods

		#region Audit Log Functions
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        private void PopulateAuditItems(bool hardDelete)
        {
            // An explicit audit context user takes precedence over the claims principal.
            var identity = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            this.auditItems.Clear();

            if (this.Row == null && this.originalRow == null)
                return;

            var actionId = AuditContext.Current?.AuditAction?.AuditLogActionId;

            var type = AuditLog.GetLoggingType(this.LoggingType);


            var objectId = this.Row != null ? this.Row.id : this.originalRow.id;
            
            // Insert branch: every column is logged with an empty old value.
            if (this.originalRow == null)
            {
                // This is an insert for which we track every property
                
                AddAuditItemIfRequired(identity, objectId, type, "id", AuditLogControlIds.Device.Id, null, this.Row.id, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "deviceId", AuditLogControlIds.Device.DeviceId, null, this.Row.deviceId, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "modSyncState", AuditLogControlIds.Device.ModSyncState, null, this.Row.modSyncState, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "isDeleted", AuditLogControlIds.Device.IsDeleted, null, this.Row.isDeleted, true, actionId);
                
                return;
            }


            // Hard delete: every column from the snapshot is logged with an empty new value.
            if (this.Row == null || hardDelete)
            {
                // This is a hard delete (or the row is gone) for which we track every property

                AddAuditItemIfRequired(identity, objectId, type, "id", AuditLogControlIds.Device.Id, this.originalRow.id, null, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "deviceId", AuditLogControlIds.Device.DeviceId, this.originalRow.deviceId, null, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "modSyncState", AuditLogControlIds.Device.ModSyncState, this.originalRow.modSyncState, null, true, actionId);
                AddAuditItemIfRequired(identity, objectId, type, "isDeleted", AuditLogControlIds.Device.IsDeleted, this.originalRow.isDeleted, null, true, actionId);
                
                return;
            }

            // This is an update for which we track only changed columns
            
            AddAuditItemIfRequired(identity, objectId, type, "id", AuditLogControlIds.Device.Id, this.originalRow.id, this.Row.id, false, actionId);
            AddAuditItemIfRequired(identity, objectId, type, "deviceId", AuditLogControlIds.Device.DeviceId, this.originalRow.deviceId, this.Row.deviceId, false, actionId);
            AddAuditItemIfRequired(identity, objectId, type, "modSyncState", AuditLogControlIds.Device.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, actionId);
            AddAuditItemIfRequired(identity, objectId, type, "isDeleted", AuditLogControlIds.Device.IsDeleted, this.originalRow.isDeleted, this.Row.isDeleted, false, actionId);
            
            return;
        }

        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            // The invariant culture keeps formatted values the same on every locale, so the text
            // comparison below is stable.
            var oldValueText = oldValue != null ? System.Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            var newValueText = newValue != null ? System.Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            // Unchanged text is skipped only on the update path. A null and an empty deviceId
            // compare equal here.
            if (!logAll && oldValueText == newValueText)
                return;

            var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueText, newValueText, NodaTime.SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
            this.auditItems.Add(item);
        }

        /// <summary>
        /// Guid arguments and null literals bind here, because Guid? is more specific than object.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldValueText = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var newValueText = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (!logAll && oldValueText == newValueText)
                return;

            var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueText, newValueText, NodaTime.SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
            this.auditItems.Add(item);
        }
        #endregion // Audit Log Functions
    }
}
