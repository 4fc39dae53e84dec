using System;
using Silhouette.DataAccess.Domain.RowClasses;
using Microsoft.Win32;
using Silhouette.Common.Crypto;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Security.Claims;
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Framework;
using Silhouette.Shared.Security;
using VirtualPathUtility = System.Web.VirtualPathUtility;

namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// Domain Class EnvironmentVariable
    /// </summary>
    public class EnvironmentVariable : IDomainObject, INonSoftDeletableDomainObject, IVersioned
    {
        private EnvironmentVariable_rowdata row;
        private EnvironmentVariable_rowdata originalRow;
        private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
        /// <summary>
        /// When assigned, this replaces the Database.Instance lookup in Get, for example in setup
        /// code that reads settings over its own connection.
        /// </summary>
        public static Func<string, string> GetDatabaseValue { get; set; }

        // ReSharper disable once MemberCanBePrivate.Global
        public static string GetDatabaseValueDirect(string connectionString, string variableName)
        {
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                // The name is passed as a parameter, not concatenated into the SQL. It returns
                // null when no row matches, and the cast throws if the column is not text.
                using (var sqlCommand = new SqlCommand("SELECT value FROM EnvironmentVariable WHERE name = @variable", sqlConnection))
                {
                    sqlCommand.Parameters.AddWithValue("variable", variableName);
                    return (string)sqlCommand.ExecuteScalar();
                }
            }
        }
        
        // ReSharper disable once MemberCanBePrivate.Global
        protected static bool IsSet(string variableName)
        {
            // Machine-level variables are read with the "SILHOUETTE_" prefix, so SMTPEnabled is
            // read from SILHOUETTE_SMTPEnabled. An empty value counts as not set, unlike in Get.
            var registryValue = Environment.GetEnvironmentVariable("SILHOUETTE_" + variableName, EnvironmentVariableTarget.Machine);
            var databaseRow = Database.Instance.EnvironmentVariable.GetValueByName(variableName);

            // Both sources are always queried, even when the environment variable alone would
            // decide the result.
            return !String.IsNullOrEmpty(registryValue) || !String.IsNullOrEmpty(databaseRow);
        }

        // ReSharper disable once MemberCanBePrivate.Global
        protected static TReturnType Get<TReturnType>(string variableName, bool environmentVariableOverridesDatabaseValue)
        {
            return Get<TReturnType>(variableName, default(TReturnType), environmentVariableOverridesDatabaseValue);
        }

        // ReSharper disable once MemberCanBePrivate.Global
        protected static TReturnType Get<TReturnType>(string variableName, TReturnType defaultValue, bool environmentVariableOverridesDatabaseValue)
        {
            bool valueFromDatabase;
            return Get<TReturnType>(variableName, out valueFromDatabase, defaultValue, environmentVariableOverridesDatabaseValue);
        }

        
        // ReSharper disable once MemberCanBePrivate.Global
        protected static TReturnType Get<TReturnType>(string variableName, out bool valueFromDatabase, TReturnType defaultValue, bool environmentVariableOverridesDatabaseValue)
        {
            var registryValue = Environment.GetEnvironmentVariable("SILHOUETTE_" + variableName, EnvironmentVariableTarget.Machine);
            string databaseValue;
            if (GetDatabaseValue != null)
            {
                databaseValue = GetDatabaseValue(variableName);
            }
            else
            {
                databaseValue = Database.Instance.EnvironmentVariable.GetValueByName(variableName); // If null is returned is is because the row did not exist in the table.
            }
            string value = null;
            if (environmentVariableOverridesDatabaseValue)
            {
                // Only null falls through to the other source; an empty string from the preferred
                // source still wins over the other source's value.
                value = registryValue ?? databaseValue;
            }
            else
            {
                value = databaseValue ?? registryValue;
            }
            
            // This is a value comparison, so when both sources hold the same text it reports true
            // even if the environment variable was the one chosen.
            valueFromDatabase = value == databaseValue;

            if (value == null)
            {
                return defaultValue;
            }
            // Conversion uses the current culture and throws on unparsable text, for example "abc"
            // read as int. An empty stored string is not null, so it is converted instead of
            // falling back to the default.
            return (TReturnType) Convert.ChangeType(value, typeof(TReturnType));
        }

        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once MethodOverloadWithOptionalParameter
        protected static void Set<TVarType>(string variableName, TVarType value)
        {
            // An upsert by name: it updates the row when one exists and otherwise inserts a new
            // row. It always saves without audit logging.
            var item = Load(Database.Instance.EnvironmentVariable.LoadByName(variableName));
            if (item == null)
            {
                item = new EnvironmentVariable
                {
                    Row = new EnvironmentVariable_rowdata
                    {
                        name = variableName,
                        value = null
                    },
                    IsNew = true
                };
            }

            // A null value is stored as an empty string, so later reads convert "" rather than
            // returning the default.
            item.Row.value = value != null ? value.ToString() : string.Empty;
            item.Save(false);
        }
        #region MailSettings


        /// <summary>
        /// Property SMTPSettingsSpecified. Used to determine whether to enable the mail configuration panel.
        /// This will always be true, but we want maintain some backwards compatibility with the installer logic.
        /// </summary>
        public static bool SMTPSettingsSpecified => IsSet("SMTPEnabled");

        /// <summary>
        /// Property SMTPEnabled. A setting denoting whether SMTP is to be configured or not.
        /// Note: previously the SMTPSettingsSpecified field was used for this check. Since we can no longer install the SMTP settings, this will always be true.
        /// Note the logic for getting the value of this variable is different - if this returns false then the server will assume SMTP is not available.
        /// </summary>
        public static bool SMTPEnabled
        {
            // The database value is preferred and the environment variable is only the fallback; a
            // missing value reads as false, meaning SMTP is treated as unavailable.
            get { return Get<bool>("SMTPEnabled", false, false); }
            set { Set("SMTPEnabled", value); }
        }

        /// <summary>
        /// Property SMTPServer.
        /// </summary>
        public static string SMTPServer
        {
            get { return Get<string>("SMTPServer", false); }
            set { Set("SMTPServer", value); }
        }

        /// <summary>
        /// Property SMTPPort.
        /// </summary>
        public static int SMTPPort
        {
            // Falls back to port 25 only when neither source holds a value.
            get { return Get<int>("SMTPPort", 25, false); }
            set { Set("SMTPPort", value); }
        }

        /// <summary>
        /// Property SMTPUseSSL.
        /// </summary>
        public static bool SMTPUseSSL
        {
            get { return Get<bool>("SMTPUseSSL", false); }
            set { Set("SMTPUseSSL", value); }
        }

        /// <summary>
        /// Property SMTPUsername.
        /// </summary>
        public static string SMTPUsername
        {
            get { return Get<string>("SMTPUsername", false); }
            set { Set("SMTPUsername", value); }
        }

        /// <summary>
        /// Property SMTPPassword.
        /// </summary>
        public static string SMTPPassword
        {
            get
            {
                bool valueFromDatabase;
                // Only a value read from the database is treated as encrypted; a value from the
                // environment variable is returned as stored.
                var clearTextPassword = Get<string>("SMTPPassword", out valueFromDatabase, string.Empty, false);
                if (!valueFromDatabase)
                {
                    return clearTextPassword;
                }
                //the database string is encrypted
                return TwoWayStringEncryption.DecryptString(clearTextPassword);
            }

            // Always encrypts before storing, which keeps it consistent with the getter's decrypt
            // step for database values.
            set
            {
                var encryptedPassword = TwoWayStringEncryption.EncryptString(value);
                Set("SMTPPassword", encryptedPassword);
            }
        }



        /// <summary>
        /// Property SMTPReplyToAddress.
        /// </summary>
        public static string SMTPReplyToAddress
        {
            get { return Get<string>("SMTPReplyToAddress", false); }
            set { Set("SMTPReplyToAddress", value); }
        }
        #endregion

        /// <summary>
        /// Property Hosted.
        /// Enabler for hosted mode - backwards compatibility. Whilst we no longer need hosted mode, this setting must remain for compatibility with the Remote Sync Service.
        /// RSS will use this setting to enabler/disable various features when performing queries for User/Encounter/Rights reports.
        /// </summary>
        public static bool Hosted { get { return Get<bool>("Hosted", true); } set { Set("Hosted", value); } }

        /// <summary>
        /// The Root URl - this is the base of every TK URL used in Web.Config and for the Sync Service.
        /// This is currently only used by the rsssetup. However, if running in RSS-only mode you
        /// will need to change it. This property setter is therefore exposed to support using
        /// the updating this value where EnvironmentVariables have already been loaded.
        /// </summary>
        public static string RootUrl
        {
            get { return Get<string>("RootUrl", false); }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new InvalidOperationException("RootUrl cannot be null");
                }
                var url = VirtualPathUtility.AppendTrailingSlash(value.Trim());
                using (var connection = Database.Instance.GetConnection())
                {
                    using (var command = connection.Connection.CreateCommand())
                    {
                        command.CommandText = "sp_setRootUrl";
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.AddParameterWithValue("@rootUrl", System.Data.DbType.String, url);
                        command.ExecuteNonQuery();
                    }
                }
                

            }
        }

        /// <summary>
        /// Setting for proxy.
        /// </summary>
        public static string ProxyUrl { get { return Get<string>("ProxyUrl", false); } set { Set("ProxyUrl", value); } }

        /// <summary>
        /// Setting for hosted admin email addresses.
        /// </summary>
        public static string HostedAdminEmailAddresses { get { return Get<string>("HostedAdminEmailAddresses", false); } set { Set("HostedAdminEmailAddresses", value); } }


        public static class DatabaseExport
        {
            /// <summary>
            /// Toggles database export.
            /// </summary>
            public static bool Enabled
            {
                get { return Get<bool>("DatabaseExportEnabled", false); }
                set { Set("DatabaseExportEnabled",value);}
            }
            /// <summary>
            /// Number of days between database export runs.
            /// </summary>
            public static int Interval {
                // With no value in either source this reads as 0.
                get { return Get<int>("DatabaseExportInterval", false); }
                set { Set("DatabaseExportInterval", value); }
            }
        }

        public static class DataArchive
        {
            /// <summary>
            /// Toggles data archive. Disabled by default.
            /// </summary>
            public static bool Enabled {
                get { return Get<bool>("DataArchiveEnabled", false); }
                set { Set("DataArchiveEnabled", value); }
            }
            /// <summary>
            /// The location to output data archive data.
            /// </summary>
            public static string OutputLocation {
                get { return Get<string>("DataArchiveOutputLocation", false); }
                set { Set("DataArchiveOutputLocation", value); }
            }
        }

        public static class QrCode
        {
            /// <summary>
            /// Setting for QR Code Encryption key.
            /// </summary>
            public static AESThenHMACEncryptionKey EncryptionKey
            {
                get
                {
                    // A null or empty stored key falls back to AESThenHMACEncryptionKey.Default.
                    var key = Get<string>("QrCode_EncryptionKey", false);
                    return string.IsNullOrEmpty(key) 
                        ? AESThenHMACEncryptionKey.Default
                        : new AESThenHMACEncryptionKey(key);
                }
                // Stored in the key's string form, which the getter passes back to the
                // AESThenHMACEncryptionKey constructor.
                set { Set("QrCode_EncryptionKey", value.ToString()); }
            }
        }

        #region ISilhouetteDomainObject members

        public Guid Id => this.Row.id;

        public LoggingType LoggingType => DataAccess.Domain.LoggingType.EnvironmentVariable;

        public EnvironmentVariable_rowdata Row
        {
            get
            {
                return this.row;
            }

            internal set
            {
                this.row = value;
                // Same rule as EncounterAttribute: IsNew must be set before Row, or a snapshot is
                // taken and the first save is audited as an update.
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

        public long Version => Row.serverChangeDate.ToUnixTimeTicks();

        public bool IsNew { get; protected set; }

        public bool IsDirty { get { return this.IsNew || !this.row.Equals(this.originalRow); } }

        public static bool IsUndefinedId(Guid id)
        {
            return id.Equals(Guid.Empty);
        }

        /// <summary>
        /// Loads the object with the given id.
        /// Returns null if the give id was not found in the database.
        /// </summary>
        /// <param name="id">The id to load.</param>
        /// <returns>The object with the gven id.</returns>
        // ReSharper disable once UnusedMember.Global
        public static EnvironmentVariable Load(Guid id)
        {
            return Load(Database.Instance.EnvironmentVariable.select(id));
        }

        /// <summary>
        /// Creates an object from the given Row clss.
        /// Waring this method will not load any related rows from the database, hence any
        /// methods of the created class relying on these rows will fail.
        /// </summary>
        /// <param name="row">row data to load into the object.</param>
        /// <returns>The object with the given row data.</returns>
        public static EnvironmentVariable Load(EnvironmentVariable_rowdata row)
        {
            if (row == null)
            {
                return null;
            }
            var result = new EnvironmentVariable();
            result.Row = row;
            return result;
        }

        /// <summary>
        /// Saves the EnvironmentVariable_rowdata
        /// </summary>
        /// <param name="logChanges">When true, the changes made to this instance will be logged to the Audit Log.</param>
        public void Save(bool logChanges)
        {
            if (logChanges)
            {
                this.PopulateAuditItems(false);
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }
            // Audit entries are written before the insert or update, so a failed write still
            // leaves them in the log.
            if (this.IsNew)
            {
                try
                {
                    Database.Instance.EnvironmentVariable.insert(this.Row);
                }
                catch (Exception)
                {
                    throw;
                }
                this.IsNew = false;
            }
            else
            {
                Database.Instance.EnvironmentVariable.update(this.Row);
            }
            this.originalRow = this.row.Clone(false);
        }

        public void Delete()
        {
            this.Delete(true);
        }

        /// <summary>
        /// Deletes the EnvironmentVariable from the EnvironmentVariable table.
        /// </summary>
        /// <param name="logChanges">When true, the changes made to this instance will be logged to the Audit Log.</param>
        public void Delete(bool logChanges)
        {
            if (logChanges)
            {
                this.PopulateAuditItems(true);
                if (this.auditItems.Count > 0)
                {
                    AuditLog.LogChanges(this.auditItems);
                }
            }

            // Always a hard delete, since this type is not soft-deletable, and the audit pass logs
            // every field's old value.
            Database.Instance.EnvironmentVariable.delete(this.Row.id, true);
        }

        private void PopulateAuditItems(bool hardDelete)
        {
            var loggedInUser = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();
            this.auditItems.Clear();
            // Nothing is logged when the object has neither a current row nor a snapshot.
            if (this.Row == null && this.originalRow == null)
            {
                return;
            }
            var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
            var objectType = AuditLog.GetLoggingType(this.LoggingType);
            var objectId = this.Row != null ? this.Row.id : this.originalRow.id;
            if (this.originalRow == null)
            {
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "id", AuditLogControlIds.EnvironmentVariable.Id, null, this.Row.id, true, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "name", AuditLogControlIds.EnvironmentVariable.Name, null, this.Row.name, true, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "value", AuditLogControlIds.EnvironmentVariable.Value, null, this.Row.value, true, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "modSyncState", AuditLogControlIds.EnvironmentVariable.ModSyncState, null, this.Row.modSyncState, true, auditLogActionId);
            }
            else if (this.Row == null || hardDelete)
            {
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "id", AuditLogControlIds.EnvironmentVariable.Id, this.originalRow.id, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "name", AuditLogControlIds.EnvironmentVariable.Name, this.originalRow.name, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "value", AuditLogControlIds.EnvironmentVariable.Value, this.originalRow.value, null, true, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "modSyncState", AuditLogControlIds.EnvironmentVariable.ModSyncState, this.originalRow.modSyncState, null, true, auditLogActionId);
            }
            else
            {
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "id", AuditLogControlIds.EnvironmentVariable.Id, this.originalRow.id, this.Row.id, false, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "name", AuditLogControlIds.EnvironmentVariable.Name, this.originalRow.name, this.Row.name, false, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "value", AuditLogControlIds.EnvironmentVariable.Value, this.originalRow.value, this.Row.value, false, auditLogActionId);
                this.AddAuditItemIfRequired(loggedInUser, objectId, objectType, "modSyncState", AuditLogControlIds.EnvironmentVariable.ModSyncState, this.originalRow.modSyncState, this.Row.modSyncState, false, auditLogActionId);
            }
        }

        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, object oldValue, object newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldValueString = oldValue != null ? Convert.ToString(oldValue, CultureInfo.InvariantCulture) : string.Empty;
            var newValueString = newValue != null ? Convert.ToString(newValue, CultureInfo.InvariantCulture) : string.Empty;
            if (logAll || oldValueString != newValueString)
            {
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), null, auditLogActionId);
                this.auditItems.Add(item);
            }
        }

        private void AddAuditItemIfRequired(AuditLogUser identity, Guid objectId, string objectType, string objectProperty, Guid auditLogControlId, Guid? oldValue, Guid? newValue, bool logAll, Guid? auditLogActionId = null)
        {
            var oldValueString = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
            var newValueString = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
            if (logAll || oldValueString != newValueString)
            {
                var item = new AuditLog.LogItems(objectId, identity, auditLogControlId, objectProperty, oldValueString, newValueString, SystemClock.Instance.GetCurrentInstant(), newValue, auditLogActionId);
                this.auditItems.Add(item);
            }
        }
        #endregion
    }
}
