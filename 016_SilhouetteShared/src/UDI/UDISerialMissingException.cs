namespace Silhouette.Shared.UDI
{
    using System;

    /// <summary>
    /// Raised by an <see cref="IUDISerialNumberRepository"/> when no UDI serial number is stored, or it can't be read.
    /// </summary>
    public class UDISerialMissingException : Exception
    {
        public UDISerialMissingException()
            : base("The UDI serial number is missing.")
        {
        }

        public UDISerialMissingException(Exception innerException)
            : base("The UDI serial number is missing.", innerException)
        {
        }
    }
}
