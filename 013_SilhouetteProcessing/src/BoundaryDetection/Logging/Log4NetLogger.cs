namespace Silhouette.Processing.BoundaryDetection.Logging
{
    /// <summary>
    /// ILog over a log4net logger.
    /// </summary>
    internal class Log4NetLogger : ILog
    {
        private readonly log4net.ILog logger;

        public Log4NetLogger(log4net.ILog logger)
        {
            this.logger = logger;
        }

        public void Info(string message)
        {
            logger.Info(message);
        }

        public void Warn(string message)
        {
            logger.Warn(message);
        }

        public void DebugFormat(string format, params object[] args)
        {
            logger.DebugFormat(format, args);
        }

        public void InfoFormat(string format, params object[] args)
        {
            logger.InfoFormat(format, args);
        }
    }
}
