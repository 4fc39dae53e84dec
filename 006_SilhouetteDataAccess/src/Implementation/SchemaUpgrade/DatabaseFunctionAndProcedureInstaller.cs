/*
 * Rebuilds a database's programmable objects from SQL scripts embedded in this assembly. Run first
 * drops every user-defined security policy, view, stored procedure, function and table type,
 * except those in the security schema. It then gathers the embedded .sql resources folder by
 * folder, moves a few known scripts so that each runs after the one it needs, and executes them
 * one at a time. Every query and script uses the connection and transaction given to the
 * constructor, and nothing here commits or rolls back, so the caller decides whether the rebuild
 * is kept.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade
{
    internal class DatabaseFunctionAndProcedureInstaller
    {
        /// <summary>
        /// Each constant is a resource-name prefix: a script belongs to a folder when its manifest
        /// resource name starts with that prefix.
        /// </summary>
        private const string SecurityPolicyNamespace = @"Silhouette.DataAccess.Implementation.SchemaUpgrade.SecurityPolicies";
        private const string StoredProcedureNamespace = @"Silhouette.DataAccess.Implementation.SchemaUpgrade.StoredProcedures";
        private const string FunctionNamespace = @"Silhouette.DataAccess.Implementation.SchemaUpgrade.Functions";
        private const string ViewNamespace = @"Silhouette.DataAccess.Implementation.SchemaUpgrade.Views";
        private const string TypesNamespace = @"Silhouette.DataAccess.Implementation.SchemaUpgrade.Types";

        private static readonly ILog Log = LogManager.GetLogger(typeof(DatabaseFunctionAndProcedureInstaller));

        private readonly SqlConnection connection;
        private readonly SqlTransaction transaction;
        private readonly string excludeNamespace;

        /// <summary>
        /// Both connection and transaction must be non-null; every SqlCommand built here pairs
        /// them, so the transaction has to belong to that connection.
        /// </summary>
        public DatabaseFunctionAndProcedureInstaller(SqlConnection connection, SqlTransaction transaction, DatabaseUpgraderType upgraderType)
        {
            this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
            this.transaction = transaction ?? throw new ArgumentNullException(nameof(transaction));
            // Resources whose names contain the other deployment's folder are skipped, so a
            // SilhouetteCentral database never receives ConnectOnly scripts and any other type
            // never receives CentralOnly ones.
            this.excludeNamespace = upgraderType == DatabaseUpgraderType.SilhouetteCentral ? ".ConnectOnly." : ".CentralOnly.";
        }

        public void Run()
        {
            // Objects are dropped before the objects they use: security policies bind predicate
            // functions, views and procedures can call functions, and a table type can't be
            // dropped while a routine still declares a parameter of that type.
            DropSecurityPolicies();
            DropViews();
            DropStoredProcedures();
            DropFunctions();
            DropTableTypes();
            // Creation runs in the reverse order (types, functions, views, procedures, policies)
            // so that each script finds what it references; within one folder the order is that of
            // GetManifestResourceNames.
            var scriptFiles = new[] { TypesNamespace, FunctionNamespace, ViewNamespace, StoredProcedureNamespace, SecurityPolicyNamespace }
                .Select(GetScriptsInNamespace)
                .SelectMany(script => script)
                .ToList();

            // Each pair is (script, script it needs), given by file name and matched against the
            // end of the full resource name, ignoring case.
            var dependencies = new List<(string, string)> {
                (@"fn_NonOrderTableOrderAttributes.sql", @"fn_OrderTableOrderAttributes.sql"),
                (@"fn_NonPatientTablePatientAttributes.sql",  @"fn_PatientTablePatientAttributes.sql"),
                (@"fn_GetBaselineInformation.sql", @"fn_CalculateImageNoteArea.sql"),
                (@"fn_getNameWithCredentials.sql", @"fn_getAssessmentSignature.sql")
            };

            //adjust the order of these scripts relying on there being no cyclical dependencies
            SortDependencies(scriptFiles, dependencies);
            ExecuteScripts(scriptFiles);
        }

        /// <summary>
        /// Returns full resource names; the ".sql" test is ordinal and case-sensitive, so a
        /// resource ending in ".SQL" is left out.
        /// </summary>
        private List<string> GetScriptsInNamespace(string scriptFileNamespace)
        {
            var scriptFiles = Assembly.GetExecutingAssembly().GetManifestResourceNames()
                .Where(name => name.StartsWith(scriptFileNamespace) && name.EndsWith(@".sql", StringComparison.Ordinal))
                .Where(name => !name.Contains(excludeNamespace))
                .ToList();
            return scriptFiles;
        }

        /// <summary>
        /// The first failing script stops the loop; scripts after it never run, and the drops and
        /// earlier scripts stay pending in the caller's transaction.
        /// </summary>
        private void ExecuteScripts(IEnumerable<string> scripts)
        {
            foreach (var script in scripts)
            {
                try
                {
                    ExecuteScriptResource(script);
                }
                catch (Exception e)
                {
                    var msg = "Error executing script $'" + script + "'";
                    Log.ErrorFormat(msg);
                    // The wrapper carries the resource name, and the original error is kept as its
                    // inner exception.
                    throw new ApplicationException(msg, e);
                }
            }
        }
        
        /// <summary>
        /// For each pair in turn it finds the first resource ending in each name; if the needed
        /// script sits later, the two entries swap places, e.g. script at index 3 and dependency at
        /// 7 become dependency at 3 and script at 7, while every other entry stays put.
        /// </summary>
        private void SortDependencies(List<string> scripts, IEnumerable<(string scriptName, string dependencyName)> dependencies)
        {
            foreach (var (scriptName, dependencyName) in dependencies)
            {
                var scriptNameIndex = scripts.FindIndex(s => s.EndsWith(scriptName, StringComparison.OrdinalIgnoreCase));
                var dependencyIndex = scripts.FindIndex(s => s.EndsWith(dependencyName, StringComparison.OrdinalIgnoreCase));

                // A name with no match, for example one removed by the ConnectOnly/CentralOnly
                // filter, aborts the run after the drops but before any script executes.
                if (scriptNameIndex == -1 || dependencyIndex == -1)
                {
                    throw new InvalidOperationException("Script files does not exist. (" + scriptName + ", " + dependencyName + ")");
                }

                if (dependencyIndex > scriptNameIndex)
                {
                    (scripts[dependencyIndex], scripts[scriptNameIndex]) = (scripts[scriptNameIndex], scripts[dependencyIndex]);
                }
            }
        }

        /// <summary>
        /// Reads the whole resource as UTF-8 text and passes it to DatabaseScript.ExecuteScript in
        /// a single call.
        /// </summary>
        private void ExecuteScriptResource(string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();

            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                // GetManifestResourceStream returns null when no resource has this exact name.
                if (stream == null)
                {
                    throw new InvalidOperationException($"Unable to find embedded sql file: '{resourceName}'");
                }

                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    var sql = reader.ReadToEnd();
                    DatabaseScript.ExecuteScript(connection, transaction, sql);
                }
            }
        }

        private void DropTableTypes()
        {
            // Column order matters: DropDbObjects reads column 0 as the schema and column 1 as the
            // object name.
            const string template = @"SELECT s.name, t.name FROM sys.table_types t inner join sys.schemas s on s.schema_id = t.schema_id where t.is_user_defined = 1;";
            DropDbObjects(template, @"DROP TYPE [{0}].[{1}]");
        }

        private void DropFunctions()
        {
            var selectQuery = CreateSysObjectsSelect(new[] { @"FN", @"FS", @"FT", @"IF", @"TF" });
            DropDbObjects(selectQuery, @"DROP FUNCTION [{0}].[{1}]");
        }

        private void DropStoredProcedures()
        {
            var selectQuery = CreateSysObjectsSelect(new[] { @"P" });
            DropDbObjects(selectQuery, @"DROP PROCEDURE [{0}].[{1}]");
        }

        private void DropSecurityPolicies()
        {
            var selectQuery = CreateSysObjectsSelect(new[] { @"SP" });
            DropDbObjects(selectQuery, @"DROP SECURITY POLICY [{0}].[{1}]");
        }

        private void DropViews()
        {
            var selectQuery = CreateSysObjectsSelect(new[] { @"V" });
            DropDbObjects(selectQuery, @"DROP VIEW [{0}].[{1}]");
        }

        /// <summary>
        /// Builds the listing query for sys.objects; e.g. {"FN", "IF"} gives the condition "o.type
        /// = 'FN' OR o.type = 'IF'". An empty array throws, because it would give the empty
        /// condition "()".
        /// </summary>
        private string CreateSysObjectsSelect(string[] objectTypes)
        {
            if (objectTypes.Length == 0)
            {
                throw new InvalidOperationException(@"Must specify type to delete");
            }

            var objectTypeClause = objectTypes.Select(objectType => $"o.type = '{objectType}'");
            var objectTypeOrClause = String.Join(" OR ", objectTypeClause);
            // is_ms_shipped = 0 leaves out objects that ship with SQL Server.
            var selectStoredProceduresQuery = $@"SELECT OBJECT_SCHEMA_NAME(o.object_id) schema_name, o.name FROM sys.objects as o WHERE o.is_ms_shipped = 0 AND ({objectTypeOrClause})";
            return selectStoredProceduresQuery;
        }

        /// <summary>
        /// Works in two phases: it collects one DROP statement per listed row, then runs those
        /// statements in order, logging each at debug level.
        /// </summary>
        private void DropDbObjects(string selectQuery, string dropQueryTemplate)
        {
            var dropQuries = new List<string>();

            // get a list of statements to drop the procedures
            using (var selectCmd = new SqlCommand(selectQuery, this.connection, this.transaction))
            {
                // All rows are read and the reader is closed before any DROP runs, because a
                // connection without MARS can't run another command while a reader is open.
                using (var reader = selectCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var procedureOwner = (string)reader[0];
                        var procedureName = (string)reader[1];

                        if (procedureOwner == @"security")
                        {
                            // skip ssg objects owned by security (fn_securitypredicate)
                            continue;
                        }

                        // Doubling "]" keeps names valid inside brackets, e.g. schema dbo and name
                        // a]b give [dbo].[a]]b].
                        var drop = string.Format(dropQueryTemplate, procedureOwner.Replace("]", "]]"), procedureName.Replace("]", "]]"));
                        dropQuries.Add(drop);
                    }
                }
            }

            // now execute the drop statements
            foreach (var dropStatement in dropQuries)
            {
                Log.DebugFormat(@"Dropping DB Object: '{0}'", dropStatement);
                DatabaseScript.ExecuteScript(this.connection, this.transaction, dropStatement);
            }
        }
    }
}
