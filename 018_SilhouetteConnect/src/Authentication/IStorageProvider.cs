namespace Silhouette.Connect.Authentication
{
    /// <summary>
    /// A per-user store for one block of bytes.
    /// </summary>
    public interface IStorageProvider
    {
        /// <summary>
        /// Returns null when nothing is stored.
        /// </summary>
        byte[] Read();

        void Write(byte[] data);

        void Clear();
    }
}
