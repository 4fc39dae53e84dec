/*
 * Sets up, wraps and inspects one log4net logger for the application. StartLogging creates the
 * machine's logs directory, writes that directory into each file appender path of the "log4net"
 * configuration section and then configures log4net from the edited section, so messages sent
 * before it runs don't reach those file appenders. StopLogging logs one last message and shuts
 * log4net down. The static wrappers pass messages straight to the shared logger. FindLogFiles
 * lists the same logs directory and gives each file an upload name prefixed with the device id.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.XPath;

using Silhouette.Common;
using Silhouette.Connect.Configuration;
using Silhouette.License;

namespace Silhouette.Connect
{
    public class LogFileInfo
    {
        public string PhysicalFileName { get; set; }
        public string SuggestedFileName { get; set; }
        public bool RemoveAfterSyncronisation { get; set; }
    }

    public class Log
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(Log));

        #region Management

        public static void StopLogging()
        {
            Log.Info("Logging stopped");
            log4net.LogManager.Shutdown();
        }

        public static void StartLogging()
        {
            var directoryManager = new DirectoryManager(null, DirectoryManagerMode.MachineSettingsValue);

            var logsDirectory = directoryManager.LogsDirectory;
            Directory.CreateDirectory(logsDirectory);

            // The section must exist in the application configuration and parse as an XmlElement,
            // since it is used without a null check.
            var log4NetConfiguration = ConfigurationManager.GetSection("log4net") as XmlElement;
            var configurationNavigator = log4NetConfiguration.CreateNavigator();
            var fileAppenderNodeIterator = configurationNavigator.Select("appender/file");
            foreach (XPathNavigator node in fileAppenderNodeIterator)
            {
                // Each appender's file value is treated as a format string whose {0} is replaced
                // by the logs directory. The navigator edits the XmlElement in place, so Configure
                // below reads the rewritten paths.
                node.MoveToAttribute("value", string.Empty);
                node.SetValue(string.Format(node.Value, logsDirectory));
            }

            log4net.Config.XmlConfigurator.Configure(log4NetConfiguration);

            Log.Info("Logging started");
        }

        #endregion

        #region Wrapper

        public static bool IsDebugEnabled => Logger.IsDebugEnabled;

        public static void Warn(object message) => Logger.Warn(message);

        public static void Warn(object message, Exception exception) => Logger.Warn(message, exception);

        public static void WarnFormat(string format, params object[] args) => Logger.WarnFormat(format, args);

        public static void Debug(object message) => Logger.Debug(message);

        public static void DebugFormat(string format, params object[] args) => Logger.DebugFormat(format, args);

        public static void Info(object message) => Logger.Info(message);

        public static void Info(object message, Exception exception) => Logger.Info(message, exception);

        public static void InfoFormat(string format, params object[] args) => Logger.InfoFormat(format, args);

        public static void FatalFormat(string format, params object[] args) => Logger.FatalFormat(format, args);

        public static void Error(object message) => Logger.Error(message);

        public static void Error(object message, Exception exception) => Logger.Error(message, exception);

        public static void ErrorFormat(string format, params object[] args) => Logger.ErrorFormat(format, args);

        public static void Fatal(object message) => Logger.Fatal(message);

        public static void Fatal(object message, Exception exception) => Logger.Fatal(message, exception);

        #endregion

        public static IReadOnlyList<LogFileInfo> FindLogFiles()
        {
            var result = new List<LogFileInfo>();

            // The device id is cleaned of characters that are illegal in file names because it
            // becomes part of every suggested name.
            var deviceId = FileUtil.ReplaceIllegalFilenameCharacters(LicenseHelper.DeviceId);
            var directoryManager = new DirectoryManager(null, DirectoryManagerMode.MachineSettingsValue);
            var logsDirectory = directoryManager.LogsDirectory;
            // A missing logs directory yields an empty list instead of an exception.
            if (!Directory.Exists(logsDirectory))
            {
                return result;
            }

            var files = Directory.GetFiles(logsDirectory);
            foreach (var file in files)
            {
                // Names ending in ".log" plus eight digits, such as "app.log12345678", are marked
                // for removal after syncing. Any other file, such as the active "app.log", is
                // kept.
                var removeAfterSyncronisation = Regex.IsMatch(file, @"\.log\d{8}$", RegexOptions.Singleline);

                var suggestedFileName = $"{deviceId}_{Path.GetFileName(file)}";
                if (!removeAfterSyncronisation)
                {
                    // For a kept file, ".log" is swapped for ".log" plus today's yyyyMMdd, so
                    // "D1_app.log" takes the same form as marked files.
                    suggestedFileName = Path.ChangeExtension(suggestedFileName, ".log" + DateTime.Now.ToString("yyyyMMdd"));
                }

                result.Add(new LogFileInfo { PhysicalFileName = file, SuggestedFileName = suggestedFileName, RemoveAfterSyncronisation = removeAfterSyncronisation });
            }

            return result;
        }
    }
}
