using System;
using System.Collections.Generic;
using MartinCostello.SqlLocalDb;
using Silhouette.Shared.Infrastructure;
using Silhouette.Shared.Settings;
using Xunit;

namespace Silhouette.Shared.Tests
{
    public class LocalDBMaintenanceTests
    {
        private sealed class Settings : ILocalDbSettings
        {
            /// <summary>
            /// Instances older than "13.0" are rebuilt and newer ones are refused.
            /// </summary>
            public string Version { get; set; } = "13.0";
            public string InstanceName { get; set; } = "Silhouette";
        }

        private sealed class InstanceInfo : ISqlLocalDbInstanceInfo
        {
            public bool Exists { get; set; }
            public bool IsRunning { get; set; }
            public Version LocalDbVersion { get; set; }
        }

        /// <summary>An installed LocalDB holding one instance; records the calls made on it.</summary>
        private sealed class InstalledLocalDb : ISqlLocalDbApi
        {
            public InstanceInfo Instance = new InstanceInfo();
            public readonly List<string> Calls = new List<string>();

            public bool IsLocalDBInstalled() => true;
            /// <summary>
            /// The instance name is ignored; the single Instance is always returned and
            /// CreateInstance replaces it.
            /// </summary>
            public ISqlLocalDbInstanceInfo GetInstanceInfo(string instanceName) => Instance;

            public ISqlLocalDbInstanceInfo CreateInstance(string instanceName, string version)
            {
                Calls.Add($"Create {instanceName} {version}");
                // A new instance exists but is not running until StartInstance.
                Instance = new InstanceInfo { Exists = true, LocalDbVersion = new Version(version) };
                return Instance;
            }

            public string StartInstance(string instanceName)
            {
                Calls.Add($"Start {instanceName}");
                return string.Empty;
            }

            public void StopInstance(string instanceName) => Calls.Add($"Stop {instanceName}");
            public void DeleteInstance(string instanceName) => Calls.Add($"Delete {instanceName}");
        }

        [Fact]
        public void EnsureCorrectVersionLocalDbSqlInstanceIsRunning_reports_that_no_instance_can_run_without_LocalDB()
        {
            // This uses the real API and expects false on a machine without LocalDB.
            Assert.False(LocalDBMaintenance.EnsureCorrectVersionLocalDbSqlInstanceIsRunning(new SqlLocalDbApi(), new Settings()));
        }

        [Fact]
        public void An_older_running_instance_is_stopped_deleted_recreated_at_the_configured_version_and_started()
        {
            var api = new InstalledLocalDb
            {
                Instance = { Exists = true, IsRunning = true, LocalDbVersion = new Version(12, 0, 2000, 8) },
            };

            Assert.True(LocalDBMaintenance.EnsureCorrectVersionLocalDbSqlInstanceIsRunning(api, new Settings()));
            // A running instance is stopped before it is deleted, and it is started only after
            // recreation.
            Assert.Equal(new[] { "Stop Silhouette", "Delete Silhouette", "Create Silhouette 13.0", "Start Silhouette" }, api.Calls);
        }

        [Fact]
        public void A_newer_instance_is_kept_and_refused_unless_a_downgrade_is_allowed()
        {
            var api = new InstalledLocalDb { Instance = { Exists = true, LocalDbVersion = new Version(15, 0) } };

            // Without downgradeIfRequired a newer instance is refused, and nothing is called on
            // it.
            Assert.False(LocalDBMaintenance.EnsureCorrectVersionLocalDbSqlInstanceIsRunning(api, new Settings()));
            Assert.Empty(api.Calls);

            Assert.True(LocalDBMaintenance.EnsureCorrectVersionLocalDbSqlInstanceIsRunning(api, new Settings(), downgradeIfRequired: true));
            // The instance is not running, so no Stop precedes Delete.
            Assert.Equal(new[] { "Delete Silhouette", "Create Silhouette 13.0", "Start Silhouette" }, api.Calls);
        }

        [Fact]
        public void A_missing_instance_is_created_and_started_and_a_matching_running_one_is_left_alone()
        {
            var api = new InstalledLocalDb();
            Assert.True(LocalDBMaintenance.EnsureCorrectVersionLocalDbSqlInstanceIsRunning(api, new Settings()));
            Assert.Equal(new[] { "Create Silhouette 13.0", "Start Silhouette" }, api.Calls);

            api.Calls.Clear();
            // Instance is now the created 13.0 one; once running it matches and needs no calls.
            api.Instance.IsRunning = true;
            Assert.True(LocalDBMaintenance.EnsureCorrectVersionLocalDbSqlInstanceIsRunning(api, new Settings()));
            Assert.Empty(api.Calls);
        }
    }
}
