// Stand-in for MartinCostello.SqlLocalDb's ISqlLocalDbApi (package not served): the members LocalDBMaintenance calls.
namespace MartinCostello.SqlLocalDb
{
    /// <summary>
    /// Manages SQL LocalDB instances.
    /// </summary>
    public interface ISqlLocalDbApi
    {
        /// <summary>Whether SQL LocalDB is installed on this machine.</summary>
        bool IsLocalDBInstalled();

        /// <summary>The state of the named instance.</summary>
        ISqlLocalDbInstanceInfo GetInstanceInfo(string instanceName);

        /// <summary>Creates the named instance at the given LocalDB version.</summary>
        ISqlLocalDbInstanceInfo CreateInstance(string instanceName, string version);

        /// <summary>Starts the named instance and returns its named pipe.</summary>
        string StartInstance(string instanceName);

        /// <summary>Stops the named instance.</summary>
        void StopInstance(string instanceName);

        /// <summary>Deletes the named instance.</summary>
        void DeleteInstance(string instanceName);
    }
}
