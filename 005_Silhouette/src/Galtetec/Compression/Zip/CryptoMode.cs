namespace Galtetec.Compression.Zip
{
    /// <summary>
    /// The direction of a cryptographic operation.
    /// </summary>
    internal enum CryptoMode
    {
        /// <summary>
        /// Encrypt is the zero value, so a CryptoMode that was never set means Encrypt.
        /// </summary>
        Encrypt = 0,
        Decrypt = 1,
    }
}
