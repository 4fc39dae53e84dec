/*
 * Wraps one stored name/value setting row in a domain object that tracks whether it is new or
 * edited, and writes audit entries when it is saved or deleted. The static CreateNew overloads
 * turn typed values into the stored string and mark the object new. Select, GetByName and Load
 * read rows through Database.Instance.Configuration and wrap each one together with a snapshot of
 * the loaded row. Save and Delete first build audit items by comparing the current row with that
 * snapshot, then call insert, update or delete. Save refreshes the snapshot afterwards, so later
 * saves compare against what was last written.
 */
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;

namespace Silhouette.DataAccess.Domain
{
    public class Configuration : IDomainObject
        , IVersioned, INonSoftDeletableDomainObject
    {
        /// <summary>
        /// Reused buffer of pending audit entries; PopulateAuditItems clears it before each fill,
        /// so it only holds the entries of the most recent audited Save or Delete.
        /// </summary>
        private List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();

        /// <summary>
        /// Private so instances come only from CreateNew or Load, which set the row and the IsNew
        /// flag together.
        /// </summary>
        private Configuration() {}

        public static Configuration CreateNew(string name, string value)
        {
            // Assigns the row field directly rather than the Row property, so no snapshot is taken
            // and originalRow stays null; that null is what makes the first audited save log every
            // field as an insert.
            var configuration = new Configuration
                                    {
                                        IsNew = true,
                                        row = new Configuration_rowdata
                                                  {
                                                      name = name,
                                                      value = value,
                                                  }
                                    };
            return configuration;
        }

        public static Configuration CreateNew(string name, bool value)
        {
            // The stored text for the flag comes from ConfigurationConstants, and BooleanValue
            // reads it back with the matching FromBooleanDbValue.
            return Configuration.CreateNew(name, ConfigurationConstants.ToBooleanDbValue(value));
        }

        public static Configuration CreateNew(string name, int value)
        {
            // Formatted with the invariant culture so the stored text does not depend on the
            // current thread culture.
            return Configuration.CreateNew(name, value.ToString(CultureInfo.InvariantCulture));
        }
        public static Configuration CreateNew(string name, double value)
        {
            // Invariant formatting keeps a dot as the decimal separator, e.g. 2.5 is stored as
            // "2.5" even where the current culture would write "2,5".
            return Configuration.CreateNew(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public static Configuration CreateNew(string name, Guid? value)
        {
            // A null Guid? formats as an empty string, so a missing value is stored as "" rather
            // than null; a set value uses the default hyphenated Guid format.
            return Configuration.CreateNew(name, value.ToString());
        }

        public static Configuration CreateNew(string name, int? value)
        {
            string stringValue;

            // A null input is stored as an empty string through the coalesce below, e.g. null
            // gives "" and 42 gives "42".
            if (!value.HasValue)
            {
                stringValue = null;
            }
            else
            {
                stringValue = value.GetValueOrDefault().ToString(CultureInfo.InvariantCulture);
            }
            return Configuration.CreateNew(name, stringValue ?? String.Empty);
        }

        public static List<Configuration> Select()
        {
            // Wraps each row with Load, so every returned object carries its own snapshot for
            // dirty tracking and auditing.
            return Database.Instance.Configuration.select().Select(Load).ToList();
        }

        public static List<Configuration> Select(string nameStartsWith)
        {
            // Fetches all rows and filters in memory with an ordinal case-insensitive prefix
            // match, e.g. "smtp" matches both "SMTP.Host" and "smtpPort".
            return Database.Instance.Configuration.select().Where(c => c.name.StartsWith(nameStartsWith, StringComparison.OrdinalIgnoreCase)).Select(Load).ToList();
        }

        public static Configuration GetByName(string name)
        {
            // Returns null when no row is found, because Load maps a null row to null.
            return Load(Database.Instance.Configuration.GetByName(name));
        }

        public static bool BooleanValue(string name)
        {
            // A setting that does not exist reads as false instead of throwing.
            var item = Configuration.Load(Database.Instance.Configuration.GetByName(name));
            return (item != null) && ConfigurationConstants.FromBooleanDbValue(item.Value);
        }

        #region Fields

        private Configuration_rowdata row;
        /// <summary>
        /// Snapshot of the row as last loaded or saved, null for an unsaved object; IsDirty and the
        /// audit diff compare against it.
        /// </summary>
        private Configuration_rowdata originalRow;

        #endregion

        #region Properties

        public Guid Id
        {
            get { return this.Row.id; }
        }


        public string Name
        {
            get
            {
                return this.row.name;
            }
        }

        public string Value
        {
            get
            {
                return this.row.value;
            }
            // Only changes the in-memory row; nothing is written until Save, and IsDirty reports
            // the change against the snapshot.
            set
            {
                this.row.value = value;
            }
        }

        public LoggingType LoggingType
        {
            // PopulateAuditItems turns this into the audit object type string.
            get { return LoggingType.Configuration; }
        }

        #endregion

        #region Row

        /// <summary>
        /// The underlying row data.
        /// </summary>
        public Configuration_rowdata Row
        {
            get
            {
                return this.row;
            }

            // Only an object that is not new gets a cloned snapshot, so later edits through Value
            // do not alter it; Load depends on IsNew being false when it sets this.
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

        #endregion

        /// <summary>
        /// Gets a reversible value to indicate the version of the database object.
        /// </summary>
        public long Version
        {
            // Derived from the server change timestamp, so the version moves whenever the server
            // records a new change time for the row.
            get { return this.Row.serverChangeDate.ToUnixTimeTicks(); }
        }

        /// <summary>
        /// Gets a value to determine if this instance is new.
        /// </summary>
        public bool IsNew { get; protected set; }

        public bool IsDirty
        {
            get
            {
                // A new object is always dirty; otherwise the current row is compared with the
                // snapshot through the row type's Equals.
                bool result = this.IsNew;
                // ReSharper disable SimplifyConditionalTernaryExpression
                result = (result) ? result : (row.Equals(this.originalRow) == false);
                // ReSharper restore SimplifyConditionalTernaryExpression
                return result;
            }

        }
        #region public static bool IsUndefinedId(Guid id)
        /// <summary>
        /// Method to determine if a GUID is the "undefined id" value.
        /// </summary>
        /// <returns></returns>
        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }
        #endregion


        #region public static Configuration Load(Guid id)
        public static Configuration Load(Guid id)
        {
            // Looks the row up by id and returns null when none is found.
            return Load(Database.Instance.Configuration.select(id));
        }
        #endregion


        #region public static Configuration Load(Configuration_rowdata row)
        public static Configuration Load(Configuration_rowdata row)
        {
            if (row == null)
            {
                return null;
            }
            var obj = new Configuration();
            // Setting Row while IsNew is still false stores a snapshot, so a freshly loaded object
            // is not new and starts clean.
            obj.Row = row;
            return obj;
        }
        #endregion

        public void Save(bool logChanges)
        {
            // Audit entries are built and written before the database call, so they describe the
            // pending change before the insert or update runs.
            if (logChanges)
            {
                this.PopulateAuditItems(hardDelete:false);

                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }
            if (this.IsNew)
            {
                try
                {
                    Database.Instance.Configuration.insert(this.Row);
                }
                catch (Exception)
                {
                    throw;
                }
                // Cleared only after insert returns, so an insert that throws leaves the object
                // new and a retry inserts again.
                this.IsNew = false;
            }
            else
            {
                Database.Instance.Configuration.update(this.Row);
            }
            // Refreshing the snapshot makes IsDirty false and makes the next audited save compare
            // against the row just written.
            this.originalRow = row.Clone(false);
        }

        #region public Delete overrides
        public void Delete()
        {
            // Audit logging is on by default.
            this.Delete(true);
        }

        public void Delete(bool logChanges)
        {
            if (logChanges)
            {
                // Passing hardDelete true sends a loaded object down the delete branch, which logs
                // every original field with an empty new value.
                this.PopulateAuditItems(hardDelete: true);

                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            // The row is always removed permanently; this type has no soft delete.
            Database.Instance.Configuration.delete(this.Row.id, hardDelete:true);
        }
        #endregion


        private void PopulateAuditItems(bool hardDelete)
        {
            // Prefers the user on the ambient AuditContext and falls back to the current claims
            // principal.
            var identity = (AuditContext.Current?.User) ?? ClaimsPrincipal.Current.GetAuditLogUser();

            this.auditItems.Clear();

            // With neither a current row nor a snapshot there is nothing to compare, so the buffer
            // stays empty.
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            string objectType = AuditLog.GetLoggingType(this.LoggingType);
            // Uses the current id when a row exists, otherwise the snapshot's id.
            Guid objectId = (this.Row != null) ? this.Row.id : this.originalRow.id;

            // only log entire original vs all populated new values Insert or Delete
            if (this.originalRow == null) // INSERT
            {
                // No snapshot means the row has never been saved, so each of the five fields is
                // logged with an empty old value.
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.Configuration.Id, null, this.Row.id, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "name", AuditLogControlIds.Configuration.Name, null, this.Row.name, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "value", AuditLogControlIds.Configuration.Value, null, this.Row.value, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.Configuration.ModSyncState, null, this.Row.modSyncState, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "syncAllowed", AuditLogControlIds.Configuration.SyncAllowed, null, this.Row.syncAllowed, logAll: true, auditLogActionId: auditLogActionId);
            }
            else if (this.Row == null || hardDelete) // DELETE Will log all fields
            {
                // Every original field is logged with an empty new value, whether or not it
                // changed.
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id", AuditLogControlIds.Configuration.Id, this.originalRow.id, null, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "name", AuditLogControlIds.Configuration.Name, this.originalRow.name, null, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "value", AuditLogControlIds.Configuration.Value, this.originalRow.value, null, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState", AuditLogControlIds.Configuration.ModSyncState, this.originalRow.modSyncState, null, logAll: true, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "syncAllowed", AuditLogControlIds.Configuration.SyncAllowed, this.originalRow.syncAllowed, null, logAll: true, auditLogActionId: auditLogActionId);
            }
            // Update will log audit for fields that have changed
            else
            {
                // With logAll false only fields whose invariant string forms differ are logged,
                // e.g. a value going from "10" to "12" yields one entry and an unchanged name
                // none.
                this.AddAuditItemIfRequired(identity, objectId, objectType, "id",  AuditLogControlIds.Configuration.Id, this.originalRow.id, this.Row.id, logAll: false, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "name",  AuditLogControlIds.Configuration.Name, this.originalRow.name, this.Row.name, logAll: false, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "value",  AuditLogControlIds.Configuration.Value, this.originalRow.value, this.Row.value, logAll: false, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "modSyncState",  AuditLogControlIds.Configuration.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, logAll: false, auditLogActionId: auditLogActionId);
                this.AddAuditItemIfRequired(identity, objectId, objectType, "syncAllowed",  AuditLogControlIds.Configuration.SyncAllowed, this.originalRow.syncAllowed, this.Row.syncAllowed, logAll: false, auditLogActionId: auditLogActionId);
            }
        }

        /// <summary>
        /// Converts each side with the invariant culture, null becoming an empty string, and adds
        /// an entry when logAll is set or the strings differ; booleans compare as "True"/"False",
        /// and the entry is stamped with the current system-clock instant.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldStr = (oldValue != null) ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            var newStr = (newValue != null) ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;

            if (logAll || oldStr != newStr)
            {
                var auditItem = new AuditLog.LogItems(
                    objectId, identity, auditLogControlId, objectProperty,
                    oldStr,
                    newStr,
                    SystemClock.Instance.GetCurrentInstant(),
                    null,
                    auditLogActionId);
                this.auditItems.Add(auditItem);
            }
        }
        /// <summary>
        /// Guid and Guid? arguments bind to this overload; it compares the default Guid text and
        /// also passes the new Guid into the entry, where the object overload passes null.
        /// </summary>
        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldStr = (oldValue.HasValue) ? oldValue.Value.ToString() : string.Empty;
            var newStr = (newValue.HasValue) ? newValue.Value.ToString() : string.Empty;

            if (logAll || oldStr != newStr)
            {
                var auditItem = new AuditLog.LogItems(
                    objectId, identity, auditLogControlId, objectProperty,
                    oldStr,
                    newStr,
                    SystemClock.Instance.GetCurrentInstant(),
                    newValue,
                    auditLogActionId);
                this.auditItems.Add(auditItem);
            }
        }

    }
}
