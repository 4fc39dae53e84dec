/*
 * Builds a Database over server data access. It combines the connection string, a file-system
 * image store rooted at imageDirectory, the upgrade-prompt callback and a clock.
 */
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Server;
using System;
using NodaTime;

namespace Silhouette.DataAccess.Framework
{
    public static class ServerDatabaseFactory
    {
        public static Database Create(string connectionString, string imageDirectory, Func<bool> allowUpgradePrompt, IClock clock = null)
        {
            // A null clock falls back to the NodaTime system clock.
            if (clock == null)
            {
                clock = NodaTime.SystemClock.Instance;
            }

            IImageAccess imageAccess = new FileSystemImageAccess(imageDirectory);
            var serverDataAccess = new ServerDataAccess(connectionString, imageAccess, allowUpgradePrompt, clock);
            return new Database(serverDataAccess);
        }
    }
}
