using System;

namespace Galtetec.Compression.SdrZip
{
    /// <summary>
    /// Provides the three usual Exception constructors.
    /// </summary>
    public class BadReadException : Exception
    {
        public BadReadException()
        {
        }

        public BadReadException(string message) : base(message)
        {
        }

        public BadReadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
