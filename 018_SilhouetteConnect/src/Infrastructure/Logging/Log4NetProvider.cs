/*
 * Logger provider for Microsoft.Extensions.Logging that hands out one cached Log4NetAdapter per
 * category name.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace Silhouette.Connect.Infrastructure.Logging
{
    public class Log4NetProvider : ILoggerProvider
    {
        private readonly IDictionary<string, ILogger> loggers = new Dictionary<string, ILogger>();

        public ILogger CreateLogger(string name)
        {
            // A lock-free read serves names that are already cached.
            if (loggers.TryGetValue(name, out var logger))
            {
                return logger;
            }

            lock (loggers)
            {
                // The check is repeated under the lock, so a name added by another thread between
                // the first read and the lock is not replaced.
                if (!loggers.ContainsKey(name))
                {
                    loggers[name] = new Log4NetAdapter(name);
                }
                return loggers[name];
            }
        }

        public void Dispose()
        {
            // Dispose only empties the cache and does not dispose the adapters.
            loggers.Clear();
        }
    }
}
