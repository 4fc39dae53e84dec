/*
 * Applies one schema upgrade step to a database and supplies the SQL and file helpers that upgrade
 * subclasses call from OnUpgrade. A caller runs MissingUpgradePrecondition or Upgrade first. Both
 * store the connection, directories, new-database flag and upgrader type on the instance, and
 * every helper later reads that shared state. Upgrade also stores the transaction, which each
 * command it builds is enlisted in. Upgrade disables SQL triggers on central databases and runs
 * the subclass's OnUpgrade. It then re-enables the triggers and records the returned version in
 * the VERSION table. The target version comes from a DatabaseUpgradeItemAttribute on the concrete
 * subclass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using Silhouette.Common;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Repositories;

namespace Silhouette.DataAccess.Framework
{
    /// <summary>
    /// Base for one upgrade step; a subclass overrides OnUpgrade (and optionally
    /// OnMissingUpgradePrecondition) and carries a DatabaseUpgradeItemAttribute naming the version
    /// it produces.
    /// </summary>
    internal abstract class DatabaseUpgradeItem
    {
        /// <summary>
        /// Seconds given to IDbCommand.CommandTimeout on every command built here, so one statement
        /// may run for up to an hour before the provider aborts it.
        /// </summary>
        internal const int DatabaseUpgradeSqlCommandTimeout = 3600;
        internal const int DefaultFillFactor = 80;

        /// <summary>
        /// One static logger shared by every upgrade subclass, keyed to this base type rather than
        /// the subclass.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(typeof(DatabaseUpgradeItem));

        /// <summary>
        /// These three fields stay null until Upgrade or MissingUpgradePrecondition assigns them;
        /// every helper below reads them, so no helper may run before one of those entry points.
        /// </summary>
        private IDbConnection connection;
        private string dataRootDirectory;
        private string userProgramDataDirectory;

        /// <summary>
        /// Upgrades the schema in the target database to a newer version.
        /// Do NOT close the database connection as the calling code might need it
        /// </summary>
        /// <returns>Schema Version after upgrading.</returns>
        protected abstract Version OnUpgrade();

        /// <summary>
        /// The schema version that will be applied to the database if this upgrader is run, even if the schema is not changed.
        /// </summary>
        public Version UpgradedSchemaVersion
        {
            // Read through GetUpgradedSchemaVersion each time, so the value reflects the attribute
            // on the runtime subclass type.
            get
            {
                return GetUpgradedSchemaVersion();
            }
        }

        public string DataRootDirectory
        {
            get => this.dataRootDirectory;
        }

        public string UserProgramDataDirectory
        {
            get
            {
                // Only the Connect syncing upgrader receives a meaningful user program-data
                // directory; every other upgrader type gets an exception instead of a possibly
                // meaningless value.
                if (this.UpgradeType != DatabaseUpgraderType.SilhouetteConnectSyncing)
                {
                    throw new InvalidOperationException("UserProgramDataDirectory is only valid for syncing Connect");
                }

                return this.userProgramDataDirectory;
            }
        }

        protected IDbConnection Connection
        {
            get { return this.connection; }
        }

        /// <summary>
        /// Assigned only by Upgrade; during MissingUpgradePrecondition it keeps whatever was set
        /// before, which on a new instance is null, so commands there run outside any transaction.
        /// </summary>
        protected IDbTransaction Transaction { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this the new Database, or whether we are doing an upgrade.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is creating new database; otherwise, <c>false</c>.
        /// </value>
        public bool IsCreatingNewDatabase { get; private set; }

        /// <summary>
        /// Upgrades the schema in the target database to a newer version.
        /// Do NOT close the database connection as the calling code might need it
        /// </summary>
        /// <returns>Schema Version after upgrading.</returns>
        public Version Upgrade(IDbConnection connection, IDbTransaction transaction, string dataRootDirectory, string userProgramDataDirectory, bool creatingNewDatabase, DatabaseUpgraderType upgraderType)
        {
            // All state is stored before anything runs, because trigger toggling, OnUpgrade and
            // the version write all build commands from these members.
            Transaction = transaction;
            this.connection = connection;
            this.dataRootDirectory = dataRootDirectory;
            this.userProgramDataDirectory = userProgramDataDirectory;
            IsCreatingNewDatabase = creatingNewDatabase;
            UpgradeType = upgraderType;

            // Triggers are turned off so that data changes made by the upgrade do not fire them;
            // EnableAllSqlTriggers does nothing unless the upgrader type is a central one.
            EnableAllSqlTriggers(false);

            Version schemaVersion;
            try
            {
                schemaVersion = OnUpgrade();
            }
            catch (Exception e)
            {
                // Any failure is wrapped with the target version from the attribute, not the
                // version OnUpgrade would have returned. Re-enabling the triggers below is reached
                // only when OnUpgrade returns without throwing.
                throw new DatabaseUpgradeException($@"An error occurred when attempting to upgrade the schema to version {UpgradedSchemaVersion}", e);
            }

            EnableAllSqlTriggers(true);

            // Writes the major and minor parts separately; a returned version of 29.3 becomes
            // SchemaVersion=29, MinorVersion=3. The build and revision parts are not stored.
            int rowsAffected = ExecuteNonQuery($"UPDATE VERSION SET SchemaVersion={schemaVersion.Major}, MinorVersion={schemaVersion.Minor}");

            // A VERSION table with no row yet, as in a freshly created database, matches nothing
            // in the UPDATE. The row is then inserted, so the table ends up with a version row
            // either way.
            if (rowsAffected == 0)
            {
                // no rows
                ExecuteNonQuery($"INSERT INTO VERSION(SchemaVersion, MinorVersion) values ({schemaVersion.Major}, {schemaVersion.Minor})");
            }

            return schemaVersion;
        }

        private void EnableAllSqlTriggers(bool enable)
        {
            // Trigger toggling is limited to central databases; for client upgrader types this
            // method has no effect.
            if (IsServer)
            {
                List<(string, string)> sqlTriggers = GetAllSqlTriggers();

                string enableOrDisable = enable ? "ENABLE" : "DISABLE";
                foreach ((string triggerName, string tableName) in sqlTriggers)
                {
                    // Each ALTER is guarded by OBJECT_ID, so a trigger that no longer exists by
                    // this time, for example one dropped by OnUpgrade, is skipped instead of
                    // failing the statement.
                    ExecuteNonQuery($"IF (OBJECT_ID(N'[dbo].[{triggerName}]') IS NOT NULL) ALTER TABLE [dbo].[{tableName}] {enableOrDisable} TRIGGER [{triggerName}]");
                }
            }
        }

        /// <summary>
        /// Returns (trigger name, table name) pairs for every object of type 'TR' in sysobjects.
        /// The whole list is read and the reader closed before the caller issues ALTER statements
        /// on the same connection.
        /// </summary>
        private List<(string, string)> GetAllSqlTriggers()
        {
            List<(string, string)> sqlTriggers = new List<(string, string)>();

            using (DbDataReader dr = ExecuteDataReader(@"SELECT sysobjects.name AS trigger_name, OBJECT_NAME(parent_obj) AS table_name
                             FROM sysobjects
                             WHERE sysobjects.type = 'TR'"))
            {
                while (dr.Read())
                {
                    string sqlTriggerName = dr.GetString(0);
                    string tableName = dr.GetString(1);
                    sqlTriggers.Add((sqlTriggerName, tableName));
                }
            }
            return sqlTriggers;
        }

        /// <summary>
        /// Sets the same shared state as Upgrade except the transaction, then asks the subclass
        /// whether anything needed for its upgrade is missing.
        /// </summary>
        public MissingUpgradePrecondition MissingUpgradePrecondition(string dataRootDirectory, string userProgramDataDirectory, bool creatingNewDatabase, IDbConnection connection, DatabaseUpgraderType upgraderType)
        {
            this.connection = connection;
            this.dataRootDirectory = dataRootDirectory;
            this.userProgramDataDirectory = userProgramDataDirectory;
            IsCreatingNewDatabase = creatingNewDatabase;
            this.UpgradeType = upgraderType;
            return OnMissingUpgradePrecondition();
        }

        protected virtual MissingUpgradePrecondition OnMissingUpgradePrecondition()
        {
            // The base step has no preconditions; subclasses override this to report one.
            return Framework.MissingUpgradePrecondition.None;
        }


        /// <summary>
        /// Returns null when no data root is known. Connect syncing upgrades producing version 29.0
        /// or later read the file under the user program-data directory; a 28.5 syncing upgrade,
        /// and every other upgrader type, uses DataRoot\Settings\OrganisationSettings.xml instead.
        /// </summary>
        internal string GetOrganisationSettingsXmlFilePath()
        {
            if (DataRootDirectory == null)
            {
                return null;
            }

            if (UpgradeType == DatabaseUpgraderType.SilhouetteConnectSyncing && UpgradedSchemaVersion >= new Version(29, 0))
            {
                // The property getter above would throw for non-syncing types, but this branch is
                // reached only for the syncing type, so the access is valid here.
                if (UserProgramDataDirectory == null)
                {
                    return null;
                }

                return Path.Combine(UserProgramDataDirectory, "Settings", "OrganisationSettings.xml");
            }

            return Path.Combine(DataRootDirectory, "Settings", "OrganisationSettings.xml");
        }

        /// <summary>
        /// Yields null both when no path can be formed and when the file does not exist; otherwise
        /// returns the loaded XML, and a malformed file makes Load throw.
        /// </summary>
        internal System.Xml.XmlDocument GetOrganisationSettingsXmlFile()
        {
            System.Xml.XmlDocument settingsDocument = null;

            var organisationSettingsXmlFilePath = GetOrganisationSettingsXmlFilePath();
            if (organisationSettingsXmlFilePath == null)
            {
                return null;
            }

            if (File.Exists(organisationSettingsXmlFilePath))
            {
                settingsDocument = new System.Xml.XmlDocument();
                settingsDocument.Load(organisationSettingsXmlFilePath);
            }

            return settingsDocument;

        }

        internal System.Xml.XmlDocument GetMachineSettingsXmlFile()
        {
            // Checked first because MachineSettingsFilePath passes DataRootDirectory to
            // Path.Combine, which throws on null.
            if (DataRootDirectory == null)
            {
                return null;
            }

            System.Xml.XmlDocument settingsDocument = null;
            if (File.Exists(MachineSettingsFilePath))
            {
                settingsDocument = new System.Xml.XmlDocument();
                settingsDocument.Load(MachineSettingsFilePath);
            }
            return settingsDocument;
        }

        internal string MachineSettingsFilePath
        {
            get
            {
                return Path.Combine(DataRootDirectory, "Settings", "MachineSettings.xml");
            }
        }

        /// <summary>
        /// Convenience overload with no parameters.
        /// </summary>
        internal object[][] ExecuteQuery(string sql)
        {
            return ExecuteQuery(sql, null);
        }

        /// <summary>
        /// Reads every row into memory as an object array of the row's column values before the
        /// reader and command are disposed, so the result stays usable afterwards. A query with no
        /// rows gives an empty array, not null.
        /// </summary>
        internal object[][] ExecuteQuery(string sql, Dictionary<string, object> parameters)
        {
            using (IDbCommand dbCommand = connection.CreateCommand())
            {
                // Enlists the command in the upgrade transaction; on connections with an open
                // transaction, a command without it is rejected by providers such as SqlClient.
                dbCommand.Transaction = Transaction;

                dbCommand.CommandText = sql;
                dbCommand.CommandTimeout = DatabaseUpgradeSqlCommandTimeout;

                if (parameters != null)
                {
                    foreach (KeyValuePair<string, object> entry in parameters)
                    {
                        IDbDataParameter dataParameter = dbCommand.CreateParameter();
                        dataParameter.ParameterName = entry.Key;
                        // A null dictionary value is sent as DBNull.Value, because ADO.NET
                        // providers do not treat a plain null parameter value as SQL NULL.
                        dataParameter.Value = entry.Value ?? DBNull.Value;
                        dbCommand.Parameters.Add(dataParameter);
                    }
                }

                using (IDataReader dataReader = dbCommand.ExecuteReader())
                {
                    List<object[]> returnedValues = new List<object[]>();

                    while (dataReader.Read())
                    {
                        object[] values = new object[dataReader.FieldCount];
                        dataReader.GetValues(values);
                        returnedValues.Add(values);
                    }

                    return returnedValues.ToArray();
                }
            }
        }

        internal int ExecuteNonQuery(string sql)
        {
            return ExecuteNonQuery(sql, null);
        }

        /// <summary>
        /// Returns the provider's affected-row count; Upgrade relies on this to tell an UPDATE that
        /// matched nothing (0) from one that found the version row.
        /// </summary>
        internal int ExecuteNonQuery(string sql, Dictionary<string, object> parameters)
        {
            using (IDbCommand dbCommand = connection.CreateCommand())
            {
                dbCommand.Transaction = Transaction;

                dbCommand.CommandText = sql;
                dbCommand.CommandTimeout = DatabaseUpgradeSqlCommandTimeout;

                if (parameters != null)
                {
                    foreach (KeyValuePair<string, object> entry in parameters)
                    {
                        IDbDataParameter dataParameter = dbCommand.CreateParameter();
                        dataParameter.ParameterName = entry.Key;
                        dataParameter.Value = entry.Value ?? DBNull.Value;
                        dbCommand.Parameters.Add(dataParameter);
                    }
                }

                return dbCommand.ExecuteNonQuery();
            }
        }

        internal T ExecuteScalar<T>(string sql)
        {
            return ExecuteScalar<T>(sql, null);
        }

        /// <summary>
        /// Runs the command and hands the first column of the first row (null when no rows come
        /// back) to DatabaseUtil.Parse&lt;T&gt; for conversion to T.
        /// </summary>
        internal T ExecuteScalar<T>(string sql, Dictionary<string, object> parameters)
        {
            using (IDbCommand dbCommand = connection.CreateCommand())
            {
                dbCommand.Transaction = Transaction;

                dbCommand.CommandText = sql;
                dbCommand.CommandTimeout = DatabaseUpgradeSqlCommandTimeout;

                if (parameters != null)
                {
                    foreach (KeyValuePair<string, object> entry in parameters)
                    {
                        IDbDataParameter dataParameter = dbCommand.CreateParameter();
                        dataParameter.ParameterName = entry.Key;
                        dataParameter.Value = entry.Value ?? DBNull.Value;
                        dbCommand.Parameters.Add(dataParameter);
                    }
                }

                object result = dbCommand.ExecuteScalar();

                return DatabaseUtil.Parse<T>(result);
            }
        }

        /// <summary>
        /// Returns the first column of the first row cast to string, or null when the query returns
        /// no rows. The lookup helpers below treat that null as nothing to drop.
        /// </summary>
        internal string ExecuteString(string sql)
        {
            using (IDbCommand dbCommand = connection.CreateCommand())
            {
                dbCommand.Transaction = Transaction;

                dbCommand.CommandText = sql;
                dbCommand.CommandTimeout = DatabaseUpgradeSqlCommandTimeout;

                return (string)dbCommand.ExecuteScalar();
            }
        }

        /// <summary>
        /// Loads the named embedded resource from this assembly as UTF-8 text and runs it as a
        /// script. A name with no matching resource gives a null stream, which makes the
        /// StreamReader constructor throw.
        /// </summary>
        internal void ExecuteScriptResource(string resourceName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string sql = string.Empty;

            using (var stream = assembly.GetManifestResourceStream(resourceName))
            using (TextReader textReader = new StreamReader(stream, Encoding.UTF8))
            {
                sql = textReader.ReadToEnd();
            }

            ExecuteScript(sql, resourceName);
        }

        /// <summary>
        /// Scripts go through DatabaseScript with the same connection and transaction, unlike the
        /// single-statement helpers above.
        /// </summary>
        internal void ExecuteScript(string sql)
        {
            DatabaseScript.ExecuteScript(Connection, Transaction, sql);
        }

        /// <summary>
        /// The command is disposed on return but the reader is not: the caller owns it and must
        /// dispose it. While it is open, the connection is busy with it, as GetAllSqlTriggers
        /// accounts for.
        /// </summary>
        internal DbDataReader ExecuteDataReader(string sql)
        {
            using (IDbCommand dbCommand = connection.CreateCommand())
            {
                dbCommand.Transaction = Transaction;

                dbCommand.CommandText = sql;
                dbCommand.CommandTimeout = DatabaseUpgradeSqlCommandTimeout;

                DbDataReader results = ((DbCommand)dbCommand).ExecuteReader();

                return results;
            }
        }

        /// <summary>
        /// Runs the script text exactly as the one-argument overload does.
        /// </summary>
        internal void ExecuteScript(string sql, string resourceName)
        {
            DatabaseScript.ExecuteScript(Connection, Transaction, sql);
        }

        internal void CreateIndex(string tableName, string indexName, params string[] fieldsToIndex)
        {
            // The lookup matches on table and index name, so calling this again for an index that
            // already exists does nothing.
            int count = ExecuteScalar<int>("SELECT COUNT(INDEX_NAME) FROM information_schema.indexes WHERE TABLE_NAME = @tableName AND INDEX_NAME = @indexName",
                new Dictionary<string, object>
                {
                    ["@tableName"] = tableName,
                    ["@indexName"] = indexName
                });
            if (count == 0)
            {
                StringBuilder sql = new StringBuilder();
                // Fields are joined with commas in the order given; CreateIndex("Orders",
                // "IX_Orders_A", "A", "B") runs CREATE INDEX IX_Orders_A ON Orders(A, B).
                sql.Append("CREATE INDEX " + indexName + " ON " + tableName + "(");
                for (int i = 0; i < fieldsToIndex.Length; i++)
                {
                    sql.Append(fieldsToIndex[i]);
                    if (i != fieldsToIndex.Length - 1)
                    {
                        sql.Append(", ");
                    }
                }

                sql.Append(")");
                ExecuteNonQuery(sql.ToString());
            }
        }

        internal void DropIndex(string tableName, string indexName)
        {
            // The existence check ties the index name to the table's object id, so a same-named
            // index on another table is left alone and a missing index is not an error.
            ExecuteScript($"IF EXISTS (SELECT 1 FROM sys.indexes where name = '{indexName}' and object_id = OBJECT_ID('{tableName}')) DROP INDEX {tableName}.{indexName}");
        }

        /// <summary>
        /// Looks up a non-primary-key index on the given column. ExecuteString returns only the
        /// first name found, so when several indexes include the column, one call drops just one of
        /// them.
        /// </summary>
        internal void FindAndDropIndex(string tableName, string columnName)
        {
            string findIndexNameSql = @"SELECT ind.name
                  FROM sys.indexes ind
                  INNER JOIN sys.index_columns ic ON  ind.object_id = ic.object_id and ind.index_id = ic.index_id
                  INNER JOIN sys.columns col ON ic.object_id = col.object_id and ic.column_id = col.column_id
                  INNER JOIN sys.tables t ON ind.object_id = t.object_id
                  WHERE ind.is_primary_key = 0 and col.name = '" + columnName + "' and t.name = '" + tableName + "'";

            string indexName = ExecuteString(findIndexNameSql);

            if (!String.IsNullOrWhiteSpace(indexName))
            {
                DropIndex(tableName, indexName);
            }
        }

        /// <summary>
        /// Finds a default constraint bound to the column and drops it with the dbo-schema
        /// DropConstraint; no match means nothing happens.
        /// </summary>
        internal void FindAndDropConstraint(string tableName, string columnName)
        {
            string findConstraintNameSql = @"SELECT dc.Name
                    FROM sys.tables t
                    INNER JOIN sys.default_constraints dc ON t.object_id = dc.parent_object_id
                    INNER JOIN sys.columns c ON dc.parent_object_id = c.object_id AND c.column_id = dc.parent_column_id
                    WHERE c.name = '" + columnName + "' and t.name = '" + tableName + "'";

            string constraintName = ExecuteString(findConstraintNameSql);

            if (!String.IsNullOrWhiteSpace(constraintName))
            {
                DropConstraint(tableName, constraintName);
            }
        }

        /// <summary>
        /// Does the same lookup as FindAndDropConstraint but runs the drop directly without a
        /// schema prefix. A missing default leaves the table unchanged.
        /// </summary>
        internal void DropDefault(string tableName, string columnName)
        {
            string getDefaultName = @"select d.name
          from sys.tables t
          join sys.default_constraints d on d.parent_object_id = t.object_id
          join sys.columns c on c.object_id = t.object_id and c.column_id = d.parent_column_id
          where t.name = '" + tableName + "' and c.name = '" + columnName + "'";

            string dropSql = ExecuteString(getDefaultName);

            if (!String.IsNullOrEmpty(dropSql))
            {
                ExecuteNonQuery("ALTER TABLE " + tableName + " DROP CONSTRAINT " + dropSql);
            }
        }

        internal bool ForeignKeyExists(string tableName, string constraintName)
        {
            // object_id finds the constraint, but the constraint still might not be linked to a table
            object id = ExecuteScalar<object>("select 1 from sys.foreign_keys where object_id = OBJECT_ID(@constraintName) AND parent_object_id = OBJECT_ID(@tableName)",
                new Dictionary<string, object>
                {
                    ["@constraintName"] = constraintName,
                    ["@tableName"] = tableName
                });
            // True when the query's scalar, after DatabaseUtil.Parse, is non-null, meaning a
            // foreign key with that name is found on that table.
            return id != null;
        }

        internal void DropConstraint(string tableName, string constraintName, string tableSchema = "dbo")
        {
            ExecuteScript("ALTER TABLE [" + tableSchema + "].[" + tableName + "] DROP CONSTRAINT " + constraintName);
        }

        internal void DropColumn(string tableName, string columnName, string tableSchema = "dbo")
        {
            // Checked first, so dropping an absent column does nothing instead of failing;
            // constraints on the column must already be gone, which RemoveColumnAndConstraints
            // arranges.
            if (ColumnExists(tableName, columnName, tableSchema))
            {
                ExecuteScript($"ALTER TABLE [{tableSchema}].[{tableName}] DROP COLUMN " + columnName);
            }
        }

        internal void CreateColumnIfNotExists(string tableName, string columnName, string dataType, bool isNotNull = false, string defaultValue = null, string tableSchema = "dbo")
        {
            if (!ColumnExists(tableName, columnName, tableSchema))
            {
                CreateColumn(tableName, columnName, dataType, isNotNull, defaultValue, tableSchema);
            }
        }

        /// <summary>
        /// Builds one ADD statement. CreateColumn("Orders", "Status", "int", true, "0") runs ALTER
        /// TABLE [dbo].[Orders] ADD [Status] int NOT NULL CONSTRAINT DF__Orders__Status DEFAULT
        /// (0).
        /// </summary>
        internal void CreateColumn(string tableName, string columnName, string dataType, bool required = false, string defaultValue = null, string tableSchema = "dbo")
        {
            // The default constraint is named DF__table__column, the pattern whose embedded table
            // and column names RenameTableAndConstraints and RenameColumnAndConstraints rewrite. A
            // null or blank default gives no constraint.
            string defaultConstraint = (!String.IsNullOrWhiteSpace(defaultValue) ? "CONSTRAINT DF__" + tableName + "__" + columnName + " DEFAULT (" + defaultValue + ")" : string.Empty);
            ExecuteScript("ALTER TABLE [" + tableSchema + "].[" + tableName + "] ADD [" + columnName + "] " + dataType + " " + (required ? "NOT NULL" : String.Empty) + " " + defaultConstraint);
        }

        internal void AlterColumn(string tableName, string columnName, string newDataType, bool required, string schema = "dbo")
        {
            // When required is false no nullability clause is written, so the column's nullability
            // comes from the server's defaults for ALTER COLUMN.
            ExecuteScript($"ALTER TABLE [{schema}].[{tableName}] ALTER COLUMN [{columnName}] {newDataType} " + (required ? "NOT NULL" : string.Empty));
        }

        public bool SchemaExists(string tableName)
        {
            // Counts rows in sys.schemas with the given name; any count above zero means the
            // schema exists.
            int schemaCount = ExecuteScalar<int>("SELECT COUNT(*) FROM sys.schemas WHERE name = @name",
                new Dictionary<string, object> { ["@name"] = tableName });
            return schemaCount > 0;
        }

        public void CreateSchema(string schemaName)
        {
            ExecuteNonQuery("CREATE SCHEMA [" + schemaName + "]");
        }

        public bool TableExists(string tableName, string tableSchema = "dbo")
        {
            int tableCount = ExecuteScalar<int>("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE table_name = @tableName and TABLE_SCHEMA = @tableSchema",
                new Dictionary<string, object>
                {
                    ["@tableName"] = tableName,
                    ["@tableSchema"] = tableSchema
                });
            // Requires exactly one matching row in INFORMATION_SCHEMA.TABLES for the name and
            // schema.
            return tableCount == 1;
        }

        public bool FunctionExists(string functionName, string schema = "dbo")
        {
            // Only routines of type FUNCTION count; a stored procedure with the same name gives 0
            // and so false.
            int funcCount = ExecuteScalar<int>("SELECT COUNT(*) FROM INFORMATION_SCHEMA.ROUTINES  WHERE ROUTINE_SCHEMA = @schema AND ROUTINE_NAME = @functionName AND ROUTINE_TYPE = 'FUNCTION'",
                new Dictionary<string, object>
                {
                    ["@schema"] = schema,
                    ["@functionName"] = functionName
                });
            return funcCount == 1;
        }

        public bool ColumnExists(string tableName, string columnName, string tableSchema = "dbo")
        {
            int columnCount = ExecuteScalar<int>("SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE table_name = @tableName AND COLUMN_NAME=@columnName AND TABLE_SCHEMA=@tableSchema",
                new Dictionary<string, object>
                {
                    ["@tableName"] = tableName,
                    ["@columnName"] = columnName,
                    ["@tableSchema"] = tableSchema
                });
            return columnCount == 1;
        }

        /// <summary>
        /// Matches the index name across every table in the database, not just one table.
        /// </summary>
        protected bool IndexExists(string indexName)
        {
            int columnCount = ExecuteScalar<int>("SELECT COUNT(*) FROM sys.indexes where name = @indexName",
                new Dictionary<string, object> { ["@indexName"] = indexName });
            return columnCount > 0;
        }

        internal void DropTableIfExists(string tableName, string schema = "dbo")
        {
            if (TableExists(tableName, schema))
            {
                DropTable(tableName, schema);
            }
        }

        internal void DropTable(string tableName, string schema = "dbo")
        {
            // Names are inserted without brackets, so this suits only plain identifiers;
            // DropTableIfExists adds an existence check first.
            ExecuteScript($"DROP TABLE {schema}.{tableName}");
        }

        protected void DropView(string viewName, string schema = "dbo")
        {
            ExecuteScript($"DROP VIEW [{schema}].[{viewName}]");
        }

        internal void RenameTable(string oldTableName, string newTableName)
        {
            // sp_rename changes only the table name; constraints keep their names, which
            // RenameTableAndConstraints deals with.
            ExecuteNonQuery($"sp_rename '{oldTableName}', '{newTableName}'");
        }

        internal void RenameTableAndConstraints(string oldTableName, string newTableName, string schemaName = "dbo")
        {
            // The list holds default constraints and foreign keys defined on the table's columns,
            // each name once; primary keys and check constraints are not included.
            IReadOnlyList<string> constraints = GetAllTableConstraintNames(oldTableName, schemaName);
            foreach (string contraintName in constraints)
            {
                // Each constraint is renamed by replacing the old table name inside its own name;
                // for example DF__Orders__Id becomes DF__Sales__Id when Orders is renamed to
                // Sales. Names without the table name are left as they are.
                // Constraints are renamed first, while their names still hold the old table name.
                if (!contraintName.Contains(oldTableName))
                {
                    continue;
                }

                ExecuteNonQuery($"sp_rename '{contraintName}', '{contraintName.Replace(oldTableName, newTableName)}'");
            }

            RenameTable(oldTableName, newTableName);
        }

        internal void RenameColumn(string tableName, string oldColumnName, string newColumnName)
        {
            // The column is addressed as table.column with the 'COLUMN' object type, as sp_rename
            // requires for column renames.
            ExecuteNonQuery($"sp_rename '{tableName}.{oldColumnName}', '{newColumnName}', 'COLUMN'");
        }

        internal void RenameColumnAndConstraints(string tableName, string oldColumnName, string newColumnName, string schemaName = "dbo")
        {
            // Constraints are renamed only when their name contains the column name.
            IReadOnlyList<string> constraints = GetColumnConstraintNames(tableName, oldColumnName, schemaName);
            foreach (string constraintName in constraints)
            {
                if (!constraintName.Contains(oldColumnName))
                {
                    continue;
                }
                // For example, renaming column Status to State in Orders turns DF__Orders__Status
                // into DF__Orders__State; the schema prefix lets sp_rename find the constraint.
                ExecuteNonQuery($"sp_rename '{schemaName}.{constraintName}', '{constraintName.Replace(oldColumnName, newColumnName)}'");
            }

            // The column itself is renamed last, after its constraints, since the constraint
            // lookup above was done with the old column name.
            RenameColumn(tableName, oldColumnName, newColumnName);
        }

        internal void RemoveColumnAndConstraints(string tableName, string columnName, string schemaName = "dbo")
        {
            // SQL Server will not drop a column that a default or foreign-key constraint depends
            // on, so these constraints are removed first.
            IReadOnlyList<string> constraints = GetColumnConstraintNames(tableName, columnName, schemaName);
            foreach (string constraintName in constraints)
            {
                ExecuteNonQuery($"ALTER TABLE [{schemaName}].[{tableName}] Drop Constraint {constraintName}");
            }

            DropColumn(tableName, columnName, schemaName);
        }

        internal IReadOnlyList<string> GetColumnConstraintNames(string tableName, string columnName, string schemaName = "dbo")
        {
            // Lists the column's default constraint and any foreign keys in which this column is
            // the referencing column. UNION removes duplicates, so a constraint name appears once.
            object[][] constraints = ExecuteQuery(@"SELECT  dc.[name]
          FROM    sys.all_columns c
                  INNER JOIN sys.tables t ON c.[object_id] = t.[object_id]
                  INNER JOIN sys.schemas s ON t.[schema_id] = s.[schema_id]
                  INNER JOIN sys.default_constraints dc ON c.default_object_id = dc.[object_id]
          WHERE   s.[name] = @schemaName
                  AND t.[name] = @tableName
                  AND c.[name] = @columnName
          UNION
          SELECT  fk.[name]
          FROM    sys.all_columns c
                  INNER JOIN sys.tables t ON c.[object_id] = t.[object_id]
                  INNER JOIN sys.schemas s ON t.[schema_id] = s.[schema_id]
                  INNER JOIN sys.foreign_key_columns fkc ON c.column_id = fkc.parent_column_id AND t.[object_id] = fkc.parent_object_id
                  INNER JOIN sys.foreign_keys fk ON fkc.constraint_object_id = fk.[object_id]
          WHERE   s.[name] = @schemaName
                  AND t.[name] = @tableName
                  AND c.[name] = @columnName",
            new Dictionary<string, object>
            {
                ["@schemaName"] = schemaName,
                ["@tableName"] = tableName,
                ["@columnName"] = columnName,
            });

            // Names are taken from the first column of each row as strings; an empty list means
            // the column has no such constraints.
            return constraints.Select(constraint => constraint[0].ToString()).ToList();
        }

        internal IReadOnlyList<string> GetAllTableConstraintNames(string tableName, string schemaName = "dbo")
        {
            // Same two lookups as GetColumnConstraintNames without the column filter. A foreign
            // key over several columns of the table yields one name because UNION removes
            // duplicates.
            object[][] constraints = ExecuteQuery(@"
        SELECT  dc.[name]
        FROM    sys.all_columns c
                INNER JOIN sys.tables t ON c.[object_id] = t.[object_id]
                INNER JOIN sys.schemas s ON t.[schema_id] = s.[schema_id]
                INNER JOIN sys.default_constraints dc ON c.default_object_id = dc.[object_id]
        WHERE   s.[name] = @schemaName
                AND t.[name] = @tableName
        UNION
        SELECT  fk.[name]
        FROM    sys.all_columns c
                INNER JOIN sys.tables t ON c.[object_id] = t.[object_id]
                INNER JOIN sys.schemas s ON t.[schema_id] = s.[schema_id]
                INNER JOIN sys.foreign_key_columns fkc ON c.column_id = fkc.parent_column_id AND t.[object_id] = fkc.parent_object_id
                INNER JOIN sys.foreign_keys fk ON fkc.constraint_object_id = fk.[object_id]
        WHERE   s.[name] = @schemaName
                AND t.[name] = @tableName",
            new Dictionary<string, object>
            {
                ["@schemaName"] = schemaName,
                ["@tableName"] = tableName
            });

            return constraints.Select(constraint => constraint[0].ToString()).ToList();
        }

        internal IReadOnlyList<string> GetTableConstraintNames(string tableName)
        {
            // Returns only default constraint names on tables with this name in any schema.
            object[][] constraints = ExecuteQuery(@"SELECT dc.Name
                                             FROM sys.tables t
                                             INNER JOIN sys.default_constraints dc ON t.object_id = dc.parent_object_id
                                             INNER JOIN sys.columns c ON dc.parent_object_id = c.object_id AND c.column_id = dc.parent_column_id
                                             WHERE t.name = @tableName
                                             ORDER BY t.Name",
                new Dictionary<string, object> { ["@tableName"] = tableName });
            return constraints.Select(constraint => (string)constraint[0]).ToList();
        }

        internal IReadOnlyList<string> GetTableKeyNames(string tableName)
        {
            // KEY_COLUMN_USAGE has one row per column of each primary, unique or foreign key, so a
            // key over two columns appears twice in the result.
            object[][] keys = ExecuteQuery(@"SELECT kcu.CONSTRAINT_NAME
                                           FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE kcu
                                           WHERE TABLE_NAME = @tableName",
                new Dictionary<string, object> { ["@tableName"] = tableName });
            return keys.Select(key => (string)key[0]).ToList();
        }

        public Version GetUpgradedSchemaVersion()
        {
            // GetType() gives the runtime subclass, and inherit is false, so the attribute must
            // sit on that concrete class itself.
            object[] attributes = GetType().GetCustomAttributes(typeof(DatabaseUpgradeItemAttribute), false);
            if (attributes.Length == 0)
            {
                // With no attribute the target version is 0.0.
                return new Version("0.0");
            }
            DatabaseUpgradeItemAttribute attribute = (DatabaseUpgradeItemAttribute)attributes[0];
            // The attribute's value is parsed by Version's string constructor, so a string that is
            // not a valid version text throws here.
            return new Version(attribute.UpgradedSchemaVersion);
        }

        protected string GetCreateCentralChangeDateSqlTrigger(string tableName)
        {
            // Builds the script for the trigger [dbo].[{table}UpdateLastCentralChangeDate]; for
            // tableName Orders, every updated Orders row gets lastCentralChangeDate set to the
            // current UTC time by joining INSERTED on id.
            return "CREATE TRIGGER [dbo].[" + tableName + "UpdateLastCentralChangeDate] ON [dbo].[" + tableName + @"]
                AFTER UPDATE
                AS
                BEGIN
                  SET NOCOUNT ON;
                   IF EXISTS(SELECT * FROM INSERTED) AND EXISTS(SELECT * FROM DELETED)
                    BEGIN
                      -- Update
                      UPDATE [dbo].[" + tableName + "]" + @"
                      SET [lastCentralChangeDate] = GETUTCDATE()
                      FROM INSERTED i
                      WHERE [dbo].[" + tableName + "].[id] = i.id" + @"
                    END
                END";
        }

        protected string GetEnableCentralChangeDateSqlTrigger(string tableName)
        {
            // Uses the same trigger name pattern as GetCreateCentralChangeDateSqlTrigger, so the
            // two must change together.
            return "ALTER TABLE [dbo].[" + tableName + "] ENABLE TRIGGER [" + tableName + "UpdateLastCentralChangeDate]";
        }

        public bool IsServer
        {
            get { return UpgradeType.IsSilhouetteCentral(); }
        }

        public bool IsClient
        {
            get { return UpgradeType.IsSilhouetteConnect(); }
        }

        public DatabaseUpgraderType UpgradeType { get; private set; }

        /// <summary>
        /// Turns a settings path into an absolute one. Null stays null and rooted paths are
        /// returned unchanged. With DataRootDirectory C:\site\App_Data, ~/Storage loses its first
        /// two characters and becomes C:\site\Storage; relative paths without ~ are combined the
        /// same way.
        /// </summary>
        public string MapPath(string path)
        {
            if (path == null)
            {
                return null;
            }

            if (Path.IsPathRooted(path))
            {
                return path;
            }

            bool virtualPath = path[0] == '~';

            if (virtualPath)
            {
                path = path.Substring(2);
            }

            return Path.Combine(WebsiteRoot.FullName, path);
        }

        private DirectoryInfo WebsiteRoot
        {
            get
            {
                // The website root is the parent of the data root directory; a data root that is
                // already a drive root has no parent, so GetParent returns null and the exception
                // below is thrown.
                DirectoryInfo root = Directory.GetParent(DataRootDirectory);
                if (root == null)
                {
                    throw new InvalidOperationException("Website root directory does not exist");
                }

                return root;
            }
        }

        protected void CheckConstraintsIfDataIsValidForNewDatabasesAndCentralUpgrade()
        {
            // Constraint validation runs only for central databases or new databases; client
            // upgrades of an existing database skip it.
            if (IsServer || IsCreatingNewDatabase)
            {
                CheckConstraintsIfDataIsValid();
            }
        }

        protected string GetImagesFolderPath()
        {
            // Clients always use DataRoot\Data\Sdrs.
            if (!IsServer)
            {
                return System.IO.Path.Combine(DataRootDirectory, "Data", "Sdrs");
            }

            System.Xml.XmlDocument machineSettingsXml = GetMachineSettingsXmlFile();

            // The document's root element must be MachineSettings; a missing file or a different
            // root falls back to the default folder below.
            System.Xml.XmlNode machineSettings = machineSettingsXml?.SelectSingleNode("MachineSettings");
            if (machineSettings is null)
            {
                return System.IO.Path.Combine(DataRootDirectory, "Data", "Sdrs");
            }

            System.Xml.XmlNode dataDirectory = machineSettings.SelectSingleNode("DataDirectory");
            if (dataDirectory is null || string.IsNullOrEmpty(dataDirectory.InnerText))
            {
                return System.IO.Path.Combine(DataRootDirectory, "Data", "Sdrs");
            }

            // A configured DataDirectory of ~/Storage gives ~/Storage\Sdrs, which MapPath resolves
            // under the website root.
            string machineSettingsSdrsFolderPath = Path.Combine(dataDirectory.InnerText, "Sdrs");
            return MapPath(machineSettingsSdrsFolderPath);
        }

        protected void CreateDefaultEmailTemplate(DefaultEmailTemplate emailTemplate, string fileName)
        {
            byte[] template = Encoding.UTF8.GetBytes(GetDefaultEmailTemplate(emailTemplate));

            // With no data root the folder stays the relative EmailTemplates, so it is resolved
            // against the process's current working directory.
            string emailTemplatesFolderPath = "EmailTemplates";
            if (!String.IsNullOrEmpty(DataRootDirectory))
            {
                emailTemplatesFolderPath = Path.Combine(DataRootDirectory, "EmailTemplates");
            }

            if (!Directory.Exists(emailTemplatesFolderPath))
            {
                Directory.CreateDirectory(emailTemplatesFolderPath);
            }

            WriteTemplateToFileSystem(Path.Combine(emailTemplatesFolderPath, fileName), template);
        }
        private void WriteTemplateToFileSystem(string filePath, byte[] template)
        {
            // FileMode.Create replaces any existing file with the same name, so an earlier
            // template file is overwritten.
            using (var fs = new FileStream(filePath, FileMode.Create))
            {
                fs.Write(template, 0, template.Length);
            }
        }

        protected string GetDefaultEmailTemplate(DefaultEmailTemplate emailTemplate)
        {
            // EmailRepository maps the template enum value to a manifest resource name, which is
            // then read from this assembly as text.
            string resourceName = EmailRepository.GetDefaultEmailTemplateResourceName(emailTemplate);
            return GetManifestResourceStream(resourceName);
        }

        protected string GetManifestResourceStream(string resourceName)
        {
            // A resource name with no match gives a null stream, which makes the StreamReader
            // constructor throw.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        protected void AddOrUpdateConfigurationValue(string name, string value, bool syncAllowed = false)
        {
            // The same parameter set serves the existence check and the insert or update;
            // syncAllowed is stored as 1 or 0.
            Dictionary<string, object> sqlParams = new Dictionary<string, object>
            {
                ["@name"] = name,
                ["@value"] = value,
                ["@synced"] = syncAllowed ? 1 : 0
            };

            int nameExistsCount = ExecuteScalar<int>("SELECT count(*) FROM Configuration WHERE name = @name", sqlParams);

            // Inserts when no row has this name and updates otherwise, so calling this twice with
            // the same name leaves one row holding the latest value and flag.
            if (nameExistsCount == 0)
            {
                ExecuteNonQuery("INSERT INTO dbo.[Configuration] ([name], [value], syncAllowed) VALUES (@name, @value, @synced)", sqlParams);
            }
            else
            {
                ExecuteNonQuery("UPDATE dbo.[Configuration] SET [value] = @value, syncAllowed = @synced WHERE [name] = @name", sqlParams);
            }
        }

        private void CheckConstraintsIfDataIsValid()
        {
            // Adds the untrusted foreign keys to the untrusted check constraints; zero means
            // nothing needs validating.
            int untrustedConstraints = ExecuteScalar<int>(@"select (select count(*) from sys.foreign_keys where is_not_trusted = 1) + (select count(*) from sys.check_constraints where is_not_trusted = 1)");
            if (untrustedConstraints == 0)
            {
                Log.Info("All foreign keys are trusted");
                return;
            }

            // DBCC CHECKCONSTRAINTS returns one row for each violation it finds. Any rows mean the
            // existing data breaks some constraint, so the rows are logged and the constraints are
            // left untrusted.
            object[][] invalidConstraints = ExecuteQuery(@"DBCC CHECKCONSTRAINTS WITH ALL_CONSTRAINTS");
            if (invalidConstraints.Any())
            {
                Log.Warn("Database contains invalid data (upgrade will continue, leaving data in corrupt state):");
                foreach (var constraintStats in invalidConstraints)
                {
                    // Each violation row is logged as its column values joined with commas.
                    string stats = string.Join(", ", constraintStats);
                    Log.Warn(stats);
                }

                return;
            }

            Log.Info("Performing check on foreign keys");
            // Table names are wrapped in brackets with their schema, for example [dbo].[Orders],
            // so they can be placed directly into the ALTER statement.
            var tableNames = ExecuteQuery("SELECT '[' + TABLE_SCHEMA + '].[' + TABLE_NAME + ']' FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'").Select(row => row[0]).OfType<string>().ToArray();
            foreach (var tableName in tableNames)
            {
                // WITH CHECK CHECK CONSTRAINT all makes SQL Server validate existing rows against
                // every foreign key and check constraint of the table and mark them trusted again.
                ExecuteNonQuery(@"ALTER TABLE " + tableName + " WITH CHECK CHECK CONSTRAINT all");
            }
        }
    }
}
