/*
 * Brings a SQL Server database schema up to a target version by chaining upgrade steps that it
 * finds through reflection. Construction scans the executing assembly for classes that carry
 * DatabaseUpgradeItemAttribute with an IsConnect flag matching the upgrader type. It creates each
 * one and keys it in a sorted list by the version it upgrades from, while tracking the highest
 * version any step reaches. UpgradeSchema reads the stored version and refuses one newer than that
 * maximum. For SilhouetteConnect types it may first pull data out of a legacy SQL-CE file, then
 * hands off to UpdateToVersion, which runs one item per current version inside a single
 * transaction. The connection must already be open, because commands and BeginTransaction run on
 * it directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using log4net;

using Silhouette.Common;
using Silhouette.Common.Data;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Implementation.SchemaUpgrade;

namespace Silhouette.DataAccess.Framework
{
    public sealed class DatabaseUpgrader
    {
        /// <summary>
        /// Static, so it is shared by every instance. It is invoked before each upgrade step with
        /// the connection, the open transaction and the version about to be upgraded.
        /// </summary>
        private static Action<IDbConnection, IDbTransaction, Version> preUpgradeAction;
        /// <summary>
        /// Highest UpgradedSchemaVersion among the attributes matching this upgrader type, or 0.0
        /// when none match.
        /// </summary>
        private readonly Version latestUpgradedSchemaVersion;

        private readonly SqlConnection connection;
        private readonly string commonProgramDataDirectory;
        private readonly string userProgramDataRootDirectory;
        /// <summary>
        /// Upgrade items keyed by the schema version they start from. UpdateToVersion and
        /// CheckUpgradePrecondition find the next step by the current version, so each start
        /// version may appear at most once.
        /// </summary>
        private readonly SortedList<Version, DatabaseUpgradeItem> schemaVersions;

        private readonly ILog log;
        private readonly IMigrateData databaseMigration;
        private readonly IVerifyMigrations migrationVerifier;
        private readonly DatabaseUpgraderType upgraderType;

        public static Action<IDbConnection, IDbTransaction, Version> PreUpgradeAction
        {
            // Falls back to a no-op, so assigning null restores the default on the next read
            // instead of leading to a call on null.
            get => preUpgradeAction ?? (preUpgradeAction = (c, t, v) => { });
            set => preUpgradeAction = value;
        }

        /// <summary>
        /// Only the connection is required, and a null log becomes a NullLogger. The assembly scan
        /// runs here, so a malformed version string or a repeated start version in an attribute
        /// surfaces as a constructor exception.
        /// </summary>
        public DatabaseUpgrader(
            SqlConnection connection,
            string commonProgramDataDirectory,
            DatabaseUpgraderType upgraderType,
            string userProgramDataRootDirectory = null,
            ILog log = null)
        {
            this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
            this.databaseMigration = new DatabaseMigration();
            this.migrationVerifier = new DatabaseMigrationVerifier();
            this.commonProgramDataDirectory = commonProgramDataDirectory;
            this.upgraderType = upgraderType;

            // Upgrades wil also be installed for Silhouette Convert as well since the program data directory is shared
            // between Silhouette Central and Silhouette Convert. So make sure to only install the database upgrades
            // specific to SilhouetteConnect.
            this.userProgramDataRootDirectory = upgraderType == DatabaseUpgraderType.SilhouetteConnectSyncing ?
                userProgramDataRootDirectory : null;

            this.log = log ?? new NullLogger();

            this.schemaVersions = new SortedList<Version, DatabaseUpgradeItem>();
            // The list is passed by ref so that GetLatestSchemaVersion fills this instance's list
            // while it computes the maximum version.
            this.latestUpgradedSchemaVersion = GetLatestSchemaVersion(upgraderType, ref this.schemaVersions);

            this.log.InfoFormat("loaded [{0}] Schema Upgrade items...", this.schemaVersions.Count);
        }

        /// <summary>
        /// Walks the same chain of items that UpgradeSchema would run, from the stored version to
        /// target (by default the latest), and returns the first missing precondition any item
        /// reports, or None. A stored version that no item starts from throws KeyNotFoundException
        /// from the SortedList indexer. Example: stored 1.0, items 1.0→1.1 and 1.1→2.0, target 2.0:
        /// both items are asked in order unless the first already reports something.
        /// </summary>
        public MissingUpgradePrecondition CheckUpgradePrecondition(
            Version target = null, bool? creatingNewDatabaseOverride = null)
        {
            // The override wins; otherwise a database without a Version table counts as new.
            var creatingNewDatabase = creatingNewDatabaseOverride ?? this.IsCreatingNewDatabase();
            var version = DatabaseHelper.GetCurrentSchemaVersion(this.connection);
            target = target ?? this.LatestDatabaseSchemaVersion;
            while (version != target)
            {
                DatabaseUpgradeItem upgradeItem = this.schemaVersions[version];
                MissingUpgradePrecondition result = upgradeItem.MissingUpgradePrecondition(
                    this.commonProgramDataDirectory,
                    this.userProgramDataRootDirectory,
                    creatingNewDatabase,
                    this.connection,
                    this.upgraderType);
                if (result != MissingUpgradePrecondition.None)
                {
                    return result;
                }

                version = upgradeItem.UpgradedSchemaVersion;
            }

            return MissingUpgradePrecondition.None;
        }

        /// <summary>
        /// Abstraction to check if there is a schema that needs to be upgraded
        /// </summary>
        public bool NeedsUpgrade()
        {
            return NeedsUpgrade(this.connection, this.upgraderType);
        }

        /// <summary>
        /// Returns every version an item upgrades to that lies above currentVersion, in ascending
        /// order. For example, items reaching 1.1, 2.0 and 3.0 with current 1.1 give [2.0, 3.0].
        /// </summary>
        public IReadOnlyList<Version> GetPossibleUpgradeTargets(Version currentVersion)
        {
            return this.schemaVersions
                .Values
                .Select(upgrade => upgrade.GetUpgradedSchemaVersion())
                .Where(v => v > currentVersion)
                .OrderBy(v => v)
                .ToArray();
        }

        /// <summary>
        /// Opens and disposes its own connection, so callers need only a connection string.
        /// </summary>
        public static bool NeedsUpgrade(string connectionString, DatabaseUpgraderType upgraderType)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                return NeedsUpgrade(connection, upgraderType);
            }
        }

        /// <summary>
        /// Compares with !=, so a database newer than any known item also reports true.
        /// </summary>
        private static bool NeedsUpgrade(IDbConnection connection, DatabaseUpgraderType upgraderType)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            var databaseVersion = DatabaseHelper.GetCurrentSchemaVersion(connection);

            // A null list tells GetLatestSchemaVersion to compute only the maximum, without
            // creating any upgrade item.
            SortedList<Version, DatabaseUpgradeItem> schemaVersions = null;
            var latestUpgradedSchemaVersion = GetLatestSchemaVersion(upgraderType, ref schemaVersions);
            return latestUpgradedSchemaVersion != databaseVersion;
        }

        /// <summary>
        /// Creates matching upgrade items only when schemaVersions is non-null, and each one needs
        /// a public parameterless constructor for Activator.CreateInstance. A repeated
        /// OriginalSchemaVersion makes SortedList.Add throw ArgumentException. Example: a Central
        /// upgrader with attributes 1.0→1.1 and 1.1→2.0 (IsConnect false) plus 1.1→1.2 (IsConnect
        /// true) ends with keys 1.0 and 1.1 and returns 2.0.
        /// </summary>
        private static Version GetLatestSchemaVersion(
            DatabaseUpgraderType upgraderType,
            ref SortedList<Version, DatabaseUpgradeItem> schemaVersions)
        {
            bool isSilhouetteConnect = upgraderType.IsSilhouetteConnect();
            Version latestUpgradedSchemaVersion = new Version("0.0");
            foreach (Type type in GetTypes())
            {
                var attributes = type.GetCustomAttributes(typeof(DatabaseUpgradeItemAttribute), false);

                // Note: A version "item" has multiple attributes for each combination of upgraderType. This is to
                // distinguish whether this item is upgraded by SilhouetteCentral or SilhouetteConnect.
                if (attributes != null && attributes.Length > 0)
                {
                    foreach (DatabaseUpgradeItemAttribute attribute in attributes)
                    {
                        // Attributes for the other product are skipped, so one class can register
                        // different version pairs for SilhouetteCentral and SilhouetteConnect.
                        if (attribute.IsConnect == isSilhouetteConnect)
                        {
                            if (schemaVersions != null)
                            {
                                var instance = (DatabaseUpgradeItem)Activator.CreateInstance(type);
                                var schemaVersion = new Version(attribute.OriginalSchemaVersion);
                                schemaVersions.Add(schemaVersion, instance);
                            }

                            var upgradedSchemaVersion = new Version(attribute.UpgradedSchemaVersion);
                            if (upgradedSchemaVersion > latestUpgradedSchemaVersion)
                            {
                                latestUpgradedSchemaVersion = upgradedSchemaVersion;
                            }
                        }
                    }
                }
            }

            return latestUpgradedSchemaVersion;
        }

        /// <summary>
        /// Turns a ReflectionTypeLoadException into an ApplicationException. Its message lists each
        /// loader exception, plus the fusion log for file-not-found cases, and the original is kept
        /// as the inner exception.
        /// </summary>
        private static Type[] GetTypes()
        {
            try
            {
                return Assembly.GetExecutingAssembly().GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                StringBuilder builder = new StringBuilder();
                foreach (Exception exSub in ex.LoaderExceptions)
                {
                    builder.AppendLine(exSub.Message);
                    if (exSub is FileNotFoundException exFileNotFound && !string.IsNullOrEmpty(exFileNotFound.FusionLog))
                    {
                        builder.AppendLine("Fusion Log:");
                        builder.AppendLine(exFileNotFound.FusionLog);
                    }

                    builder.AppendLine();
                }

                string errorMessage = builder.ToString();
                throw new ApplicationException(errorMessage, ex);
            }
        }

        public Version LatestDatabaseSchemaVersion => this.latestUpgradedSchemaVersion;

        /// <summary>
        /// Creates (or updates) the Silhouette database in SQL Express.
        ///
        /// If a SQL-CE Database is detected, it will be used to update SQL Express.
        /// </summary>
        /// <returns>The database schema version that was upgraded to, or 0.0 if there is no SQL-CE database.</returns>
        public Version UpgradeSchema(
            bool cleanUpSqlCeFiles = true,
            bool verifyRows = false,
            Version target = null,
            bool? creatingNewDatabaseOverride = null)
        {
            // This decision, based on whether the Version table exists, governs the MinorVersion
            // step below. The override replaces it only afterwards, before it reaches the upgrade
            // steps.
            bool creatingNewDatabase = this.IsCreatingNewDatabase();
            var version = new Version(0, 0);

            if (!creatingNewDatabase)
            {
                using (var cmd = this.connection.CreateCommand())
                {
                    // Older Version tables may lack MinorVersion. It is added with default 0 so
                    // that existing rows read as minor version 0 before the current version is
                    // fetched.
                    cmd.CommandText =
                        "SELECT COUNT(COLUMN_NAME) FROM information_schema.columns WHERE TABLE_NAME = 'Version' AND COLUMN_NAME = 'MinorVersion'";
                    bool versionHasMinorVersion = ((int)cmd.ExecuteScalar()) == 1;
                    if (!versionHasMinorVersion)
                    {
                        cmd.CommandText =
                            "ALTER TABLE Version ADD MinorVersion int NOT NULL DEFAULT(0)";
                        cmd.ExecuteNonQuery();
                    }
                }

                version = DatabaseHelper.GetCurrentSchemaVersion(this.connection);

                this.log.InfoFormat("Current Schema Version {0}", version);
            }

            if (creatingNewDatabaseOverride != null)
            {
                creatingNewDatabase = creatingNewDatabaseOverride.Value;
            }

            // A stored version above every known target cannot be handled by these items, and this
            // call always throws.
            if (version > this.latestUpgradedSchemaVersion)
            {
                this.ThrowIncompatibleVersionException(version);
            }

            target = target ?? this.latestUpgradedSchemaVersion;
            // The legacy SQL-CE path applies only to SilhouetteConnect types with a program data
            // directory. A null directory goes straight to the plain upgrade in the else branch.
            if (this.upgraderType.IsSilhouetteConnect() && this.commonProgramDataDirectory != null)
            {
                string sqlcePath = Path.Combine(
                    this.commonProgramDataDirectory,
                    "Data",
                    "Silhouette.sdf");
                // Only databases below major version 18 take data from an existing SQL-CE file; a
                // new database reads as 0.0 and so qualifies. The flag is then forced to false
                // because the copied data makes the database non-empty.
                if (version.Major < 18 &&
                    File.Exists(sqlcePath))
                {
                    creatingNewDatabase = false;

                    string sqlceConnectionString = GetSqlceConnectionString(sqlcePath);

                    // The older SilhouetteConnect and SilhouetteStandalone versions of production
                    // do not support tissue types.  If a tissue type data has created by another product,
                    // then don't let the VM upgrade (it may delete that data and it certainly won't work
                    // with the old production code).
                    if (this.CompactDatabaseContainsTissueTypeData(sqlceConnectionString))
                    {
                        throw new TissueTypeDataNotSupportedException();
                    }

                    // Upgrade the SQL-CE database to the latest version (we are going to copy them all the way to
                    // the current version [this.latestUpgradedSchemaVersion]).
                    version = this.CopyDataToSqlExpress(
                        sqlceConnectionString,
                        sqlcePath,
                        version,
                        false,
                        verifyRows);

                    // Preconditions are checked after the copy, starting from the version the copy
                    // reached and before the remaining steps. A gap throws instead of continuing.
                    var migrationPrecondition = this.CheckUpgradePrecondition();
                    if (migrationPrecondition != MissingUpgradePrecondition.None)
                    {
                        throw new MissingUpgradePreconditionException(migrationPrecondition);
                    }
                }

                // Ensure that the current database version matches the SQL-CE version
                version = this.UpdateToVersion(version, creatingNewDatabase, target);

                // On this path the deletion runs whenever the flag is set, whether or not a SQL-CE
                // file was migrated above.
                if (cleanUpSqlCeFiles)
                {
                    this.DeleteSqlCompactDbAndBackups(sqlcePath);
                }
            }
            else
            {
                version = this.UpdateToVersion(version, creatingNewDatabase, target);
            }

            // Runs after every upgrade path; it only logs an error and never throws.
            this.CheckDefaultSchema();
            return version;
        }

        private void CheckDefaultSchema()
        {
            // Uses a separate connection built from the same connection string rather than the
            // upgrader's connection.
            using (var connection = new SqlConnection(this.connection.ConnectionString))
            {
                connection.Open();
                using (var command = new SqlCommand("SELECT SCHEMA_NAME() AS DefaultSchema", connection))
                {
                    var defaultSchema = command.ExecuteScalar() as string;
                    if (defaultSchema != "dbo")
                    {
                        this.log.ErrorFormat("Default schema is not set to dbo. Current schema: {0}", defaultSchema);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the legacy BoundryFragment table has an isTissueFragment column
        /// and at least one row sets it to 1.
        /// </summary>
        private bool CompactDatabaseContainsTissueTypeData(string sqlceConnectionString)
        {
            using (var sqlceConnection = new SqlCeConnection(sqlceConnectionString))
            {
                sqlceConnection.Open();

                // Checks for the column first so that the count query is not run against SQL-CE
                // schemas that lack it.
                using (var command = new SqlCeCommand(
                    "select COUNT(*) from Information_SCHEMA.columns where Table_name='BoundryFragment' and column_name='isTissueFragment'",
                    sqlceConnection))
                {
                    int result = (int)command.ExecuteScalar();
                    if (result == 0)
                    {
                        return false;
                    }
                }

                using (var command =
                    new SqlCeCommand("SELECT COUNT(id) FROM BoundryFragment WHERE isTissueFragment = 1", sqlceConnection))
                {
                    int result = (int)command.ExecuteScalar();
                    return result > 0;
                }
            }
        }

        /// <summary>
        /// Checks if the database is being created new (i.e. it has version of 0.0)
        /// </summary>
        /// <returns>True if creating new database, false if database already exists</returns>
        private bool IsCreatingNewDatabase()
        {
            // A database counts as new exactly when it has no Version table.
            return !DatabaseHelper.DoesVersionTableExist(this.connection);
        }

        /// <summary>
        /// Removes every *.sdf file in Data\Backup under the common program data directory, then
        /// the main SQL-CE file, each delete being best effort.
        /// </summary>
        private void DeleteSqlCompactDbAndBackups(string sqlcePath)
        {
            string backupPath = Path.Combine(
                this.commonProgramDataDirectory,
                "Data",
                "Backup");
            if (Directory.Exists(backupPath))
            {
                foreach (string fileName in Directory.GetFiles(backupPath, "*.sdf"))
                {
                    this.log.DebugFormat("Deleted SQL-CE backup {0}", fileName);
                    FileUtil.DeleteFileBestEffort(fileName);
                }
            }

            this.log.DebugFormat("Deleted SQL-CE database {0}", sqlcePath);
            FileUtil.DeleteFileBestEffort(sqlcePath);
        }

        private static string GetSqlceConnectionString(string dataSource)
        {
            return
                $"data source=\"{dataSource}\"; encryption mode=platform default; password=\"<SQLCE_PASSWORD>\"";
        }

        /// <summary>
        /// First brings SQL Express up to the SQL-CE file's own schema version so both stores share
        /// a schema. It then copies the data across and verifies it, handing verifyRows to the
        /// verifier. It returns the version SQL Express reached, which becomes the start for the
        /// remaining steps in UpgradeSchema.
        /// </summary>
        private Version CopyDataToSqlExpress(
            string sqlceConnectionString,
            string sqlcePath,
            Version version,
            bool creatingNewDatabase,
            bool verifyRows)
        {
            using (var sqlceConnection = new SqlCeConnection(sqlceConnectionString))
            {
                sqlceConnection.Open();

                var sqlceVersion = DatabaseHelper.GetCurrentSchemaVersion(sqlceConnection);

                this.log.Info(
                    $"SQL-CE detected at {sqlcePath}.  Upgrading SQL Express to match the version of SQL-CE. Version: {sqlceVersion}");
                version = this.UpdateToVersion(version, creatingNewDatabase, sqlceVersion);
                this.log.Info($"SQL Express is now at version {version}");

                this.databaseMigration.MigrateDataToSqlExpress(sqlceConnection, this.connection);
                this.migrationVerifier.VerifyData(sqlceConnection, this.connection, verifyRows);
            }

            return version;
        }

        /// <summary>
        /// Applies upgrade items one after another, each returning the version it produced, until
        /// the version is no longer below target. All steps share one ReadCommitted transaction, so
        /// an exception before Commit leaves none of them applied once the transaction is disposed.
        /// Example: version 1.0, target 2.0, items 1.0→1.1 and 1.1→2.0: two steps run, then
        /// functions are installed if 2.0 is the latest.
        /// </summary>
        private Version UpdateToVersion(Version version, bool creatingNewDatabase, Version target)
        {
            // Returns early without opening a transaction, so functions, procedures and audit
            // control records are not touched when nothing needs upgrading.
            if (version == target)
            {
                return version;
            }

            using (var transaction = this.connection.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                while (version < target)
                {
                    DatabaseUpgradeItem upgradeItem;
                    // A version that no item starts from means the chain cannot continue, so the
                    // whole transaction is abandoned.
                    if (this.schemaVersions.ContainsKey(version))
                    {
                        upgradeItem = this.schemaVersions[version];
                    }
                    else
                    {
                        string errorString = this.upgraderType == DatabaseUpgraderType.SilhouetteCentral
                            ? "SilhouetteCentral"
                            : "SilhouetteConnect";
                        throw new DatabaseVersionException(
                            $"Incompatible database version {version} detected. " +
                            $"This version of {errorString} cannot upgrade from this version. ");
                    }

                    PreUpgradeAction(this.connection, transaction, version);

                    version = upgradeItem.Upgrade(
                        this.connection,
                        transaction,
                        this.commonProgramDataDirectory,
                        this.userProgramDataRootDirectory,
                        creatingNewDatabase,
                        this.upgraderType);
                    this.log.InfoFormat("executed upgrade {0}", upgradeItem.GetType());
                }

                // Functions and stored procedures are installed only when upgrading all the way to
                // the latest version. Intermediate targets, such as the SQL-CE version during a
                // copy, leave them out.
                bool atTargetVersion = target == this.LatestDatabaseSchemaVersion;
                if (atTargetVersion)
                {
                    this.log.Info("installing database functions and stored procedures...");

                    var databaseScriptInstaller = new DatabaseFunctionAndProcedureInstaller(
                        this.connection,
                        transaction,
                        this.upgraderType);
                    databaseScriptInstaller.Run();

                    this.log.Info("installed database functions and stored procedures");
                }

                // Runs inside the same transaction on every call that gets past the early return.
                AuditLogControlRecordCreation.EnsureRecordsExist(this.connection, transaction);

                transaction.Commit();
            }

            return version;
        }

        /// <summary>
        /// Always throws. Any upgrader type other than SilhouetteCentral is named SilhouetteConnect
        /// in the message.
        /// </summary>
        public void ThrowIncompatibleVersionException(Version actualDbSchemaVersion)
        {
            string errorString = this.upgraderType == DatabaseUpgraderType.SilhouetteCentral
                ? "SilhouetteCentral"
                : "SilhouetteConnect";
            throw new DatabaseVersionException(
                $"Incompatible database version {actualDbSchemaVersion} detected. " + $"This version of {errorString} " +
                $"only knows about version {this.latestUpgradedSchemaVersion}. " +
                "Please change your database or install a different software version.");
        }
    }
}
