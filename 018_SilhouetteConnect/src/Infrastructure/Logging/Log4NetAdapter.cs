using System;
using log4net;
using Microsoft.Extensions.Logging;

namespace Silhouette.Connect.Infrastructure.Logging
{
    /// <summary>
    /// A Microsoft.Extensions.Logging logger that writes to the log4net logger of the same name, so libraries
    /// such as the OIDC client log into the program's log files. Trace goes out as debug, Critical as fatal.
    /// </summary>
    public class Log4NetAdapter : ILogger
    {
        private readonly ILog log;

        public Log4NetAdapter(string name)
        {
            // Looked up in this assembly's log4net repository, so the program's log configuration
            // applies.
            this.log = LogManager.GetLogger(typeof(Log4NetAdapter).Assembly, name);
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            // Scopes are not supported; a using block on a null value is allowed in C#, so callers
            // need no check.
            return null;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Trace:
                case LogLevel.Debug:
                    return this.log.IsDebugEnabled;
                case LogLevel.Information:
                    return this.log.IsInfoEnabled;
                case LogLevel.Warning:
                    return this.log.IsWarnEnabled;
                case LogLevel.Error:
                    return this.log.IsErrorEnabled;
                case LogLevel.Critical:
                    return this.log.IsFatalEnabled;
                // LogLevel.None and any unknown level log nothing.
                default:
                    return false;
            }
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // Without a formatter there is no text to build, so the entry is dropped.
            if (!this.IsEnabled(logLevel) || formatter == null)
            {
                return;
            }

            string message = formatter(state, exception);
            // An entry with neither text nor exception is dropped; an exception with empty text is
            // still written.
            if (string.IsNullOrEmpty(message) && exception == null)
            {
                return;
            }

            switch (logLevel)
            {
                case LogLevel.Trace:
                case LogLevel.Debug:
                    this.log.Debug(message, exception);
                    break;
                case LogLevel.Information:
                    this.log.Info(message, exception);
                    break;
                case LogLevel.Warning:
                    this.log.Warn(message, exception);
                    break;
                case LogLevel.Error:
                    this.log.Error(message, exception);
                    break;
                case LogLevel.Critical:
                    this.log.Fatal(message, exception);
                    break;
            }
        }
    }
}
