/*
 * Makes sure the LocalDB instance named in the settings exists at the required version and is
 * running, and returns true if so. It creates the instance when it is missing. It recreates it
 * when it is older, or when it is newer and downgradeIfRequired is set. Failures come back as
 * false plus a log entry rather than as exceptions. Every success path, whether a new, recreated
 * or matching instance, goes through the final start check.
 */
using System;
using Silhouette.Shared.Settings;
using log4net;
using MartinCostello.SqlLocalDb;
using StringComparison = System.StringComparison;

namespace Silhouette.Shared.Infrastructure
{
    public static class LocalDBMaintenance
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LocalDBMaintenance));

        public static bool EnsureCorrectVersionLocalDbSqlInstanceIsRunning(ISqlLocalDbApi sqlLocalDbApi,
            ILocalDbSettings settings, bool downgradeIfRequired = false)
        {
            try
            {
                if (!sqlLocalDbApi.IsLocalDBInstalled())
                {
                    Log.Error("SQL Local DB is not installed");
                    return false;
                }

                // The instance info read here decides which branch runs below, and it is replaced
                // with the result of each CreateInstance call.
                ISqlLocalDbInstanceInfo sqlLocalDbInstanceInfo = sqlLocalDbApi.GetInstanceInfo(settings.InstanceName);

                if (!sqlLocalDbInstanceInfo.Exists)
                {
                    sqlLocalDbInstanceInfo = sqlLocalDbApi.CreateInstance(settings.InstanceName, settings.Version);
                    if (!sqlLocalDbInstanceInfo.Exists)
                    {
                        Log.Error($"Failed to create LocalDB instance: {settings.InstanceName}, version: {settings.Version}");
                        return false;
                    }
                }
                else
                {
                    // Compares the instance version cut to major.minor as text against
                    // settings.Version, so settings must use the same two-part form. For example,
                    // instance "11.0" against required "13.0" gives a negative result, so the
                    // instance is recreated.
                    var result = string.Compare(sqlLocalDbInstanceInfo.LocalDbVersion.ToString(2), settings.Version,
                        StringComparison.OrdinalIgnoreCase);
                    if (result != 0)
                    {
                        // A negative result means the instance is older, so it is always replaced.
                        // A positive result means it is newer, so it is replaced only when
                        // downgradeIfRequired is true; otherwise the method logs and returns false
                        // without touching the instance.
                        if (result < 0 || downgradeIfRequired)
                        {
                            Log.Info(
                                $"Deleting LocalDB instance: {settings.InstanceName} Version: {sqlLocalDbInstanceInfo.LocalDbVersion.ToString(2)} as it is not the required version {settings.Version}.");
                            if (sqlLocalDbInstanceInfo.IsRunning)
                            {
                                sqlLocalDbApi.StopInstance(settings.InstanceName);
                            }

                            // The existing instance must be removed before CreateInstance below
                            // can reuse the same instance name.
                            sqlLocalDbApi.DeleteInstance(settings.InstanceName);

                            Log.Info($"Creating LocalDB instance: {settings.InstanceName}, Version: {settings.Version}.");
                            sqlLocalDbInstanceInfo = sqlLocalDbApi.CreateInstance(settings.InstanceName, settings.Version);
                            if (!sqlLocalDbInstanceInfo.Exists)
                            {
                                Log.Error("Failed to create instance");
                                return false;
                            }
                        }
                        else
                        {
                            Log.Error($"Cannot downgrade SQLLocalDB instance version from {sqlLocalDbInstanceInfo.LocalDbVersion.ToString(2)} to {settings.Version}.");
                            return false;
                        }
                    }
                }

                // Also covers an instance that already had the right version but was stopped.
                if (!sqlLocalDbInstanceInfo.IsRunning)
                {
                    sqlLocalDbApi.StartInstance(settings.InstanceName);
                }
                return true;
            }
            catch (Exception exception)
            {
                Log.Error("Error initialising localdb instance", exception);
                return false;
            }
        }
    }
}
