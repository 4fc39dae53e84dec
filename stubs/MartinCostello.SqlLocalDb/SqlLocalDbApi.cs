// Stand-in for MartinCostello.SqlLocalDb's SqlLocalDbApi (package not served). SQL LocalDB is a Windows host that
// can't be had here: this API reports that LocalDB is not installed, and every instance operation fails as it does
// on a machine without LocalDB.
using System;

namespace MartinCostello.SqlLocalDb
{
    /// <summary>
    /// The SQL LocalDB management API of a machine with no LocalDB installed.
    /// </summary>
    public class SqlLocalDbApi : ISqlLocalDbApi
    {
        /// <inheritdoc />
        public bool IsLocalDBInstalled()
        {
            return false;
        }

        /// <inheritdoc />
        public ISqlLocalDbInstanceInfo GetInstanceInfo(string instanceName)
        {
            throw NotInstalled();
        }

        /// <inheritdoc />
        public ISqlLocalDbInstanceInfo CreateInstance(string instanceName, string version)
        {
            throw NotInstalled();
        }

        /// <inheritdoc />
        public string StartInstance(string instanceName)
        {
            throw NotInstalled();
        }

        /// <inheritdoc />
        public void StopInstance(string instanceName)
        {
            throw NotInstalled();
        }

        /// <inheritdoc />
        public void DeleteInstance(string instanceName)
        {
            throw NotInstalled();
        }

        private static InvalidOperationException NotInstalled()
        {
            return new InvalidOperationException("SQL Server LocalDB is not installed.");
        }
    }
}
