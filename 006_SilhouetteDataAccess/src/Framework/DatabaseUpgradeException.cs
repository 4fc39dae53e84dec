using System;

namespace Silhouette.DataAccess.Framework
{
    /// <summary>
    /// Exception generated during database upgrade
    /// </summary>
    public class DatabaseUpgradeException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">The exception message</param>
        /// <param name="exception">The original exception</param>
        public DatabaseUpgradeException(string message, Exception exception)
            : base(message, exception)
        {
        }
    }
}
