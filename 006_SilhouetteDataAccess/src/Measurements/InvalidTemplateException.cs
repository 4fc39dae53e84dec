using System;

namespace Silhouette.DataAccess.Measurements
{
    /// <summary>
    /// Exception thrown when an Operation cannot complete due to an invalid template
    /// </summary>
    public class InvalidTemplateException : Exception
    {
        /// <summary>
        /// Carries only a message.
        /// </summary>
        public InvalidTemplateException(string message)
            : base(message)
        {
        }
    }
}
