namespace Silhouette.Shared.UDI
{
    /// <summary>
    /// Keeps the serial number that goes into the label.
    /// </summary>
    public interface IUDISerialNumberRepository
    {
        /// <summary>
        /// Returns the UDI 'Serial Number' (which is actually an Iso14816 10 digit number).
        /// Note that device serials are not related to this; they are defined by the factory.
        /// </summary>
        /// <returns></returns>
        string GetSerialNumber();

        /// <summary>
        /// Initializes a new Iso14816 number and stores it.
        /// If there is already a number stored, does nothing and returns that number.
        /// </summary>
        /// <returns></returns>
        string CreateSerialNumberIfNotSet();
    }
}
