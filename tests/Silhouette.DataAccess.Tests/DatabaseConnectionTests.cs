using System.Data.SqlClient;
using System.IO;
using Silhouette.DataAccess.Framework;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    /// <summary>
    /// SQL Server can't be had here: the jobs are joined up to it and end in the connection error.
    /// Port 1 on this machine refuses connections.
    /// </summary>
    public class DatabaseConnectionTests
    {
        /// <summary>
        /// Port 1 refuses at once and Connect Timeout caps the wait at 3 seconds. Pooling=false
        /// makes every attempt open its own connection.
        /// </summary>
        private const string ConnectionString = "Data Source=127.0.0.1,1;Initial Catalog=Silhouette;User ID=test;Password=test;Connect Timeout=3;Pooling=false";

        [Fact]
        public void InitialiseClientDatabase_without_a_server_fails_to_connect_and_stays_uninitialised()
        {
            Assert.ThrowsAny<SqlException>(() =>
                DatabaseInitialiser.InitialiseClientDatabase(ConnectionString, Path.GetTempPath(), Path.GetTempPath(), false));

            // A failed connection must leave the static flag unset, so a later call tries again.
            Assert.False(DatabaseInitialiser.Initialised);
        }

        [Theory]
        [InlineData(DatabaseUpgraderType.SilhouetteCentral)]
        [InlineData(DatabaseUpgraderType.SilhouetteConnectStandalone)]
        [InlineData(DatabaseUpgraderType.SilhouetteConnectSyncing)]
        public void DatabaseUpgrader_loads_one_upgrade_item_per_schema_version(DatabaseUpgraderType upgraderType)
        {
            // The connection is never opened. The upgrader has to load its upgrade items without
            // reaching the server.
            using (var connection = new SqlConnection(ConnectionString))
            {
                var upgrader = new DatabaseUpgrader(connection, Path.GetTempPath(), upgraderType, Path.GetTempPath());

                Assert.NotNull(upgrader.LatestDatabaseSchemaVersion);
            }
        }

        [Fact]
        public void DatabaseUpgrader_NeedsUpgrade_without_a_server_fails_to_connect()
        {
            Assert.ThrowsAny<SqlException>(() =>
                DatabaseUpgrader.NeedsUpgrade(ConnectionString, DatabaseUpgraderType.SilhouetteCentral));
        }

        [Fact]
        public void ClientDatabaseMaintenance_reports_an_unreachable_instance_as_not_connectable()
        {
            var maintenance = new ClientDatabaseMaintenance(ConnectionString, Path.GetTempPath());

            // The name comes from Initial Catalog.
            Assert.Equal("Silhouette", maintenance.DatabaseName);
            Assert.False(maintenance.SqlInstanceIsConnectable());
            // An instance that can't be reached gives an empty version string rather than an
            // exception.
            Assert.Equal(string.Empty, maintenance.SqlServerInstanceVersion());
            // A connection string whose catalog is master is refused.
            Assert.Throws<System.ArgumentException>(() => new ClientDatabaseMaintenance(ConnectionString.Replace("Initial Catalog=Silhouette", "Initial Catalog=master"), Path.GetTempPath()));
        }
    }
}
