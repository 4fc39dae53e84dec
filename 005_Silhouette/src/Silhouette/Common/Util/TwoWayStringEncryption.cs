namespace Silhouette.Common.Util
{
    using Silhouette.Common.Crypto;

    /// <summary>
    /// Encrypts strings that are stored and read back by the program itself (passwords, network keys),
    /// with <see cref="AESThenHMAC"/> and the <see cref="AESThenHMACEncryptionKey.Default"/> key.
    /// Null and empty strings are passed through unchanged.
    /// </summary>
    public static class TwoWayStringEncryption
    {
        public static string EncryptString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var key = AESThenHMACEncryptionKey.Default;
            return AESThenHMAC.SimpleEncrypt(value, key.Crypt, key.Auth);
        }

        /// <summary>
        /// Returns null when the value was not encrypted with this key.
        /// </summary>
        public static string DecryptString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var key = AESThenHMACEncryptionKey.Default;
            return AESThenHMAC.SimpleDecrypt(value, key.Crypt, key.Auth);
        }
    }
}
