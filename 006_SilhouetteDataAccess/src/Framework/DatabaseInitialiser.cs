/*
 * Brings a database schema up to the latest version once until Deinitialise is called, picking the
 * upgrade type for a syncing client, a standalone client or a server. Both public entry points
 * lead into one locked method that compares the stored schema version with DatabaseUpgrader's
 * latest. It upgrades only when the two differ, and only after the upgrade preconditions are met.
 * Deinitialise disposes the shared Database instance, installs a retriever that returns null and
 * clears the flag so initialisation can run again.
 */
using System;
using log4net;
using Silhouette.Common.Data;
using Silhouette.DataAccess.Domain;
using System.Data.SqlClient;

namespace Silhouette.DataAccess.Framework
{
    public class DatabaseInitialiser
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DatabaseInitialiser));

        private static readonly object LockObject = new object();

        /// <summary>
        /// Set only after the version check and any upgrade succeed, so a thrown exception leaves
        /// it false and the next call tries again.
        /// </summary>
        public static bool Initialised { get; private set; }

        public static void InitialiseClientDatabase(string connectionString, string commonProgramDataDirectory, string userProgramDataDirectory, bool syncEnabled)
        {
            DatabaseUpgraderType upgraderType = syncEnabled ? DatabaseUpgraderType.SilhouetteConnectSyncing : DatabaseUpgraderType.SilhouetteConnectStandalone;

            InitialiseWithExpressEditionDatabase(connectionString, upgraderType, commonProgramDataDirectory, userProgramDataDirectory);
        }

        public static void InitialiseServerDatabase(string connectionString, string dataRootDirectory)
        {
            // The server passes its data root as the common directory and no user directory.
            InitialiseWithExpressEditionDatabase(connectionString, DatabaseUpgraderType.SilhouetteCentral, dataRootDirectory, null);
        }

        /// <summary>
        /// The lock and the Initialised check let concurrent callers run the upgrade at most once;
        /// later callers return without opening a connection.
        /// </summary>
        private static void InitialiseWithExpressEditionDatabase(string connectionString, DatabaseUpgraderType upgraderType, string commonProgramDataDirectory, string userProgramDataDirectory)
        {
            lock (LockObject)
            {
                if (!Initialised)
                {
                    using (var sqlConnection = new SqlConnection(connectionString))
                    {
                        sqlConnection.Open();

                        var databaseUpgrader = new DatabaseUpgrader(sqlConnection, commonProgramDataDirectory, upgraderType, userProgramDataDirectory, Log);

                        Version currentSchemaVersion = DatabaseHelper.GetCurrentSchemaVersion(sqlConnection);
                        if (currentSchemaVersion != databaseUpgrader.LatestDatabaseSchemaVersion)
                        {
                            MissingUpgradePrecondition missingUpgradePrecondition = databaseUpgrader.CheckUpgradePrecondition();
                            if (missingUpgradePrecondition != MissingUpgradePrecondition.None)
                            {
                                throw new MissingUpgradePreconditionException(missingUpgradePrecondition);
                            }

                            databaseUpgrader.UpgradeSchema(true, false, null);
                        }
                    }

                    Initialised = true;
                }
            }
        }

        public static void Deinitialise()
        {
            Database.Instance?.Dispose();

            Database.DatabaseInstanceRetriever = new Database.DatabaseInstance(() => null);

            Initialised = false;
        }
    }
}
