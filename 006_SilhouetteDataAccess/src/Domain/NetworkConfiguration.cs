/*
 * Wraps one network configuration row (description, network type, SSID, stored key) as a domain
 * object that can be created, loaded, saved and soft- or hard-deleted, writing field-level audit
 * entries along the way. Each instance keeps the live row plus a clone taken at load or after the
 * last save, and that pair drives both IsDirty and the audit diff. Save and Delete build the audit
 * list with PopulateAuditItems, pass it to AuditLog.LogChanges when it is non-empty, and then call
 * the data layer. PopulateAuditItems picks a new, delete or update branch from which rows are
 * present, and the two AddAuditItemIfRequired overloads turn each old/new pair into a string
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Claims;
using NodaTime;
using Silhouette.Common.Util;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Instances come from CreateNew for unsaved objects or from Load for existing rows, so Row and
    /// originalRow start in the matching state.
    /// </summary>
    public class NetworkConfiguration : IDomainObject, ISoftDeletableDomainObject, IVersioned
    {
        /// <summary>
        /// Live row. Property setters and Delete change it in place, and Save writes it.
        /// </summary>
        private RowClasses.NetworkConfiguration_rowdata row;
        /// <summary>
        /// Snapshot taken at load or after the last Save. It is null while the object is new, and
        /// PopulateAuditItems relies on that to choose the new-object branch.
        /// </summary>
        private RowClasses.NetworkConfiguration_rowdata originalRow;
        /// <summary>
        /// Reused across calls. PopulateAuditItems clears it first, so each log holds only the
        /// latest diff.
        /// </summary>
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();


        /// <summary>
        /// This method will create a new instance of <see cref="NetworkConfiguration"/> invoking all
        /// constructors as required, but will not save it to the database. (<see cref="IsNew"/> will be <c>true</c>)
        /// </summary>
        /// <returns>
        /// A new <see cref="NetworkConfiguration"/> that has not been saved to the database yet.
        /// </returns>
        public static NetworkConfiguration CreateNew(
            string description,
            NetworkType type,
            string ssid,
            string key)
        {
            // IsNew is listed before Row on purpose. The initializer assigns in order, so the Row
            // setter sees IsNew true and leaves originalRow null. Swapped, it would clone the row
            // and the first Save would be audited as an update. The key is stored as returned by
            // TwoWayStringEncryption.EncryptString, not as passed in.
            var rtn = new NetworkConfiguration
                    {
                        IsNew = true,
                        Row = new NetworkConfiguration_rowdata
                        {
                            networkDescription = description,
                            networkType = (int) type,
                            networkSSID = ssid,
                            networkKey = TwoWayStringEncryption.EncryptString(key)
                        }
                    };
            return rtn;
        }

        /// <summary>
        /// Wraps every row from the data layer through Load(row), so each result has a snapshot and
        /// is not new.
        /// </summary>
        public static List<NetworkConfiguration> Select()
        {
            return Database.Instance.NetworkConfiguration.SelectAll()
                .ConvertAll<NetworkConfiguration>(Load);
        }

        /// <summary>
        /// Returns the object built by the data layer as is. Unlike Select, it does not pass
        /// through Load here.
        /// </summary>
        public static NetworkConfiguration SelectByDescription(string description)
        {
            return Database.Instance.NetworkConfiguration.SelectByDescription(description);
        }


        /// <summary>
        /// Return the total number of rows in the table.
        /// </summary>
        public static int Count()
        {
            return Database.Instance.NetworkConfiguration.Count;
        }

        /// <summary>
        /// Unique identifier for this <see cref="NetworkConfiguration"/>.
        /// </summary>
        public System.Guid Id
        {
            get { return this.Row.id; }
        }


        /// <summary>
        /// The audit logging identifier for this class
        /// </summary>
        public LoggingType LoggingType
        {
            get { return LoggingType.NetworkConfiguration; }
        }


        /// <summary>
        /// The underlying datarow.
        /// </summary>
        public RowClasses.NetworkConfiguration_rowdata Row
        {
            get
            {
                return this.row;
            }

            internal set
            {
                this.row = value;

                // For a loaded row the snapshot is a separate clone, so later edits to row do not
                // also change originalRow.
                if (value != null && !IsNew)
                    this.originalRow = value.Clone(false);
                else
                    this.originalRow = null;
            }
        }

        public long Version
        {
            // Derived from the row's server change date, so it changes only when that column does.
            get { return Row.serverChangeDate.ToUnixTimeTicks(); }
        }

        /// <summary>
        /// If <c>true</c>, this object has not been saved to the database yet.
        /// </summary>
        public bool IsNew { get; protected set; }

        public bool IsDirty
        {
            // A new object is always dirty. Otherwise this compares the live row with the snapshot
            // using the row class's Equals.
            get { return IsNew || !row.Equals(this.originalRow); }
        }

        public static bool IsUndefinedId(System.Guid id)
        {
            return id.Equals(System.Guid.Empty);
        }

        /// <summary>
        /// Load the <see cref="Row"/> based on a unique identifier.
        /// </summary>
        /// <param name="id">Uniuqe identifier of the <see cref="Row"/> to load.</param>
        /// <returns>A <see cref="NetworkConfiguration"/> based on the specified unique identifier.</returns>
        public static NetworkConfiguration Load(System.Guid id)
        {
            // When select finds no row, Load(row) returns null, so callers must check the result.
            return Load((Database.Instance.NetworkConfiguration as IDataAccessBase<NetworkConfiguration_rowdata>).select(id));
        }

        /// <summary>
        /// Loads a <see cref="NetworkConfiguration"/> object from the passed in rowdata 
        /// </summary>
        /// <param name="row">The rowdata to use in the construction of the <see cref="NetworkConfiguration"/> object</param>
        /// <returns>
        /// A new <see cref="NetworkConfiguration"/> object that uses the specified rowdata as the 
        /// underlying data values, or <c>null</c> if passed <c>null</c>.</returns>
        public static NetworkConfiguration Load(RowClasses.NetworkConfiguration_rowdata row)
        {
            // Null in gives null out, which lets Load(Guid) pass a missing row straight through.
            if (row == null) return null;

            var rtn = new NetworkConfiguration();
            // IsNew is still false here, so the setter stores a clone as the snapshot.
            rtn.Row = row;

            return rtn;
        }

        public void Save(bool logChanges)
        {
            // The audit diff is built before the database write, while originalRow still holds the
            // previous state.
            if (logChanges)
            {
                PopulateAuditItems(hardDelete:false);
                if (this.auditItems.Count > 0)
                {
                    // An update with no field changes produces an empty list, and no log call is
                    // made.
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            // New objects are inserted and existing ones updated. After a successful insert, the
            // next Save takes the update path.
            if (IsNew)
            {
                try
                {
                    Database.Instance.NetworkConfiguration.insert(Row);

                }
                catch (Exception)
                {
                    throw;
                }

                // Not reached if insert throws, so a failed insert leaves the object new and it
                // can be saved again.
                this.IsNew = false;
            }
            else
            {
                Database.Instance.NetworkConfiguration.update(Row);
            }

            // The snapshot is reset after writing, so IsDirty becomes false and the next audit
            // compares against what was just saved.
            this.originalRow = row.Clone(false);
        }

        /// <summary>
        /// Soft or Hard-deletes the object from the database.  This will also register the
        /// delete as a change in the change log.
        /// </summary>
        /// <param name="hardDelete"><c>true</c> to Hard Delete and <c>false</c> to soft-delete</param>
        public void Delete(bool hardDelete)
        {
            Delete(hardDelete, true);

        }
        /// <summary>
        /// With logChanges false, no audit entries are written and isDeleted is not set on the
        /// in-memory row. Only the data layer delete call is made.
        /// </summary>
        public void Delete(bool hardDelete, bool logChanges)
        {
            if (logChanges)
            {
                // A soft delete sets the flag before the diff is built. PopulateAuditItems then
                // takes the update branch and logs isDeleted changing from False to True.
                if(hardDelete == false)
                {
                    this.row.isDeleted = true;
                }
                // A hard delete goes to the delete branch instead, which logs every field's old
                // value against an empty new value.
                PopulateAuditItems(hardDelete:hardDelete);
                if(this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }
            (Database.Instance.NetworkConfiguration as IDataAccessBase<NetworkConfiguration_rowdata>).delete(Row.id, hardDelete);
        }

        private void PopulateAuditItems(bool hardDelete)
        {
            // Resolved before the early return. The ambient audit context user is used first, and
            // the current claims principal only when there is none.
            var userInfo = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

            //Clear out the existing audit. We want the latest object changes.
            this.auditItems.Clear();
            // Without either row there is nothing to compare, and the list stays empty.
            if (this.Row == null && this.originalRow == null) 
                return;

            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectType = AuditLog.GetLoggingType(this.LoggingType);
            // Taken from the live row when there is one, otherwise from the snapshot.
            var objectId = (this.Row != null) ? this.Row.id : this.originalRow.id;

            //New object
            if (this.originalRow == null)
            {
                // New object: all seven fields are logged with logAll true, so empty values are
                // recorded too. The Guid? overload handles id because its old value is a null
                // Guid?.
                AddAuditItemIfRequired(userInfo, objectId, objectType, "id", AuditLogControlIds.NetworkConfiguration.Id, oldValue:default(System.Guid?), newValue:this.Row.id, logAll: true, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "networkDescription", AuditLogControlIds.NetworkConfiguration.NetworkDescription, oldValue:null, newValue:this.Row.networkDescription, logAll: true, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "networkType", AuditLogControlIds.NetworkConfiguration.NetworkType, oldValue:null, newValue:this.Row.networkType, logAll: true, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "networkSSID", AuditLogControlIds.NetworkConfiguration.NetworkSSID, oldValue:null, newValue:this.Row.networkSSID, logAll: true, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "networkKey", AuditLogControlIds.NetworkConfiguration.NetworkKey, oldValue:null, newValue:this.Row.networkKey, logAll: true, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "modSyncState", AuditLogControlIds.NetworkConfiguration.ModSyncState, oldValue:null, newValue:this.Row.modSyncState, logAll: true, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "isDeleted", AuditLogControlIds.NetworkConfiguration.IsDeleted, oldValue:null, newValue:this.Row.isDeleted, logAll: true, auditLogActionId:auditLogActionId);
            }
            //Delete
            else if (this.Row == null || hardDelete)
            {
                // Delete, chosen when the live row is gone or hardDelete is set: each old value is
                // paired with an empty new value.
                AddAuditItemIfRequired(userInfo, objectId, objectType, "id", AuditLogControlIds.NetworkConfiguration.Id, oldValue:this.originalRow.id, newValue:default(System.Guid?), logAll: true, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "networkDescription", AuditLogControlIds.NetworkConfiguration.NetworkDescription, oldValue:this.originalRow.networkDescription, newValue:null, logAll: true, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "networkType", AuditLogControlIds.NetworkConfiguration.NetworkType, oldValue:this.originalRow.networkType, newValue:null, logAll: true, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "networkSSID", AuditLogControlIds.NetworkConfiguration.NetworkSSID, oldValue:this.originalRow.networkSSID, newValue:null, logAll: true, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "networkKey", AuditLogControlIds.NetworkConfiguration.NetworkKey, oldValue:this.originalRow.networkKey, newValue:null, logAll: true, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "modSyncState", AuditLogControlIds.NetworkConfiguration.ModSyncState, oldValue:this.originalRow.modSyncState, newValue:null, logAll: true, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "isDeleted", AuditLogControlIds.NetworkConfiguration.IsDeleted, oldValue:this.originalRow.isDeleted, newValue:null, logAll: true, auditLogActionId:auditLogActionId);
            }
            //Update
            else
            {
                // Update: logAll is false, so only fields whose string forms differ are kept. For
                // example, changing the description from "Ward A" to "Ward B" and nothing else
                // produces exactly one entry.
                AddAuditItemIfRequired(userInfo, objectId, objectType, "id", AuditLogControlIds.NetworkConfiguration.Id, oldValue:this.originalRow.id, newValue:this.Row.id, logAll: false, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "networkDescription", AuditLogControlIds.NetworkConfiguration.NetworkDescription, oldValue:this.originalRow.networkDescription, newValue:this.Row.networkDescription, logAll: false, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "networkType", AuditLogControlIds.NetworkConfiguration.NetworkType, oldValue:this.originalRow.networkType, newValue:this.Row.networkType, logAll: false, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "networkSSID", AuditLogControlIds.NetworkConfiguration.NetworkSSID, oldValue:this.originalRow.networkSSID, newValue:this.Row.networkSSID, logAll: false, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "networkKey", AuditLogControlIds.NetworkConfiguration.NetworkKey, oldValue:this.originalRow.networkKey, newValue:this.Row.networkKey, logAll: false, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "modSyncState", AuditLogControlIds.NetworkConfiguration.ModSyncState, oldValue:this.originalRow.modSyncState, newValue:this.Row.modSyncState, logAll: false, auditLogActionId:auditLogActionId);
                AddAuditItemIfRequired(userInfo, objectId, objectType, "isDeleted", AuditLogControlIds.NetworkConfiguration.IsDeleted, oldValue:this.originalRow.isDeleted, newValue:this.Row.isDeleted, logAll: false, auditLogActionId:auditLogActionId);
            }
        }

        /// <summary>
        /// Formats both values with the invariant culture so that numbers, booleans and dates
        /// compare the same way under any thread culture. For example, a bool true becomes "True".
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, System.Guid objectId, string objectType, string objectProperty, System.Guid auditLogControlId, object oldValue, object newValue, bool logAll, System.Guid? auditLogActionId = null)
        {
            // Null becomes an empty string, so on update a change between null and an empty string
            // compares equal and is not logged.
            var strOldValue = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            var strNewValue = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

            // logAll forces an entry even when old and new strings match. The new and delete
            // branches use it to record every field.
            if (logAll || (strOldValue != strNewValue))
            {
                var item = new AuditLog.LogItems(
                    objectId,
                    identity,
                    auditLogControlId,
                    objectProperty,
                    strOldValue,
                    strNewValue,
                    SystemClock.Instance.GetCurrentInstant(),
                    auditLogActionId: auditLogActionId);

                this.auditItems.Add(item);
            }
        }

        /// <summary>
        /// Chosen for Guid and Guid? arguments. It also passes the new Guid as newValueObjectId,
        /// which the object overload does not.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, System.Guid objectId, string objectType, string objectProperty, System.Guid auditLogControlId, System.Guid? oldValue, System.Guid? newValue, bool logAll, System.Guid? auditLogActionId = null)
        {
            // Guid.ToString() gives the standard hyphenated form, and a missing value becomes an
            // empty string.
            var strOldValue = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var strNewValue = newValue.HasValue ? newValue.Value.ToString() : string.Empty;

            if (logAll || (strOldValue != strNewValue))
            {
                var item = new AuditLog.LogItems(
                    objectId,
                    identity,
                    auditLogControlId,
                    objectProperty,
                    strOldValue,
                    strNewValue,
                    SystemClock.Instance.GetCurrentInstant(),
                    newValueObjectId: newValue,
                    auditLogActionId: auditLogActionId);


                this.auditItems.Add(item);
            }
        }
    }
}
