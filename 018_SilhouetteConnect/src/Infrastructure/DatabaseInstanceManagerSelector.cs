/*
 * Windsor handler selector for IDatabaseInstanceManager: with sync enabled in machine settings it
 * resolves the LocalDb manager, otherwise the SQL Express one.
 */
using System;
using Castle.MicroKernel;
using Silhouette.Connect.Configuration;
using Silhouette.Connect.Services;
using System.Linq;

namespace Silhouette.Connect.Infrastructure
{
    public class DatabaseInstanceManagerSelector : IHandlerSelector
    {
        public bool HasOpinionAbout(string key, Type service)
        {
            return service == typeof(IDatabaseInstanceManager);
        }

        public IHandler SelectHandler(string key, Type service, IHandler[] handlers)
        {
            var requiredType = MachineSettings.Instance.SyncEnabled ? typeof(LocalDbDatabaseInstanceManager) : typeof(SqlExpressDatabaseInstanceManager);
            // First throws InvalidOperationException when no handler is registered with exactly
            // that implementation type.
            return handlers.First(h => h.ComponentModel.Implementation == requiredType);
        }
    }
}
