/*
 * Exception that ProcessError throws for connection, send, receive and timeout failures; its
 * message carries the socket log.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PridaDex
{
    [Serializable]
    public class EurekaSocketException : Exception
    {
        public EurekaSocketException()
        {
        }

        public EurekaSocketException(string message)
            : base(message)
        {
        }

        public EurekaSocketException(string message, Exception cause)
            : base(message, cause)
        {
        }

        /// <summary>
        /// Lets the serializable exception be rebuilt from stored data.
        /// </summary>
        protected EurekaSocketException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
