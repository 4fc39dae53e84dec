namespace Silhouette.Scanner.Star1Cable
{
    using System.Globalization;
    using log4net;
    using log4net.Core;

    /// <summary>
    /// Logs at log4net's Verbose level, below Debug, for the frequent cable messages.
    /// </summary>
    internal static class LogExtensions
    {
        public static void VerboseFormat(this ILog log, string format, params object[] args)
        {
            if (log.Logger.IsEnabledFor(Level.Verbose))
            {
                log.Logger.Log(typeof(LogExtensions), Level.Verbose, string.Format(CultureInfo.InvariantCulture, format, args), null);
            }
        }
    }
}
