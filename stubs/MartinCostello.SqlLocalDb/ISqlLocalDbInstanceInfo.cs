// Stand-in for MartinCostello.SqlLocalDb's ISqlLocalDbInstanceInfo (package not served): the members
// LocalDBMaintenance reads.
using System;

namespace MartinCostello.SqlLocalDb
{
    /// <summary>
    /// The state of one SQL LocalDB instance.
    /// </summary>
    public interface ISqlLocalDbInstanceInfo
    {
        /// <summary>Whether the instance exists.</summary>
        bool Exists { get; }

        /// <summary>Whether the instance is running.</summary>
        bool IsRunning { get; }

        /// <summary>The LocalDB version of the instance.</summary>
        Version LocalDbVersion { get; }
    }
}
