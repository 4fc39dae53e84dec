/*
 * Administers one client database on a SQL Server instance: creating, attaching, detaching,
 * backing up, restoring, dropping and checking state. The constructor fixes the client database
 * name and derives a master connection string; every DDL statement then runs from master through
 * ExecuteNonQuery, which opens a fresh connection per call. Only DeleteAllData and the index
 * helpers connect to the client database itself, via GetConnectionString. Identifiers and literals
 * spliced into SQL text go through EscapeIdentifier and EscapeLiteral, while lookups in
 * sys.databases bind the name as a parameter. Data and log files always live at
 * databaseFileFolder\DatabaseName.mdf and .ldf, which create, attach, restore and file deletion
 * all share.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using log4net;
using Silhouette.Common;

namespace Silhouette.DataAccess.Framework
{
    public sealed class ClientDatabaseMaintenance : IClientDatabaseMaintenance
    {
        /// <summary>
        /// One logger shared by all instances; ExecuteNonQuery logs every statement it runs at
        /// debug level.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ClientDatabaseMaintenance));

        /// <summary>
        /// Folder holding the .mdf and .ldf files; only checked for existence when creating or
        /// restoring, not here.
        /// </summary>
        private readonly string databaseFileFolder;
        /// <summary>
        /// Same server and credentials as the caller's string but with Initial Catalog forced to
        /// master, so DDL never holds a session inside the database it alters or drops.
        /// </summary>
        private readonly string masterConnectionString;

        /// <summary>
        /// An explicit databaseName wins over the connection string's catalog. For example "Initial
        /// Catalog=ClientA" with no override gives DatabaseName "ClientA"; with an override of
        /// "ClientB" it gives "ClientB" whatever the catalog says.
        /// </summary>
        public ClientDatabaseMaintenance(string connectionString, string databaseFileFolder, string databaseName = null)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }
            this.databaseFileFolder = databaseFileFolder ?? throw new ArgumentNullException("databaseFileFolder");

            var sqlConnString = new SqlConnectionStringBuilder(connectionString);
            if (string.IsNullOrEmpty(databaseName))
            {
                DatabaseName = sqlConnString.InitialCatalog;
                // Without an override, a missing catalog or master itself is refused, so later
                // DROP or RESTORE statements cannot target the master database through this path.
                if (string.IsNullOrEmpty(DatabaseName) || "master".Equals(DatabaseName, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Connection string did not contain valid client database name");
                }
            }
            else
            {
                DatabaseName = databaseName;
            }

            // Swapping the catalog happens after DatabaseName is read, so the builder's original
            // catalog is no longer available except through DatabaseName.
            sqlConnString.InitialCatalog = "master";
            masterConnectionString = sqlConnString.ConnectionString;
        }

        public string DatabaseName { get; }

        public void CreateDatabase()
        {
            // Checked up front because CREATE DATABASE would otherwise fail on the server with a
            // less direct error about the file path.
            if (!Directory.Exists(databaseFileFolder))
            {
                throw new DirectoryNotFoundException(databaseFileFolder);
            }

            var query = GenerateCreateDatabaseQuery(false);
            ExecuteNonQuery(query, null);
            // Discards every pooled connection in the process, so later connections to the newly
            // created database are opened fresh rather than reused from earlier pools.
            SqlConnection.ClearAllPools();

            Log.DebugFormat("Successfully created client database '{0}'. Database primary data file location: {1}", DatabaseName, databaseFileFolder);
        }

        public void DisableNonClusteredIndexes()
        {
            IndexHelper(indexHelper => { indexHelper.DisableAllIndexes(); });
        }

        public void RebuildNonClusteredIndexes()
        {
            IndexHelper(indexHelper => { indexHelper.RebuildAllIndexes(); });
        }

        /// <summary>
        /// Opens a connection to the client database, hands it to the action, and closes it
        /// afterwards. Exceptions are logged and not rethrown, so callers of the disable and
        /// rebuild methods get no failure signal.
        /// </summary>
        private void IndexHelper(Action<TableIndexHelper> action)
        {
            try
            {
                using (var connection = new SqlConnection(GetConnectionString()))
                {
                    connection.Open();
                    var indexHelper = new TableIndexHelper(connection);
                    action(indexHelper);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error with index maintenance", ex);
            }
        }

        public void BackupDatabase(string destination)
        {
            if (string.IsNullOrWhiteSpace(destination))
            {
                throw new ArgumentNullException("destination");
            }
            // The 2-minute timeout becomes a CommandTimeout of 120 seconds in ExecuteNonQuery; the
            // name is bracket-escaped and the path quote-escaped.
            var query = "BACKUP DATABASE [" + EscapeIdentifier(DatabaseName) + "] TO DISK='" + EscapeLiteral(destination) + "'";
            ExecuteNonQuery(query, TimeSpan.FromMinutes(2));
            Log.DebugFormat("Successfully backed up client database '{0}' to destination '{1}'", DatabaseName, destination);
        }

        public void RestoreDatabase(string backUpFilePath)
        {
            if (string.IsNullOrWhiteSpace(backUpFilePath))
            {
                throw new ArgumentNullException("backUpFilePath");
            }

            if (!File.Exists(backUpFilePath))
            {
                throw new ArgumentException("File '" + backUpFilePath + "' does not exist.");
            }

            if (!Directory.Exists(databaseFileFolder))
            {
                throw new DirectoryNotFoundException("The new location path '" + databaseFileFolder + "' does not exist.");
            }

            // Any existing database with this name is forced to single user and dropped first, so
            // RESTORE does not collide with it and its files.
            DropDatabaseIfExists(true);
            var (newMdfLocation, newLdfLocation) = GetDatabaseFilePaths();

            // The MOVE clauses name logical files SilhouetteData and Silhouettelog, the same
            // logical names GenerateCreateDatabaseQuery gives; a backup whose logical names differ
            // will fail here.
            var query =
                $"RESTORE DATABASE [{EscapeIdentifier(DatabaseName)}] FROM DISK='{EscapeLiteral(backUpFilePath)}' WITH RECOVERY, MOVE 'SilhouetteData' TO '{EscapeLiteral(newMdfLocation)}', MOVE 'Silhouettelog' TO '{EscapeLiteral(newLdfLocation)}'";
            ExecuteNonQuery(query, TimeSpan.FromMinutes(2));

            Log.DebugFormat("Successfully restored client database '{0}' from file '{1}'.  Moved the .mdf and .ldf files to {2}\\{0}", DatabaseName, backUpFilePath, databaseFileFolder);
        }

        /// <summary>
        /// Both paths are built from the folder and DatabaseName, e.g. folder C:\Data and name
        /// ClientA give C:\Data\ClientA.mdf and C:\Data\ClientA.ldf.
        /// </summary>
        private (string mdfFile, string ldfFile) GetDatabaseFilePaths()
        {
            var mdfFile = Path.Combine(databaseFileFolder, DatabaseName + ".mdf");
            var ldfFile = Path.Combine(databaseFileFolder, DatabaseName + ".ldf");
            return (mdfFile, ldfFile);
        }

        public void DropDatabaseIfExists(bool setSingleUser = true)
        {
            // SINGLE_USER WITH ROLLBACK IMMEDIATE rolls back and disconnects other sessions so
            // DROP is not blocked by open connections; with false it is omitted and any open
            // connection makes the drop fail.
            var setSingleUserStmt = setSingleUser ? "ALTER DATABASE [" + EscapeIdentifier(DatabaseName) + "] SET SINGLE_USER WITH ROLLBACK IMMEDIATE" : string.Empty;
            // The whole batch is guarded by IF EXISTS, so calling it for a missing database
            // succeeds and still logs the success message below.
            var sql = $@"IF EXISTS(select name from sys.databases where name = '{EscapeLiteral(DatabaseName)}')
                      BEGIN
                         {setSingleUserStmt}
                         DROP DATABASE [{EscapeIdentifier(DatabaseName)}]
                      END";
            ExecuteNonQuery(sql, null);

            Log.DebugFormat("Successfully dropped client database: '{0}'", DatabaseName);
        }
        public DatabaseStatus GetDatabaseStatus()
        {
            string sql = "select state_desc FROM sys.databases where name = @db";
            using (var conn = new SqlConnection(masterConnectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Parameters.AddWithValue("@db", DatabaseName);
                    var result = cmd.ExecuteScalar();
                    // No row means the database is absent, giving a null string and thus
                    // DoesNotExist.
                    return MapStringToDatabaseStatus(result as string);
                }
            }
        }

        /// <summary>
        /// Rebuilds a connection string pointing at the client database, using the master string as
        /// the base so it carries the same server and credentials.
        /// </summary>
        private string GetConnectionString()
        {
            var builder = new SqlConnectionStringBuilder(masterConnectionString) { InitialCatalog = DatabaseName };
            return builder.ConnectionString;
        }

        /// <summary>
        /// Runs on the client database itself; when upgrade is true the schema is upgraded on that
        /// connection before the data is cleared.
        /// </summary>
        public void DeleteAllData(bool upgrade = false)
        {
            using (var connection = new SqlConnection(GetConnectionString()))
            {
                connection.Open();

                if (upgrade)
                {
                    var upgrader = new DatabaseUpgrader(connection, null, DatabaseUpgraderType.SilhouetteConnectSyncing, null, null);
                    upgrader.UpgradeSchema(true);
                }

                DatabaseCleanup.DeleteAllData(connection, false, null);
            }
        }

        public void AttachDatabase()
        {
            var (newMdfLocation, newLdfLocation) = GetDatabaseFilePaths();
            // Both files must be present, since FOR ATTACH takes the data file and log file from
            // these exact paths.
            if (!File.Exists(newMdfLocation) || !File.Exists(newLdfLocation))
            {
                throw new InvalidOperationException("Cannot attach database as files do not exist.");
            }

            var query = GenerateCreateDatabaseQuery(true);

            ExecuteNonQuery(query, null);
        }

        public void DetachDatabase()
        {
            // sp_detach_db removes the database from the instance but leaves its files on disk, so
            // AttachDatabase can later reattach them from the same paths. Single-user mode is set
            // first so open connections do not block the detach.
            var detachSql = $@"IF EXISTS(select name from sys.databases where name = '{EscapeLiteral(DatabaseName)}')
BEGIN
ALTER DATABASE [{EscapeIdentifier(DatabaseName)}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;
exec sp_detach_db '{EscapeLiteral(DatabaseName)}'
END";
            ExecuteNonQuery(detachSql, null);

            Log.DebugFormat("Successfully detached client database '{0}'", DatabaseName);
        }

        public bool Exists()
        {
            var countSql = @"select Count(name) from sys.databases where name = @db";

            using (var conn = new SqlConnection(masterConnectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = countSql;
                    cmd.Parameters.AddWithValue("@db", DatabaseName);
                    // The unboxing cast relies on Count returning an Int32; any nonzero count
                    // means a database with this name is attached.
                    var result = (int)cmd.ExecuteScalar();
                    return result != 0;
                }
            }
        }

        public bool DatabaseFilesExist()
        {
            var (newMdfLocation, newLdfLocation) = GetDatabaseFilePaths();
            return File.Exists(newMdfLocation) && File.Exists(newLdfLocation);
        }

        /// <summary>
        /// Refused while the database is attached, because the instance holds its files open;
        /// detach or drop it first.
        /// </summary>
        public void DeleteDatabaseFiles()
        {
            if (Exists())
            {
                throw new InvalidOperationException("Cannot delete the mdf/ldf files as the database exists on the sql instance");
            }

            var (newMdfLocation, newLdfLocation) = GetDatabaseFilePaths();

            FileUtil.DeleteFileBestEffort(newMdfLocation);
            FileUtil.DeleteFileBestEffort(newLdfLocation);
        }

        public bool IsDatabaseInSingleUserMode()
        {
            var sql = @"SELECT user_access_desc FROM sys.databases WHERE name = @db";
            using (var conn = new SqlConnection(masterConnectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Parameters.AddWithValue("@db", DatabaseName);
                    // When no database matches, ExecuteScalar returns null and the comparison
                    // below yields false.
                    var result = (string)cmd.ExecuteScalar();
                    return string.Equals(result, "SINGLE_USER", StringComparison.OrdinalIgnoreCase);
                }
            }
        }

        public void SetDatabaseModeToMultiUser()
        {
            // ROLLBACK IMMEDIATE ends any open transactions of other sessions so the mode change
            // is not blocked.
            var sql = $"ALTER DATABASE [{EscapeIdentifier(DatabaseName)}] SET MULTI_USER WITH ROLLBACK IMMEDIATE";
            ExecuteNonQuery(sql, null);
        }

        /// <summary>
        /// Returns null only for SqlException from connecting or querying; any other exception type
        /// propagates to the caller.
        /// </summary>
        private DatabaseUtil.SqlServerVersionDetails SqlServerInstanceVersionDetails()
        {
            DatabaseUtil.SqlServerVersionDetails sqlVersionDetails;
            try
            {
                // The sql version information comes from the master db as we do not want to create the client db in order to determine the sql version
                using (var connection = new SqlConnection(masterConnectionString))
                {
                    connection.Open();
                    Log.Debug("Successfully connected to SQL Server Instance master DB");
                    sqlVersionDetails = DatabaseUtil.GetSqlServerInformation(connection);
                }
            }
            catch (SqlException ex)
            {
                Log.Error("Unable to connect to sql server instance ", ex);
                return null;
            }

            return sqlVersionDetails;
        }

        /// <summary>
        /// An empty string signals that the instance could not be reached.
        /// </summary>
        public string SqlServerInstanceVersion()
        {
            var sqlVersionDetails = SqlServerInstanceVersionDetails();
            if (sqlVersionDetails == null)
            {
                return string.Empty;
            }
            return sqlVersionDetails.Version;
        }

        /// <summary>
        /// Returns false both when the instance cannot be reached and when its version is not
        /// supported; only the second case is logged here, the first already being logged by
        /// SqlServerInstanceVersionDetails.
        /// </summary>
        public bool SqlInstanceIsConnectable()
        {
            var sqlVersionDetails = SqlServerInstanceVersionDetails();

            if (sqlVersionDetails == null)
            {
                return false;
            }

            if (!sqlVersionDetails.IsSupportedBySilhouette)
            {
                Log.ErrorFormat("Unsupported SQL Server version: '{0}'", sqlVersionDetails.Version);
                return false;
            }

            Log.InfoFormat("Connected to SQL Server version '{0}'", sqlVersionDetails.Version);
            return true;
        }

        /// <summary>
        /// RESTORE with RECOVERY and no FROM clause brings a database left in the RESTORING state
        /// online without reading a backup.
        /// </summary>
        public void RecoverDatabaseInRestoringState()
        {
            var query = $"RESTORE DATABASE [{EscapeIdentifier(DatabaseName)}] WITH RECOVERY";
            ExecuteNonQuery(query, null);
        }

        /// <summary>
        /// Every call opens its own master connection, so statements from separate calls never
        /// share a transaction. A null timeout leaves the provider's default; failures are logged
        /// with the SQL text and rethrown unchanged.
        /// </summary>
        private void ExecuteNonQuery(string commandText, TimeSpan? commandTimeout = null)
        {
            try
            {
                using (var connection = new SqlConnection(masterConnectionString))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        if (commandTimeout != null)
                        {
                            // TotalSeconds is truncated to whole seconds, e.g. 2 minutes becomes
                            // 120.
                            command.CommandTimeout = (int)commandTimeout.Value.TotalSeconds;
                        }

                        command.CommandText = commandText;
                        Log.DebugFormat("Sql: '{0}'", commandText);
                        command.ExecuteNonQuery();
                    }

                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to execute the following non query: " + commandText, ex);
                throw;
            }
        }

        public bool CurrentLoginIsMemberOfSysAdminRole()
        {
            using (var connection = new SqlConnection(masterConnectionString))
            {
                connection.Open();
                
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = string.Format("SELECT IS_SRVROLEMEMBER ('sysadmin');");
                    var val = command.ExecuteScalar();

                    // Returns 1 for role member, 0 for not a role member, and NULL for not a valid login or role.
                    if (val == DBNull.Value || val == null)
                    {
                        Log.Error("Sql login is not valid, or is not a member of the sysadmin role)");
                        return false;
                    }

                    // IS_SRVROLEMEMBER returns an int, so the unboxing cast matches the value 0 or
                    // 1 left after the null check.
                    var num = (int)val;
                    if (num == 0)
                    {
                        Log.Error("Sql login is not a member of sysadmin role");
                        return false;
                    }

                    Log.Debug("Verified SQL Server login is a member of the sysadmin role");

                    return true;
                }
            }
        }

        /// <summary>
        /// Produces the CREATE DATABASE text with fixed logical names SilhouetteData and
        /// Silhouettelog; with forAttach the server uses the existing files at those paths instead
        /// of creating new ones.
        /// </summary>
        private string GenerateCreateDatabaseQuery(bool forAttach)
        {
            var (newMdfLocation, newLdfLocation) = GetDatabaseFilePaths();

            var createSql = $@" CREATE DATABASE [{EscapeIdentifier(DatabaseName)}] ON PRIMARY
	                            (
                                  NAME=SilhouetteData,
		                              FILENAME = '{EscapeLiteral(newMdfLocation)}'
                              )
                             LOG ON
                              (
                                NAME = Silhouettelog,
                                FILENAME = '{EscapeLiteral(newLdfLocation)}'
                              )";
            if (forAttach)
            {
                createSql += " FOR ATTACH";
            }

            return createSql;
        }

        /// <summary>
        /// Doubles closing brackets for use inside [...], e.g. a]b becomes a]]b so [a]]b] names the
        /// database a]b.
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            return name.Replace("]", "]]");
        }

        /// <summary>
        /// Doubles single quotes for use inside a '...' literal, e.g. O'Brien becomes O''Brien.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Maps sys.databases state_desc text case-insensitively; null or empty means no matching
        /// database, and any value not listed is logged and reported as Unknown.
        /// </summary>
        private static DatabaseStatus MapStringToDatabaseStatus(string status)
        {
            if (string.IsNullOrEmpty(status))
            {
                return DatabaseStatus.DoesNotExist;
            }
           
            if ("ONLINE".Equals(status, StringComparison.OrdinalIgnoreCase))
            {
                return DatabaseStatus.Online;
            }
            
            if ("OFFLINE".Equals(status, StringComparison.OrdinalIgnoreCase))
            {
                return DatabaseStatus.Offline;
            }

            if ("RECOVERING".Equals(status, StringComparison.OrdinalIgnoreCase))
            {
                return DatabaseStatus.Recovering;
            }

            if ("RESTORING".Equals(status, StringComparison.OrdinalIgnoreCase))
            {
                return DatabaseStatus.Restoring;
            }

            if ("SUSPECT".Equals(status, StringComparison.OrdinalIgnoreCase))
            {
                return DatabaseStatus.Suspect;
            }
            
            if ("EMERGENCY".Equals(status, StringComparison.OrdinalIgnoreCase))
            {
                return DatabaseStatus.EmergencyMode;
            }

            if ("RECOVERY_PENDING".Equals(status, StringComparison.OrdinalIgnoreCase))
            {
                return DatabaseStatus.RecoveryPending;
            }

            Log.ErrorFormat("Unknown database status found: '{0}'", status);
            return DatabaseStatus.Unknown;
        }
    }
}
