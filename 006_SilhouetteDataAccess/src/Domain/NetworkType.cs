namespace Silhouette.DataAccess.Domain
{
    /// <summary>
    /// The wireless network security type.
    /// </summary>
    public enum NetworkType
    {
        /// <summary>
        /// Stored numbers map to security types, so the order must stay as it is.
        /// </summary>
        WEP = 0,
        WPA = 1,
        WPAPSK = 2,
        WPA2 = 3,
        WPA2PSK = 4,
    }
}
