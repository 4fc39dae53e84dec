/*
 * Exception that only wraps a message and its inner cause, adding no members.
 */
using System;

namespace Silhouette.Connect
{
    public class PortConflictException : Exception
    {
        public PortConflictException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
